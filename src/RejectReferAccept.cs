/*
 * Toggles the feedback on one card: its label, a hand animation, a points object, a score text and
 * correct or incorrect markers. Each Show or Hide method switches a few of these; ShowPoints is
 * the only one that shows the score text.
 */
using UnityEngine;
using TMPro;

public class RejectReferAccept : MonoBehaviour
{
    public GameObject handAnimation;
    public GameObject points;
    public TextMeshProUGUI text;
    public TextMeshProUGUI scoreText;
    public GameObject correct;
    public GameObject inCorrect;
    void OnEnable()
    {
        // scoreText is hidden before the search, which skips inactive children, so the first
        // match is the label and not scoreText.
        scoreText.gameObject.SetActive(false);
        text = GetComponentInChildren<TextMeshProUGUI>();
        correct.SetActive(false);
        inCorrect.SetActive(false);
    }

    public void HideText()
    {
        // The null check covers a card whose search in OnEnable found no active label.
        if (text) { text.enabled = false; }
        scoreText.gameObject.SetActive(false);
        correct.SetActive(false);
        inCorrect.SetActive(false);
    }

    public void ShowText()
    {
        if (text) { text.enabled = true; }
        correct.SetActive(false);
        inCorrect.SetActive(false);
        scoreText.gameObject.SetActive(false);
    }

    /// <summary>
    /// Shows handAnimation and hides the points object.
    /// </summary>
    public void ShowHandAnimation()
    {
        if (handAnimation) { handAnimation.SetActive(true); }
        if (points)
        {
            points.SetActive(false);
        }
    }
    public void HideHandAnimation()
    {
        if (handAnimation) { handAnimation.SetActive(false); }
        scoreText.gameObject.SetActive(false);
    }

    public void ShowPoints(int score)
    {
        // Only the score text is updated and shown here; the points object is left as it is.
        scoreText.text = score.ToString();
        scoreText.gameObject.SetActive(true);
    }
}
