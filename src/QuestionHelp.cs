using Paroxe.PdfRenderer;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Help with this material
/// </summary>
public class QuestionHelp : MonoBehaviour
{
	/// <summary>
	/// Class for attaching PDF to methods
	/// </summary>
	public class PDFOverride
	{
		/// <summary>
		/// Url
		/// </summary>
		public string pdf_url;
		/// <summary>
		/// Button title
		/// </summary>
		public string title;
	}

	/// <summary>
	/// Class for attaching Video to methods
	/// </summary>
	public class VideoOverride
	{
		/// <summary>
		/// Url
		/// </summary>
		public string video_url;
		/// <summary>
		/// Subtitle Url
		/// </summary>
		public string subtitles_url;
		/// <summary>
		/// Button title
		/// </summary>
		public string title;

		/// <summary>
		/// Mainly used for color
		/// </summary>
		public string guid;
	}

	/// <summary>
	/// Singleton variable for QuestionHelp class
	/// </summary>
	public static QuestionHelp instance;

	/// <summary>
	/// Scollabel list rect
	/// </summary>
	public ScrollRect scrollRect;

	/// <summary>
	/// Bar to define a course
	/// </summary>
	public QuestionHelper groupBar;

	/// <summary>
	/// Bar to define a topic
	/// </summary>
	public QuestionHelper topicBar;

	/// <summary>
	/// Bar to define the space between topics and courses
	/// </summary>
	public QuestionHelper spacerBar;

	/// <summary>
	/// List container object for controlling the visible
	/// </summary>
	public GameObject listView;

	/// <summary>
	/// Zoom in object, not used presently
	/// </summary>
	public GameObject zoomIn;

	/// <summary>
	/// Zoom out object, not used presently
	/// </summary>
	public GameObject zoomOut;

	/// <summary>
	/// Image object for when the collapse all button is pressed
	/// </summary>
	public Image collapseAllImage;

	/// <summary>
	/// Text object for when the collapse all button is pressed
	/// </summary>
	public GameObject collapseAllText;

	/// <summary>
	/// Image object for when the expand all button is pressed
	/// </summary>
	public Image expandAllImage;

	/// <summary>
	/// Text object for when the expand all button is pressed
	/// </summary>
	public GameObject expandAllText;

	/// <summary>
	/// Image object for when the show bookmarks button is pressed
	/// </summary>
	public Image showBookmarksImage;

	/// <summary>
	/// Text object for when the show bookmarks button is pressed
	/// </summary>
	public GameObject showBookmarksText;

	/// <summary>
	/// Image object for when the show all button is pressed
	/// </summary>
	public Image showAllImage;

	/// <summary>
	/// Text object for when the show all button is pressed
	/// </summary>
	public GameObject showAllText;

	/// <summary>
	/// List of courses
	/// </summary>
	public List<QuestionHelper> courses = new List<QuestionHelper>();

	/// <summary>
	/// Current status of collapse all
	/// </summary>
	private bool collapseAll = false;

	/// <summary>
	/// Current status of show all
	/// </summary>
	private bool showAll = true;

	/// <summary>
	/// Temporary list of game objects
	/// </summary>
	private List<Transform> list = new List<Transform>();

	/// <summary>
	/// Used to change bookmarked element colour
	/// </summary>
	private const string yellowStart = "<color=yellow>";

	/// <summary>
	/// Used to change bookmarked element colour
	/// </summary>
	private const string yellowEnd = "</color>";

	/// <summary>
	/// Used to set singleton 
	/// </summary>
	private void Awake()
    {
		// The last instance to wake becomes the shared instance. The zoom objects are always
		// hidden at start.
		instance = this;
		if(zoomIn)
		{
			zoomIn.SetActive(false);
		}
		if(zoomOut)
		{
			zoomOut.SetActive(false);
		}
	}

	/// <summary>
	/// Clears the virutal list of objects to go into the list
	/// </summary>
	private void ClearOldElementList()
	{
		// Includes inactive children, so collapsed or filtered rows are removed too. Destroy takes
		// effect at the end of the frame, so the old rows still exist for the rest of this call.
		QuestionHelper [] elements = scrollRect.gameObject.GetComponentsInChildren<QuestionHelper>(true);
		for (int i = 0; i < elements.Length; ++i)
		{
			if (elements[i].gameObject == scrollRect.gameObject)
			{
				continue;
			}

			Destroy(elements[i].gameObject);
		}
	}

