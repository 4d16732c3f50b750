/*
 * Plays one video clip in a UI panel through AVPro's MediaPlayer, either the current quiz topic's
 * downloaded animation or an override clip given by URL, and records how it was watched in a
 * videoclipPanelStats record. OnEnable picks the following panel, makes a fresh stats record and
 * calls PlayCurrentVideo, which opens the media and subtitles but leaves the start to Update
 * through bTriggerPlayback, deferring to Start on first activation. Update then drives the time
 * slider, subtitles, auto-hiding controls and time totals, while the UI handlers pause, scrub,
 * jump and skip. Viewing coverage is kept as play counts per 100 ms bucket and flushed on pause,
 * jump and stop. EndVideoPlayback turns it into the stats string and percentage and sends the
 * record before NextPanel switches panels.
 */
using TMPro;

using UnityEngine;
using UnityEngine.UI;

using System.Collections.Generic;
using System.IO;
using System.Text;

using RenderHeads.Media.AVProVideo;
using System;

/// <summary>
/// Per-clip viewing record, filled in by videoclipPanel while a clip plays and passed to
/// ServerDataSender.AddStatsData when playback ends. The second-based properties keep private float
/// totals and mirror them into the millisecond int fields, while the count properties are plain
/// aliases for the press fields. A new instance is made on each enable, so counts start at zero.
/// </summary>
[System.Serializable]
public class videoclipPanelStats : DataListObject
{
	public int topicID;             //	The ID of the topic video shown
	public int pcWatched;           //	Percentage of the display animation initially shown before the question loaded that player has watched
	public int lenMs;               //	Length of the display animation video in milliseconds
	public int watchMs;             //	Total time spent watching the display animation for this question in milliseconds
	public int pauseMs;             //	Total time spent with the display animation paused rather than watching it in milliseconds
	public int subtitleMs;          //	Total time subtitles showed before the question appeared during the display animation
	public int scrubPress;          //	Count for the number of times the player pressed the time scrubbing bar
	public int fastFPress;          //	Count for the number of fast forward advances of playback position for the display animation
	public int rewPress;            //	Count for the number of reverse advances of the playback position for the display animation
	public int pausePress;          //	Count for the number of presses of the pause button for the display animation
	public int skipPress;           //	Count for the number of presses of the skip button for the display animation
	public string nudges_quid;      //	NEW (NUDGES only) The unique ID for this question as determined by the NUDGES question query API. This is found by reading quid from the question JSON.

	public string heatMap = string.Empty;       // One character per 1000 ms of video: the average play count of that stretch, 0 = not viewed, capped at 9.

	private float _totalPausedSeconds = 0.0f;
	private float _totalWatchedSeconds = 0.0f;
	private float _totalWatchedWithSubtitlesSeconds = 0.0f;

	public int percentVideoWatched     // Percentage of the display animation initially shown before the question loaded that player has watched
	{
		get { return pcWatched; } set { pcWatched = value; }
	}
	public int videoDurationMilliseconds    // Length of the display animation video in milliseconds
	{
		get { return lenMs; } set { lenMs = value; }
	}
	public float totalPausedSeconds     // Total time spent with the display animation paused rather than watching it in seconds
	{
		get { return _totalPausedSeconds; }
		// Each write recomputes the millisecond field from the running float total, truncating:
		// 12.3456 s gives pauseMs 12345. Update adds Time.deltaTime through these setters each
		// frame, so the float keeps the precision and the int follows it.
		set
		{
			_totalPausedSeconds = value;
			pauseMs = (int)(_totalPausedSeconds * 1000.0f);
		}
	}
	public float totalWatchedSeconds     // Total time spent watching the display animation for this question in seconds
	{
		get { return _totalWatchedSeconds; }
		set
		{
			_totalWatchedSeconds = value;
			watchMs = (int)(_totalWatchedSeconds * 1000.0f);
		}
	}
	public float totalWatchedWithSubtitlesSeconds   // Total time subtitles showed before the question appeared during the display animation
	{
		get { return _totalWatchedWithSubtitlesSeconds; }
		set
		{
			_totalWatchedWithSubtitlesSeconds = value;
			subtitleMs = (int)(_totalWatchedWithSubtitlesSeconds * 1000.0f);
		}
	}
	public int scrubberUseCount   // Count for the number of times the player pressed the time scrubbing bar
	{
		get { return scrubPress; } set { scrubPress = value; }
	}
	public int fastForwardUseCount   // Count for the number of fast forward advances of playback position for the display animation
	{
		get { return fastFPress; } set { fastFPress = value; }
	}
	public int rewindUseCount        // Count for the number of reverse advances of the playback position for the display animation
	{
		get { return rewPress; } set { rewPress = value; }
	}
	public int pauseUseCount      // Count for the number of presses of the pause button for the display animation
	{
		get { return pausePress; } set { pausePress = value; }
	}

	public videoclipPanelStats()
	{

	}
}


public class videoclipPanel : MonoBehaviour {

	public MediaPlayer _mediaPlayer;

	public List<SubtitlesParser.Classes.SubtitleItem> subtitles;

	public GameObject nextPanel;
	public TextMeshProUGUI videoTitle;
	public Image videoPanel;
	public Slider timeSlider;
	public Button playPauseButton;							// Button needs to be set for the displayed button to have the correct icon
	public GameObject playClipButton;						// Button needs to be set for the displayed button to have the correct icon
	public GameObject pauseClipButton;                      // Button needs to be set for the displayed button to have the correct icon
	public Button subtitleButton;
	public GameObject subtitleOnButton;                     // Button needs to be set for the displayed button to have the correct icon
	public GameObject subtitleOffButton;                    // Button needs to be set for the displayed button to have the correct icon
	public TextMeshProUGUI subtitleTextBoxPanel;            // The text shown when the video is playing
	public TextMeshProUGUI subtitleTextBoxNoPanel;          // The text shown when the video is paused (TMP doesn't like hide/clear)
	public Image subtitleUnderlay;                          // The image behind the subtitle text.

