using UnityEngine;
using TMPro;

/// <summary>
/// The closing comment of a results screen, picked at random for the stars won (or a personal
/// best), and the buttons to go on with.
/// </summary>
public class EOT_BestComment : MonoBehaviour
{
    public TextMeshProUGUI commentText;
    public GameObject continueButton;
    public GameObject retryButton;

    public string[] noStarComments = { "Keep practising!", "Have another go!" };
    public string[] oneStarComments = { "Good effort!", "Not bad at all!" };
    public string[] twoStarComments = { "Well done!", "Great work!" };
    public string[] threeStarComments = { "Outstanding!", "Perfect score!" };
    public string personalBestComment = "New personal best!";

    public void SetRandomComment(int stars, int score)
    {
        // PreviousBest is int.MinValue (or lower) when the player had no earlier score.
        int previousBest = GeneralData.Instance.PreviousBest;
        if (previousBest > int.MinValue + 1 && score > previousBest)
        {
            commentText.text = personalBestComment;
            return;
        }
        string[] comments = stars <= 0 ? noStarComments : stars == 1 ? oneStarComments : stars == 2 ? twoStarComments : threeStarComments;
        commentText.text = comments.Length > 0 ? comments[Random.Range(0, comments.Length)] : string.Empty;
    }

    public void Animate()
    {
        gameObject.SetActive(true);
        commentText.gameObject.SetActive(true);
        EMOpenCloseMotion motion = GetComponent<EMOpenCloseMotion>();
        if (motion)
            motion.Open(false);
    }

    /// <summary>
    /// The player can always go on; a topic that was not passed also offers a retry.
    /// </summary>
    public void ShowButtons(bool passed)
    {
        continueButton.SetActive(true);
        retryButton.SetActive(!passed);
    }
}
