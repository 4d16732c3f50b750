/*
 * Holds the accept or reject choice for one tab and colours its two buttons to match.
 * OnClickedToggle and OnClickedToggleGood each flip one choice and clear the other when it turns
 * on. They recolour both buttons and call ResampleColour on their ColourPingPongImage so the pulse
 * picks up the new colour. Both do nothing when rejectIcon is unset. Awake finds the ping-pong
 * components that Init later uses, and DisplayScore shows icons and points only once a choice
 * exists.
 */
using UnityEngine.UI;
using UnityEngine;
using TMPro;

public class Minigame_AML_TabHandler : MonoBehaviour
{
	public GameObject acceptIcon;
	public GameObject rejectIcon;
	public TextMeshProUGUI Title;
	public Image Image;
	public TextMeshProUGUI Text;
	public GameObject points;

	public GameObject buttonGood;
	public GameObject buttonNo;

	public GameObject dull;
	private ColourPingPongImage buttonGood_PingPong;
	private ColourPingPongImage buttonNo_PingPong;

	public Color colorNeutral;
	public Color colorPositive;
	public Color colorNegative;
	Image tabOnImage = null;

	public bool accept { get; set; }
	public bool reject { get; set; }

	public void OnClickedToggle()
	{
		// A tab without rejectIcon ignores clicks, leaving both flags and colours unchanged.
		if ((rejectIcon != null))
		{
			reject = !reject;
			if (reject)
			{
				// Turning reject on clears accept, so the two choices are never both set by these
				// handlers.
				accept = false;
				buttonNo.GetComponent<Image>().color = colorNegative;
				if (buttonNo_PingPong != null)
				{
					buttonNo_PingPong.ResampleColour();
				}
			}
			else
			{
				buttonNo.GetComponent<Image>().color = colorNeutral;
				if (buttonNo_PingPong != null)
				{
					buttonNo_PingPong.ResampleColour();
				}
			}
			// When reject was just turned on, accept is already false, so the good button always
			// returns to neutral in that case.
			if (!accept)
			{
				buttonGood.GetComponent<Image>().color = colorNeutral;
				if (buttonGood_PingPong != null)
				{
					buttonGood_PingPong.ResampleColour();
				}
			}
			// Any change of choice hides the points, so a stale score is not left showing.
			points.SetActive(false);
		}
	}
	public void OnClickedGood(bool turnOn)
    {
		// accept is preset to the opposite of turnOn because OnClickedToggleGood flips it. For
		// example, turnOn true gives accept false, which the toggle then makes true. OnClickedBad
		// works the same way for reject.
		accept = !turnOn;
		OnClickedToggleGood();
    }
	public void OnClickedBad(bool turnOn)
	{
		reject = !turnOn;
		OnClickedToggle();
	}
	public Color GetButtonColor(GameObject button)
    {
		// The good button shows positive only while accepted. Any other button passed in shows
		// negative while reject is set, and neutral otherwise.
		if (button == buttonGood)
        {
			if (accept)
				return colorPositive;
		} else if (buttonNo && reject)
        {
			return colorNegative;
        }
		return colorNeutral;
    }
	public void OnClickedToggleGood()
	{
		if ((rejectIcon != null))
		{
			accept = !accept;
			if (accept)
			{
				reject = false;
				buttonGood.GetComponent<Image>().color = colorPositive;
				if (buttonGood_PingPong != null)
				{
					buttonGood_PingPong.ResampleColour();
				}
			}
			else
			{
				buttonGood.GetComponent<Image>().color = colorNeutral;
				if (buttonGood_PingPong != null)
				{
					buttonGood_PingPong.ResampleColour();
				}
			}
			if (!reject)
			{
				buttonNo.GetComponent<Image>().color = colorNeutral;
				if (buttonNo_PingPong != null)
				{
					buttonNo_PingPong.ResampleColour();
				}
			}
			points.SetActive(false);
		}
	}
	public void Init()
    {
		accept = false;
		reject = false;

		// Uses the components found in Awake, so Init needs Awake to have run first.
		buttonGood_PingPong.SetImageColor(colorNeutral);
		buttonGood_PingPong.SetColour(Color.white);

		buttonNo_PingPong.SetImageColor(colorNeutral);
		buttonNo_PingPong.SetColour(Color.white);

		if (rejectIcon) { rejectIcon.SetActive(false); }
		if (acceptIcon) { acceptIcon.SetActive(false); }
		if (dull) { dull.SetActive(false); }
	}

	void Awake()
	{
		if (tabOnImage == null)
		{
			tabOnImage = GetComponentInChildren<Image>();
		}
		buttonGood_PingPong = buttonGood.GetComponentInChildren<ColourPingPongImage>();
		buttonNo_PingPong = buttonNo.GetComponentInChildren<ColourPingPongImage>();
	}
    public void SetTabColour(Color color)
    {
        if (tabOnImage != null)
        {
			tabOnImage.color = color;
        }
	}
	void OnEnable()
	{
		points.SetActive(false);
	}

	public bool DisplayScore(int numberOfPoints)
    {
		if (accept || reject)
		{
			var scoreText = points.GetComponentInChildren<TextMeshProUGUI>(true);
			scoreText.text = numberOfPoints.ToString();
			// Zero or negative points show the reject icon, coloured as a score of -1, and leave
			// the points hidden. Positive points show the accept icon and the points.
			if (numberOfPoints <= 0)
			{
				scoreText.color = ScoreSystem.ScoreToColour(-1);
				rejectIcon.SetActive(true);
				rejectIcon.transform.localPosition += Vector3.up;
				rejectIcon.transform.localPosition -= Vector3.up;
			}
			else
			{
				scoreText.color = ScoreSystem.ScoreToColour(numberOfPoints);
				acceptIcon.SetActive(true);
				acceptIcon.transform.localPosition += Vector3.up;
				acceptIcon.transform.localPosition -= Vector3.up;
				points.SetActive(true);
			}
			if (dull)
			{
				dull.SetActive(true);
			}
			var outline = points.GetComponentInChildren<Outline>();
			if (outline)
			{
				outline.effectColor = ScoreSystem.ScoreToOutlineColour(numberOfPoints);
				outline.effectDistance = new Vector2(3, -3);
			}
			points.transform.localPosition += Vector3.up;
			points.transform.localPosition -= Vector3.up;
			// The return value tells the caller whether a choice existed and a score was shown.
			return true;
		}
		return false;
	}

    public void HideScore()
    {
		points.SetActive(false);
	}
}