	private TextMeshProUGUI subtitleTextBox;                // Text box used, depends on circumstances
	public bool PlayAllClips = false;						// used for xray of offline builds.
	/// <summary>
	/// Topic index used in place of the quiz's current topic, but only in the Windows editor with
	/// PlayAllClips off; a negative value leaves the quiz's choice. Values past the animation count
	/// wrap around.
	/// </summary>
	public int videoOverride = -1;
	public EMOpenCloseMotion CharacterPanel;
	public bool bPaused;
	/// <summary>
	/// Set only by the pause/play button handlers and cleared when playback starts, unlike bPaused,
	/// which also turns true while the time slider is dragged. It picks the play/pause icon and
	/// whether releasing the slider resumes.
	/// </summary>
	public bool bPauseButtonPressed = false;
	/// <summary>
	/// Seconds without a change of UI selection, while not paused, after which Update hides the
	/// control panel and shows the minimized button.
	/// </summary>
	public float panelTime = 3.0f;

	private Animator characterAnimator;
	/// <summary>
	/// Set when PlayCurrentVideo runs before Start has cached the RectTransforms and display
	/// component; Start then repeats the request.
	/// </summary>
	private bool bQueueVideo;
	private bool bStartCalled;
	/// <summary>
	/// Raised once a clip is opened; Update waits until the player reports CanPlay, then starts
	/// playback, sizes the slider and heatmap from the duration, and clears it.
	/// </summary>
	private bool bTriggerPlayback = false;
	/// <summary>
	/// When true, Update returns at once and OnSkipPressed ignores presses; StopVideo and the leave
	/// coroutine set it, PlayCurrentVideo clears it.
	/// </summary>
	private bool finished = false;
	private DisplayUGUI avProTexture;
	private Vector2 initialAspectVideo;
	private RectTransform rectTransformVideo;
	private RectTransform rectTransform;
	private bool bPlaying = true;
	/// <summary>
	/// One play count per 100 ms bucket of the clip, allocated when playback starts; null until
	/// then, which GetHeatMapAsString reports as "0000".
	/// </summary>
	private int[] heatmap = null;
	/// <summary>
	/// Slider position in ms where the stretch not yet added to the heatmap begins; moved forward
	/// by each flush and reset after a resume or jump, so time jumped over is not counted.
	/// </summary>
	private float heatmap_start = 0.0f;

	public SelectableHandler selectableHandler;
	public Selectable panelSelectable;
	public Selectable minimizedSelectable;
	public videoclipPanelStats videoStats;
	public RectTransform parentRect;
	public List<RectTransform> aspectWidths;

	private TopicVideoManagerMP4 tvm;
	private TopicVideoManagerMP4.TopicAnimation video;
	/// <summary>
	/// Set by OverrideVideo before the panel is enabled; while set, PlayCurrentVideo plays its URL
	/// instead of a topic animation and NextPanel opens no following panel.
	/// </summary>
	private QuestionHelp.VideoOverride overrideVideo = null;
	/// <summary>
	/// State of the underlay sizing pass: the next cue to measure and the tallest text height seen
	/// so far.
	/// </summary>
	private int subtitleUnderlayIndex = 0;
	private float subtitleUnderlayMaxHeight = 0.0f;
	private GameObject currentSelectable;
	public EMOpenCloseMotion buttonPanel = null;
	public EMOpenCloseMotion buttonShow = null;
	/// <summary>
	/// Seconds counted toward panelTime; the control handlers reset it to keep the controls on
	/// screen.
	/// </summary>
	private float panelTimeOut = 0.0f;


	/// <summary>
	/// Characters written per heatmap stretch, indexed by the average play count, so the index is
	/// clamped to 0..9.
	/// </summary>
	private string outCharacters = "0123456789";
	/// <summary>
	/// Milliseconds per heatmap bucket.
	/// </summary>
	private float heatmapResolutionDivider = 100;
	/// <summary>
	/// Milliseconds summarized by each heatmap string character; with 100 ms buckets each character
	/// merges 10 buckets.
	/// </summary>
	private float heatMapStringResolution = 1000;

	/// <summary>
	/// Returns min when value is below it, max when above it, otherwise value: Clamp(12, 0, 9)
	/// gives 9.
	/// </summary>
	public static T Clamp<T>(T value, T min, T max) where T : System.IComparable<T>
    {
        if (value.CompareTo(min) < 0)
		{
			return min;
		}
        if (value.CompareTo(max) > 0)
		{
			return max;
		}
        return value;
    }
	/// <summary>
	/// Turns the heatmap into one digit per stretch and reports, through the out parameter, the
	/// share of buckets played at least once. EndVideoPlayback stores both after StopVideo has
	/// flushed the last played stretch.
	/// </summary>
	private string GetHeatMapAsString(out int videoPercentPlayed)
	{
		if (heatmap == null)
		{
			videoPercentPlayed = 0;
			return "0000";
		}

		float playCountFactorPartsInPercent = 0.0f;
		// 1000 / 100 gives 10 buckets per character; the guard keeps a step of at least one bucket
		// if the string resolution is finer than a bucket.
		int mergeCount = (int) (heatMapStringResolution / heatmapResolutionDivider);
		if (mergeCount == 0)
		{
			mergeCount = 1;
		}
		string outStr = string.Empty;

		int heatMapCount = heatmap.Length;

		float values100 = 1f / (float)heatMapCount;

		// The last stretch may be short: on running past the end, mergeCount shrinks to the
		// buckets actually read and i jumps to the end, so this character is the last. For 95
		// buckets the string has 10 characters, the last averaging 5 buckets.
		for (int i = 0; i < heatMapCount; i+=mergeCount)
		{
			int sum = 0;
			for (int j = 0; j < mergeCount; j++)
			{
				int idx = (i + j);
				if (idx >= heatMapCount)
				{
					mergeCount = j;
					i = heatMapCount;
					break;
				}

				int playCountData = heatmap[i + j];
                if (playCountData > 0)
				{
					playCountFactorPartsInPercent += values100;
				}
				sum += playCountData;
			}
			// Average rounded with a 0.3 bias: 7 of 10 buckets played once give 0.7 + 0.3 = 1.0,
			// digit 1, while 6 of 10 give 0.9, digit 0.
			int heatMapNum = (int) (((float)sum / ((float)mergeCount)) + 0.3f);

			heatMapNum = Clamp(heatMapNum, 0, outCharacters.Length - 1);

			outStr += outCharacters[heatMapNum];

		}

		// Each played bucket added 1/length, so 38 played buckets of 95 give 0.4, and 0.4 * 100 +
		// 0.5 truncates to 40. The clamp absorbs float drift past 100.
		videoPercentPlayed = ((int) (playCountFactorPartsInPercent * 100f + 0.5f));
		if (videoPercentPlayed > 100)
		{
			videoPercentPlayed = 100;
		}
		if (videoPercentPlayed < 0)  // should never happen
		{
			videoPercentPlayed = 0;
		}
        return outStr;
	}

