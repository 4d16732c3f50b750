using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Pulses the Image on this object between its own colour and colour while enabled. reduce is how
/// far the pulse goes towards colour (0 = no pulse). Disabling puts the image's colour back.
/// </summary>
public class ColourPingPongImage : MonoBehaviour
{
    public Color colour = Color.white;
    public float reduce = 0.15f;
    public float pulsesPerSecond = 1.0f;

    Image image;
    Color imageColour;
    bool stopped;
    float phase;

    void Awake()
    {
        ResampleColour();
    }

    /// <summary>
    /// Looked up on first use, so the setters work before Awake (on an inactive object).
    /// </summary>
    Image GetImage()
    {
        if (!image)
            image = GetComponent<Image>();
        return image;
    }

    void OnDisable()
    {
        if (image)
            image.color = imageColour;
    }

    void Update()
    {
        if (!image || stopped)
            return;
        phase += Time.deltaTime * pulsesPerSecond;
        float t = (1.0f - Mathf.Sin(phase * Mathf.PI * 2.0f + Mathf.PI * 0.5f)) * 0.5f * reduce;
        image.color = Color.Lerp(imageColour, colour, t);
    }

    /// <summary>
    /// Takes the image's current colour as the one to pulse from.
    /// </summary>
    public void ResampleColour()
    {
        if (GetImage())
            imageColour = image.color;
    }

    public void SetImageColor(Color color)
    {
        imageColour = color;
        if (GetImage())
            image.color = color;
    }

    public void SetColour(Color color)
    {
        colour = color;
    }

    /// <summary>
    /// Shows color steadily: the image and the pulse colour both become color.
    /// </summary>
    public void ForceColor(Color color)
    {
        colour = color;
        SetImageColor(color);
    }

    public void ChangeReduce(float reduce)
    {
        this.reduce = reduce;
        if (image && reduce == 0)
            image.color = imageColour;
    }

    public void StopLerp(bool stop)
    {
        stopped = stop;
        if (stop && image)
            image.color = imageColour;
    }
}
