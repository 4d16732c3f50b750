/*
 * Runs a medication-round quiz. The player sees wristband and patient-record text, accepts or
 * rejects the patient, then assigns route icons as doses to each prescribed drug or rejects the
 * drug. Question data comes from GameDataJSON_Data.data.minigame_NHS. QuestionReady fills the UI
 * and resets per-question state, Accept and Reject judge the patient, AddDose, RemoveDose and
 * RejectDrug edit the current drug's sprites array, and Administer grades the drugs against their
 * accept and reject texts, route and doseAmount. Results go through ShowCorrect or ShowIncorrect,
 * and NextQuestion either loads the next question or shows the summary once questionCount runs
 * out. Player choices are stored in the shared question objects, so QuestionReady clears them each
 * time a question is shown.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

[System.Serializable]
public class PatientInfo
{
    public string name;
    public string hospitalNumber;
    public string DOB;
    public string ward;
    public string gender;
}

[System.Serializable]
public class Drug
{
    public string schedule;
    public string route;
    public string name;
    public string dose;
    /// <summary>
    /// Number of route icons the player must place for the dose to be graded correct.
    /// </summary>
    public int doseAmount;
    /// <summary>
    /// A text starting with "CORRECT" marks giving this drug as the right choice; otherwise this
    /// text is the explanation shown when the player gives the drug.
    /// </summary>
    public string accept;   
    /// <summary>
    /// Same convention for rejecting the drug; this text is shown when the player rejects a drug
    /// whose accept text starts with CORRECT.
    /// </summary>
    public string reject;
    /// <summary>
    /// Set when SetDrug displays the drug; acceptDrugsNotReady stays shown until every drug of the
    /// question has it set.
    /// </summary>
    public bool viewed;
    /// <summary>
    /// The player's placed icons, one per dose slot; slot 0 holding the reject sprite means the
    /// whole drug was rejected.
    /// </summary>
    public Sprite[] sprites = new Sprite[10];
}


[System.Serializable]
public class MinigameQuestionNHS
{
    public PatientInfo wristbandInfo;

    public string drip;
    /// <summary>
    /// Name looked up through MinigameIcons for the character image; if no sprite is found the
    /// current image is kept.
    /// </summary>
    public string icon;

    public PatientInfo patientInfo;
    public string allergies;
    /// <summary>
    /// Accept needs this to equal "CORRECT" exactly; any other text is shown as the explanation and
    /// fails the patient check.
    /// </summary>
    public string accept;
    /// <summary>
    /// Reject treats a leading "CORRECT" as success and shows the text with the marker removed;
    /// otherwise the text explains the mistake.
    /// </summary>
    public string reject;

    public Drug[] drugs = new Drug[0];

}



[System.Serializable]
public class Minigame_NHS_Data : Minigame_data_base
{
    public MinigameQuestionNHS[] questions = new MinigameQuestionNHS[0];

    public override uint NumberOfQuestions()
    {
        return (uint)questions.Length;
    }

    public MinigameQuestionNHS GetQuestion()
    {
       
        // Reads through QuestionIndexes at the current QuestionIndex, both from
        // Minigame_data_base; with no questions it returns null and QuestionReady leaves the UI
        // untouched.
        if (questions.Length > 0)
            return questions[QuestionIndexes[QuestionIndex]];
        return null;
    }
}

public class Minigame_NHS : MonoBehaviour
{
    public EMOpenCloseMotion animateTabs;
    [Header("Wristband")]
    public Text drip;
    public Text wristbandName;
    public Text wristbandHosiptalNumber;
    public Text wristbandDOB;
    public Text wristbandWard;
    public Text wristbandGender;
    public GameObject character;
    [Header("Patient Info")]
    public Text allergies;
    public Text patientInfoName;
    public Text patientInfoHosiptalNumber;
    public Text patientInfoDOB;
    public Text patientInfoWard;
    [Header("Medication")]
    public Text drugNumber;
    public Text drugSchedule;
    public Text drugRoute;
    public Text drugName;
    public Text drugDose;
    public List<Image> doses = new List<Image>();

    [Header("Other")]
    public GameObject InputGobbler;
    public GameObject Leaderboard;
    public MinigameTutorial minigameTutorial;
    public Text currentTime;

    public GameObject overlaySource;
    public GameObject overlayTarget;
    public Image rejectDrug;
    public List<Image> routeIcons;

    public GameObject explanationBox;
    public GameObject correctBox;
    public GameObject summaryBox;
    public GameObject retryButton;
    public Text summaryText;

    public GameObject rejectAccept;
    public GameObject drugMenu;
    public GameObject acceptDrugsNotReady;

    /// <summary>
    /// Administration time shown in the schedule field, rounded up in QuestionReady.
    /// </summary>
    DateTime dateTime;
    
    int totalScoreThisQuestion;

    /// <summary>
    /// Set when the patient accept/reject choice was wrong; Administer then skips the drug checks
    /// and goes straight to NextQuestion.
    /// </summary>
    bool patientWrong;

    /// <summary>
    /// Questions left in the round; -1 until InitialSetup, and the summary appears once it drops to
    /// zero or below.
    /// </summary>
    private int questionCount = -1;
    

    /// <summary>
    /// Each handler's child motions are animated as one group by OpenCloseTabs.
    /// </summary>
    private List<Minigame_AML_TabHandler> mgTabHandler = new List<Minigame_AML_TabHandler>();

    /// <summary>
    /// Every child open/close motion not tagged "exclude", moved together for unstaggered opening
    /// and between questions.
    /// </summary>
    private List<EMOpenCloseMotion> animationObjects = new List<EMOpenCloseMotion>();


    private MinigameIcons iconMapping;


    private MinigameQuestionNHS currentQuestion;
    
    /// <summary>
    /// Index into currentQuestion.drugs of the drug shown in the medication panel; ShowIncorrect
    /// moves it one past the drug it reports.
    /// </summary>
    private int currentDrug;

    private bool bAwakeCalled = false;
    

    /// <summary>
    /// Seconds between tab groups when tabs open or close in sequence.
    /// </summary>
    private float openclosetabsdelay = 0.05f;

    int correctAnswers;
    int questionsAsked;

    private void Awake()
    {

        EMOpenCloseMotion[] eoc = GetComponentsInChildren<EMOpenCloseMotion>();
       foreach (EMOpenCloseMotion child in eoc)
        {
            if (child.tag != "exclude")
            {
                animationObjects.Add(child);
            }
        }
        mgTabHandler.AddRange(GetComponentsInChildren<Minigame_AML_TabHandler>());


        if (!rejectAccept.activeSelf)
        {
            rejectAccept.SetActive(true);
        }

        iconMapping = GetComponent<MinigameIcons>();

        // Result boxes and overlays start hidden; the grading methods show them.
        explanationBox.SetActive(false);
        correctBox.SetActive(false);
        summaryBox.SetActive(false);
        overlaySource.SetActive(false);
        overlayTarget.SetActive(false);

        bAwakeCalled = true;
    }

    private void Start()
    {
        InitialSetup();
    }

    /// <summary>
    /// Resets the round counters and question index, blocks input, then loads the first question.
    /// QuestionReady re-enables input only if a question exists. The second assignment to
    /// questionCount is the one in effect, giving three questions per round.
    /// </summary>
    void InitialSetup()
    {
        questionCount = 10;
        questionCount = 3;
        correctAnswers = 0;
        questionsAsked = 0;
        GameDataJSON_Data.data.minigame.QuestionIndex = 0;

        PreventUserInput();
        QuestionReady();
    }

    /// <summary>
    /// Runs on every activation, so reopening the minigame restarts the round; the tabs animate in
    /// after a 0.1 second wait.
    /// </summary>
    void OnEnable()
    {
        if (minigameTutorial)
            minigameTutorial.gameObject.SetActive(true);

        InitialSetup();

        StartCoroutine(DelayMoveInMinigame());

    }

    System.Collections.IEnumerator DelayMoveInMinigame()
    {
        yield return new WaitForSeconds(0.1f);

        MoveInMinigame();
    }


    void MoveInMinigame()
    {
        OpenAllTabs(true,openclosetabsdelay);
    }

    void MoveOutMinigame()
    {
        CloseAllTabs(false,openclosetabsdelay);
    }


    /// <summary>
    /// Does nothing unless MinigameQuestionsData.Instance exists; otherwise it closes the summary
    /// and restarts the round.
    /// </summary>
    public void Retry()
    {
        if (MinigameQuestionsData.Instance != null)
        {
            summaryBox.GetComponent<EMOpenCloseMotion>().Close();
            InitialSetup();
        }
    }

    /// <summary>
    /// Either ends the round or advances. When no questions remain it shows the summary, hides
    /// Retry on a perfect score and reports the counts. Otherwise it advances the shared question
    /// order, closes all motions, fills the next question and reopens the tabs.
    /// </summary>
    public void FinishedMoveOutMinigame()
    {
        if (questionCount <= 0)
        {
            summaryBox.SetActive(true);
            summaryBox.GetComponent<EMOpenCloseMotion>().Open();

            if (correctAnswers == questionsAsked)
                retryButton.SetActive(false);
            else
                retryButton.SetActive(true);

            summaryText.text = "You got " + correctAnswers.ToString() + " right out of " + questionsAsked.ToString();
            // The second value is asked minus correct, so 2 right of 3 sends 2 and 1.
            MinigameSummary.SendResult(correctAnswers, questionsAsked - correctAnswers);

            if (correctAnswers == questionsAsked)
                summaryText.text += "\nWell done.";
            else
                summaryText.text += "\nDo you want to try again?";
        }
        else
        {
            MinigameQuestionsData.Instance.AdvanceToNextQuestion();

            SetupQuestionData();
            QuestionReady();

            MoveInMinigame();
        }
    }

    void AllowUserInput()
    {
        if (InputGobbler.activeSelf)
            InputGobbler.SetActive(false);
    }

    void PreventUserInput()
    {
        if (!InputGobbler.activeSelf)
            InputGobbler.SetActive(true);
    }

    public IEnumerator WaitThenNextQuestion(float waitTime)
    {

        yield return new WaitForSeconds(waitTime);

        AdvanceQuestions();
    }

    /// <summary>
    /// Uses up one question and closes the tabs; the count is checked in FinishedMoveOutMinigame.
    /// </summary>
    public void AdvanceQuestions()
    {
        questionCount--;
        
        MoveOutMinigame();
    }

    void SetupQuestionData()
    {
        OpenCloseAllAnimations(animationObjects, false,false);
    }



    /// <summary>
    /// Fills the wristband, patient record, drip and allergy texts from the current question, shows
    /// the accept/reject choice, resets the drug panel to the first drug and counts the question as
    /// asked.
    /// </summary>
    public void QuestionReady()
    {
        currentQuestion = GameDataJSON_Data.data.minigame_NHS.GetQuestion();

        if (currentQuestion == null)
            return;

        currentTime.text = System.DateTime.Now.ToLocalTime().ToShortTimeString();

        Sprite icon = iconMapping.FindSpriteFromIconName(currentQuestion.icon);

        if (icon != null && character != null)
            character.GetComponent<Image>().sprite = icon;

        wristbandName.text = currentQuestion.wristbandInfo.name;
        wristbandHosiptalNumber.text = currentQuestion.wristbandInfo.hospitalNumber;
        wristbandDOB.text = currentQuestion.wristbandInfo.DOB;
        wristbandWard.text = currentQuestion.wristbandInfo.ward;
        wristbandGender.text = currentQuestion.wristbandInfo.gender;

        patientInfoName.text = currentQuestion.patientInfo.name;
        patientInfoHosiptalNumber.text = currentQuestion.patientInfo.hospitalNumber;
        patientInfoDOB.text = currentQuestion.patientInfo.DOB;
        patientInfoWard.text = currentQuestion.patientInfo.ward;

        drip.text = currentQuestion.drip;
        allergies.text = currentQuestion.allergies;

        rejectAccept.SetActive(true);
        drugMenu.SetActive(false);


        OpenCloseAllAnimations(animationObjects, true, true);

     
        currentDrug = 0;

        // Choices live in the shared question data, so the slots left from an earlier showing are
        // cleared before the first SetDrug.
        for (int i = 0; i < currentQuestion.drugs.Length; i++)
        {
            for (int j = 0; j < doses.Count; j++)
            {
                currentQuestion.drugs[i].sprites[j] = null;
            }
        }


        dateTime = System.DateTime.Now;
        // Rounds up to the next quarter hour at least five minutes away. At 10:12 this gives
        // 15-12=3, which is below 5, so 18 minutes are added and the time is 10:30. At 10:05 it
        // gives 10 minutes (10:15), and at 10:00 it gives 15 (10:15).
        int roundMinutes = 15 - dateTime.Minute %15;

        if (roundMinutes < 5)
            roundMinutes += 15;


        dateTime = dateTime + new TimeSpan(0,roundMinutes, 0);

        SetDrug();

        patientWrong = false;
        AllowUserInput();

        // Stays shown until SetDrug finds every drug viewed.
        acceptDrugsNotReady.gameObject.SetActive(true);


        questionsAsked++;
    }


    /// <summary>
    /// Grading from drug 0 makes savedCurrentDrug 0, so a full clean pass ends in ShowCorrect.
    /// </summary>
    public void AdministerFirst()
    {
        currentDrug = 0;
        Administer();
    }



    /// <summary>
    /// Shows the highlight over the route icon whose sprite matches; if none matches, the highlight
    /// keeps its previous position.
    /// </summary>
    void OverlayCorrect(Sprite sprite)
    {
        overlaySource.SetActive(true);
        foreach (Image i in routeIcons)
        {
            if (i.sprite == sprite)
            {
                overlaySource.transform.position = i.transform.position;
                break;
            }
        }
    }

    /// <summary>
    /// Grades drugs in order from currentDrug and stops at the first error. A drug whose slot 0
    /// holds the reject sprite passes only if its accept text lacks the CORRECT prefix. Any other
    /// drug needs accept marked CORRECT and reject not, every filled slot must be its route icon,
    /// and the count must equal doseAmount. A stop leaves currentDrug one past the failed drug, so
    /// a later call resumes there.
    /// </summary>
    public void Administer() {

        // Stays -1 when the patient check already failed, so the end branch goes to NextQuestion
        // without any drug check.
        int savedCurrentDrug = -1;

        if (patientWrong == false)
        {
            savedCurrentDrug = currentDrug;
            while (currentDrug < currentQuestion.drugs.Length)
            {
                Drug curDrug = currentQuestion.drugs[currentDrug];
                if (curDrug.sprites[0] == rejectDrug.sprite)
                {
                    if (curDrug.accept.StartsWith("CORRECT"))
                    {
                        OverlayCorrect(rejectDrug.sprite);

                        overlayTarget.SetActive(true);
                        overlayTarget.transform.position = doses[0].transform.position;

                        ShowIncorrect(curDrug.reject);
                        return;
                    }

                } else
                {
                    if (curDrug.reject.StartsWith("CORRECT"))
                    {
                        OverlayCorrect(rejectDrug.sprite);

                        overlayTarget.SetActive(true);
                        overlayTarget.transform.position = doses[0].transform.position;

                        ShowIncorrect(curDrug.accept);
                        return;
                    }
                    if (!curDrug.accept.StartsWith("CORRECT"))
                    {
                        OverlayCorrect(rejectDrug.sprite);

                        overlayTarget.SetActive(true);
                        overlayTarget.transform.position = doses[0].transform.position;

                        ShowIncorrect(curDrug.accept);
                        return;
                    }
                    int doseCount = 0;

                    int doseNumber = -1;


                    // Counts route icons until the first filled slot with another sprite, which
                    // marks a wrong route; empty slots are skipped. Route icons in slots 0 and 1
                    // and another icon in slot 2 give doseCount 2 and doseNumber 2.
                    for (int j = 0; j < doses.Count; j++)
                    {
                        if (curDrug.sprites[j] != null)
                        {
                            if(curDrug.sprites[j] == iconMapping.FindSpriteFromIconName(curDrug.route))
                            {
                                doseCount++;
                            } else
                            {
                                doseNumber = j;
                                break;
                            }
                        }
                    }

                    // Highlights this drug's route icon as the one to use.
                    OverlayCorrect(iconMapping.FindSpriteFromIconName(curDrug.route));


                    if (doseNumber != -1)
                    {
                        string s = "You gave some " + curDrug.name + " via the incorrect route.";
                        overlayTarget.SetActive(true);
                        overlayTarget.transform.position = doses[doseNumber].transform.position;

                        ShowIncorrect(s);

                        return;

                    }

                    if (doseCount != curDrug.doseAmount)
                    {
                        string s = string.Empty;
                        if (doseCount == 0)
                            s += "You did not administer any " + curDrug.name;
                        else
                        {
                            s += "You gave an incorrect dosage.\n";
                            s += doseCount.ToString() + " lots of " + curDrug.name + " does not give " + curDrug.dose;
                        }

                        // With nothing given the highlight goes to slot 0; otherwise it goes to
                        // the last counted slot. Three given against doseAmount 2 points at
                        // doses[2].
                        if (doseCount == 0)
                            doseCount = 1;

                        overlayTarget.SetActive(true);
                        overlayTarget.transform.position = doses[doseCount - 1].transform.position;

                        ShowIncorrect(s);

                        return;
                    }
                }



                currentDrug++;
            }
        }
        // Reached when every remaining drug passed or the patient check had failed.
        overlaySource.SetActive(false);
        overlayTarget.SetActive(false);


            // Only a pass that began at drug 0 counts as correct; a pass resumed after an error,
            // or after a failed patient check, just moves on.
            if (savedCurrentDrug == 0)
            ShowCorrect("CORRECT\nYou administered all the medication correctly.");
        else
           NextQuestion();
    }

    /// <summary>
    /// Shows the current drug, for example "Medication 2 of 3", copies its chosen icons into the
    /// dose slots and hides empty ones. The schedule text is replaced by the rounded time. With an
    /// index past the last drug, only the counter text and the viewed check run. Once every drug
    /// has been viewed it hides acceptDrugsNotReady.
    /// </summary>
    void SetDrug()
    {
        drugNumber.text = "Medication " + (currentDrug + 1).ToString() + " of " + currentQuestion.drugs.Length.ToString();

        if (currentDrug < currentQuestion.drugs.Length)
        {
            drugSchedule.text = currentQuestion.drugs[currentDrug].schedule;
            drugRoute.text = currentQuestion.drugs[currentDrug].route;
            drugName.text = currentQuestion.drugs[currentDrug].name;
            drugDose.text = currentQuestion.drugs[currentDrug].dose;
            currentQuestion.drugs[currentDrug].viewed = true;

            for (int j = 0; j < doses.Count; j++)
            {
                doses[j].sprite = currentQuestion.drugs[currentDrug].sprites[j];
                if (currentQuestion.drugs[currentDrug].sprites[j] == null)
                    doses[j].enabled = false;
                else
                    doses[j].enabled = true;
            }
            drugSchedule.text = dateTime.ToShortTimeString();
        }


        for (int i = 0; i < currentQuestion.drugs.Length; i++)
           {
            if (currentQuestion.drugs[i].viewed == false)
                return;
        }

        acceptDrugsNotReady.gameObject.SetActive(false);
    }

    /// <summary>
    /// Puts the icon in the first empty slot; when all doses.Count slots are filled the click
    /// changes nothing.
    /// </summary>
    public void AddDose(Image image)
    {
        for (int j = 0; j < doses.Count; j++)
        {

            if (currentQuestion.drugs[currentDrug].sprites[j] == null)
            {            
                currentQuestion.drugs[currentDrug].sprites[j] = image.sprite;
                doses[j].sprite = currentQuestion.drugs[currentDrug].sprites[j];
                doses[j].enabled = true;
                break;
            }
        }

    }

    /// <summary>
    /// Shifts later choices down over the removed slot and clears the last one, so filled slots
    /// stay contiguous: removing index 1 from [A,B,C,empty] gives [A,C,empty,empty].
    /// </summary>
    public void RemoveDose(Image doseRemove)
    {
        int i = doses.IndexOf(doseRemove);



        for (; i < doses.Count - 1; i++)
        {
            currentQuestion.drugs[currentDrug].sprites[i] = currentQuestion.drugs[currentDrug].sprites[i + 1];
            doses[i].sprite = currentQuestion.drugs[currentDrug].sprites[i];
            if (doses[i].sprite == null)
                doses[i].enabled = false;

        }

        i = doses.Count - 1;
        currentQuestion.drugs[currentDrug].sprites[i] = null;
        doses[i].sprite = currentQuestion.drugs[currentDrug].sprites[i];
        doses[i].enabled = false;

    }

    /// <summary>
    /// Toggles rejection. It fills every slot with the given sprite, or clears all slots if slot 0
    /// already shows it. Administer recognizes rejection by slot 0 equalling rejectDrug.sprite.
    /// </summary>
    public void RejectDrug(Image image) {

        if (doses[0].sprite != image.sprite)
        {
            for (int j = 0; j < doses.Count; j++)
            {
                currentQuestion.drugs[currentDrug].sprites[j] = image.sprite;
                doses[j].sprite = currentQuestion.drugs[currentDrug].sprites[j];
                doses[j].enabled = true;
            }
        }
        else
      {
            for (int j = 0; j < doses.Count; j++)
            {
                currentQuestion.drugs[currentDrug].sprites[j] = null;
                doses[j].sprite = currentQuestion.drugs[currentDrug].sprites[j];
                doses[j].enabled = false;
            }
        }

    }

    public void IncrementDrug()
    {
        // Wraps around, so with 3 drugs index 2 goes to 0; DecrementDrug wraps 0 to the last drug.
        currentDrug++;
        currentDrug = currentDrug % currentQuestion.drugs.Length;

        SetDrug();
    }

    public void DecrementDrug()
    {
        currentDrug--;
        if (currentDrug < 0)
            currentDrug = currentQuestion.drugs.Length - 1;

        SetDrug();
    }

    /// <summary>
    /// Blocks input and opens the explanation box. With showDrug, the failing drug is displayed
    /// first and currentDrug then moves past it, which is where the next Administer call resumes.
    /// </summary>
    void ShowIncorrect(string explanation, bool showDrug = true)
    {
        PreventUserInput();

        if (showDrug)
        {
            SetDrug();
            currentDrug++;
        }

        explanationBox.SetActive(true);
        explanationBox.GetComponent<EMOpenCloseMotion>().Open();

        explanationBox.GetComponentInChildren<Text>().text = explanation;
    }

    /// <summary>
    /// Counts a correct answer, awards a fixed 50 points and shows the text with every "CORRECT"
    /// removed.
    /// </summary>
    void ShowCorrect(string correctExplanation)
    {
        correctAnswers++;

        PreventUserInput();

        correctBox.SetActive(true);
        correctBox.GetComponent<EMOpenCloseMotion>().Open();

        totalScoreThisQuestion = 50;

        correctExplanation = correctExplanation.Replace("CORRECT", string.Empty);
        correctBox.GetComponentInChildren<Text>().text = correctExplanation + "\nScore " + totalScoreThisQuestion;

        ScoreSystem.Score(totalScoreThisQuestion, null, 1.5f, false);
    }

    /// <summary>
    /// Uses up one question, loads the next one or shows the summary, then closes both result
    /// boxes.
    /// </summary>
    public void NextQuestion()
    {
     
        overlayTarget.SetActive(false);

        questionCount--;

        FinishedMoveOutMinigame();

        explanationBox.GetComponent<EMOpenCloseMotion>().Close();
        correctBox.GetComponent<EMOpenCloseMotion>().Close();
    }

    /// <summary>
    /// Swaps the accept/reject choice for the drug menu. A reject text starting with CORRECT ends
    /// the question as correct; otherwise patientWrong is set and the text is explained without
    /// changing the displayed drug.
    /// </summary>
    public void Reject()
    {
        rejectAccept.SetActive(false);
        drugMenu.SetActive(true);

        if (currentQuestion.reject.StartsWith("CORRECT"))
        {
            ShowCorrect(currentQuestion.reject);
        }
        else
        {
            patientWrong = true;
            ShowIncorrect(currentQuestion.reject, false);
        }
    }

    /// <summary>
    /// A correct accept shows nothing and leaves the player in the drug menu to give doses; any
    /// other text fails the patient check.
    /// </summary>
    public void Accept()
    {
        rejectAccept.SetActive(false);
        drugMenu.SetActive(true);

        if (currentQuestion.accept != "CORRECT")
        {
            patientWrong = true;

            ShowIncorrect(currentQuestion.accept, false);
        }
    }



    /// <summary>
    /// Coroutine that hides each tab handler's score and opens or closes its child motions, waiting
    /// fDelay between handlers so the tabs move in sequence.
    /// </summary>
    IEnumerator OpenCloseTabs(bool bOpen,bool bForce, float fDelay)
    {
        foreach (Minigame_AML_TabHandler mgth in mgTabHandler)
        {
            mgth.HideScore();
            EMOpenCloseMotion[] eoc = mgth.GetComponentsInChildren<EMOpenCloseMotion>();

            OpenCloseAllAnimations(eoc, bOpen,bForce);
            
            yield return new WaitForSeconds(fDelay);
        }
    }

    /// <summary>
    /// With a delay the tabs are staggered through the tab handlers; with none, every collected
    /// motion moves at once.
    /// </summary>
    public void OpenAllTabs(bool bForce = true, float fDelay = 0)
    {
        if (fDelay > 0)
        {
            StartCoroutine(OpenCloseTabs(true,bForce, fDelay));
        } else
        {
            foreach (EMOpenCloseMotion child in animationObjects)
            {
                child.Open(bForce);
            }
        }
    }

    public void CloseAllTabs(bool bForce = true, float fDelay = 0)
    {
        if (fDelay > 0)
        {
            StartCoroutine(OpenCloseTabs(false, bForce, fDelay));
        } else
        {
            foreach (EMOpenCloseMotion child in animationObjects)
            {
                child.Close(bForce);
            }
        }
    }


    void OpenCloseAllAnimations(List<EMOpenCloseMotion> anims, bool bOpen,bool bForce)
    {
        foreach (EMOpenCloseMotion child in anims)
        {
            if (bOpen)
                child.Open(bForce);
            else
                child.Close(bForce);
        }
    }

    void OpenCloseAllAnimations(EMOpenCloseMotion[] anims, bool bOpen, bool bForce)
    {
        foreach (EMOpenCloseMotion child in anims)
        {          
            if (bOpen)
                child.Open(bForce);
            else
                child.Close(bForce);
        }
    }

    public void TurnOnAllPulseButtonEffects(bool bTurnOn)
    {
    }

    // Switch to next question
    public void OnClicked_WongAnswer_Ok()
    {
        TurnOnAllPulseButtonEffects(false);
        AdvanceQuestions();
    }
}