	/// <summary>
	/// Sizes the video rectangle from its starting size, scaled by how the screen ratio compares
	/// with 16:9, and eases toward it with Lerp using deltaTime as t; Unity clamps t to 0..1, so
	/// Start's call with 1 sets the size outright. The aspectWidths rectangles take the same width,
	/// with height limited to parentRect.
	/// </summary>
	private void Aspect(float deltaTime)
	{
		Vector2 size = initialAspectVideo;

		// Equals (16/9) × width/height: 1.0 on a 1920×1080 screen, 0.75 on 1024×768 (1.778 × 0.75
		// ≈ 1.333 × 0.5625).
		float aspect = (16.0f / 9.0f) / ((float)Screen.height / (float)Screen.width);   //	which ratio is shorter, screen or video
		UV.CourseData courseData = GeneralData.Instance.courseDataLoader.courseData;

		Rect rect = rectTransform.rect;
		if (courseData)
		{
			// Course data bounds the factor: below videoAspectMin it rises to that minimum, above
			// videoAspectMax it resets to 1.0, the unscaled size.
			if (aspect < courseData.videoAspectMin)     // if screen is logner than min
			{
				aspect = courseData.videoAspectMin;
			}
			else if (aspect > courseData.videoAspectMax)
			{
				aspect = 1.0f;
			}
		}

		size.x *= aspect;
		size.y *= aspect;

		// A factor under 1 shrinks the video, so it is held at least as large as this panel in
		// both directions; a factor of 1 or more caps width at panel width × factor and raises
		// height to at least panel height × factor.
		if (aspect < 1.0f)
		{
			if (size.x < rect.width)
			{
				size.x = rect.width;
			}
			if (size.y < rect.height)
			{
				size.y = rect.height;
			}
		}
		else
		{
			if (size.x > (rect.width * aspect))
			{
				size.x = rect.width * aspect;
			}
			if (size.y < (rect.height * aspect))
			{
				size.y = rect.height * aspect;
			}
		}

		rectTransformVideo.sizeDelta = Vector2.Lerp(rectTransformVideo.sizeDelta, size, deltaTime);

		if (parentRect != null)
		{
			foreach (var w in aspectWidths)
			{
				Vector2 size2 = w.sizeDelta;
				size2.x = size.x;
				if (size.y < parentRect.sizeDelta.y)
				{
					size2.y = size.y;
				}
				else
				{
					size2.y = parentRect.sizeDelta.y;
				}
				w.sizeDelta = Vector2.Lerp(w.sizeDelta, size2, deltaTime);
			}
		}
	}

	/// <summary>
	/// On first activation OnEnable runs before Start, so a clip requested there is queued and
	/// replayed here once the RectTransforms and display component are cached.
	/// </summary>
	void Start () {
		rectTransformVideo = _mediaPlayer.GetComponent<RectTransform>();
		initialAspectVideo = rectTransformVideo.sizeDelta;
		rectTransform = GetComponent<RectTransform>();
		Aspect(1);
		subtitleTextBoxPanel.text = string.Empty;
		subtitleTextBoxNoPanel.text = string.Empty;
		avProTexture = GetComponentInChildren<DisplayUGUI>();
		bStartCalled = true;
		bPaused = false;
		if (bQueueVideo)
		{
			PlayCurrentVideo();
		}
	}
	
	/// <summary>
	/// Shows one of the two icon objects and points the button's targetGraphic at it so its color
	/// transitions act on the visible icon. Since only SetupPlayPauseButton calls this,
	/// playClipButton is active exactly when the pause button has not been pressed.
	/// </summary>
	private void SetPlayButtonOn(bool bOn)
	{
		playClipButton.SetActive(bOn);
		pauseClipButton.SetActive(!bOn);
		if (bOn)
		{
			playPauseButton.targetGraphic = playClipButton.GetComponent<Image>();
		}
		else
		{
			playPauseButton.targetGraphic = pauseClipButton.GetComponent<Image>();
		}
	}

	private void SetupPlayPauseButton()
	{
		if (bPauseButtonPressed)
		{
			SetPlayButtonOn(false);
		}
		else
		{
			SetPlayButtonOn(true);
		}
	}

