using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Helper class for QuestionHelp
/// </summary>
public class QuestionHelper : MonoBehaviour
{
	/// <summary>
	/// Used for a button with delegate and passed over helper
	/// </summary>
	/// <param name="helper">Passed over helper</param>
	public delegate void OnClickButton(QuestionHelper helper);

	/// <summary>
	/// Top title text
	/// </summary>
	public TextMeshProUGUI topText;

	/// <summary>
	/// Bottom text title
	/// </summary>
	public TextMeshProUGUI bottomText;

	/// <summary>
	/// Used to set a Video element
	/// </summary>
	public GameObject videoImage;

	/// <summary>
	/// Used to set a Document element
	/// </summary>
	public GameObject documentImage;

	/// <summary>
	/// Used to set an Open element
	/// </summary>
	public GameObject openImage;

	/// <summary>
	/// Used to set an Closed element
	/// </summary>
	public GameObject closeImage;

	/// <summary>
	/// Used to set Bookmark On element
	/// </summary>
	public GameObject reviewImage;

	/// <summary>
	/// Used to set Bookmark Off element
	/// </summary>
	public GameObject reviewImageOff;

	/// <summary>
	/// Persisent outline on the button element if its bookmarked
	/// </summary>
	public Outline outline;

	/// <summary>
	/// Class to contain data needed for a video screen
	/// </summary>
	public QuestionHelp.VideoOverride videoOverride = new QuestionHelp.VideoOverride();

	/// <summary>
	/// Class to contain data needed for a document screen
	/// </summary>
	public QuestionHelp.PDFOverride pDFOverride = new QuestionHelp.PDFOverride();

	/// <summary>
	/// List of helpers attached to this element
	/// </summary>
	public List<QuestionHelper> topics = new List<QuestionHelper>();

	/// <summary>
	/// Initliase comparrison
	/// </summary>
	/// <param name="a"></param>
	/// <param name="b"></param>
	/// <returns></returns>
	public static bool operator ==(QuestionHelper a, QuestionHelper b)
	{
		// Equality compares course strings, not objects. A null left operand equals only null.
		return (object)a == null ? (object)b == null : a.Equals(b);
	}

	/// <summary>
	/// Initliase comparrison
	/// </summary>
	/// <param name="a"></param>
	/// <param name="b"></param>
	/// <returns></returns>
	public static bool operator !=(QuestionHelper a, QuestionHelper b)
	{
		return !(a == b);
	}

	/// <summary>
	/// Initialise hash
	/// </summary>
	/// <returns></returns>
	public override int GetHashCode()
	{
		// From the course string, as Equals compares, so equal helpers hash alike.
		return course != null ? course.GetHashCode() : 0;
	}

	/// <summary>
	/// Equals
	/// </summary>
	/// <param name="obj"></param>
	/// <returns></returns>
	public override bool Equals(object obj)
	{
		if (obj == null)
		{
			return false;
		}

		QuestionHelper helper = obj as QuestionHelper;

		if (helper == null)
		{
			return false;
		}

		// Two helpers are equal when their course strings match. This helper's course must be set.
		return course.Equals(helper.course);
	}

	/// <summary>
	/// Sets the on click data
	/// </summary>
	public void SetonClick(OnClickButton onClickButton)
    {
		// Replaces any earlier handler; only one is kept.
		this.onClickButton = onClickButton;
    }

	/// <summary>
	/// Main on click button event
	/// </summary>
	public void OnClick()
	{
		// Rows without a handler ignore clicks.
		if (onClickButton == null)
		{
			return;
		}

		onClickButton(this);
	}

	/// <summary>
	/// Sets what should be the close image and the open image
	/// </summary>
	/// <param name="show"></param>
	public void ShowChildren(bool show, bool all)
    {
		// topics[0] is the spacer and is shown opposite to the rest. show=true reveals the topics
		// and hides the spacer. Needs at least one topic.
		foreach (QuestionHelper helper in topics)
		{
			helper.gameObject.SetActive(show);
		}
		topics[0].gameObject.SetActive(!show);
		// Bookmark filtering runs afterwards so it can hide rows just revealed.
		ShowAll(all);
		reviewImage.SetActive(!show);
		reviewImageOff.SetActive(show);
		openImage.SetActive(!show);
		closeImage.SetActive(show);
	}

	/// <summary>
	/// Shows entire course if topics child is acive
	/// </summary>
	/// <param name="show"></param>
	public void ShowAll(bool show)
	{
		// Filtering only applies while expanded, that is, while the spacer is hidden.
		bool shouldShow = !topics[0].gameObject.activeSelf; // past as opposite
		if (shouldShow)
		{
			foreach (QuestionHelper helper in topics)
			{
				if (helper.videoImage != null)
				{
					if (show)
					{
						helper.gameObject.SetActive(true);
					}
					else
					{
						// Bookmarks only: a topic stays visible only when it is bookmarked.
						helper.gameObject.SetActive(helper.review);
					}
				}
			}
		}
	}

	/// <summary>
	/// Course Mnemonic
	/// </summary>
	public string course { get; set; }

	/// <summary>
	/// Course Topic
	/// </summary>
	public string topic { get; set; }

	/// <summary>
	/// Setter for review
	/// </summary>
	private bool m_Review;

	/// <summary>
	/// Reviewing a passed topic
	/// </summary>
	public bool review
	{
		get
		{
			return m_Review;
		}
		set
		{
			m_Review = value;
			// reviewImage must be assigned; the outline is optional.
			reviewImage.SetActive(value);
			if (outline)
			{
				outline.enabled = value;
			}
		}
	}

	/// <summary>
	/// Used for a unity game object given help function
	/// </summary>
	public OnClickButton onClickButton;
}