	/// <summary>
	/// Returns the amount of courses
	/// </summary>
	/// <returns></returns>
	public int NumberOfElements()
	{
		// Rebuilds the list first so the count matches the saved data. topics always holds the
		// spacer first, so more than one entry means at least one document or video.
		OnEnable();
		int count = 0;
		foreach (QuestionHelper helper in courses)
		{
			if (helper.topics.Count > 1)
			{
				++count;
			}
		}
		return count;
	}

	/// <summary>
	/// Setup the list on enable
	/// </summary>
	private void OnEnable()
	{
		// Without saved versions, the previous rows, courses and toggles stay as they were.
		if (GeneralData.savedData.nudgesVersions == null)
		{
			return;
		}
		// The transform list and course list are reset along with the rows they refer to, so
		// neither keeps references to rows being destroyed.
		list.Clear();
		ClearOldElementList();
		courses.Clear();
		// Only used to number row names, e.g. "Document List 3".
		int count = 0;
		foreach (NudgesVersion nudgesVersion in GeneralData.savedData.nudgesVersions.nudges_versions)
		{
			// Saved version order sets course order. Each version uses the first question set with
			// the same id.
			foreach (NudgesQuestionSet set in GameDataJSON_Data.data.nudges_questions)
			{
				if (nudgesVersion.id == set.id)
				{
					QuestionHelper newCourse = CreateItem(groupBar, count);
					newCourse.course = set.quiz.extraSettings.courseName;

					// Equals compares course names, so sets sharing a courseName merge under the
					// first bar created for it. The extra bar is destroyed.
					QuestionHelper currentCourse = courses.Find(x => x.Equals(newCourse));
					if (!currentCourse)
					{
						currentCourse = newCourse;
						courses.Add(currentCourse);

						// The spacer must be the first topic, because ShowChildren and ShowAll
						// read topics[0] as the collapsed marker. It is re-shown after AddToList
						// hides it.
						QuestionHelper spacer = CreateItem(spacerBar, count);
						AddToList(currentCourse, spacer);
						spacer.gameObject.SetActive(true);
					}
					else
					{
						list.Remove(newCourse.transform);
						Destroy(newCourse.gameObject);
					}

					if (currentCourse)
					{
						// Counted over every set merged under this bar so far, not this set alone.
						int videos = currentCourse.topics.FindAll(x => x.videoImage && x.videoImage.activeSelf).Count;
						int papers = currentCourse.topics.FindAll(x => x.documentImage && x.documentImage.activeSelf).Count;
						++count;
						currentCourse.openImage.SetActive(true);
						currentCourse.topText.text = set.quiz.extraSettings.courseName;
						currentCourse.SetonClick(ToggleChildren);

						if (set.quiz.mediaAssets != null)
						{
							foreach (QD_NudgeMediaAsset asset in set.quiz.mediaAssets)
							{
								if (asset != null)
								{
									// A non-empty pdf_url takes precedence, so an asset with both
									// URLs only becomes a document row. Assets with neither URL
									// are skipped.
									if (asset.pdf_url != null && asset.pdf_url != string.Empty)
									{
										QuestionHelper helper = CreateItem(topicBar, count);
										if (helper)
										{
											++count;
											// Topic rows store the set mnemonic, but the bookmark
											// lookup below uses the course bar's name.
											helper.course = set.mnemonic;
											helper.topic = asset.topic;
											helper.documentImage.SetActive(true);
											helper.topText.text = asset.topic;
											helper.bottomText.text = translate.instance.ConvertString("Document");
											helper.pDFOverride.pdf_url = asset.pdf_url;
											helper.pDFOverride.title = asset.topic;
											helper.videoOverride.guid = set.id;

											helper.SetonClick(ShowPDF);
											++papers;

											// Setting review also switches this row's bookmark
											// image and outline.
											helper.review = NudgeData.FindCourseInAvailable(currentCourse.course, asset.topic);

											AddToList(currentCourse, helper);
										}
									}
									else if (asset.video_normal_url != null && asset.video_normal_url != string.Empty)
									{
										QuestionHelper helper = CreateItem(topicBar, count);
										if (helper)
										{
											++count;
											helper.course = set.mnemonic;
											helper.topic = asset.topic;
											helper.videoImage.SetActive(true);
											helper.topText.text = asset.topic;
											helper.bottomText.text = translate.instance.ConvertString("Video");
											helper.videoOverride.video_url = asset.video_normal_url;
											helper.videoOverride.subtitles_url = asset.subtitles_url;
											helper.videoOverride.title = asset.topic;
											helper.videoOverride.guid = set.id;

											helper.SetonClick(ShowVideo);
											++videos;

											helper.review = NudgeData.FindCourseInAvailable(currentCourse.course, asset.topic);

											AddToList(currentCourse, helper);
										}
									}
								}
							}
						}

						if (currentCourse.topics.Count == 0)
						{
							list.Remove(currentCourse.transform);
							courses.Remove(currentCourse);
							Destroy(currentCourse.gameObject);
						}
						else
						{
							// The course is marked when any of its topics is bookmarked.
							currentCourse.review = TopicReview(currentCourse);

							// Example: 2 documents and 3 videos give "2 Documents 3 Videos" after
							// translation. Only videos gives "3 Videos".
							if (papers != 0)
							{
								currentCourse.bottomText.text = string.Format(translate.instance.ConvertString("{0} Documents"), papers);
							}

							if (videos != 0)
							{
								if (papers != 0)
								{
									currentCourse.bottomText.text += " ";
								}
								else
								{
									// Clears any earlier text when there are no documents, so only
									// the video count remains.
									currentCourse.bottomText.text = string.Empty;
								}
								currentCourse.bottomText.text += string.Format(translate.instance.ConvertString("{0} Videos"), videos);
							}
						}
					}
					// Stop at the first matching set for this version.
					break;
				}
			}
		}
		// Collapse state is applied before the bookmark filter, so the filter has the final say on
		// which rows are visible.
		listView.SetActive(true);
		HandleCollapseAll();
		HandleShowBookmarksAll();
	}