	/// <summary>
	/// Enables the underlay image together with the on icon, so the backdrop is hidden whenever
	/// subtitles are switched off.
	/// </summary>
	private void SetSubtitlesButtonOn(bool bOn)
	{
		if (subtitleUnderlay)
		{
			subtitleUnderlay.enabled = bOn;
		}
		subtitleOnButton.SetActive(bOn);
		subtitleOffButton.SetActive(!bOn);
		if (bOn)
		{
			subtitleButton.targetGraphic = subtitleOnButton.GetComponent<Image>();
		}
		else
		{
			subtitleButton.targetGraphic = subtitleOffButton.GetComponent<Image>();
		}
	}

	private void HideSubtitlesButtons()
	{
		subtitleOnButton.SetActive(false);
		subtitleOffButton.SetActive(false);
	}

	/// <summary>
	/// Without a subtitle list neither toggle icon shows; otherwise the icon follows
	/// GeneralData.ShowSubtitles. Also rerun when a remote subtitle file finishes loading.
	/// </summary>
	private void SetupSubtitleButtons()
	{
		if (subtitles == null)
		{
			HideSubtitlesButtons();
            return;
		}
        
        if (GeneralData.ShowSubtitles)
		{
			SetSubtitlesButtonOn(true);
		}
		else
        {
			SetSubtitlesButtonOn(false);
		}

	}

	/// <summary>
	/// Any control press restarts the hide countdown. The pause flag, not bPaused, decides the
	/// direction, so a slider drag does not flip it.
	/// </summary>
	public void PlayButtonToggle()
	{
        panelTimeOut = 0.0f;
        if (!bPauseButtonPressed)
		{
			PauseClipPressed();
		}
		else
		{
			PlayClipPressed();
		}
	}

	public void PlayClipPressed()
	{
		bPauseButtonPressed = false;
		ResumePlayback();
		SetupPlayPauseButton();
	}

	public void PauseClipPressed()
	{
		bPauseButtonPressed = true;
		PausePlayback();
		SetupPlayPauseButton();		
		videoStats.pauseUseCount++;
	}

	/// <summary>
	/// Flips the saved preference, then redraws the toggle from GeneralData.ShowSubtitles.
	/// </summary>
	public void SubtitlePressed()
	{
        panelTimeOut = 0.0f;
		GeneralData.savedData.showSubtitles = !GeneralData.savedData.showSubtitles;
		SetupSubtitleButtons();
	}

    public void OverrideVideo(QuestionHelp.VideoOverride overrideVideo)
    {
        this.overrideVideo = overrideVideo;
    }
	/// <summary>
	/// Opens the current topic's clip, or the override clip, and loads its subtitles; playback
	/// starts later in Update through bTriggerPlayback. A case that leaves nothing to play calls
	/// GotoNextPanel, which sends the stats and moves on.
	/// </summary>
	private void PlayCurrentVideo()
	{

		if (tvm == null)
		{
			tvm = TopicVideoManagerMP4.Instance;
		}

		if (true != bStartCalled)
		{
			bQueueVideo = true;
			return;
		}


		if (CharacterPanel != null)
		{
			CharacterPanel.Open(true);
		}

		timeSlider.value = 0;
		finished = false;
		bPlaying = true;

		// Override path: opens the URL with autoplay and may fetch subtitles over HTTP, in which
		// case LoadSubtitlesFromFile returns before they arrive and its callback sets them and the
		// buttons later.
		if (overrideVideo != null)
		{
			videoStats.nudges_quid = overrideVideo.guid;
            _mediaPlayer.m_VideoPath = overrideVideo.video_url;
            if (_mediaPlayer.m_VideoPath == null)
			{
				GotoNextPanel();
				return;
			}

			if (true != _mediaPlayer.OpenVideoFromFile(MediaPlayer.FileLocation.AbsolutePathOrURL, _mediaPlayer.m_VideoPath, true))
			{
                Debug.LogError("_mediaPlayer.OpenVideoFromFile returned false so skipping video");
                GotoNextPanel();
                return;
            }

			if (videoTitle != null)
			{
				videoTitle.text = overrideVideo.title;
				videoTitle.color = Color.white;
			}

			if (videoPanel)
			{
				videoPanel.color = Color.black;
			}

			string localFile = overrideVideo.subtitles_url;


			subtitles = LoadSubtitlesFromFile(localFile);

			RemoveFunnyCharactersFromSubtitles();




			SetupSubtitleButtons();

			bTriggerPlayback = true;
			bPaused = false;
			return;
		}

		int topicIndex = QuizQuestionsData.GetTopicIndex();

		if (Application.platform == RuntimePlatform.WindowsEditor
			&& videoOverride >= 0
			&& PlayAllClips == false)
		{
			//	debugging a single video
			topicIndex = videoOverride;
			// Wraps an out-of-range index: videoOverride 12 with 10 animations plays index 2.
			if (topicIndex >= tvm.topicAnimationsData.topicAnimations.Length)
			{
				topicIndex = topicIndex % tvm.topicAnimationsData.topicAnimations.Length;
			}
		}



		if (0 == tvm.topicAnimationsData.topicAnimations.Length)
		{
			GotoNextPanel();
			return;
		}

		videoStats.topicID = (int)QuizQuestionsData.GetTopicID(topicIndex);

		// Soak testing takes topics from the manager instead of the quiz, and Update replays on
		// each finish.
		if (GeneralData.bVideoSoakTest)
		{
			video = tvm.DEBUG_GetNextTopic();
		}
		else
		{
			video = tvm.topicAnimationsData.topicAnimations[topicIndex];
		}

		// Builds that are not sales versions skip topics that have no local media.
		if (GeneralData.SalesVersion == false && video.HasLocalMedia() == false)
		{
            GotoNextPanel();
            return;
        }
		if (videoTitle != null)
		{
			videoTitle.text = QuizQuestionsData.GetCurrentTopicHeading(topicIndex);
			videoTitle.color = GeneralData.Instance.courseDataLoader.courseData.videoTitleColor;
		}

		if (videoPanel)
		{
			videoPanel.color = GeneralData.Instance.courseDataLoader.courseData.videoPanelColor;
		}

		if (video != null)
		{
			if (avProTexture)
			{
				avProTexture.enabled = true;
			}
			// Only a fully downloaded clip is opened, from local path index 0 and without
			// autoplay; Update starts it once the player can play.
			if (video.videoDownloadState != TopicVideoManagerMP4.DownloadState.Downloaded)
			{
				GotoNextPanel();
				return;
			}
			_mediaPlayer.m_VideoPath = video.LocalFullPath(0);
			_mediaPlayer.OpenVideoFromFile(MediaPlayer.FileLocation.AbsolutePathOrURL, _mediaPlayer.m_VideoPath, false);


			bTriggerPlayback = true;
			bPaused = false;
		}

		try
		{
			string localFile = video.LocalFullPathSubtitles(0);

			subtitles = null;
			// Subtitles load only when their download completed; otherwise the list stays null and
			// the toggle icons are hidden. Exceptions here are logged so the clip still plays.
			if (video.subtitleDownloadState == TopicVideoManagerMP4.DownloadState.Downloaded)
			{
				subtitles = LoadSubtitlesFromFile(localFile);
			}

			if (subtitles != null)
			{
				if (subtitleUnderlay)
				{
					subtitleUnderlay.color = GeneralData.Instance.courseDataLoader.courseData.videoSubtitleUnderlay;
				}

            // Restarts the underlay sizing pass for the new cue list.
            subtitleUnderlayIndex = 0;
            subtitleUnderlayMaxHeight = 0.0f;

				RemoveFunnyCharactersFromSubtitles();

			}

		}
		catch (System.Exception ex)
		{
			Debug.LogException(ex);
		}

		SetupSubtitleButtons();
	}

