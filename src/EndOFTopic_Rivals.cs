/*
 * Scans the current topic's leaderboard once, keeping the lowest score above the given one and the
 * highest score at or below it, then shows or hides a text for each.
 */
using UnityEngine;
using TMPro;

/// <summary>
/// Shows the player's rivals on the current topic's leaderboard: the nearest player ahead of the
/// score and the nearest one level with or behind it.
/// </summary>
public class EndOFTopic_Rivals : MonoBehaviour
{
    public TextMeshProUGUI aheadText;
    public TextMeshProUGUI behindText;

    public void Show(int score)
    {
        gameObject.SetActive(true);
        LeaderboardScores.ScoreEntry ahead = null;
        LeaderboardScores.ScoreEntry behind = null;
        LeaderboardScores board = Leaderboards.GetLeaderboardFromTopicID(ComplianceGame.GetCurrentTopicID());
        if (board != null && board.scores != null)
        {
            int mine = board.FindMyScoreIndex(GeneralData.Public_id);
            for (int i = 0; i < board.scores.Count; i++)
            {
                LeaderboardScores.ScoreEntry entry = board.scores[i];
                // The player's own row is skipped by its position, so their own entry never
                // appears as their rival.
                if (i == mine || entry == null)
                    continue;
                // An equal score counts as behind: with a score of 500, an entry of 500 is a
                // behind candidate, and 520 beats 600 as the ahead rival.
                if (entry.score > score)
                {
                    if (ahead == null || entry.score < ahead.score)
                        ahead = entry;
                }
                else if (behind == null || entry.score > behind.score)
                {
                    behind = entry;
                }
            }
        }
        ShowRival(aheadText, ahead);
        ShowRival(behindText, behind);
    }

    void ShowRival(TextMeshProUGUI text, LeaderboardScores.ScoreEntry entry)
    {
        // With no rival, the text is hidden and keeps its old contents.
        text.gameObject.SetActive(entry != null);
        if (entry != null)
            text.text = entry.name + "  " + entry.score.ToString("N0");
    }
}
