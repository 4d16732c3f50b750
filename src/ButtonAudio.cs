using UnityEngine;

/// <summary>
/// Plays the correct, wrong and neutral answer sounds.
/// </summary>
public class ButtonAudio : MonoBehaviour
{
    static ButtonAudio current;

    /// <summary>
    /// The last one awakened, else the one GeneralData holds (it may not have been active yet).
    /// </summary>
    public static ButtonAudio instance
    {
        get
        {
            if (current == null && GeneralData.Instance != null)
                current = GeneralData.Instance.buttonAudio;
            return current;
        }
    }

    public AudioSource audioSource;
    public AudioClip correctClip;
    public AudioClip wrongClip;
    public AudioClip neutralClip;

    void Awake()
    {
        current = this;
    }

    public void Correct()
    {
        Play(correctClip);
    }

    public void Wrong()
    {
        Play(wrongClip);
    }

    public void Neutral()
    {
        Play(neutralClip);
    }

    void Play(AudioClip clip)
    {
        // Clips are assets set in the Inspector; a missing one plays nothing.
        if (clip != null)
            audioSource.PlayOneShot(clip);
    }
}
