/*
 * Caches the first Image and TextMeshProUGUI found under this object on enable, so SetSmiley can
 * then set the sprite and show the score in the given colour.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ComplaintsSmiley : MonoBehaviour
{
    private Image image;
    private TextMeshProUGUI text;
    void OnEnable()
    {
        if (image == null) { image = gameObject.GetComponentInChildren<Image>(); }
        if (text == null) { text = gameObject.GetComponentInChildren<TextMeshProUGUI>(); }
        
    }
    public void SetSmiley(Sprite smiley, int score, Color color)
    {
        image.sprite = smiley;
        text.text = score.ToString();
        text.color = color;
    }
}
