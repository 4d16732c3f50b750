using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// One round's row on the topic results screen: a bar with the round icon, one disc per question
/// (circle, tick and score, index = question position) and the row total.
/// </summary>
public class EndofTopic_scoreRow : MonoBehaviour
{
    public Image bar;
    public Image icon;
    public Image[] circles = new Image[0];
    public Image[] ticks = new Image[0];
    public TextMeshProUGUI[] scores = new TextMeshProUGUI[0];
    public TextMeshProUGUI totalScore;

    List<GameObject> particleEffects = new List<GameObject>();

    /// <summary>
    /// Collects the row's particle effects (also called directly when the row is reset).
    /// </summary>
    public void OnEnable()
    {
        particleEffects.Clear();
        foreach (ParticleScaler p in GetComponentsInChildren<ParticleScaler>(true))
            particleEffects.Add(p.gameObject);
        foreach (UIParticleScaler p in GetComponentsInChildren<UIParticleScaler>(true))
            particleEffects.Add(p.gameObject);
    }

    public void SetAllCircleSprites(Sprite sprite, Color colour)
    {
        foreach (Image circle in circles)
        {
            circle.sprite = sprite;
            circle.color = colour;
        }
    }

    public void HideAllTicks()
    {
        foreach (Image tick in ticks)
            tick.enabled = false;
    }

    public void SetBarColour(Color colour)
    {
        bar.color = colour;
    }

    public void SetIcon(Sprite sprite)
    {
        icon.sprite = sprite;
    }

    public void SetAllScoresToEmpty()
    {
        foreach (TextMeshProUGUI score in scores)
            score.text = string.Empty;
        totalScore.text = string.Empty;
    }

    public void DisableAllParticleEffects()
    {
        foreach (GameObject effect in particleEffects)
            if (effect)
                effect.SetActive(false);
    }

    /// <summary>
    /// Shows a disc for each of the round's questions and hides the rest.
    /// </summary>
    public void Questions(int count)
    {
        for (int i = 0; i < circles.Length; i++)
            circles[i].gameObject.SetActive(i < count);
    }

    public void SetTotalScore(string score)
    {
        totalScore.text = score;
    }

    public void SetTick(Sprite tick, Sprite circle, Color colour, string score, int position)
    {
        if (position < circles.Length)
        {
            circles[position].sprite = circle;
            circles[position].color = colour;
        }
        if (position < ticks.Length)
        {
            ticks[position].sprite = tick;
            ticks[position].enabled = tick != null;
        }
        if (position < scores.Length)
            scores[position].text = score;
    }
}
