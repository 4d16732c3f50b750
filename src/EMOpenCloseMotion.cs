using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Opens and closes a UI element. There is no animation engine, so a motion reaches its end state
/// at once: Open activates the object and Close deactivates it when disableAfterClose is set.
/// onOpened/onClosed stand for the scene's "motion finished" hooks.
/// </summary>
public class EMOpenCloseMotion : EMBaseMotion
{
    [System.Serializable]
    public class Easing
    {
        public float time = 0.25f;
    }

    [System.Serializable]
    public class MotionProperties
    {
        public bool isMove = true;
        public Easing moveEasing = new Easing();
    }

    public bool OpenAtStart = true;
    public bool disableAfterClose = true;
    public bool triggeredAnimation = false;
    public MotionProperties openProp = new MotionProperties();
    public MotionProperties closeProp = new MotionProperties();
    public UnityEvent onOpened = new UnityEvent();
    public UnityEvent onClosed = new UnityEvent();

    bool stateSet;

    void Start()
    {
        // A state set before Start (by a panel or a Close) wins over OpenAtStart.
        if (OpenAtStart && !stateSet)
            Open(true);
    }

    public void Open(bool force = false)
    {
        stateSet = true;
        if (!gameObject.activeSelf)
            gameObject.SetActive(true);
        CanvasGroup canvasGroup = GetComponent<CanvasGroup>();
        if (canvasGroup)
            canvasGroup.alpha = 1;
        motionState = MotionState.Open;
        onOpened.Invoke();
    }

    /// <summary>
    /// A motion that is already closed does not move, so it reports no "finished" (onClosed).
    /// </summary>
    public void Close(bool force = false)
    {
        bool moves = motionState != MotionState.Closed;
        stateSet = true;
        motionState = MotionState.Closed;
        if (disableAfterClose && gameObject.activeSelf)
            gameObject.SetActive(false);
        if (moves)
            onClosed.Invoke();
    }

    public void OpenClose(bool open = true)
    {
        if (open)
            Open();
        else
            Close();
    }

    /// <summary>
    /// Hides the element without deactivating it (its CanvasGroup, if any, goes transparent).
    /// </summary>
    public void HideUIElement()
    {
        CanvasGroup canvasGroup = GetComponent<CanvasGroup>();
        if (canvasGroup)
            canvasGroup.alpha = 0;
    }

    public void SetStateToClose()
    {
        stateSet = true;
        motionState = MotionState.Closed;
    }
}
