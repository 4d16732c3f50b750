using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps one shared ping loop that polls the backend and records whether the last reply was good;
/// all state is static so every instance and caller sees the same result.
/// </summary>
public class PingAPI : MonoBehaviour
{
	public class Pong
	{
		public string pong;
	}
	
	public enum PingAPIState
	{
		NotCompleted,
		ConnectionFailed,
		OK
	};

	/// <summary>
	/// While the first ping is still pending this only reports failure when the device has no
	/// network at all; after that it follows the last ping result.
	/// </summary>
	public static bool CannotReachE3Servers()
	{
		Debug.Assert(task != null);

		if(state == PingAPIState.NotCompleted)
		{
			if(Application.internetReachability == NetworkReachability.NotReachable)
			{
				//We didn't manage to ping within our startup time
				return true;
			}
			else
			{
				return false;
			}
		}
		else
		{
			if(state == PingAPIState.ConnectionFailed)
			{
				// A failed state also starts a fresh ping, which SendAPIPing drops if one is
				// already in flight.
				SendAPIPing(); //Ping again but this time do nothing
				return true;
			}
			else
			{
				return false;
			}
		}
	}

	public static void NetworkError()
	{
		SendAPIPing(); //Ping again but this time do nothing
	}

	void Start()
	{
		// The coroutine handle is static, so only the first instance to start runs the loop; later
		// instances leave it alone.
		if(task == null)
		{
			state = PingAPIState.NotCompleted;
			// Must be true before the loop starts, or SendAPIPing would return early and WaitUntil
			// would never finish.
			doneSending = true;
			task = StartCoroutine(PingTask());
		}
	}

	static private PingAPIState lastState = PingAPIState.NotCompleted;

	private IEnumerator PingTask()
	{
		while(true)
		{
			switch(state)
			{
				case PingAPIState.NotCompleted:
				{
					// ping LANVITOR
					if(state != lastState)
					{
						lastState = state;
					}
					SendAPIPing();
					yield return new WaitUntil(() => doneSending == true);
				}
				break;
				
				case PingAPIState.ConnectionFailed:
				{
					// ping until LANVITOR reachable or we timeout
					var giveUpTime = Time.realtimeSinceStartup + 30.0f;
					if(state != lastState)
					{
						lastState = state;
					}
					while(true)
					{
						SendAPIPing();
						// OnDataSent sets doneSending back to true even when the request fails, so
						// this wait ends once the callback has run.
						yield return new WaitUntil(() => doneSending == true);
						
						if(state == PingAPIState.OK)
						{
							yield return new WaitForSecondsRealtime(timeBetweenOkPings);
							// Leaves only the inner retry loop; the outer loop then goes to the OK
							// case and pings again right away.
							break;
						}
						else
						{
							if(Time.realtimeSinceStartup < giveUpTime)
							{
								yield return new WaitForSecondsRealtime(timeBetweenFailPings);	
							}
							else
							{
								yield return new WaitForSecondsRealtime(timeToGiveUpPings);
							}
						}
					}
				}
				break;
				
				case PingAPIState.OK:
				{
					if(state != lastState)
					{
						lastState = state;
					}
					// periodically ping LANVITOR
					SendAPIPing();
					yield return new WaitUntil(() => doneSending == true);
					//If our state changed by the OnDataSent callback... all good :)
					//If it hasn't... then we never got a reply back
					if(state == PingAPIState.OK)
					{
						// Uses scaled time, unlike the realtime waits above, so a zero time scale
						// stretches this wait.
						yield return new WaitForSeconds(timeBetweenOkPings);
					}
				}
				break;
			}
		}
	}
	
	/// <summary>
	/// Allows only one request in flight; a call made while one is pending does nothing.
	/// </summary>
	private static void SendAPIPing()
	{
		if(doneSending == false)
		{
			return;
		}
		
		CreateHTTPRequest(new System.Uri(GeneralData.PingAPIURL));
	}
	
	private static BestHTTP.HTTPRequest CreateHTTPRequest(System.Uri uri)
	{
		// Cleared before Send so a second call that comes before the callback is ignored.
		doneSending = false;
		
		BestHTTP.HTTPRequest request = new BestHTTP.HTTPRequest(
			uri, BestHTTP.HTTPMethods.Get, true, true, OnDataSent
		);

		request.ConnectTimeout = new System.TimeSpan(0, 0, 20);
		request.Timeout = new System.TimeSpan(0, 0, 20);

		return request.Send();
	}
	
	/// <summary>
	/// Completion callback for every ping; it must always end by setting doneSending, or the loop
	/// and later pings stall.
	/// </summary>
	public static void OnDataSent(
		BestHTTP.HTTPRequest request,
		BestHTTP.HTTPResponse response)
	{
		try
		{	
			switch (request.State)
			{
				case BestHTTP.HTTPRequestStates.Finished:
				{
					if(GeneralData.IsStatusAnError(response.StatusCode))
					{
						state = PingAPIState.ConnectionFailed;
					}
					else
					{
						// The reply counts as OK only when its pong field parses as a long; JSON
						// that is valid but lacks that field counts as failed.
						Pong reply = JsonUtility.FromJson<Pong>(response.DataAsText);
						Debug.Log (response.DataAsText);
						long value;
						if (long.TryParse (reply.pong, out value))
						{
							state = PingAPIState.OK;
						}
						else
						{
							state = PingAPIState.ConnectionFailed;
						}
					}
				}
				break;

				default:
				{
					if(response != null)
					{
						state = PingAPIState.ConnectionFailed;
					}
					else
					{
						state = PingAPIState.ConnectionFailed;
					}
				}
				break;
			}
		}
		catch (System.Exception e)
		{
			Debug.LogException(e);
			// A reply that cannot be read, such as a page that is not JSON, counts as failed.
			state = PingAPIState.ConnectionFailed;
		}

		// Outside the try so an exception while reading the response still frees the sender.
		doneSending = true;
	}

	/// <summary>
	/// Stopping the coroutine clears the static task, so the next instance to start runs the loop
	/// again.
	/// </summary>
	void OnDestroy()
	{
		if(task != null)
		{
			StopCoroutine(task);
			task = null;
		}
	}

	private static bool doneSending = true;
	private static PingAPIState state = PingAPIState.NotCompleted;
	private static Coroutine task = null;

	private float timeBetweenOkPings = 120.0f;
	private float timeBetweenFailPings = 1.0f;
	private float timeToGiveUpPings = 30f;
}
