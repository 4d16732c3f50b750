/*
 * Displays one post in the moderation game. SetQuestion fills in the text, image, avatar and a
 * randomized timestamp, hides element groups when the text is empty or the image is missing, and
 * fits the image under a height limit. Update fades the panel in and recomputes its height while
 * the slide animation is idle. Once a slide started by SlideOut has finished, the panel reports to
 * Minigame_Equality and destroys itself. SetSpriteLookup must precede SetQuestion, because both
 * sprite lookups use it.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;

public class Minigame_MediaPanel : MonoBehaviour {

    public Image personsFace;
    public TextMeshProUGUI personsName;
    public TextMeshProUGUI timeSincePost;
    public TextMeshProUGUI bodyText;
    public Image bodyImage;
    public Animation animation_slideOut;
    public Animation animation_slideOutLeft;
    public bool bPlayingAnim = false;
	public Minigame_Equality_Question mgq;

    SpriteNameMapping defaultImages;
    public Button[] answerButtons;
    LayoutElement layoutElement;
    /// <summary>
    /// Scaled in Awake by screen height over width. On a 1920x1080 screen the limit becomes 500 ×
    /// 1080/1920 = 281.25.
    /// </summary>
    float heightLimit = 500.0f;

    public List<GameObject> bodyTextRemoves;
    public List<GameObject> bodyImageRemoves;
    public LayoutElement bodyBorderLeft;
    public LayoutElement bodyBorderRight;

    void Awake()
    {
        // The body image's LayoutElement, which FixHeight counts even when it sits inside a
        // horizontal group.
        layoutElement = bodyImage.GetComponent<LayoutElement>();
        heightLimit *= (float)Screen.height/(float)Screen.width;
        answerButtons = GetComponentsInChildren<Button>();
    }

    public int GetCorrectResult()
    {
        return mgq.CorrectResult;
    }

    public string GetExplanation()
    {
        return mgq.Explanation;
    }

    public void SetSpriteLookup(SpriteNameMapping defaultImages)
    {
        this.defaultImages = defaultImages;
    }

    public void SetQuestion(Minigame_Equality_Question mgq) {
        this.mgq = mgq;

        bodyText.text = mgq.messageText;
        gameObject.name = mgq.Name;

        // The check runs after assignment, so it compares the text just taken from messageText.
        if(bodyText.text == string.Empty)
        {
            foreach(GameObject removable in bodyTextRemoves)
            {
                removable.SetActive(false);
            }
        }

  		personsName.text = mgq.Name;

        Sprite sprite = null;
        // An empty messageImage skips the lookup, leaves sprite null, and so hides the image
        // group.
        if(mgq.messageImage != string.Empty)
        {
            sprite = defaultImages.FindSpriteFromName(mgq.messageImage);
        }
        if (sprite != null) {
			bodyImage.sprite = sprite;
            bodyImage.enabled = true;

            // Height follows the texture's aspect ratio. A preferred width of 400 with an 800×600
            // texture gives a height of 300.
            layoutElement.preferredHeight = layoutElement.preferredWidth * ((float)bodyImage.sprite.texture.height/(float)bodyImage.sprite.texture.width);
            // Width shrinks by the same ratio that brings the height down to the limit. Example:
            // with a limit of 281.25 and a height of 562.5 the ratio is 0.5, so a width of 400
            // becomes 200 and frees 200.
            if(layoutElement.preferredHeight > heightLimit )
            {
                float newRatio = heightLimit/layoutElement.preferredHeight;
                float oldWidth = layoutElement.preferredWidth;

                layoutElement.preferredWidth *= newRatio;

                if(bodyBorderLeft && bodyBorderRight)
                {
                    // When the left preferred width equals the right minimum width, the freed
                    // width is split evenly, 100 each in the example above. Otherwise all of it
                    // goes to the right border.
                    if(bodyBorderLeft.preferredWidth == bodyBorderRight.minWidth)
                    {
                        bodyBorderLeft.preferredWidth += ((oldWidth - layoutElement.preferredWidth)*0.5f);
                        bodyBorderRight.preferredWidth += ((oldWidth - layoutElement.preferredWidth)*0.5f);
                    }
                    else
                    {
                        bodyBorderRight.preferredWidth += (oldWidth - layoutElement.preferredWidth);
                    }
                }

                layoutElement.preferredHeight = heightLimit;
            }
            FixHeight();
		}
        else
        {
            foreach(GameObject removable in bodyImageRemoves)
            {
                removable.SetActive(false);
            }
        }

        // The avatar lookup always runs. A missing sprite leaves the face image unchanged.
        sprite = defaultImages.FindSpriteFromName(mgq.Avatar);
        if (sprite != null) {
			personsFace.sprite = sprite;
            personsFace.enabled = true;
		}

		int elapsed = 0;
		string time = string.Empty;
		// Random.Range with ints excludes the maximum, so elapsed runs from 20 to 129, and every
		// branch overwrites the default text. Example: 45 gives "45 seconds ago"; 100 gives 41
		// "minutes ago"; 59 gives 0, clamped to 2 minutes; 125 gives 66, which passes 60 and
		// becomes "7 hours ago".
		switch (mgq.SocialMediaType) {
		case 0:
			elapsed = Random.Range (20, 130);
			time = "1 minute ago";

			if (elapsed < 59) {
				if (elapsed < 2)
					elapsed = 2;
				time = elapsed.ToString () + " seconds ago";
			} else {
				elapsed -= 59;
				if (elapsed < 60) {
					if (elapsed < 2)
						elapsed = 2;
					time = elapsed.ToString () + " minutes ago";
				} else {
					elapsed -= 59;
					if (elapsed < 2)
						elapsed = 2;
					time = elapsed.ToString () + " hours ago";
				}
			}
			break;
		// Subtracts up to 2 days, 22 hours, 58 minutes and 58 seconds from now, formatted with the
		// current culture's long date and short time. Any other type leaves the text empty.
		case 1:
			System.DateTime today = System.DateTime.Now;
			System.TimeSpan span = new System.TimeSpan (Random.Range (0, 3), Random.Range (0, 23), Random.Range (0, 59), Random.Range (0, 59));
			today -= span;
			time = today.ToLongDateString () + " " + today.ToShortTimeString ();
			break;
		}
        timeSincePost.text = time;
	}

    /// <summary>
    /// Sums the preferred heights of layout elements outside any horizontal group, plus the body
    /// image, and applies the total as the panel's height.
    /// </summary>
    void FixHeight()
    {
        float height = 0.0f;
        LayoutElement[] layoutElements = GetComponentsInChildren<LayoutElement>();
        foreach(LayoutElement child in layoutElements)
        {
            if((child.GetComponentInParent<HorizontalLayoutGroup>() == null) ||
               (child == layoutElement))
            {
                height += child.preferredHeight;
            }
        }

        RectTransform rectTransform = gameObject.GetComponent<RectTransform>();
        Vector2 sizeDelta = rectTransform.sizeDelta;
        sizeDelta.y = height;
        rectTransform.sizeDelta = sizeDelta;
    }

    /// <summary>
    /// PanelGone removes this panel from the list before PanelRemoved checks the totals, and only
    /// then is the object destroyed.
    /// </summary>
    void ResetPanel()
    {
        Minigame_Equality eq = transform.parent.gameObject.GetComponentInParent<Minigame_Equality>();
        if(eq)
        {
            eq.PanelGone(gameObject);
        }
        Minigame_Equality.instance.PanelRemoved();
        Destroy(gameObject);
    }

	void Update() {

        // Alpha rises by 2 per second, so a fade from 0 takes half a second.
        if(!animation_slideOut.isPlaying)
        {
            CanvasGroup canvasGroup = GetComponent<CanvasGroup>();
            if(canvasGroup.alpha < 1.0f)
            {
                canvasGroup.alpha += (Time.deltaTime * 2.0f);
            }

            FixHeight();

            // bPlayingAnim is set only by SlideOut, so the first idle frame after a slide removes
            // the panel.
            if(bPlayingAnim)
            {
                ResetPanel();
            }
        }
        else
        {
            LayoutElement[] layoutElements = gameObject.GetComponentsInChildren<LayoutElement>();
            foreach(LayoutElement e in layoutElements)
            {
                // The scaling repeats every frame, so it compounds. Two frames at scale 0.5 turn a
                // minimum height of 100 into 25.
                e.minHeight *= transform.localScale.y;
            }
        }
	}

    /// <summary>
    /// The clip name is built from the direction and the suffix, so SlideOut(true, "Shrink") plays
    /// "SlideOutPanelLeftShrink".
    /// </summary>
    public void SlideOut(bool bLeft, string extension = "")
    {
        if(bLeft)
        {
            animation_slideOut.Play("SlideOutPanelLeft" + extension);
        }
        else
        {
            animation_slideOut.Play("SlideOutPanelRight" + extension);
        }
        bPlayingAnim = true;
        ButtonsOff();
    }

    public void StopAnimation()
    {
        
    }

    public void ButtonsOff()
    {
        foreach (Button b in answerButtons)
        {
        }
    }
}
