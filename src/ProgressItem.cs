/*
 * Fills one row of a replay list for a topic: title, three stars, a status icon, colours, score
 * and time. Clicking the row replays the topic. SetEntryProgress picks a passed, failed or
 * incomplete colour from bPassed and bStarted, and locks the row when the topic has not been
 * started. It tints the button, border and stars with that colour, adjusted by the v value of a
 * StandardBackground. OnButtonClick switches the game to this row's topic, removes the topic's old
 * score from the shared score, and hands control to the parent Panel_ReplayLevel.
 */
using UnityEngine;
using TMPro;

public class ProgressItem : MonoBehaviour
{
	public TextMeshProUGUI UI_Text;
	public TextMeshProUGUI UI_Time;
	public TextMeshProUGUI UI_Score;
	private Panel_ReplayLevel parentPanel;
	private ProgressStar[] progressStars;
	private uint topicID;

	public Color passed;
	public Color failed;
	public Color inComplete;
	private ColourPingPongImage buttonColor;
	private UnityEngine.UI.Image borderImage;

	private void Init()
	{
		if(progressStars == null)
		{
			// The stars are looked up only once. The button colour and border image are looked up
			// again on every call.
			progressStars = GetComponentsInChildren<ProgressStar>(true);
		}

		buttonColor = GetComponentInChildren<ColourPingPongImage>(true);
		// GetComponentInChildren checks this object first, so the border can be an Image on the
		// row itself.
		borderImage = GetComponentInChildren<UnityEngine.UI.Image>(true);
	}

	public void SetParentPanel(Panel_ReplayLevel parentPanel)
	{
		this.parentPanel = parentPanel;
	}

	public void SetEntryProgress(uint topicID, string entryTitle, int numStars, int nScore, float fTime, bool bPassed = false, bool bStarted = true)
	{
		this.topicID = topicID;
		UI_Text.text = entryTitle;


		Init();
		
		// Index 0 is the status icon and indices 1 to 3 are the stars, so at least four
		// ProgressStar children are needed. For example, with numStars 2, stars 1 and 2 light up
		// and star 3 stays off.
		for(int i = 1; i <= 3; i++)
		{
			progressStars[i].SetStarOn(i <= numStars);
		}

		UnityEngine.UI.Button button = GetComponentInChildren<UnityEngine.UI.Button>();
		bool bLocked = false;

		if (GeneralData.debugInfo.unlockAllLevels)
		{
			// The unlock-all debug flag treats unstarted rows as started. They show the failed
			// colour and stay clickable unless already passed.
			bStarted = true;
		}

		Color colour;
		colour = inComplete;
		// In ninja mode, a score equal to GeneralData.minigameUnlocked gets status -1 and keeps
		// the incomplete colour. The score shows as 0 and the row is not locked.
		if (GeneralData.IsNinjaMode() && nScore == GeneralData.minigameUnlocked)
		{
			progressStars[0].SetOnMultiWay(-1);
			nScore = 0;
		}
		else
		{
			// The status icon takes 0 for passed, 1 for started but not passed, and 2 for not
			// started.
			if (bPassed == true) 
			{
				colour = passed;
				progressStars[0].SetOnMultiWay (0);
				bLocked = false;
			}
			else
			{
				
				if(bStarted == true)
				{
					colour = failed;
					progressStars[0].SetOnMultiWay(1);
					bLocked = false;
					if(button)
						button.enabled = true;
				}
				else
				{
					progressStars[0].SetOnMultiWay (2);
					bLocked = true;
					if (button)
						button.enabled = false;
				}
			}
		}
		if (buttonColor)
		{
			buttonColor.ForceColor(StandardButton.ColorModV(colour, buttonColor.gameObject.GetComponent<StandardBackground>().v));



		}

		if (borderImage)
		{
			borderImage.color = StandardButton.ColorModV(colour, GetComponent<StandardBackground>().v);
		}

		for (int i = 1; i <= 3; i++)
		{
			progressStars[i].SetColor(StandardButton.ColorModV(colour, GetComponent<StandardBackground>().v));

		}

		if (UI_Score != null)
		{
			UI_Score.text = leaderboardItem.GetStringFromScore(nScore, 0);
		}

		if (UI_Time != null)
		{
			UI_Time.text = GeneralData.FormatSeconds(fTime);
		}

		// Locking hides the time and score text and disables the button. Unlocking turns all three
		// back on.
		if(bLocked == true)
		{
			if (UI_Time != null)
			{
				UI_Time.enabled = false;
			}

			if (UI_Score != null)
			{
				UI_Score.enabled = false;
			}
			if (button)
				button.enabled = false;
		}
		else
		{
			if (UI_Time != null)
			{
				UI_Time.enabled = true;
			}

			if (UI_Score != null)
			{
				UI_Score.enabled = true;
			}
			if (button)
				button.enabled = true;
		}
	}

	public void OnButtonClick()
	{
        Continue_Welcome.instance.PlayPressedOnce = true;

        // A click while the parent panel is closing is dropped, but only after PlayPressedOnce has
        // already been set.
        if (parentPanel && parentPanel.IsClosing () == true)
						return;
		ComplianceGame.RememberCurrentTopicID ();
		ComplianceGame.SetTopicByID(topicID);
        if (GeneralData.GetGameStateMode() == GeneralData.GameStateMode.Passed)
        {
            GeneralData.SetGameStateModeTo_PassedSubsequent();
        }
        GeneralData.SetGameStartRound();
        int oldScoreByTopic = GeneralData.ScoreEntry_GetTotalScoreByTopicID(topicID);
        int communalScore = ScoreSystem.GetScore();
        // Example: a shared score of 500 with 120 earned from this topic leaves 380. The replay
        // then starts from the score without the topic's earlier run.
        int updatedScore = communalScore - oldScoreByTopic;
        ScoreSystem.ForceScoreAfterLoad(updatedScore); // reset the score back to the one prior
        GeneralData.ScoreEntry_ResetLatest(topicID);//set score to 0
        if (parentPanel)
			parentPanel.RetryLevelButtonPressed ();
	}
}