	/// <summary>
	/// Sizes the underlay one cue per frame: while the no-panel text box is active, it writes the
	/// next cue's first line into it, forces TMP to rebuild the mesh so the height is current, and
	/// grows the underlay to the tallest height plus 40. The text stays transparent during the pass
	/// and turns white once every cue is measured, then showing the subtitle Update copied in.
	/// </summary>
	private void SubtitleUnderlay()
	{
		if (subtitleUnderlay && subtitles != null && subtitleTextBoxNoPanel.isActiveAndEnabled)
		{
            if (subtitleUnderlayIndex < subtitles.Count)
            {
                subtitleTextBoxNoPanel.text = subtitles[subtitleUnderlayIndex].Lines[0];
                subtitleTextBoxNoPanel.ForceMeshUpdate();

                // GetComponentInChildren checks the object itself first, so this reads the text
                // box's own RectTransform.
                if (subtitleTextBoxNoPanel.GetComponentInChildren<RectTransform>(true).rect.height > subtitleUnderlayMaxHeight)
                {
                    subtitleUnderlayMaxHeight = subtitleTextBoxNoPanel.GetComponentInChildren<RectTransform>(true).rect.height;
                    var underlayRect = subtitleUnderlay.GetComponentInChildren<RectTransform>(true);
                    var underlaySize = underlayRect.sizeDelta;
                    underlaySize.y = subtitleUnderlayMaxHeight + 40;
                    underlayRect.sizeDelta = underlaySize;
                }
                subtitleTextBoxNoPanel.color = Color.clear;

                subtitleUnderlayIndex++;
            }
            else
            {
                subtitleTextBoxNoPanel.color = Color.white;
            }
        }

	}

	/// <summary>
	/// Each line is composed with compatibility mapping (NFKC) and then decomposed (NFKD), so it
	/// ends in compatibility-decomposed form: ligatures and full-width forms become plain
	/// characters and accented letters become a base letter plus combining mark.
	/// </summary>
	public void RemoveFunnyCharactersFromSubtitles()
	{
		if (subtitles != null)
		{
			foreach (var sub in subtitles)
			{
				for (int i = 0; i < sub.Lines.Count; i++)
				{
					sub.Lines[i] = sub.Lines[i].Normalize(NormalizationForm.FormKC);
					sub.Lines[i] = sub.Lines[i].Normalize(NormalizationForm.FormKD);
				}
			}
		}
	}

