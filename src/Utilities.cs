/*
 * Holds the data classes for course registrations and the per-card progress feedback.
 * HUB_CourseList is filled from JSON by Decode and compared field by field, and its lookup methods
 * pick a public id or a course mnemonic from its registrations. HUB_Feedback.Feedback links one
 * card's text fields to progress data: the constructor or PostRun blanks the card, then
 * GetProgress sends a GET whose callback, OnGetProgressFinished, parses the reply and hands it to
 * OnGotData to draw. Save and FeedbackRestore keep the last data so a rebuilt card can be redrawn
 * at once while a fresh request is in flight. Send posts progress through PutProgress.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class HUB_CourseWrapper
{
	public string public_id;
	public HUB_Course course;

	/// <summary>
	/// Mixes the two field hashes with multiplier 17, and a null field adds nothing, so with both
	/// fields null the result is 17 * 17 * 17 = 4913.
	/// </summary>
	override public int GetHashCode()
	{
		int hashCode = 17;

		hashCode *= 17;
		if (this.public_id != null)
		{
			hashCode += this.public_id.GetHashCode();
		}
		hashCode *= 17;
		if (this.course != null)
		{
			hashCode += this.course.GetHashCode();
		}

		return hashCode;
	}

	/// <summary>
	/// Equal when the public_id strings match and the courses compare equal with !=, which is a
	/// reference comparison unless HUB_Course defines its own operator.
	/// </summary>
	public override bool Equals(object obj)
	{
		if (!(obj is HUB_CourseWrapper))
		{
			return false;
		}
		HUB_CourseWrapper other = obj as HUB_CourseWrapper;

		if (this.public_id != other.public_id)
		{
			return false;
		}
		if (other.course != this.course)
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// Two nulls are equal and a null left side equals only null; otherwise Equals decides, and it
	/// returns false for a null right side because the is test fails on null.
	/// </summary>
	public static bool operator ==(HUB_CourseWrapper x, HUB_CourseWrapper y)
	{
		if (object.ReferenceEquals(x, null))
		{
			return object.ReferenceEquals(y, null);
		}
		return x.Equals(y);
	}

	public static bool operator !=(HUB_CourseWrapper x, HUB_CourseWrapper y)
	{
		return !(x == y);
	}
}

public class HUB_CourseList
{
	public HUB_CourseWrapper[] player_registrations;
	public string hub_download_url = string.Empty;

	/// <summary>
	/// Folds each registration hash in array order and then the download URL, so reordered
	/// registrations usually hash differently; the array, each element and the URL must be non-null
	/// here or this throws.
	/// </summary>
	override public int GetHashCode()
	{
		int hashCode = 17;


		hashCode *= 17;
		for (int i = 0; i < player_registrations.Length; i++)
		{
			hashCode += player_registrations[i].GetHashCode();
			hashCode *= 17;
		}
		hashCode += hub_download_url.GetHashCode();
		hashCode *= 17;


		return hashCode;
	}

	/// <summary>
	/// Compares elements in order through the wrapper == operator. Two null arrays with the same
	/// URL are equal, but a null array never equals an empty one.
	/// </summary>
	public override bool Equals(object obj)
	{
		if (!(obj is HUB_CourseList))
		{
			return false;
		}
		HUB_CourseList other = obj as HUB_CourseList;

		if (this.hub_download_url != other.hub_download_url)
		{
			return false;
		}
		if (other.player_registrations == null || this.player_registrations == null)
		{
			if (other.player_registrations == null && this.player_registrations == null)
			{
				return true;
			}
			return false;
		}
		if (other.player_registrations.Length != this.player_registrations.Length)
		{
			return false;
		}
		for (int i = 0; i < this.player_registrations.Length; i++)
		{
			if (other.player_registrations[i] != this.player_registrations[i])
			{
				return false;
			}
		}
		return true;
	}

	public static bool operator ==(HUB_CourseList x, HUB_CourseList y)
	{
		if (object.ReferenceEquals(x, null))
		{
			return object.ReferenceEquals(y, null);
		}
		return x.Equals(y);
	}

	public static bool operator !=(HUB_CourseList x, HUB_CourseList y)
	{
		return !(x == y);
	}

	/// <summary>
	/// FromJsonOverwrite only replaces fields present in the JSON, so a reply without
	/// hub_download_url keeps the current value.
	/// </summary>
	public void Decode(string text)
	{
		JsonUtility.FromJsonOverwrite(text, this);
	}

	public string Encode()
	{
		return JsonUtility.ToJson(this);
	}

	/// <summary>
	/// Returns the first non-empty public_id in array order, or null when there is none; a null
	/// array throws.
	/// </summary>
	public string FindValidPublicID()
	{
		foreach (HUB_CourseWrapper cw in this.player_registrations)
		{
			if ((cw.public_id != null) && (cw.public_id != string.Empty))
			{
				return cw.public_id;
			}
		}
		return null;
	}

	/// <summary>
	/// The first pass prefers a registration that has both a public id and a mnemonic; only when
	/// none qualifies does the second pass accept any course with a mnemonic. Example: [{id "",
	/// course A}, {id "x", course B}] returns B's mnemonic. Only null is rejected, so an empty
	/// mnemonic can be returned.
	/// </summary>
	public string FindFirstValidCourseMnemonic()
	{

		foreach (HUB_CourseWrapper cw in this.player_registrations)
		{
			if ((cw.public_id != null) && (cw.public_id != string.Empty) && (cw.course != null) && (cw.course.mnemonic != null))
			{
				return cw.course.mnemonic;
			}
		}
		foreach (HUB_CourseWrapper cw in this.player_registrations)
		{
			if ((cw.course != null) && (cw.course.mnemonic != null))
			{
				return cw.course.mnemonic;
			}
		}
		return null;
	}
}

[System.Serializable]
public class HUB_Feedback
{
	/// <summary>
	/// The integer value of a status indexes statusData, so passed (2) selects the "PASSED" row.
	/// </summary>
	public enum Status { notStarted, inProgress, passed, failed, complete, completeDone, length }
	static public List<Feedback> feedbackList = new List<Feedback>();

	public static Color colorYellow = new Color(1f, 0.96f, 0.408f);
	public static Color colorCyan = new Color(0f, 0.588f, 0.533f);
	public static Color colorGreen = new Color(0.186f, 0.547f, 0.018f);
	public static Color colorRed = new Color(0.69f, 0.11f, 0.192f);

	[Serializable]
	public class StatusData
	{
		public string text;
		public Color color;
		public string buttonText;
		public StatusData(string text, Color color, string buttonText)
		{
			this.text = text;
			this.color = color;
			this.buttonText = buttonText;
		}
	};

	/// <summary>
	/// One row per status in enum order, giving the label text, the label color and the button
	/// caption.
	/// </summary>
	static public StatusData[] statusData = new StatusData[]
	{
		new StatusData("Not Started", Color.white, "Start"),
		new StatusData("IN PROGRESS", colorGreen, "Continue"),
		new StatusData("PASSED", colorYellow, "Play More"),
		new StatusData("FAILED", colorRed, "Continue"),
		new StatusData("Done", colorCyan, "View"),
		new StatusData("Complete", colorCyan, "Done"),
	};

	[Serializable]
	public class Feedback
	{
		[System.Serializable]
		public class Data
		{
			public string mnemonic;
			public APPTYPE appType;
			public int progress;
			public int score;
			public int ranking;
			public Status status;
			/// <summary>
			/// Holds DateTime ticks; 0 converts to DateTime.MinValue, which the nudge code treats
			/// as having no date.
			/// </summary>
			public long day;

			/// <summary>
			/// status arrives as an int and is cast to Status without a range check.
			/// </summary>
			public Data(string mnemonic = "", APPTYPE appType = APPTYPE.OTHER, int progress = 0, int status = 0, long day = 0, int score = 0, int ranking = 0)
			{
				this.mnemonic = mnemonic;
				this.progress = progress;
				this.appType = appType;
				this.score = score;
				this.ranking = ranking;
				this.status = (Status)status;
				this.day = day;
			}
		}

		[Serializable]
		public class Display
		{
			public TMPro.TextMeshProUGUI status;
			public TMPro.TextMeshProUGUI daysRemaining;
			public TMPro.TextMeshProUGUI progress;
			public TMPro.TextMeshProUGUI score;
			public TMPro.TextMeshProUGUI ranking;
		}

		/// <summary>
		/// data is the progress last drawn; saveData is the snapshot taken by Save and redrawn by
		/// FeedbackRestore.
		/// </summary>
		private Data data;
		private Data saveData;

		public HUB_CoreItemCard card;
		public string public_id;

		public Feedback() { }

		/// <summary>
		/// The card stays blank until the asynchronous GET started here completes and OnGotData
		/// runs.
		/// </summary>
		public Feedback(HUB_CoreItemCard card, string public_id)
		{
			this.card = card;
			this.public_id = public_id;
			Initialise();
			GetProgress();

		}
		public void Send(Data data)
		{
			PutProgress(data);
		}
		/// <summary>
		/// Draws the saved snapshot onto the new card straight away, then refreshes it from the
		/// server. If Save was never called, saveData is null and OnGotData redraws the existing
		/// data or returns.
		/// </summary>
		public void FeedbackRestore(HUB_CoreItemCard card)
		{
			this.card = card;
			Initialise();
			OnGotData(saveData);
			GetProgress();

		}
		public void Save()
		{
			// Copies the reference, so in-place changes that OnGotData later makes to data.status
			// also appear in the snapshot.
			saveData = this.data;
		}

		public void PostRun()
		{
			Initialise();
			GetProgress();
		}

		/// <summary>
		/// Blanks each text field that is present and resets the button to "Continue";
		/// card.feedbackDisplay itself must be non-null.
		/// </summary>
		private void Initialise()
		{

			if (card.feedbackDisplay.progress != null)
			{
				card.feedbackDisplay.progress.text = string.Empty;

			}
			if (card.feedbackDisplay.score != null)
			{
				card.feedbackDisplay.score.text = string.Empty;
			}
			if (card.feedbackDisplay.ranking != null)
			{
				card.feedbackDisplay.ranking.text = string.Empty;

			}
			if (card.feedbackDisplay.status != null)
			{
				card.feedbackDisplay.status.text = string.Empty;

			}
			if (card.feedbackDisplay.daysRemaining != null)
			{
				card.feedbackDisplay.daysRemaining.text = string.Empty;
			}
			if (card.feedbackDisplay.status != null)
			{
				card.feedbackDisplay.status.text = string.Empty;
			}

			card.SetButtonText("Continue");
		}
		/// <summary>
		/// Compares the date part of data.day with today. A future date gives "UP TO DATE" in
		/// yellow with a View button, today gives cyan text prefixed "Today, ", and a past date
		/// gives red. The status label must exist, and the button only changes for an installed
		/// course.
		/// </summary>
		private void ShowNudgeDate(bool installed)
		{
			if (card.feedbackDisplay.daysRemaining != null)
			{

				System.DateTime nudgeDate = new DateTime(data.day);
				if (nudgeDate != System.DateTime.MinValue)
				{
					card.feedbackDisplay.daysRemaining.text = string.Empty;

					if (nudgeDate.Date > DateTime.Now.Date)
					{

						card.feedbackDisplay.status.text = translate.instance.ConvertString("UP TO DATE");
						card.feedbackDisplay.daysRemaining.color = colorYellow;
						card.feedbackDisplay.daysRemaining.text += GeneralData.LongDate(nudgeDate);
						if (installed)
						{
							card.SetButtonText("View");
						}
					}
					else if (System.DateTime.Now.Date == nudgeDate.Date)
					{
						card.feedbackDisplay.status.text = translate.instance.ConvertString("IN PROGRESS");
						card.feedbackDisplay.daysRemaining.color = colorCyan;
						card.feedbackDisplay.daysRemaining.text = translate.instance.ConvertString("Today, ");
						card.feedbackDisplay.daysRemaining.text += GeneralData.LongDate(nudgeDate);
						if (installed)
						{
							card.SetButtonText("Continue");
						}
					}
					else
					{
						card.feedbackDisplay.status.text = translate.instance.ConvertString("IN PROGRESS");
						card.feedbackDisplay.daysRemaining.color = colorRed;
						card.feedbackDisplay.daysRemaining.text += GeneralData.LongDate(nudgeDate);
						if (installed)
						{
							card.SetButtonText("Continue");
						}
					}

				}
			}
		}
		private void ShowDaysRemaining()	// show days remaining till the app is overdue
		{
			// calculate days remaining
			DateTime courseDue = new DateTime(data.day);
			// TimeSpan.Days truncates toward zero, so a due date 2.5 days ahead shows 2, and one
			// 12 hours past still shows "Days Remaining 0"; it only counts as overdue from a full
			// day late.
			int daysRemaining = (courseDue - System.DateTime.Now).Days;

			if (daysRemaining >= 0)
			{
				card.feedbackDisplay.daysRemaining.color = Color.white;
				card.feedbackDisplay.daysRemaining.text = string.Format(translate.instance.ConvertString("Days Remaining {0}"), daysRemaining);
			}
			else
			{
				card.feedbackDisplay.daysRemaining.color = colorRed;
				card.feedbackDisplay.daysRemaining.text = string.Format(translate.instance.ConvertString("Days Overdue {0}"), -daysRemaining);
			}
		}
		/// <summary>
		/// A null argument redraws the current data, which is how error paths repaint the last
		/// known values. A negative progress is not drawn, and the ranking is shown as an ordinal.
		/// </summary>
		public void OnGotData(Data newData = null)
		{
			if (newData != null)
			{
				data = newData;
			}
			if (data == null)
			{
				return;
			}

			if ((card.feedbackDisplay.progress != null) && (data.progress >= 0))
			{
				card.feedbackDisplay.progress.text = data.progress.ToString() + "%";
			}
			if (card.feedbackDisplay.score != null)
			{
				card.feedbackDisplay.score.text = data.score.ToString();
			}
			if (card.feedbackDisplay.ranking != null)
			{
				card.feedbackDisplay.ranking.text = Continue_Welcome.ToOrdinal(data.ranking);
			}
			if (card.feedbackDisplay.status != null)
			{
				if (card.feedbackDisplay.daysRemaining != null)
				{
					card.feedbackDisplay.daysRemaining.text = string.Empty;
				}
				// For nudges, a real date on or before today overrides the server status with
				// inProgress.
				if (data.appType == APPTYPE.NUDGE)
				{
					System.DateTime date = new DateTime(data.day);
					if (date != System.DateTime.MinValue)
					{
						if (date.Date <= DateTime.Now.Date)
						{
							data.status = Status.inProgress;
						}
					}
				}

				// The status must lie in 0..5 to have a statusData row.
				card.feedbackDisplay.status.text = translate.instance.ConvertString(statusData[(int)data.status].text);
				card.feedbackDisplay.status.color = statusData[(int)data.status].color;
				// A card whose course file is missing keeps the label of its HEAD check (Download or Unavailable).
				bool installed = System.IO.File.Exists(HUB_Main.ConvertBuildInfoIntoExePath(card.GetBuildInfo()));
				// The button caption changes only when the course executable exists on disk.
				if (installed)
				{
					card.SetButtonText(statusData[(int)data.status].buttonText);
				}

				// if its a core course show a days to go timer
				switch (data.status)
				{
					case Status.complete:

						if (data.appType == APPTYPE.NUDGE)
						{
							ShowNudgeDate(installed);
						}
						break;
					case Status.inProgress:
					case Status.failed:
						if (card.feedbackDisplay.daysRemaining != null)
						{
							switch (data.appType)
							{
								case APPTYPE.CORE:
									ShowDaysRemaining();
									break;
								case APPTYPE.PRIMER:
									if (data.status == Status.passed)
									{
										break;
									}
									ShowDaysRemaining();
									break;
								case APPTYPE.PULSE_SURVEY:
									if (data.status == Status.passed)
									{
										break;
									}
									ShowDaysRemaining();
									break;
								case APPTYPE.NUDGE:
									ShowNudgeDate(installed);
									break;
								default:
									break;
							}
						}
						break;


					default:
						break;
				}

			}

			// A card whose feedback belongs to an entry in HUB_Main's disabled-button list shows
			// "RUNNING", overriding any caption set above.
			foreach (var buttonChangeInfo in HUB_Main.Instance.disabledButtonList)
			{
				HUB_Main.ButtonChangeInfo bci = buttonChangeInfo.Value;
				if (bci.cardItem.feedback == this)
				{
					card.SetButtonText("RUNNING");
					break;
				}
			}

		}

		// get the progress from the server
		public static string StudentProgress_url
		{
			get { return GeneralData.URL_HEADER + "/progress"; }
		}

		/// <summary>
		/// Sends an uncached GET to /progress/{public_id} with a 20 second timeout and always
		/// returns true; the result arrives later in OnGetProgressFinished. The card's name and
		/// explanation texts must be non-null for the log line.
		/// </summary>
		public bool GetProgress()
		{
			Debug.Log("GetProgress " + public_id + " " + card.courseNameText.text + " " + card.courseExplanationText.text);
			UV.Url uri = StudentProgress_url + "/" + public_id;
			var request = new BestHTTP.HTTPRequest(new System.Uri(uri), BestHTTP.HTTPMethods.Get, OnGetProgressFinished);
			if (request != null)
			{
				request.DisableCache = true;
				request.Timeout = TimeSpan.FromSeconds(20);
				request.Send();

			}
			return true;
		}
		// set progress of a course or the next poss question
		private void PutProgress(Data progressData)
		{
			var jsonData = JsonUtility.ToJson(progressData);
			UV.Url uri = StudentProgress_url + "/" + GeneralData.Public_id;
			var request = new BestHTTP.HTTPRequest(new System.Uri(uri), BestHTTP.HTTPMethods.Post, OnPutProgressFinished);
			if ((request != null) && (request != null))
			{
				request.AddField("progress", jsonData);
				request.DisableCache = true;
				request.Send();

			}

		}
		/// <summary>
		/// An error status logs the failure and hides the server panel light. Timeouts log a
		/// message worded for mobile or desktop, and any other state is ignored.
		/// </summary>
		private void OnPutProgressFinished(BestHTTP.HTTPRequest request, BestHTTP.HTTPResponse response)
		{
			switch (request.State)
			{
				// The request finished without any problem.
				case BestHTTP.HTTPRequestStates.Finished:
					if (GeneralData.IsStatusAnError(response.StatusCode))
					{
						GeneralData.ReportFail(request, response);
						GeneralData.Instance.serverPanelLight.HideWithMessage(false);
						ErrorMessage(response.StatusCode.ToString());
						return;
					}
					break;

				// The server is taking too long to response.
				case BestHTTP.HTTPRequestStates.ConnectionTimedOut:
				case BestHTTP.HTTPRequestStates.TimedOut:
					if (GeneralData.IsMobileBuild)
					{
						ErrorMessage(translate.instance.ConvertString("The server timed out. You may have a very poor internet connection.") +
									translate.instance.ConvertString("Please find somewhere with a better WIFI signal and try again."));
					}
					else
					{
						ErrorMessage(translate.instance.ConvertString("The server timed out. You may have a very poor internet connection.") +
									translate.instance.ConvertString("Please try again."));
					}
					break;
			}
		}
		void ErrorMessage(string error)
		{
			Debug.LogError("OnGetProgressFinished Error " + error);
		}
		/// <summary>
		/// A not-found or no-content reply leaves the card unchanged. OK and NO_CHANGE replies are
		/// parsed into a new Data, so fields missing from the JSON keep their constructor defaults;
		/// any other code or failed state logs the error and redraws the previous data.
		/// </summary>
		public void OnGetProgressFinished(BestHTTP.HTTPRequest request, BestHTTP.HTTPResponse response)
		{
			switch (request.State)
			{
				// The request finished without any problem.
				case BestHTTP.HTTPRequestStates.Finished:
					if (response.StatusCode == GeneralData.Reply_NOT_FOUND)
					{
						return;
					}
					if (response.StatusCode == GeneralData.Reply_NO_CONTENT)
					{
						Debug.Log("No change to data");
						return;
					}
					if ((response.StatusCode == GeneralData.Reply_OK) || (response.StatusCode == GeneralData.Reply_NO_CHANGE))
					{
						if (response.DataAsText != null)
						{
							Data progressData = new Data();
							GeneralData.FromJsonOverwrite(response.DataAsText, progressData);
							Debug.Log("got progress data of " + response.DataAsText);
							OnGotData(progressData);

							return;
						}
						return;
					}

					ErrorMessage(response.Message + " " + response.StatusCode.ToString());
					OnGotData();


					break;

				// Any other state is treated as an error.
				default:
					ErrorMessage(GeneralData.RequestFailure(request));
					OnGotData();
					break;
			}
		}
	}



}
