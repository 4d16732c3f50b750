/*
 * Draws a marker whose connecting line stretches from its rest point to a given world position,
 * and moves the end pieces along with it.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ScoreBarIcon : MonoBehaviour
{
    public Image                image;
    public RectTransform[]      line            = new RectTransform[4];
    public TextMeshProUGUI      playerName;
    public TextMeshProUGUI      score;

    Vector3[]   localPosition;

    // Use this for initialization
    void Start ()
    {
        // Rest positions are cached once, and Draw offsets from them, so Start must have run
        // before any Draw.
        localPosition = new Vector3[line.Length];

        for (int i = 0; i < line.Length; ++i)
        {
            if (line[i])
            {
                localPosition[i] = line[i].transform.localPosition;
            }
        }


    }

    public void Draw(Vector3 position)
    {
        position = transform.InverseTransformPoint(position);
        // The target is taken in local space and floored to a whole unit.
        position.x = Mathf.Floor(position.x);

        Vector3 scale = line[1].transform.localScale;

        scale.x = position.x - localPosition[1].x;

        if (scale.x > 0)
        {
            scale.x += 3f;
        }
        else
        {
            scale.x -= 3f;
        }
        line[1].transform.localScale = scale;

        line[2].transform.localPosition = localPosition[2] + position;
        line[3].transform.localPosition = localPosition[3] + position;
    }
}
