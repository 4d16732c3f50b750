using UnityEngine;
using TMPro;

/// <summary>
/// The running score of a results screen. Added amounts count up on screen over countTime
/// seconds, or show at once when instant is set.
/// </summary>
public class ScoreDisplay : MonoBehaviour
{
    public TextMeshProUGUI scoreText;
    public float countTime = 0.5f;

    int score;
    float shownScore;
    bool blank = true;

    public void SetScoreBlank()
    {
        score = 0;
        shownScore = 0;
        blank = true;
        scoreText.text = string.Empty;
    }

    public void AddToScore(int amount, bool instant = false)
    {
        score += amount;
        blank = false;
        if (instant)
            shownScore = score;
        Show();
    }

    public int GetScore()
    {
        return score;
    }

    void Update()
    {
        if (blank || shownScore == score)
            return;
        float step = Time.deltaTime / countTime * System.Math.Max(1, System.Math.Abs(score - shownScore));
        shownScore = shownScore < score ? System.Math.Min(score, shownScore + step) : System.Math.Max(score, shownScore - step);
        Show();
    }

    void Show()
    {
        scoreText.text = Mathf.RoundToInt(shownScore).ToString("N0");
    }
}
