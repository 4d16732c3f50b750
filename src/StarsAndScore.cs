/*
 * Lights a results screen's stars one at a time, each with its points, e.g. 1250 as "+1,250" in an
 * English culture; TurnStarsOff hides every star and clears every score.
 */
using UnityEngine;
using TMPro;

/// <summary>
/// The stars of a results screen, each with the points it adds.
/// </summary>
public class StarsAndScore : MonoBehaviour
{
    public GameObject[] stars = new GameObject[0];
    public TextMeshProUGUI[] starScores = new TextMeshProUGUI[0];

    public void SetStarOn(int index, int value)
    {
        // The two arrays may differ in length, so an index past either one, or an empty slot, is
        // skipped for that array only.
        if (index < stars.Length && stars[index])
            stars[index].SetActive(true);
        if (index < starScores.Length && starScores[index])
            starScores[index].text = "+" + value.ToString("N0");
    }

    public void TurnStarsOff()
    {
        foreach (GameObject star in stars)
            if (star)
                star.SetActive(false);
        foreach (TextMeshProUGUI starScore in starScores)
            if (starScore)
                starScore.text = string.Empty;
    }
}
