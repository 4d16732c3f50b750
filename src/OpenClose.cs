using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Fades a CanvasGroup in or out over time. Child buttons are disabled while closing and are
/// enabled again once fully open.
/// </summary>
public class OpenClose : MonoBehaviour
{
  public float fadeInTime = 0.5f;     // How long in seconds to fade in
  public float fadeOutTime = 0.5f;    // How long in seconds to fade out
  public bool disableOnClose = true;  // Should the object be disabled when fade out

  enum State { open, close };

  private CanvasGroup canvasGroup;  // Object to get the current alpha
  private Button[] buttons;         // Buttons are disabled until the fade in is complete
  private float timer;              // Used to count down the opacity
  private State state;    // Are we open or closeing?
  private bool initialized;

  void OnEnable()
  {
    if (!initialized)
      Initialize();
  }

  void Initialize()
  {
    // An existing CanvasGroup anywhere below the object is reused, and one is added to this object
    // only if none is found.
    buttons = GetComponentsInChildren<Button>(true); // the second true allows buttons to be disabled and they won't be missed
    canvasGroup = GetComponentInChildren<CanvasGroup>(true);

    if (canvasGroup == null)
    {
      canvasGroup = gameObject.AddComponent<CanvasGroup>();
    }

    state = State.open;

    initialized = true;
  }

  public void Open(bool force = false)
  {
    if (!initialized)
      Initialize();

    // When forced, the alpha goes straight to 1 and the buttons are enabled on this same call.
    if (force)
      timer = 1;

    state = State.open;

    gameObject.SetActive(true);

    // Update is called directly so the change shows this frame, before the next Update.
    Update();
  }

  public void Close(bool force = false)
  {
    if (!initialized)
      Initialize();

    if (force)   // Make the object fully transparent straight away
      timer = 0;

    state = State.close;

    foreach (Button b in buttons)  // Disable Buttons until we get back to 0 again
      b.interactable = false;

    Update();
  }

  void Update()
  {
    switch (state)
    {
      case State.open:

        // If the panel is closed, open it
        if (!gameObject.activeSelf)
          gameObject.SetActive(true);

        // The timer runs from 0 to 1. With a fadeInTime of 0.5, each second adds 2, so the fade
        // takes half a second.
        timer += Time.deltaTime / fadeInTime;
        timer = Mathf.Clamp(timer, 0, 1);
        canvasGroup.alpha = timer;

        // If we have now opened enable the buttons
        if (timer == 1)
          foreach (Button b in buttons)
            if (!b.interactable)
              b.interactable = true;

        break;
      case State.close:

        timer -= Time.deltaTime / fadeOutTime;
        timer = Mathf.Clamp(timer, 0, 1);
        canvasGroup.alpha = timer;

        // Without disableOnClose, the object stays active at alpha 0 and can still receive Update.
        if (timer == 0 && disableOnClose)
          gameObject.SetActive(false);

        break;
    }
  }
}
