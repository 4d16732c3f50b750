using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The running score and play time of the session, and the score values every answer is worth.
/// Rounds 0 to 2 are the quiz rounds; round 3 holds the minigame values.
/// </summary>
public static class ScoreSystem
{
    [System.Serializable]
    public class RoundValues
    {
        public int correct;
        public int incorrect;
        public int partial;
        public int timeout;
        // Time bonus, best first: a quiz answer gets up to timeAddScore[0] scaled by the time
        // left; a minigame answer gets [0], [1] or [2] by how fast it came.
        public int[] timeAddScore;

        public RoundValues(int correct, int incorrect, int partial, int timeout, params int[] timeAddScore)
        {
            this.correct = correct;
            this.incorrect = incorrect;
            this.partial = partial;
            this.timeout = timeout;
            this.timeAddScore = timeAddScore;
        }
    }

    public class ScoreValues
    {
        public RoundValues[] round;
        // Value of the first, second and third star of a topic.
        public List<int> starValues;

        public ScoreValues()
        {
            InitialiseScores();
        }

        /// <summary>
        /// Sets the values for the loaded data's score_version. Version 0 has no timer in round 1,
        /// so it gives no time bonus there.
        /// </summary>
        public void InitialiseScores()
        {
            bool timedRoundOne = GameDataJSON_Data.data != null && GameDataJSON_Data.data.score_version != 0;
            round = new RoundValues[]
            {
                timedRoundOne ? new RoundValues(100, 0, 25, 0, 50, 25, 10) : new RoundValues(100, 0, 25, 0, 0, 0, 0),
                new RoundValues(200, 0, 50, 0, 100, 50, 25),
                new RoundValues(100, 0, 25, 0, 50, 25, 10),
                new RoundValues(100, -25, 0, 0, 50, 25, 10),
            };
            starValues = new List<int> { 100, 200, 300 };
        }
    }

    public static ScoreValues scoreValues = new ScoreValues();

    static int totalScore = 0;
    static float totalTime = 0.0f;

    /// <summary>
    /// Adds an awarded score to the running total and returns it. The source object, hold time and
    /// flags only steer the on-screen score effect, which the game shows elsewhere.
    /// </summary>
    public static int Score(int score, GameObject source = null, float holdTime = 0.0f, bool showEffect = true, bool isStar = false)
    {
        totalScore += score;
        return score;
    }

    public static void AddToTime(float seconds)
    {
        totalTime += seconds;
    }

    public static int GetScore()
    {
        return totalScore;
    }

    /// <summary>
    /// Replaces the running total, e.g. with the total recalculated from saved progress.
    /// </summary>
    public static void ForceScoreAfterLoad(int score)
    {
        totalScore = score;
    }

    /// <summary>
    /// Nothing or less scores red; points shade from yellow to green up to the best minigame answer.
    /// </summary>
    public static Color ScoreToColour(int points)
    {
        if (points <= 0)
        {
            return Color.red;
        }
        float best = scoreValues.round[3].correct + scoreValues.round[3].timeAddScore[0];
        return Color.Lerp(Color.yellow, Color.green, points / best);
    }

    public static Color ScoreToOutlineColour(int points)
    {
        Color colour = ScoreToColour(points) * 0.5f;
        colour.a = 1.0f;
        return colour;
    }
}
