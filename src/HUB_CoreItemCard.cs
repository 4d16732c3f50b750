/*
 * Drives one UI card for an app, course or update. Callers set its sprites by APPTYPE index, its
 * title and description, and its build info. Setting the build info also attaches a feedback
 * record, shared by public id through HUB_Feedback.feedbackList. The button label and colour are
 * set together, and each known label maps to one of the configured colours. CheckServer sends an
 * HTTP HEAD request for the build's compressed executable. From the reply it labels the button,
 * enables or disables it, and on success records that a download is needed.
 */
using System;
using BestHTTP;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
/// <summary>
/// A card is apps, courses and updates.
/// </summary>

public class HUB_CoreItemCard : MonoBehaviour
{
	public Image backgroundImage;

	public Image courseTypeImage;

	public TextMeshProUGUI courseNameText;

	public TextMeshProUGUI courseExplanationText;

	public TextMeshProUGUI buttonText;

	public Button launchButton;

	public HUB_Feedback.Feedback.Display feedbackDisplay;

	public HUB_Feedback.Feedback feedback;

	public HUB_PanelDataItem panelDataItem { set; get;  }


	[Header("images which are used in the background")]
	public Sprite[] backgrounds;

	[Header("images which are used as the course logo")]
	public Sprite[] courseTypeImages;

	[Header("Button Colours")]
	public Color normal;
	public Color download;
	public Color disabled;
	public Color passed;
	public Color complete;

	BuildInfo buildInfo;

	/// <summary>
	/// Becomes true only when a CheckServer HEAD request succeeds; nothing in this class sets it
	/// back to false.
	/// </summary>
	bool requiresDownload;

	public bool NeedToDownloadCourse()
	{
		return requiresDownload;
	}

	/// <summary>
	/// Resets the button graphic's own tint to white, so only the ColorBlock colours from
	/// SetButtonColour affect how it looks.
	/// </summary>
	public void Initialise()
	{
		Image buttonImage = launchButton.gameObject.GetComponent<Image>();
		if (buttonImage)
		{
			buttonImage.color = Color.white;

		}
		SetButtonNormal();
	}

	void Update()
	{
	}

	/// <summary>
	/// The enum's integer value indexes both sprite arrays. An index past the end or an empty slot
	/// leaves the current sprite unchanged: a type with value 3 and a three-element array keeps the
	/// old image.
	/// </summary>
	public void SetCourseType(APPTYPE type)
	{
		if (backgroundImage != null)
			if (backgrounds.Length > (int)type)
				if (backgrounds[(int)type] != null)
					backgroundImage.sprite = backgrounds[(int)type];

		if (courseTypeImage != null)
			if (courseTypeImages.Length > (int)type)
				if (courseTypeImages[(int)type] != null)
					courseTypeImage.sprite = courseTypeImages[(int)type];
	}

	public void SetCourseText(string courseTitle, string courseDescription)
	{
		if (courseNameText != null)
			courseNameText.text = courseTitle;
		if (courseExplanationText != null)
			courseExplanationText.text = courseDescription;
	}

	/// <summary>
	/// Looks for an existing feedback entry with the same public_id and, if found, restores it onto
	/// this card, so a rebuilt card for the same course keeps its feedback. Otherwise it creates an
	/// entry and appends it to the shared list.
	/// </summary>
	public void SetBuildInfo(BuildInfo buildInfo, HUB_PanelDataItem cardInfo, string public_id)
	{
		this.buildInfo = buildInfo;


		foreach (var item in HUB_Feedback.feedbackList)
		{
			if (item.public_id == public_id)
			{
				item.FeedbackRestore(this);
				this.feedback = item;
				return;
			}
		}

		feedback = new HUB_Feedback.Feedback(this, public_id);
		HUB_Feedback.feedbackList.Add(feedback);

	}

	public BuildInfo GetBuildInfo()
	{
		return buildInfo;
	}

	public void SetTempButtonText(string text)
	{
		if (buttonText != null)
			buttonText.text = translate.instance.ConvertString(text);
	}

	/// <summary>
	/// The displayed label is translated, but the colour is chosen from the untranslated text.
	/// Callers must therefore pass these exact English keys; any other text gets the normal colour.
	/// </summary>
	public void SetButtonText(string text)
	{
		SetTempButtonText(text);
		switch (text)
		{
			case "Download":
			case "Unavailable":
				SetButtonColour(download);
				break;
			case "Checking":
				SetButtonColour(download);
				break;

			case "Play More":
				SetButtonColour(passed);
				break;
			case "View":
				SetButtonColour(complete);
				break;
			case "Done":
				SetButtonColour(disabled);
				break;
			case "RUNNING":
				SetButtonColour(disabled);
				break;
			case "PASSED":
				SetButtonColour(passed);
				break;
			default:
				SetButtonColour(normal);
				break;
		}
	}

	public void Disablebutton(bool disable)
	{
		if (launchButton != null)
			launchButton.interactable = !disable;
	}

	public void SetButtonNormal()
	{
		SetButtonColour(normal);
	}

	/// <summary>
	/// Highlight is the colour times 1.1 and pressed is times 0.75, while disabled always uses the
	/// disabled field. For example, (0.8, 0.4, 0.2) gives highlight (0.88, 0.44, 0.22) and pressed
	/// (0.6, 0.3, 0.15).
	/// </summary>
	public void SetButtonColour(Color color)
	{
		ColorBlock cb = launchButton.colors;
		cb.normalColor = color;
		cb.highlightedColor = color * 1.1f;
		cb.disabledColor = disabled;
		cb.pressedColor = color * 0.75f;
		launchButton.colors = cb;
	}
	
	public void CheckServer(string UnavailableText, string DownloadText)
	{
		// SetBuildInfo must have been called first, because the URL is built from buildInfo.
		Debug.Assert(!(buildInfo == null));
		// The file is expected at the server files URL followed by productCodeCode, a slash,
		// productName and ".exe.gz". No separator is inserted after the base URL.
		string remoteFilename = EMSingleton<UpdateOperator>.instance.getServerFilesURL() + buildInfo.productCodeCode + "/" + buildInfo.productName + ".exe.gz";
		// A HEAD request checks that the file exists without downloading it. BestHTTP calls this
		// callback once the request completes, including on connection failure, when response is
		// null.
		HTTPRequest request = new HTTPRequest(new Uri(remoteFilename), HTTPMethods.Head, (originalRequest, response) =>
		{
			if (response != null && response.IsSuccess)
			{
				SetButtonText(DownloadText);
				Disablebutton(false);
				SetRequiresDownload(true);
			}
			else
			{
				if (response != null)
				{
					// Only a not-found status is logged as an error, but every failure ends the
					// same way: the button shows the unavailable text and is disabled.
					if (response.StatusCode == GeneralData.Reply_NOT_FOUND)
					{
						Debug.LogError("Error, course file missing, code:" + response.StatusCode + " url:" + remoteFilename);
					}
					else
					{
                        Debug.Log("Error, course file missing, code:" + response.StatusCode + " url:" + remoteFilename);
                    }
				}
				else
				{  
					Debug.Log("Error, course file missing " + remoteFilename);
				}
				SetButtonText(UnavailableText);
				Disablebutton(true);
			}
		});
		request.Send();
	}

	private void SetRequiresDownload(bool requiresDownload)
	{
		this.requiresDownload = requiresDownload;
	}
}