	/// <summary>
	/// Link topic to course
	/// </summary>
	/// <param name="course"></param>
	/// <param name="helper"></param>
	private void AddToList(QuestionHelper course, QuestionHelper helper)
    {
		// Topics start hidden. HandleCollapseAll later decides which ones are shown.
		helper.gameObject.SetActive(false);
		course.topics.Add(helper);
	}

	/// <summary>
	/// Lazy function that either creates a temporary bar to that of a given bar or uses it as a course/group
	/// </summary>
	/// <param name="bar"></param>
	/// <param name="count"></param>
	/// <returns></returns>
	private QuestionHelper CreateItem(QuestionHelper bar, int count)
	{
		// Every icon is hidden on the copy so the caller enables only the one that fits.
		QuestionHelper item = Instantiate(bar);
		if (item)
		{
			if (item.videoImage)
			{
				item.videoImage.SetActive(false);
			}
			if (item.documentImage)
			{
				item.documentImage.SetActive(false);
			}
			if (item.openImage)
			{
				item.openImage.SetActive(false);
			}
			if (item.closeImage)
			{
				item.closeImage.SetActive(false);
			}
			item.name = "Document List " + count;
			// false keeps the prefab's local layout instead of its world position under the scroll
			// content.
			item.transform.SetParent(scrollRect.content.transform, false);
			item.transform.localScale = Vector3.one;
			list.Add(item.transform);
			// Rows are active on creation. AddToList hides topics afterwards.
			item.gameObject.SetActive(true);
		}
		return item;
	}

	/// <summary>
	/// Exit the document viewer
	/// </summary>
	public void ExitViewdocument()
	{
		listView.SetActive(true);
	}

	/// <summary>
	/// Show the child topics of a course
	/// </summary>
	public void ToggleChildren(QuestionHelper helper)
    {
		// An active spacer means the course is collapsed, so passing its state as show flips it.
		// Needs at least one topic.
		helper.ShowChildren(helper.topics[0].gameObject.activeSelf, showAll);
	}