	public List<SubtitlesParser.Classes.SubtitleItem> LoadSubtitlesFromFile(string filenameAndPath)
	{
		SubtitlesParser.Classes.Parsers.SubParser parser = new SubtitlesParser.Classes.Parsers.SubParser();
		Debug.Log("Getting subtitles " + filenameAndPath);

		if (filenameAndPath.Contains("://") && !filenameAndPath.Contains("file://"))
		{
			string subtitleText = string.Empty;
			// The field is cleared before sending, so this branch returns null unless the callback
			// has already run; the callback assigns the parsed list to the field itself.
			subtitles = null;
			BestHTTP.HTTPRequest request = new BestHTTP.HTTPRequest(new System.Uri(filenameAndPath), (BestHTTP.HTTPRequest req, BestHTTP.HTTPResponse response) =>
			{
				try
				{
					if (response == null)
					{
						Debug.LogError("1 Error loading json data' request.Response == null from " + filenameAndPath);
					}

					if (GeneralData.IsStatusAnError(response.StatusCode))
					{
						Debug.LogError("1 Error loading json data'" + response.StatusCode + "' from " + filenameAndPath);
					}
					else
					{

						// Replaces each byte 0x92 with the ASCII apostrophe (39) before the body
						// is decoded as text.
						for (int i = 0; i < response.Data.Length; i++)
						{
							if (response.Data[i] == 0x92)
							{
								response.Data[i] = 39;
							}
						}
						subtitleText = response.DataAsText;
		
						if (subtitleText != string.Empty)
						{
							subtitles = ParseSubtitlesString(subtitleText, parser);
						}
					}
					// Normalized here because the caller's normalization ran before these cues
					// arrived.
					RemoveFunnyCharactersFromSubtitles();
				}
				catch (System.Exception Ex)
				{
					Debug.LogError("Failed to decode subtitles " + Ex.Message);
					subtitles = null;
				}

				// Redrawn after success or failure; a failure, including a missing response, is
				// caught above and leaves subtitles null, which hides the toggle.
				SetupSubtitleButtons();
			});
			request.Send();
			return subtitles;
		}
		else
		{
			//	try load as unencrypted
			//	else try as encrypted
			try
			{
				subtitles = null;
				if (File.Exists(filenameAndPath))
				{
					using (var subFile = File.OpenRead(filenameAndPath))
					{
						subtitles = parser.ParseStream(subFile);
					}
					return subtitles;
				}


				//	try encrypted
				string encryptedSubtitles = GameDataJSON_Data.ReadJSONStringFromFile(filenameAndPath + ".enc");
				string decryptedSubtitles = CryptoString.Decrypt(encryptedSubtitles);

				// A null decryption result parses as an empty stream.
				using (var subFile = new MemoryStream(Encoding.UTF8.GetBytes(decryptedSubtitles ?? string.Empty)))
				{
					subtitles = parser.ParseStream(subFile);
				}
				return subtitles;
			}
			catch (System.Exception exception)
			{
				Debug.LogError(exception.Message);
				Debug.LogError(filenameAndPath);

				return null;
			}
		}
	}

	/// <summary>
	/// The writer encodes as UTF-8; after Flush the stream is rewound to 0 so the parser reads from
	/// the start, and parsing completes before the using blocks dispose the streams.
	/// </summary>
	public List<SubtitlesParser.Classes.SubtitleItem> ParseSubtitlesString(string subtitles, SubtitlesParser.Classes.Parsers.SubParser parser)
	{
		using (var subFile = new MemoryStream())
		{
			using (var writer = new StreamWriter(subFile))
			{

				writer.Write(subtitles);
				writer.Flush();
				subFile.Position = 0;

				return parser.ParseStream(subFile);
			}
		}

	}

	public void OnSkipPressed()
	{
		// A press while the panel is already leaving is neither counted nor sent again.
		if (finished)
			return;

		videoStats.skipPress++;

		StartCoroutine(GotoNextPanelCoRoutine());
	}


	/// <summary>
	/// StopVideo must run first: it flushes the last played stretch into the heatmap before the
	/// string and percentage are built into the stats, which are then sent.
	/// </summary>
	public void EndVideoPlayback()
	{
		StopVideo();

		// The out argument writes the percentage straight into the pcWatched field.
		videoStats.heatMap = GetHeatMapAsString(out videoStats.pcWatched);

		if (_mediaPlayer)
		{
			_mediaPlayer.CloseVideo();
		}

		ServerDataSender.AddStatsData(videoStats);
	}

	/// <summary>
	/// Leaves at once, used when there is nothing to play; the coroutine below is the delayed exit
	/// after a skip or a finished clip.
	/// </summary>
	public void GotoNextPanel()
	{
		EndVideoPlayback();

		NextPanel();
	}

	private System.Collections.IEnumerator GotoNextPanelCoRoutine()
	{
		// Set first so Update stops and further skips are ignored during the half-second wait
		// while CharacterPanel closes.
		finished = true;

		EndVideoPlayback();

		if (_mediaPlayer)
		{
			_mediaPlayer.Stop();
			_mediaPlayer.CloseVideo();
		}

		Screen.sleepTimeout = SleepTimeout.SystemSetting;

		CharacterPanel.Close(false);

		yield return new WaitForSeconds(.5f);

		NextPanel();
	}

	/// <summary>
	/// With an override clip, clears it so the next enable plays a topic again and opens no panel;
	/// otherwise activates the chosen next panel. Deactivating this object stops Update.
	/// </summary>
	private void NextPanel()
	{

		if (overrideVideo != null)
        {
			//	don't progress any panels
			overrideVideo = null; 
        }
		else
        {
			nextPanel.SetActive(true);
		}

		gameObject.SetActive(false);
	}

	/// <summary>
	/// Clearing bPlaying and setting finished halts Update's playback handling; the flush records
	/// play up to the slider position.
	/// </summary>
	private void StopVideo()
	{
		bPlaying = false;
		finished = true;

		if (_mediaPlayer != null)
		{
			_mediaPlayer.Stop();
		}

		Screen.sleepTimeout = SleepTimeout.SystemSetting;
		UpdateHeatMapFromCurrentTime();
	}

	public void SetNextPanel(GameObject nextPanel)
	{
		this.nextPanel = nextPanel;
	}

	/// <summary>
	/// Each activation resets the controls, picks the round intro to follow unless an override clip
	/// is set, starts a fresh stats record and requests playback. Round one's intro is skipped when
	/// quiz settings say noRoundOne or there are no round-one questions; only the second case also
	/// sets GeneralData.Round to 1.
	/// </summary>
	private void OnEnable()
	{
		ButtonShowPanel();
		if (overrideVideo == null)
		{
            if (GameDataJSON_Data.data.quiz.extraSettings != null && GameDataJSON_Data.data.quiz.extraSettings.noRoundOne)
			{
				nextPanel = Continue_Welcome.instance.roundIntros[1];
			}
			else if (QuizQuestionsData.NoRoundOneQuestions())
			{
				nextPanel = Continue_Welcome.instance.roundIntros[1];
				GeneralData.Round = 1;
			}
			else
			{
				nextPanel = Continue_Welcome.instance.roundIntros[0];
			}
		}


		// Cleared before PlayCurrentVideo so an early exit leaves no pending start from an earlier
		// clip.
		bTriggerPlayback = false;
		videoStats = new videoclipPanelStats();
		PlayCurrentVideo();
		SetupPlayPauseButton();
		SetupSubtitleButtons();
		selectableHandler.SetSelectable(panelSelectable);
	}

