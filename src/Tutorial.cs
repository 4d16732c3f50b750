/*
 * Runs a timed four-stage walkthrough over a UI: an intro caption, then a flashing question
 * target, answer target and decision target, each shown with its caption from texts and its
 * overlay for time seconds. Update advances a displayState machine and calls DoFlash on every
 * frame of a stage. DoFlash uses the shared timer both to spot a stage's first frame and to drive
 * the blink. On the last stage the code applies the good or bad choice through SetButton, tells
 * the parent Minigame_AML's minigameTutorial to move on, and deactivates itself.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class Tutorial : MonoBehaviour
{
    public GameObject question;
    public GameObject answer;
    public GameObject decision;

    public GameObject questionHighlight;
    public GameObject answerHighlight;
    public GameObject decisionHighlight;

    /// <summary>
    /// Indexed by displayState value, so it needs at least four entries, though entries may be
    /// null. Each stage's overlay is moved under this object as its first child, so it draws behind
    /// the other children, and it is hidden when the next stage starts.
    /// </summary>
    public GameObject[] overlays;

    /// <summary>
    /// Chooses whether flashing, SetButton and ClearButton use the tab handler's Good or Bad calls.
    /// </summary>
    public bool good = true;

    /// <summary>
    /// Seconds each stage stays on screen; the same value is used for all four stages.
    /// </summary>
    public float time = 2f;

    /// <summary>
    /// Seconds spent in the current stage. It is reset to zero on every transition, and DoFlash
    /// treats exactly zero as a stage's first frame.
    /// </summary>
    private float timer = 0f;
    private displayState state = displayState.start;

    /// <summary>
    /// These colours are captured on a stage's first frame so that the restore phase and a forced
    /// restore can put the target back. currentObj remembers which object they came from.
    /// </summary>
    private Color originalTextColor;
    private Color originalImageColor;
    private GameObject currentObj;
    /// <summary>
    /// Highlight for the stage in progress. DoFlash shows it on the first frame and hides it on a
    /// forced restore.
    /// </summary>
    private GameObject highlight;

    /// <summary>
    /// Captions indexed by stage: 0 intro, 1 question, 2 answer, 3 decision. All four must exist,
    /// because captions 2 and 3 are hidden on the way out even when their targets are null.
    /// </summary>
    public List<TextMeshProUGUI> texts = new List<TextMeshProUGUI>();

    private void Awake()
    {
        foreach (TextMeshProUGUI smt in texts)
        {
            smt.gameObject.SetActive(false);
        }

        if (questionHighlight)
        {
            questionHighlight.SetActive(false);
        }

        if (answerHighlight)
        {
            answerHighlight.SetActive(false);
        }

        if (decisionHighlight)
        {
            decisionHighlight.SetActive(false);
        }
        // The object starts hidden, so Update only runs once another script activates it.
        gameObject.SetActive(false);
    }

    // Update is called once per frame
    void Update()
    {
        switch (state)
        {
            case displayState.start:
                // An inactive caption marks the first frame of the stage, so this setup runs once
                // per stage.
                if (!texts[0].gameObject.activeSelf)
                {
                    texts[0].gameObject.SetActive(true);
                    if (overlays[0] != null)
                    {
                        overlays[0].SetActive(true);
                        overlays[0].transform.SetParent(gameObject.transform);
                        overlays[0].transform.SetAsFirstSibling();
                    }

                }
                timer += Time.deltaTime;
                if (timer >= time)
                {
                    state = displayState.showQuestion;
                    timer = 0f;
                    texts[0].gameObject.SetActive(false);
                }
                break;
            case displayState.showQuestion:
                if(!texts[1].gameObject.activeSelf)
                {
                    highlight = questionHighlight;
                    texts[1].gameObject.SetActive(true);
                }
                // DoFlash is called before the timer advances so that it sees timer == 0 on the
                // stage's first frame and does its setup there.
                DoFlash(question);
                timer += Time.deltaTime;
                if (timer >= time)
                {
                    // A forced restore puts the question back to its captured colours and hides
                    // the highlight before the state moves on.
                    DoFlash(question, true);
                    state = displayState.showAnswer;
                    timer = 0f;
                    texts[1].gameObject.SetActive(false);
                }
                break;
            case displayState.showAnswer:
                // we may not have any answers to activate
                if (answer != null)
                {
                    if (!texts[2].gameObject.activeSelf)
                    {
                        highlight = answerHighlight;
                        texts[2].gameObject.SetActive(true);
                    }
                    DoFlash(answer);
                    timer += Time.deltaTime;
                    if (timer < time)
                    {
                        // Stay in this stage. The transition code below is shared with the
                        // no-answer path, which falls straight through to it.
                        return;
                    }
                }
                else if (overlays[(int)state-1] != null)
                {
                    // No answer flashes, so the question step's overlay is hidden here.
                    overlays[(int)state-1].SetActive(false);
                }
                // With a null answer this call returns at once inside DoFlash.
                DoFlash(answer, true);
                state = displayState.showDecision;
                timer = 0f;
                texts[2].gameObject.SetActive(false);
                break;
            case displayState.showDecision:
                // we may not have any decisions to activate
                if (decision != null)
                {
                    if (!texts[3].gameObject.activeSelf)
                    {
                        highlight = decisionHighlight;
                        texts[3].gameObject.SetActive(true);
                    }
                    DoFlash(decision);
                    timer += Time.deltaTime;
                    if (timer < time)
                    {
                        return;
                    }
                }
                // Reached after the decision has flashed for time seconds, or at once when
                // decision is null. SetButton restores the last flashed object and applies the
                // good or bad choice.
                SetButton();
                DoFlash(decision, true);
                // Needs a Minigame_AML above this object with a non-null minigameTutorial, since
                // neither result is null-checked.
                gameObject.GetComponentInParent<Minigame_AML>().minigameTutorial.NextElement();
                // Deactivating stops Update until the object is activated again.
                gameObject.SetActive(false);
                timer = 0f;
                texts[3].gameObject.SetActive(false);
                break;
        }
    }

    private void DoFlash(GameObject go)
    {
        DoFlash(go, false);
    }

    /// <summary>
    /// Flashes go by alternating two phases of a quarter second each. On a stage's first frame it
    /// captures go's colours, moves the highlight onto it and swaps the previous stage's overlay
    /// for this one. forceOn skips the dim phase and the new overlay, so it only restores colours
    /// and hides the highlight.
    /// </summary>
    private void DoFlash(GameObject go, bool forceOn)
    {
        if (go == null)
        {
            return;
        }

        // Both searches include inactive children. When go has no text of its own, the text on its
        // direct parent is used, which requires go to have a parent.
        Image i = go.GetComponentInChildren<Image>(true);
        TextMeshProUGUI t = go.GetComponentInChildren<TextMeshProUGUI>(true);
        if (t == null)
        {
            t = go.transform.parent.GetComponent<TextMeshProUGUI>();
        }
        if (timer == 0f)
        {
            if (t)
            {
                // currentObj is set whenever a text or an image is found, so SetButton can later
                // restore whatever was flashed last.
                currentObj = go;
                originalTextColor = t.color;
            }
            if (i)
            {
                currentObj = go;
                originalImageColor = i.color;
            }

            if (highlight)
            {
                highlight.SetActive(true);
                highlight.transform.position = go.transform.position;
            }

            // The previous stage's overlay, at index state-1, is hidden here; the start stage has
            // no stage before it.
            if (state != displayState.start)
            {
                if (overlays[(int)state-1] != null)
                {
                    overlays[(int)state-1].SetActive(false);
                }
            }

            if (overlays[(int)state] != null && !forceOn)
            {
                overlays[(int)state].SetActive(true);
                overlays[(int)state].transform.SetParent(gameObject.transform);
                overlays[(int)state].transform.SetAsFirstSibling();
                // The overlay is placed at the target's position, while the intro overlay keeps
                // its own position.
                overlays[(int)state].transform.position = go.transform.position;
            }
        }

        // timer*2 % 1 < 0.5 holds when timer mod 0.5 < 0.25. At timer 0.1 the value is 0.2 (dim
        // phase), at 0.3 it is 0.6 (restore phase) and at 0.6 it is 0.2 again, so the target
        // blinks twice a second.
        if (((timer * 2) % 1.0f < 0.5f) && !forceOn)
        {

            if (i)
            {
                // Targets inside a Minigame_AML_TabHandler are flashed by calling OnClickedGood or
                // OnClickedBad, chosen by good, with false here and true in the other phase,
                // instead of being recoloured. The answer stage is the exception.
                if (go.GetComponentInParent<Minigame_AML_TabHandler>() != null && state != displayState.showAnswer)
                {
                    if (good)
                    {
                        go.GetComponentInParent<Minigame_AML_TabHandler>().OnClickedGood(false);
                    }
                    else
                    {
                        go.GetComponentInParent<Minigame_AML_TabHandler>().OnClickedBad(false);
                    }
                }
                else if (i.GetComponentInParent<Button>() != null)
                {
                    //If the image is on a button, we change its colour instead of hiding it
                    i.color = originalImageColor * 0.8f;
                }
                else
                {
                    // Images that are neither on a button nor under a tab handler are simply
                    // hidden for the dim phase.
                    i.enabled = false;
                }
            }
            if (t)
            {
                if (i)
                {
                    // When the image sits on a button, the text keeps its colour; otherwise the
                    // text turns red for the dim phase.
                    if (i.GetComponentInParent<Button>() == null)
                    {
                        t.color = Color.red;
                    }
                }
                else
                {
                    t.color = Color.red;
                }
            }
        }
        else
        {
            if (i)
            {
                if (go.GetComponentInParent<Minigame_AML_TabHandler>() != null && state != displayState.showAnswer)
                {
                    if (good)
                    {
                        go.GetComponentInParent<Minigame_AML_TabHandler>().OnClickedGood(true);
                    }
                    else
                    {
                        go.GetComponentInParent<Minigame_AML_TabHandler>().OnClickedBad(true);
                    }
                }
                else
                {
                    // Re-enabled and restored from the colour captured on the stage's first frame.
                    i.enabled = true;
                    i.color = originalImageColor;
                }
            }
            if (t)
            {
                t.color = originalTextColor;
            }
            // Only a forced restore at a stage's end hides the highlight; the ordinary restore
            // phase leaves it visible between blinks.
            if (forceOn)
            {
                if (highlight)
                {
                    highlight.SetActive(false);
                }
            }
        }
    }

    /// <summary>
    /// Restores the most recently flashed object, then calls OnClickedGood(true) or
    /// OnClickedBad(true) on the decision's tab handler. When decision is set, it must have a
    /// Minigame_AML_TabHandler above it.
    /// </summary>
    public void SetButton()
    {
        DoFlash(currentObj, true);

        if (decision != null)
        {
            if (good)
            {
                decision.GetComponentInParent<Minigame_AML_TabHandler>().OnClickedGood(true);
            }
            else
            {
                decision.GetComponentInParent<Minigame_AML_TabHandler>().OnClickedBad(true);
            }
        }
    }

    /// <summary>
    /// Calls OnClickedToggleGood when good is set and OnClickedToggle otherwise. Like SetButton, it
    /// needs a handler above decision and does nothing when decision is null.
    /// </summary>
    public void ClearButton()
    {
        if (decision != null)
        {
            if(good)
            {
                decision.GetComponentInParent<Minigame_AML_TabHandler>().OnClickedToggleGood();
            }
            else
            {
                decision.GetComponentInParent<Minigame_AML_TabHandler>().OnClickedToggle();
            }
        }
    }

    /// <summary>
    /// The values 0 to 3 double as indices into overlays and texts, so reordering the members
    /// changes which overlay and caption each stage uses.
    /// </summary>
    private enum displayState
    {
        start,
        showQuestion,
        showAnswer,
        showDecision,
    }
}