	/// <summary>
	/// Show video from topic
	/// </summary>
	public void ShowVideo(QuestionHelper helper)
    {
		GeneralData.Instance.videoPanel.OverrideVideo(helper.videoOverride);
		GeneralData.Instance.videoPanel.gameObject.SetActive(true);
	}

	/// <summary>
	/// Show PDF from topci
	/// </summary>
	public void ShowPDF(QuestionHelper helper)
	{
		// Runs on this component, so disabling it stops the wait.
		StartCoroutine(LoadPDF(helper));
	}

	/// <summary>
	/// Loads the pdf document safely
	/// </summary>
	private IEnumerator LoadPDF(QuestionHelper helper)
    {
		float timer = Time.time;
		PDFViewer pdfdocumentViewerObject = GeneralData.Instance.documentPanel.GetComponentInChildren<PDFViewer>(true);
		// The panel is shown straight after the load starts. The loop below only waits up to 5
		// seconds for IsLoaded and does nothing else.
		pdfdocumentViewerObject.LoadDocumentFromWeb(helper.pDFOverride.pdf_url, string.Empty, 0);
		GeneralData.Instance.documentPanel.gameObject.SetActive(true);
		while (!pdfdocumentViewerObject.IsLoaded && Time.time - timer < 5.0f)
		{
			yield return null;
		}
	}

	/// <summary>
	/// Checks if a given course has any bookmarks
	/// </summary>
	/// <param name="course"></param>
	/// <returns></returns>
	public bool TopicReview(QuestionHelper course)
    {
		foreach (QuestionHelper helper in course.topics)
		{
			if (NudgeData.FindCourseInAvailable(course.course, helper.topic))
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Gets all bookmarks saved to the game as text
	/// </summary>
	/// <param name="someToReview"></param>
	/// <returns>Full string</returns>
	public string CoursesToReview(out bool someToReview)
    {
		// Rebuilds the list first. Example: A bookmarked and B not gives "<color=yellow>A</color>,
		// B.". No courses gives "." with someToReview false.
		OnEnable();
		string courseName = string.Empty;
		someToReview = false;
		foreach (QuestionHelper course in courses)
		{
			if (courseName != string.Empty)
			{
				courseName += ", ";
			}
			if (course.review)
			{
				courseName += yellowStart;
				courseName += course.course;
				courseName += yellowEnd;
				someToReview = true;
			}
			else
			{
				courseName += course.course;
			}
		}
		courseName += ".";
		return courseName;
	}

	/// <summary>
	/// Toggles the collapse all button
	/// </summary>
	public void ToggleCollapseAll()
    {
		collapseAll = !collapseAll;
		HandleCollapseAll();
	}

	/// <summary>
	/// Sets the visible button as well as show all courses child topics
	/// </summary>
	private void HandleCollapseAll()
    {
		// The flag is passed as show, so true expands every course. The collapse button is
		// displayed while expanded, and the expand button while collapsed.
		collapseAllImage.enabled = collapseAll;
		collapseAllText.SetActive(collapseAll);
		expandAllImage.enabled = !collapseAll;
		expandAllText.SetActive(!collapseAll);
		foreach (QuestionHelper helper in courses)
		{
			helper.ShowChildren(collapseAll, showAll);
		}
	}

	/// <summary>
	/// Sets the visible buttons for showing all or bookmarks only with a show more button
	/// </summary>
	private void HandleShowBookmarksAll()
    {
		// While all rows show, the bookmarks button is displayed. The show-all button is displayed
		// while filtered.
		showBookmarksImage.enabled = showAll;
		showBookmarksText.SetActive(showAll);
		showAllImage.enabled = !showAll;
		showAllText.SetActive(!showAll);
		foreach (QuestionHelper helper in courses)
		{
			if (showAll)
			{
				helper.gameObject.SetActive(showAll);
				helper.ShowAll(showAll);
			}
			else
			{
				// Bookmarks only: a course bar stays visible only if one of its topics is
				// bookmarked.
				helper.gameObject.SetActive(helper.review);
				helper.ShowAll(showAll);
			}
		}
	}

	/// <summary>
	/// Toggles the show all button
	/// </summary>
	public void ToggleShowBookmarksAll()
	{
		showAll = !showAll;
		HandleShowBookmarksAll();
	}
}
