/*
 * Counts visits and adds up time spent while enabled. It reports each enable and disable as the
 * start and end of a Panel event named after the object.
 */
using UnityEngine;
using System;

public class Panalytics : MonoBehaviour {
	private int visits = 0;
	private DateTime timeStarted = DateTime.MinValue;
	private TimeSpan time = new TimeSpan(0);

	void OnEnable() {
		visits += 1;
		timeStarted = DateTime.Now;
    GAWrapper.Start ("Panel", gameObject.name);
	}
	
	void OnDisable() {
		DateTime now = DateTime.Now;
		TimeSpan currentVisit = now-timeStarted;

		time += currentVisit;
#pragma warning disable CS0612 // Type or member is obsolete
    GAWrapper.End ("Panel", gameObject.name);
#pragma warning restore CS0612 // Type or member is obsolete
  }
}
