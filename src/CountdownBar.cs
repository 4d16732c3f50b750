using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Counts a question's time down while started, and shows the time left as the fill of bar.
/// It does not stop by itself at zero: callers check GetCountDownTime() and stop it.
/// </summary>
public class CountdownBar : MonoBehaviour
{
    public Image bar;

    protected float countDownAmount = 1;
    protected float timeLeft = 1;
    bool stopped = true;

    public bool IsStopped
    {
        get { return stopped; }
    }

    public void SetCountDownAmount(float seconds)
    {
        countDownAmount = seconds;
        timeLeft = seconds;
        Show();
    }

    public void StartCountDown()
    {
        stopped = false;
    }

    public void StopCountDown()
    {
        stopped = true;
    }

    public float GetCountDownTime()
    {
        return timeLeft;
    }

    public float TimeFromStart()
    {
        return countDownAmount - timeLeft;
    }

    /// <summary>
    /// Share of the time used: 0 when answered at once, 1 when the time ran out.
    /// </summary>
    public float GetCountDownRatio()
    {
        if (countDownAmount <= 0)
            return 1;
        return TimeFromStart() / countDownAmount;
    }

    /// <summary>
    /// Time bonus for the answer, the same one GeneralData recalculates from the stored ratio.
    /// </summary>
    public int GetCountDownScore()
    {
        return GeneralData.MinigameQuestionTimeToScore(GetCountDownRatio());
    }

    protected virtual void Update()
    {
        if (stopped)
            return;
        timeLeft -= Time.deltaTime;
        if (timeLeft < 0)
            timeLeft = 0;
        Show();
    }

    protected virtual void Show()
    {
        if (bar)
            bar.fillAmount = countDownAmount > 0 ? timeLeft / countDownAmount : 0;
    }
}