	/// <summary>
	/// Adds one play to each bucket from heatmap_start up to the slider position, then moves
	/// heatmap_start to the end bucket's start. From 1250 ms to 3480 ms, buckets 12 to 33 rise and
	/// heatmap_start becomes 3400, so bucket 34 is counted by the next flush. A slider behind
	/// heatmap_start adds nothing.
	/// </summary>
	private void UpdateHeatMapFromCurrentTime()
	{
		if (heatmap == null)
		{
			return;
		}

		float currentTimePos = timeSlider.value;

		Debug.Log("Heatmap from " + heatmap_start + " to " + currentTimePos);

		int heatMapStart_Index = (int) (heatmap_start / heatmapResolutionDivider);
		int heatMapEnd_Index = (int) (currentTimePos   / heatmapResolutionDivider);
		if (heatMapStart_Index < 0)
		{
			Debug.LogError("heatmap_start < 0 " + heatmap_start);
			heatMapStart_Index = 0;
		}

		if (heatMapEnd_Index >= heatmap.Length)
		{
			if (heatMapEnd_Index > heatmap.Length)
			{
				Debug.LogError("heatMapEnd_Index (" + heatMapEnd_Index + " >=  heatmap.Length :" + heatmap.Length);
			}
			heatMapEnd_Index = heatmap.Length - 1;
		}

		// mark all heatmap != 0 where the animation has played
		for (int i = heatMapStart_Index; i < heatMapEnd_Index; i++)
		{
			heatmap[i]++;
		}

		heatmap_start = ((float) heatMapEnd_Index) * heatmapResolutionDivider;
	}

	/// <summary>
	/// Per frame: eases the video size, runs the control-panel hide countdown, adds watch, pause
	/// and subtitle time while the player can play, and, while playing and not seeking, starts a
	/// pending clip, detects its end, moves the slider and shows the current subtitle.
	/// </summary>
	private void Update() {

		if (finished)
        {
			return;

		}
		Aspect(Time.deltaTime * 2f);

		// Read before the countdown advances, so the hide step below fires in the frame the count
		// reaches panelTime; after that nothing counts until a handler or ButtonShowPanel resets
		// it.
		bool noCountdown = (panelTimeOut >= panelTime);
		if (!noCountdown)
		{
			if (!bPaused)
			{
				// A change of selected object restarts the countdown and activates the newly
				// selected object.
				if (selectableHandler.GetSelectable() != currentSelectable)
				{
					panelTimeOut = 0.0f;
					currentSelectable = selectableHandler.GetSelectable();
					if (currentSelectable != null)
					{
						currentSelectable.SetActive(true);
					}
				}
				else
				{
					panelTimeOut += Time.deltaTime;
				}
			}
			else
			{
				panelTimeOut = 0.0f;
			}
		}

		if (!noCountdown)
		if (panelTimeOut >= panelTime)
		{
			selectableHandler.SetSelectable(minimizedSelectable);
			buttonPanel.Close(true);
			buttonShow.Open(true);
		}

		// Time accrues only once the player can play: paused frames go to paused time, others to
		// watched time, plus subtitled time when subtitles are on.
		if (_mediaPlayer.Control.CanPlay())
		{
			if (bPaused)
			{
				videoStats.totalPausedSeconds += Time.deltaTime;
			}
			else
			{
				videoStats.totalWatchedSeconds += Time.deltaTime;

				if (GeneralData.ShowSubtitles)
				{
					videoStats.totalWatchedWithSubtitlesSeconds += Time.deltaTime;
				}
			}
		}

		if (bPlaying && (_mediaPlayer.Control.IsSeeking() == false))
		{
			if (bTriggerPlayback)
			{
				if (_mediaPlayer && _mediaPlayer.Control.CanPlay())
				{
					_mediaPlayer.Play();


					Screen.sleepTimeout = SleepTimeout.NeverSleep;
					timeSlider.value = 0.0f;
					timeSlider.maxValue = _mediaPlayer.Info.GetDurationMs();
					videoStats.videoDurationMilliseconds = (int) timeSlider.maxValue;
					bTriggerPlayback = false;
					bPauseButtonPressed = false;
					SetupPlayPauseButton();
				}
                // Sized from the slider maximum, so the array allocated in the frame playback
                // starts matches the new duration: 95,400 ms gives 954 buckets. While CanPlay is
                // still false, this reallocates each frame from the previous maximum.
                heatmap = new int[ (int) (timeSlider.maxValue / heatmapResolutionDivider) ];
                heatmap_start = 0;
			}
			else
			{
				bool isFin = false;
				if (_mediaPlayer)
				{
					isFin = (_mediaPlayer.Control != null && _mediaPlayer.Control.IsFinished());
				}

				if (isFin)
				{
					// Soak test: StopVideo then PlayCurrentVideo restarts with the next topic,
					// since PlayCurrentVideo clears finished and raises bTriggerPlayback again.
					if (GeneralData.bVideoSoakTest)
					{
						bTriggerPlayback = false;
						StopVideo();
						PlayCurrentVideo();
					}
					else
					{
						StartCoroutine(GotoNextPanelCoRoutine());
					}
				}
				else if (bPaused || bPauseButtonPressed)
				{
					// The screen may sleep while paused and is kept awake while playing.
					Screen.sleepTimeout = SleepTimeout.SystemSetting;
				}
				else
				{
					if (!bPaused && !bPauseButtonPressed)
					{
						Screen.sleepTimeout = SleepTimeout.NeverSleep;
					}

				}
			}
			if (_mediaPlayer && (_mediaPlayer.Control != null))
			{
				// Fills in the duration if it was not known when playback started.
				if (0 == timeSlider.maxValue)
				{
					timeSlider.maxValue = _mediaPlayer.Info.GetDurationMs();
				}

				if (!finished && !_mediaPlayer.Control.IsFinished())
				{
					timeSlider.value = _mediaPlayer.Control.GetCurrentTimeMs();
				}
			}
			if (GeneralData.ShowSubtitles)
			{
				string subtitle = null;
				if (_mediaPlayer)
				{
					subtitle = GetSubtitleFromTime((int)(_mediaPlayer.Control.GetCurrentTimeMs()));
				}
				if (null == subtitle)
				{
					subtitleTextBoxPanel.text = string.Empty;
				}
				else
				{
					subtitleTextBoxPanel.text = subtitle;
				}
			}
			else
			{
				subtitleTextBoxPanel.text = string.Empty;
			}

			// The no-panel box mirrors the shown subtitle; SubtitleUnderlay may overwrite it with
			// a cue being measured.
			subtitleTextBoxNoPanel.text = subtitleTextBoxPanel.text;

			SubtitleUnderlay();
		}
	}

