/*
 * Fills one leaderboard row or podium panel with a player's name, score, time, rank, star count
 * and avatar, and tints its background from the course style colour. SetText writes every field
 * once. Update then runs a six-second loop on rows flagged ninja that cross-fades the rank number
 * with the ninja image. The static helpers turn a score into five-digit text and a time into
 * either a day count (nudge mode) or formatted seconds.
 */
using UnityEngine;
using TMPro;
using System;
using UnityEngine.UI;
using UnityEngine.EventSystems;

// should be UI.Selectable but that causes the scroll to move if we add back
public class leaderboardItem : MonoBehaviour, ISelectHandler
{
    public TextMeshProUGUI UI_Name;
    public TextMeshProUGUI UI_Score;
    public TextMeshProUGUI UI_Time;
    public TextMeshProUGUI UI_Position;
    public TextMeshProUGUI UI_Stars;
    public Image UI_Avatar;
    public Image UI_Ninja;
    public float normalColorV;
    public float ninjaColorV;

    public Image UI_Background;

    /// <summary>
    /// nTime is ignored. The score is zero-padded to five digits, so 42 becomes "00042", and values
    /// above 99999 print all their digits.
    /// </summary>
    public static string GetStringFromScore(int score, float nTime = 0f)
    {
        return score.ToString("00000");
    }

    public static string GetStringFromTime(float nTime)
    {
        string ret;

        // In nudge mode nTime holds a day count and is truncated, so 3.7 shows as the translated
        // "Days" label followed by ": 3".
        if (NudgeData.IsNudgeMode())
        {
            ret = translate.instance.ConvertString("Days") + ": " + ((int)nTime).ToString();
        }
        else
        {
            TimeSpan time = TimeSpan.Zero;
            time += TimeSpan.FromSeconds(nTime);
            ret = GeneralData.FormatSeconds((float)time.TotalSeconds);
        }

        return ret;
    }

    public bool ninja { get; private set; }
    private int position;
    public void SetText(string name, Sprite avatarSprite, int position, int score, int stars, float nTime, bool ninja = false)
    {
        this.ninja = ninja;
        this.position = position;
        UI_Name.text = name;

        if (NudgeData.IsNudgeMode())
        {
            // Total, streak and week tables show the raw integer. Every other table treats the
            // score as hundredths of a percent: 2500 / 10000 = 0.25, which "P" formats as 25.00 %.
            switch ((NudgeData.TableType)NudgeData.Table)
            {
                case NudgeData.TableType.total:
                case NudgeData.TableType.streak:
                case NudgeData.TableType.week:
                    UI_Score.text = score.ToString();
                    break;

                default:
                    float f = score / 10000.0f;
                    UI_Score.text = f.ToString("P");
                    break;
            }
        }
        else
        {
            UI_Score.text = GetStringFromScore(score, nTime);
        }

        if (UI_Time)
        {
            UI_Time.text = GetStringFromTime(nTime);
        }
        if (UI_Position)
        {
            UI_Position.text = this.position.ToString();
        }
        UI_Avatar.sprite = avatarSprite;

        if (UI_Stars)
        {
            UI_Stars.text = stars.ToString();
        }

        if (UI_Ninja)
        {
            // The ninja image starts hidden, and Update enables it only when the row is ninja and
            // has a UI_Position to alternate with.
            UI_Ninja.enabled = false;       // Let the Update() take care of the setup
        }
        if (UI_Background)
        {
            // Ninja rows pass ninjaColorV instead of normalColorV to ColorModV, giving them a
            // different variant of the same course background colour.
            if (ninja)
            {
                UI_Background.color = StandardButton.ColorModV(GeneralData.Instance.courseDataLoader.courseData.style.backgroundColor, ninjaColorV);
            }
            else
            {
                UI_Background.color = StandardButton.ColorModV(GeneralData.Instance.courseDataLoader.courseData.style.backgroundColor, normalColorV);
            }
        }
    }

    public void OnSelect(BaseEventData eventData)
    {
    }

    private void Update()
    {
        if (ninja && UI_Position && UI_Ninja)
        {
            UI_Ninja.enabled = true;
            // The loop runs on a 6 s cycle. From 0 to 1 s the rank fades in while the ninja image
            // fades out. From 1 to 3 s only the rank shows. From 3 to 4 s the ninja image fades
            // in. From 4 to 6 s only the ninja image shows. For example, at Time.time 7.5, 7.5 % 6
            // = 1.5, so the rank is solid white.
            float fTime = Time.time % 6f;
            Color col = Color.white;
            if (fTime < 1f)
            {
                fTime = fTime % 1f;
                col.a = fTime;

                UI_Position.color = col;

                col.a = 1f - col.a;
                UI_Ninja.color = col;
            }
            else if (fTime < 3f)
            {
                UI_Position.color = Color.white;
                UI_Ninja.color = Color.clear;
            }
            else if (fTime < 4f)
            {
                fTime -= 3f;
                fTime = fTime % 1f;
                col.a = fTime;

                UI_Ninja.color = col;

                col.a = 1f - col.a;
                UI_Position.color = col;
            }
            else if (fTime < 6f)
            {
                UI_Position.color = Color.clear;
                UI_Ninja.color = Color.white;
            }
        }
    }
}