	/// <summary>
	/// Slider values are milliseconds, matching GetCurrentTimeMs, so they go straight to the
	/// player.
	/// </summary>
	public void Seek()
	{
		if (_mediaPlayer)
		{
			_mediaPlayer.Control.Seek (timeSlider.value);
		}
	}


	public void ScrollbarValueChanged()
	{
		if (_mediaPlayer)
		{
			float curTimeMs = _mediaPlayer.Control.GetCurrentTimeMs();

			// Seeks only while paused, so the slider moves Update makes during playback are not
			// fed back to the player.
			if (timeSlider.value != curTimeMs && bPaused)
			{
				Seek();
			}
		}
	}

	/// <summary>
	/// Flushes the heatmap up to the pause point before time stops advancing.
	/// </summary>
	private void PausePlayback()
	{
		bPaused = true;
		_mediaPlayer.Pause();
		UpdateHeatMapFromCurrentTime();
	}

	/// <summary>
	/// Restarts heatmap counting where the slider now stands, so time jumped over while paused is
	/// not counted.
	/// </summary>
	private void ResumePlayback()
	{
		bPaused = false;
		_mediaPlayer.Play();

		heatmap_start = timeSlider.value;
	}

	/// <summary>
	/// Scrubbing pauses, which flushes the heatmap, and counts one scrub per press.
	/// </summary>
	public void OnPointerDownEvent()
	{
		videoStats.scrubberUseCount++;
		PausePlayback();
		ScrollbarValueChanged();
	}

	/// <summary>
	/// On release the player seeks to the slider, then resumes only if the pause button had not
	/// been pressed.
	/// </summary>
	public void OnPointerUpEvent()
	{
		if (bPaused)
		{
			Seek();
		}
		if (playClipButton.activeSelf)
		{
			ResumePlayback();
		}
	}

	public void OnClickRewind()
	{
        panelTimeOut = 0.0f;
        videoStats.rewindUseCount++;
		AdvanceBy(-0.125f);
	}

	public void OnClickForward()
	{
        panelTimeOut = 0.0f;
        videoStats.fastForwardUseCount++;
		AdvanceBy( 0.125f);
	}

	/// <summary>
	/// Jumps by a fraction of the duration: with 80,000 ms, +0.125 moves from 30,000 to 40,000, and
	/// -0.125 from 5,000 gives -5,000, clamped to 0. Reaching the end while playing starts the exit
	/// coroutine and holds the slider at the maximum.
	/// </summary>
	private void AdvanceBy(float fAdvanceAmount)
	{
		float currentPoint = timeSlider.value;
		if (_mediaPlayer)
		{
			currentPoint += fAdvanceAmount * timeSlider.maxValue;
			if (currentPoint >= timeSlider.maxValue)
			{
				if (_mediaPlayer.Control.IsPlaying())
				{
					StartCoroutine(GotoNextPanelCoRoutine());
				}
				currentPoint = timeSlider.maxValue;
			}
		}
		if (currentPoint < 0)
		{
			currentPoint = 0;
		}

		// Flushes the played stretch before the slider moves, then counting restarts from the new
		// position, so the jumped span is not counted.
		UpdateHeatMapFromCurrentTime();

		timeSlider.value = currentPoint;
		Debug.Log("currentPoint = " + currentPoint);
		Seek();


		heatmap_start = timeSlider.value;
	}

	/// <summary>
	/// Returns the first cue whose StartTime is before the time and whose EndTime is not, with
	/// lines joined by single spaces: for a cue from 1000 to 3000 ms, 1000 misses and 3000 matches,
	/// and lines "A" and "B" give "A B". Null when there is no list or no match.
	/// </summary>
	private string GetSubtitleFromTime(int timeInMS)
	{
		if (null == subtitles)
		{
			return null;
		}

		var cue = subtitles.Find(x => x.StartTime < timeInMS && !(x.EndTime < timeInMS));



		if (cue != null)
		{
			string str = null;
			bool firstTime = true;
			foreach (var line in cue.Lines)
			{
				if (!firstTime)
				{
					str += " ";
				}
				else
				{
					firstTime = false;
				}
                str += line;
			}
			return str;
		}
		return null;
	}

	/// <summary>
	/// Brings the controls back: selects the panel, opens the button panel, hides the show button
	/// and restarts the hide countdown.
	/// </summary>
	public void ButtonShowPanel()
	{
        selectableHandler.SetSelectable(panelSelectable);
		buttonPanel.Open(true);
		buttonShow.Close(true);
		panelTimeOut = 0.0f;
	}
}
