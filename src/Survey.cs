/*
 * Runs a multi-page questionnaire. When enabled, it downloads the survey definition as JSON over
 * HTTP, loads an optional logo asset bundle, and sets the survey property; Update then counts the
 * progress steps and opens the first page. Pages follow a fixed order: dropdown selectors, star
 * ratings, single-choice radios, scales with comments, an ending page, then thanks. Each Try
 * method shows its page or, when the survey has none, falls through to the next page's Try.
 * Showing a page invokes its onEnable event, and the page's OnEnable handler rewires the shared
 * Back and Next delegates that the two buttons call. Answers collect in one SurveySendData object
 * that is serialized with JsonUtility and sent as a PUT; success reports completion through
 * HUB_Feedback and shows thanks, while failures open a retry dialogue.
 */
using BestHTTP;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

using OnRequestFinishedDelegate = BestHTTP.OnRequestFinishedDelegate;

/// <summary>
/// Awake exposes the component through the static instance field. It holds both the parsed survey
/// and every page's runtime state, so a page can be revisited without being rebuilt.
/// </summary>
public class Survey : MonoBehaviour
{
    /// <summary>
    /// Back and Next handlers of the page on screen. ClearDelegates empties both before a page
    /// registers its own, so one button press runs only one page's logic.
    /// </summary>
    private delegate void OnButtonBack();
    private delegate void OnButtonNext();
    private delegate void OnButtonStar();

    [System.Serializable]
    public class SelectData
    {
        public GameObject select;
        public TextMeshProUGUI intro;
        public TextMeshProUGUI selectName;
        public SurveyDropDown dropdownPrefab;
        public Transform selectorParent;
        public GameObject spacer;
        public UnityEvent onEnable;

        public int selectorDepth;
        public List<SurveyDropDown> questions = new List<SurveyDropDown>();
    }

    [System.Serializable]
    public class StarData
    {
        public GameObject star;
        public TextMeshProUGUI question;
        public TextMeshProUGUI subQuestion;
        public ButtonList starQuestionPrefab;
        public Transform starQuestionParent;
        public SurveyButton starButtonPrefab;
        public UnityEvent onEnable;

        /// <summary>
        /// Index of the sheet on screen. Leaving the page forwards pushes it to sheets.Count, and
        /// StarOnEnable clamps it back to the last sheet when Back returns here.
        /// </summary>
        public int sheet;
        /// <summary>
        /// One screen of up to starMaxQuestionsPerSheet rows, all from the star group at
        /// questionIndex in survey.stars.
        /// </summary>
        public class StarSheet
        {
            public int questionIndex;
            public List<ButtonList> questions = new List<ButtonList>();
        }

        public List<StarSheet> sheets = new List<StarSheet>();
    }

    [System.Serializable]
    public class RadioData
    {
        public GameObject radio;
        public TextMeshProUGUI question;
        public SurveyRadioQuestion questionPrefab;
        public SurveyRadio answerPrefab;
        public Transform questionParent;
        public TextMeshProUGUI unanswered;
        public Image unansweredImage;
        public UnityEvent onEnable;

        /// <summary>
        /// An instantiated question plus its option toggles, in the same order as the Radio's
        /// options, so a toggle's position is the answer index sent.
        /// </summary>
        public class RadioDataQuestion
        {
            public SurveyRadioQuestion question;
            public List<SurveyRadio> questions = new List<SurveyRadio>();
        }

        public int questionIndex;
        public List<RadioDataQuestion> questions = new List<RadioDataQuestion>();
    }

    [System.Serializable]
    public class ScaleData
    {
        public GameObject scale;
        public InputField inputField;
        public TextMeshProUGUI question;
        public TextMeshProUGUI start;
        public TextMeshProUGUI end;
        public TextMeshProUGUI why;
        public Text explanation;
        public ToggleGroup questionParent;
        public TextMeshProUGUI unanswered;
        public Text uncommented;
        public Image unansweredImage;
        public UnityEvent onEnable;

        /// <summary>
        /// Comment typed for one scale question plus its list of the page's shared toggles; a
        /// toggle's position in that list is the value sent.
        /// </summary>
        public class ScaleDataQuestion
        {
            public string comment;
            public List<SurveyRadio> questions = new List<SurveyRadio>();
        }

        public int questionIndex;
        public List<ScaleDataQuestion> questions = new List<ScaleDataQuestion>();
    }

    [System.Serializable]
    public class EndingData
    {
        public GameObject ending;
        public TextMeshProUGUI endingText;
        public UnityEvent onEnable;
    }

    [System.Serializable]
    public class ThanksData
    {
        public GameObject thanks;
        public TextMeshProUGUI thanksText;
        public UnityEvent onEnable;
    }

    [System.Serializable]
    public class StarQuestion
    {
        public string subQuestion;
        public int stars;

        public StarQuestion(string subQuestion, int stars)
        {
            this.subQuestion = subQuestion;
            this.stars = stars;
        }
    }

    [System.Serializable]
    public class Star
    {
        public string question;
        public List<StarQuestion> questions = new List<StarQuestion>();
    }

    [System.Serializable]
    public class Radio
    {
        public string question;
        public List<string> options = new List<string>();
    }

    [System.Serializable]
    public class Scale
    {
        public string question;
        public string start;
        public string end;
        public string why;
        public string explanation;
    }

    [System.Serializable]
    public class Like
    {
        public string question;
        public string likePlaceholder;
    }

    [System.Serializable]
    public class Selector
    {
        public string selector;
        public string unanswered;
        public List<string> options = new List<string>();

        public Selector(string selector)
        {
            this.selector = selector;
        }
    }

    [System.Serializable]
    public class Select
    {
        public string intro;
        public string selectName;
        public List<Selector> selectors = new List<Selector>();
    }

    [System.Serializable]
    public class SurveyData
    {
        /// <summary>
        /// Defaults set here and below survive when the JSON lacks those keys, because
        /// JsonUtility.FromJsonOverwrite only overwrites the fields it finds.
        /// </summary>
        public string description;
        public bool baseline;
        public int score_version;

        [System.Serializable]
        public class Survey
        {
            public string logo;
            public string title;
            public string ending;
            public string thanks;
            public Select select = new Select();
            public List<Star> stars = new List<Star>();
            public List<Radio> radios = new List<Radio>();
            public List<Scale> scales = new List<Scale>();
        }

    /// <summary>
    /// Filled from the server's wrapper JSON. When the survey is read from a file, SurveyLoaded
    /// replaces it with a new object parsed from the whole text.
    /// </summary>
    public Survey quiz;
    public int version = -1;
    public string date = "1/1/1969";
    public int quiz_question_timeout = 20;
    public int id = -1;
    public string customer_name = "our firm";
    public string customer_short_name = "our firm";
    public string customer_domain_name = "acme.com";
    public string min_app_version = "000.000.000";
}

    [System.Serializable]
    public class SurveySendData
    {
        public List<string> selectors = new List<string>();
        public List<int> stars = new List<int>();
        public List<int> radio = new List<int>();
        [System.Serializable]
        public class Scale
        {
            public int value;
            public string comment;
        }
        public List<Scale> scale = new List<Scale>();
    }

    /// <summary>
    /// Set in Awake, so it refers to the last Survey that woke.
    /// </summary>
    public static Survey instance = null;

    OnButtonBack onButtonBack;
    OnButtonNext onButtonNext;

    public SelectData selectData;
    public StarData starData;
    public RadioData radioData;
    public ScaleData scaleData;
    public EndingData endingData;
    public ThanksData thanksData;

    [Header("Other")]
    public TextMeshProUGUI title;
    public TextMeshProUGUI nextButtonText;

    public GameObject buttons;
    public GameObject buttonBack;
    public GameObject buttonNext;

    /// <summary>
    /// Parsed survey wrapper. Its quiz field becomes the survey property once LoadAssets finishes.
    /// </summary>
    SurveyData surveyData = new SurveyData();
    SurveySendData surveySendData = new SurveySendData();
    /// <summary>
    /// Star rows per sheet: a group of 7 subquestions fills sheets of 3, 3 and 1 rows.
    /// </summary>
    int starMaxQuestionsPerSheet = 3;

    /// <summary>
    /// Set by Initialise, so Update runs Initialise only once.
    /// </summary>
    bool initialised = false;

    /// <summary>
    /// Idle colour of the radio and scale hint labels. unanswered replaces it when Next finds no
    /// choice, and unansweredInputField colours the scale explanation text.
    /// </summary>
    public Color notAnswered;
    public Color unanswered;
    public Color unansweredInputField;

    public Image progress;

    /// <summary>
    /// Steps done so far; IncrementProgress and DecrementProgress set progress.fillAmount to
    /// complete divided by totalProgress.
    /// </summary>
    float complete = 0;
    public int bonus { get; private set; }

    /// <summary>
    /// Built in Initialise and resent by OnSurveyDataSent, so the completion report carries the
    /// same course and app type as the in-progress report.
    /// </summary>
    HUB_Feedback.Feedback.Data hubFeedbackData;
    HUB_Feedback.Feedback hubFeedback = new HUB_Feedback.Feedback();

    void Awake()
    {
        instance = this;
    }

    /// <summary>
    /// Each enable starts a new download. The reply arrives later in OnGetLatestSurveyFinished, and
    /// nothing else happens until survey is set.
    /// </summary>
    void OnEnable()
    {
        GetServerSurveyData(OnGetLatestSurveyFinished);
    }

    /// <summary>
    /// Polls for the survey, which LoadAssets sets only after any logo bundle has loaded, and
    /// initialises once.
    /// </summary>
    void Update()
    {
        if (!initialised && survey != null)
        {
            Initialise();
        }
    }

    /// <summary>
    /// Only an empty intro skips the dropdown page; a null intro still shows it. Because each Try
    /// method falls through to the next, the first page with content is the one shown.
    /// </summary>
    void SelectTry()
    {
        if(survey.select.intro != string.Empty)
        {
            selectData.select.SetActive(true);
            selectData.onEnable.Invoke();
        }
        else
        {
            StarTry();
        }
    }

    /// <summary>
    /// With no star groups this moves on to radios. Back from the radio page also comes here, which
    /// reopens the star page on its last sheet.
    /// </summary>
    void StarTry()
    {
        if (survey.stars.Count > 0)
        {
            starData.star.SetActive(true);
            starData.onEnable.Invoke();
        }
        else
        {
            RadioTry ();
        }
    }

    /// <summary>
    /// Shows the radio page when the survey has at least one radio question; otherwise it moves on
    /// to the scales.
    /// </summary>
    void RadioTry()
    {
        if (survey.radios.Count > 0)
        {
            radioData.radio.SetActive(true);
            radioData.onEnable.Invoke();
        }
        else
        {
            ScaleTry();
        }
    }

    /// <summary>
    /// The ending page's Back also comes here. With no scales it falls through to EndingTry, which
    /// shows the ending page again.
    /// </summary>
    void ScaleTry()
    {
        if (survey.scales.Count > 0)
        {
            scaleData.scale.SetActive(true);
            scaleData.onEnable.Invoke();
        }
        else
        {
            EndingTry();
        }
    }

    void EndingTry()
    {
        // Only an empty ending string skips the ending page, and sends the answers as its
        // Finished would; thanks follows once they are sent. A null ending still shows it.
        if (survey.ending != string.Empty)
        {
            endingData.ending.SetActive(true);
			endingData.onEnable.Invoke();
        }
        else
        {
            SendSurveyData();
        }
    }

    /// <summary>
    /// Called after a successful send. It swaps the ending page for the thanks page; when thanks is
    /// empty, nothing on screen changes.
    /// </summary>
    void ThanksTry()
	{
        if (survey.thanks != string.Empty)
        {
			endingData.ending.SetActive(false);
			thanksData.thanks.SetActive(true);
			thanksData.onEnable.Invoke();
		}
	}

    float totalProgress;
    /// <summary>
    /// totalProgress counts one extra step plus every star subquestion, radio question and scale
    /// question. For example, groups of 3 and 2 star subquestions, 4 radios and 2 scales give 1 + 5
    /// + 4 + 2 = 12.
    /// </summary>
    void Initialise()
    {
        totalProgress = 0;
        totalProgress++; // For main survey complete

        foreach(Star s in survey.stars)
        {
            totalProgress += s.questions.Count;
        }

        totalProgress += survey.radios.Count;
        totalProgress += survey.scales.Count;

        initialised = true;
        title.text = survey.title;

        // The first page opens before the hub gets its in-progress report, sent with progress -1.
        // OnSurveyDataSent later resends the same object marked complete.
        SelectTry();

        hubFeedbackData = new HUB_Feedback.Feedback.Data(GeneralData.CourseMnemonic, APPTYPE.CORE, 0, 0, 0, 0, 0);
        hubFeedbackData.progress = -1;
        hubFeedbackData.appType = APPTYPE.PULSE_SURVEY;
        hubFeedbackData.status = HUB_Feedback.Status.inProgress;
        hubFeedback.Send(hubFeedbackData);
    }

    /// <summary>
    /// Called by the Next button; it runs whichever handler the visible page registered. Until some
    /// page's OnEnable has registered one, the delegate is null and invoking it throws.
    /// </summary>
    public void ClickOnButtonNext ()
    {
        onButtonNext ();
    }

    public void ClickOnButtonBack ()
    {
        onButtonBack ();
    }

	/// <summary>
	/// Removes each handler from both delegates, leaving them null. Each page's OnEnable then adds
	/// its handlers with +=, and no earlier page's handlers fire.
	/// </summary>
	void ClearDelegates ()
    {
        Delegate[] list;

        if (onButtonBack != null)
        {
            list = onButtonBack.GetInvocationList();
            foreach(OnButtonBack handler in list)
            {
                onButtonBack -= handler;
            }
        }

        if (onButtonNext != null)
        {
            list = onButtonNext.GetInvocationList();
            foreach (OnButtonNext handler in list)
            {
                onButtonNext -= handler;
            }
        }
    }

    #region Selector
    /// <summary>
    /// Back is hidden because this is the first page. The dropdowns are built only on the first
    /// visit: afterwards selectorDepth is above 0, so returning from the star page keeps earlier
    /// choices.
    /// </summary>
    public void SelectOnEnable ()
    {
        ClearDelegates ();

        selectData.intro.text = survey.select.intro;
        selectData.selectName.text = survey.select.selectName;

        buttonBack.SetActive(false);
        onButtonBack += SelectOnButtonBack;
        onButtonNext += SelectOnButtonNext;

        if (selectData.selectorDepth == 0)
        {
            if (selectData.questions.Count < survey.select.selectors.Count)
            {
                selectData.questions.Clear();

                for (int i = 0; i < survey.select.selectors.Count; ++i)
                {
                    Selector selector = survey.select.selectors[i];

                    SurveyDropDown dropdown = Instantiate(selectData.dropdownPrefab);
                    selectData.questions.Add(dropdown);
                    selectData.questions[selectData.questions.Count - 1].selector = selector.selector;
                    dropdown.transform.SetParent(selectData.selectorParent, false);
                    // The caption shows the selector name and the translated select prompt until
                    // SelectOnChanged replaces it with the chosen text.
                    dropdown.dropdown.captionText.text = selector.selector + " " + translate.instance.ConvertString("[select]");

                    foreach (string option in selector.options)
                    {
                        dropdown.dropdown.options.Add(new TMP_Dropdown.OptionData(option));
                    }

                    // dropdown is declared inside the loop body, so each listener captures its own
                    // dropdown and not the last one built.
                    dropdown.dropdown.onValueChanged.AddListener((int a) =>
                    {
                       SelectOnChanged(dropdown);
                    });

                    dropdown.name = selector.selector;
                    dropdown.gameObject.SetActive(true);
                }
                
                // SetParent makes the spacer the last child, so it sits after all the dropdowns.
                selectData.spacer.transform.SetParent(selectData.selectorParent, false);

                // This builds the cascade. When an option in an earlier dropdown has the same text
                // as the first option of a later dropdown, that later dropdown becomes the
                // option's child. Its first option was only a label and is removed. Each dropdown
                // can be claimed only once, via firstRemoved, and then starts hidden. An option
                // without a child keeps a null in its place.
                for (int i = 0; i < selectData.questions.Count; ++i)
                {
                    SurveyDropDown outer = selectData.questions[i];

                    // i only increases, so a dropdown's first option has already been removed
                    // before it is scanned as an outer, and its child indexes line up with its
                    // remaining options. Example: A has UK and US, and B has UK, London and Leeds.
                    // B becomes A.child[0] and keeps London and Leeds, while A.child[1] stays
                    // null.
                    foreach (TMP_Dropdown.OptionData option in outer.dropdown.options)
                    {
                        outer.child.Add(null);
                        for (int j = i + 1; j < selectData.questions.Count; ++j)
                        {
                            SurveyDropDown inner = selectData.questions[j];

                            if (inner.dropdown.options.Count > 0 && option.text == inner.dropdown.options[0].text && inner.firstRemoved == false)
                            {
                                inner.firstRemoved = true;
                                inner.dropdown.options.RemoveAt(0);
                                outer.child[outer.child.Count - 1] = inner;
                                inner.gameObject.SetActive(false);
                                break;
                            }
                        }
                    }
                }

                // The send list gets one empty slot for each level along the first options' chain,
                // and selectorDepth counts those levels. SelectOnButtonNext fits the list to the
                // branch chosen. This throws if there are no selectors at all.
                SurveyDropDown surveyDropDown = selectData.questions[0];

                // In the example above the chain is A, then B; B's first remaining option, London,
                // has no child. So selectorDepth becomes 2 and two slots are added.
                while (surveyDropDown != null)
                {
                    ++selectData.selectorDepth;
                    surveySendData.selectors.Add(string.Empty);
                    if (surveyDropDown.child.Count > 0)
                    {
                        surveyDropDown = surveyDropDown.child[0];
                    }
                    else
                    {
                        surveyDropDown = null;
                    }
                }
            }
        }
    }

    public void SelectTestChildren (SurveyDropDown surveyDropDownDepth)
    {
    }
   
    /// <summary>
    /// Back handler for this page. The Back button is hidden here, and the handler does nothing.
    /// </summary>
    public void SelectOnButtonBack ()
    {
    }

    /// <summary>
    /// Only active dropdowns are checked, so hidden branches neither block Next nor add answers.
    /// Answers go into slots 0, 1, 2 and on in list order, and a slot is appended when the chosen
    /// branch shows more levels than the list holds.
    /// </summary>
    public void SelectOnButtonNext ()
    {
        // Check all visible for answers
        bool unanswered = false;

        int j = 0;
        for (var i = 0; i < selectData.questions.Count; ++i)
        {
            if (selectData.questions[i].gameObject.activeSelf)
            {
                if (selectData.questions[i].selection == string.Empty)
                {
                    selectData.questions[i].unanswered.enabled = true;
                    // Index i into selectors is valid because questions were built one per
                    // selector, in the same order.
                    selectData.questions[i].unanswered.text = translate.instance.ConvertString("Please select ") + survey.select.selectors[i].unanswered;
                    unanswered = true;
                }
                else
                {
                    if (j == surveySendData.selectors.Count)
                        surveySendData.selectors.Add(string.Empty);
                    surveySendData.selectors[j++] = selectData.questions[i].selection;
                }
            }
        }

        // An unanswered level stops Next here. Slots already written are overwritten on the next
        // attempt.
        if (unanswered)
            return;
        // The chosen branch may be deeper or shallower than the first: the list keeps one answer
        // for each of its levels.
        surveySendData.selectors.RemoveRange(j, surveySendData.selectors.Count - j);

        // The dropdown page adds one progress step each time Next gets past it.
        IncrementProgress();
        selectData.select.SetActive(false);
        StarTry();
    }

    /// <summary>
    /// Hides the whole subtree below a dropdown, depth first, so changing an upper choice also
    /// hides grandchildren shown by an earlier choice. Null entries mark options without a child.
    /// </summary>
    void SelectHideChildren(SurveyDropDown surveyDropDown)
    {
        for (int i = 0; i < surveyDropDown.child.Count; ++i)
        {
            if (surveyDropDown.child[i] == null)
                continue;
            surveyDropDown.child[i].gameObject.SetActive(false);
            SelectHideChildren(surveyDropDown.child[i]);
        }

    }

    /// <summary>
    /// Listener entry point: it finds the option now selected and passes it on.
    /// </summary>
    public void SelectOnChanged(SurveyDropDown dd)
    {
        SelectOnChanged(dd, dd.dropdown.options[dd.dropdown.value]);
    }

    /// <summary>
    /// Stores the chosen text as the dropdown's selection and shows it as the caption. It then
    /// hides the old branch and shows only the child tied to the new option.
    /// </summary>
    public void SelectOnChanged(SurveyDropDown dd, TMP_Dropdown.OptionData option)
    {
        int index = selectData.questions.IndexOf(dd);
        dd.dropdown.value = dd.dropdown.options.IndexOf(option);
        dd.dropdown.captionText.text = option.text;
        selectData.questions[index].selection = dd.dropdown.options[dd.dropdown.value].text;

        SelectHideChildren(selectData.questions[index]);

        // The child at the chosen option index is revealed. An option without a child reveals
        // nothing.
        if (dd.dropdown.value < selectData.questions[index].child.Count && selectData.questions[index].child[dd.dropdown.value] != null)
        {
            selectData.questions[index].child[dd.dropdown.value].gameObject.SetActive(true);
        }

        // Clears any warning that SelectOnButtonNext left on this dropdown.
        dd.unanswered.enabled = false;
    }

    /// <summary>
    /// fillAmount is the fraction of steps done: 3 of 12 gives 0.25. DecrementProgress below takes
    /// the opposite step.
    /// </summary>
    public void IncrementProgress()
    {
        complete += 1;
        progress.fillAmount = (complete / totalProgress);
    }

    public void DecrementProgress()
    {
        complete -= 1;
        progress.fillAmount = (complete / totalProgress);
    }
    #endregion

	#region Star
    /// <summary>
    /// Back is shown again because the dropdown page hid it. Sheets are built only on the first
    /// visit. The clamp puts a return from the radio page on the last sheet, because leaving
    /// forwards left sheet at sheets.Count.
    /// </summary>
    public void StarOnEnable()
    {
        ClearDelegates ();

        buttonBack.SetActive(true);
        onButtonBack += StarOnButtonBack;
        onButtonNext += StarOnButtonNext;

        if (starData.sheets.Count == 0)
        {
            StarInitQuestions();
        }

        if (starData.sheet >= starData.sheets.Count)
        {
            starData.sheet = starData.sheets.Count - 1;
        }

        StarQuestions();
    }

    /// <summary>
    /// Sets the header from the star group that owns the current sheet. It hides every sheet's rows
    /// and warnings, then shows only the current sheet's rows, so no warning from another sheet
    /// stays visible.
    /// </summary>
    void StarQuestions()
    {
        starData.question.text = survey.stars[starData.sheets[starData.sheet].questionIndex].question;

        for (int i = 0; i < starData.sheets.Count; ++i)
        {
            foreach (var question in starData.sheets[i].questions)
            {
                question.gameObject.SetActive(false);
                question.unanswered.enabled = false;
            }
        }

        foreach (var question in starData.sheets[starData.sheet].questions)
        {
            question.gameObject.SetActive(true);
        }
    }
 
    /// <summary>
    /// Each star group starts a new sheet and fills sheets with up to starMaxQuestionsPerSheet
    /// rows. With the limit of 3, a group of 4 subquestions fills sheets 0 and 1 (3 rows and 1
    /// row), and the next group starts on sheet 2. A group with no subquestions adds no sheet.
    /// </summary>
    void StarInitQuestions()
    {
        int currentSheet = 0;

        for (int i = 0; i < survey.stars.Count; ++i)
        {
            // Dynamically create question for each page
            {
                int currentQuestionInSheet = 0;
                // Questions on the pages
                foreach (StarQuestion question in survey.stars[i].questions)
                {
                    // One -1 slot per subquestion, in the same order the rows are added to sheets.
                    // StarOnButtonNext relies on this order when it copies ratings back using a
                    // running index.
                    surveySendData.stars.Add (-1);
                    ButtonList buttonList = Instantiate(starData.starQuestionPrefab);

                    if(currentQuestionInSheet == 0)
                    {
                        // A sheet is created only for the first row of a sheet, so currentSheet
                        // always indexes the sheet just added or still filling.
                        starData.sheets.Add(new StarData.StarSheet { questionIndex = i });
                    }

                    starData.sheets[currentSheet].questions.Add(buttonList);
                    buttonList.transform.SetParent(starData.starQuestionParent, false);
                    buttonList.subQuestion.text = question.subQuestion;

                    // One button per star: a subquestion with stars set to 5 gets five buttons,
                    // and each points back at its ButtonList.
                    for (int k = 0; k < question.stars; ++k)
                    {
                        SurveyButton button = Instantiate(starData.starButtonPrefab);
                        button.buttonList = buttonList;
                        Button b = button.GetComponentInChildren<Button>(true);
                        b.onClick.AddListener(button.OnButtonClick);
                        buttonList.buttons.Add(button);
                        button.transform.SetParent(buttonList.buttonParent.transform, false);
                        button.gameObject.SetActive(true);
                    }

                    ++currentQuestionInSheet;
                    if (currentQuestionInSheet >= starMaxQuestionsPerSheet)
                    {
                        currentQuestionInSheet = 0;
                        ++currentSheet;
                    }
                }

                // A partly filled sheet is closed so the next group starts a new one. A full sheet
                // was already closed inside the loop, so a group of exactly 3 does not skip a
                // sheet.
                if (currentQuestionInSheet > 0)
                {
                    ++currentSheet;
                }
            }
        }
    }

    /// <summary>
    /// Steps back one sheet. From the first sheet it returns to the dropdown page through
    /// SelectTry.
    /// </summary>
    public void StarOnButtonBack()
    {
        if (starData.sheet > 0)
        {
            starData.sheet--;
            StarQuestions();
        }
        else
        {
            starData.star.SetActive(false);
            SelectTry();
        }
    }

    /// <summary>
    /// A row counts as unanswered when ButtonList.Stars() returns 0. Every row on the sheet is
    /// checked, so each missing rating gets its warning at once.
    /// </summary>
    public void StarOnButtonNext()
    {
        // Check all visible for answers
        bool unanswered = false;

        foreach (ButtonList buttonList in starData.sheets[starData.sheet].questions)
        {
            if (buttonList.Stars () == 0)
            {
                buttonList.unanswered.text = translate.instance.ConvertString("Please select a rating");
                buttonList.unanswered.enabled = true;
                unanswered = true;
            }
            else
            {
                buttonList.unanswered.enabled = false;
            }
        }

        if (unanswered)
        {
            return;
        }

        starData.sheet++;
        if (starData.sheet < starData.sheets.Count)
        {
            StarQuestions();
        }
        else
        {
            // Ratings are copied into the send data only after the last sheet passes, walking
            // sheets and rows in the order the -1 slots were added.
            int i = 0;
            foreach (var sheet in starData.sheets)
            {
                foreach (ButtonList buttonList in sheet.questions)
                {
                    surveySendData.stars [i] = buttonList.Stars ();
                    ++i;
                }
            }

            starData.star.SetActive(false);
            RadioTry();
        }
    }

    #endregion

    #region Radio

    /// <summary>
    /// questionIndex is reset to 0 on every visit, so Back from the scale page reopens the first
    /// radio question, not the last. Questions are built only on the first visit, so earlier
    /// toggles stay set.
    /// </summary>
    public void RadioOnEnable ()
    {
        ClearDelegates ();

        onButtonBack += RadioOnButtonBack;
        onButtonNext += RadioOnButtonNext;

        radioData.questionIndex = 0;

        if (radioData.questions.Count == 0)
        {
            RadioInitQuestions();
        }

        if (radioData.questionIndex >= radioData.questions.Count)
        {
            radioData.questionIndex = radioData.questions.Count - 1;
        }

        RadioQuestion();
    }

    /// <summary>
    /// For each Radio it creates one question and one SurveyRadio per option, all in that
    /// question's own toggle group, so only one option can be on. Each option also receives the
    /// shared list of its siblings.
    /// </summary>
    void RadioInitQuestions()
    {
        foreach (Radio radio in survey.radios)
        {
            surveySendData.radio.Add(-1);
            radioData.questions.Add(new RadioData.RadioDataQuestion());
            RadioData.RadioDataQuestion question = radioData.questions [radioData.questions.Count - 1];

            SurveyRadioQuestion q = Instantiate(radioData.questionPrefab);
            question.question = q;

            q.transform.SetParent(radioData.questionParent.transform, false);

            foreach (string option in radio.options)
            {
                SurveyRadio a = Instantiate(radioData.answerPrefab);
                question.questions.Add(a);
                a.transform.SetParent(q.questionParent.transform, false);
                a.gameObject.SetActive(true);
                a.toggle.group = q.questionParent;
                a.text.text = option;
            }

            foreach (SurveyRadio a in question.questions)
            {
                a.questions = question.questions;
            }
        }
    }

    /// <summary>
    /// Shows only the question at questionIndex and resets the warning. It relies on survey.radios
    /// and radioData.questions having the same order and length.
    /// </summary>
    void RadioQuestion()
    {
        radioData.unansweredImage.enabled = false;
        radioData.unanswered.color = notAnswered;

        for (int i = 0; i < survey.radios.Count; ++i)
        {
            Radio radio = survey.radios [i];
            SurveyRadioQuestion q = radioData.questions [i].question;

            if (i == radioData.questionIndex)
            {
                q.gameObject.SetActive(true);
                radioData.question.text = radio.question;
            }
            else
            {
                q.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// From the first question, Back leaves for the star page; otherwise it steps to the previous
    /// question, whose toggle stays as it was left.
    /// </summary>
    public void RadioOnButtonBack()
    {
        if (radioData.questionIndex == 0)
        {
            radioData.radio.SetActive(false);
            StarTry();
        }
        else
        {
            --radioData.questionIndex;
            RadioQuestion();
        }
    }

    /// <summary>
    /// Any toggle that is on counts as an answer. After the last question, the on toggle's index
    /// for every question is copied into the send data.
    /// </summary>
    public void RadioOnButtonNext()
    {
        // Look for answer
        // if no answer show error
        // if answer move on to next

        foreach (SurveyRadio surveyRadio in radioData.questions [radioData.questionIndex].questions)
        {
            if (surveyRadio.toggle.isOn)
            {
                ++radioData.questionIndex;

                if (radioData.questionIndex < survey.radios.Count)
                {
                    RadioQuestion();
                }
                else
                {
                    radioData.radio.SetActive(false);
                    ScaleTry();
                    // Set up the send data
                    for (int i = 0; i < radioData.questions.Count; ++i)
                    {
                        for (int j = 0; j < radioData.questions[i].questions.Count; ++j)
                        {
                            if (radioData.questions[i].questions[j].toggle.isOn)
                            {
                                surveySendData.radio [i] = j;
                                break;
                            }
                        }
                    }

                    return;
                }

                return;
            }
        }

        // Reached only when no toggle on the current question is on; the index stays put.
        radioData.unanswered.color = unanswered;
        radioData.unansweredImage.enabled = true;
    }

    #endregion

    #region Scale
    /// <summary>
    /// The scale page has one input field and one set of SurveyRadio toggles, shared by every scale
    /// question. Listeners and per-question records are added only on the first visit, when
    /// questions is still empty. The clamp makes Back from the ending reopen the last scale
    /// question, since finishing left questionIndex at the count.
    /// </summary>
    public void ScaleOnEnable()
    {
        ClearDelegates ();

        onButtonBack += ScaleOnButtonBack;
        onButtonNext += ScaleOnButtonNext;

        if (scaleData.questions.Count == 0)
        {
            // Both the end of an edit and every text change store the text as the comment of
            // whichever question is current.
            scaleData.inputField.onEndEdit.AddListener ((string a) => 
                {
                    ScaleCommentOnEnd(scaleData.inputField);
                });
            
            scaleData.inputField.onValueChanged.AddListener ((string a) => 
                {
                    ScaleCommentOnEnd(scaleData.inputField);
                });

            foreach (Scale scale in survey.scales)
            {
                ScaleData.ScaleDataQuestion q = new ScaleData.ScaleDataQuestion();
                scaleData.questions.Add(q);

                // Every scale question shares the same SurveyRadio toggles found under the scale
                // page. ScaleQuestion sets them to the shown question's own answer, which Next keeps
                // in its send slot (-1 until answered).
                q.questions = scaleData.scale.GetComponentsInChildren<SurveyRadio>(true).ToList();
                surveySendData.scale.Add (new SurveySendData.Scale { value = -1 });

                int i = 0;
                foreach (SurveyRadio surveyRadio in q.questions)
                {
                    i++;
                    // The labels are numbered from 1, but the value sent is the zero-based index.
                    // A label of 1 is sent as 0.
                    surveyRadio.text.text = i.ToString ();
                    surveyRadio.toggle.group = scaleData.questionParent;
                    surveyRadio.questions = q.questions;
                }
            }
        }

        if (scaleData.questionIndex >= survey.scales.Count)
        {
            scaleData.questionIndex = survey.scales.Count - 1;
        }

        ScaleQuestion();
    }

    /// <summary>
    /// Fills the labels for the current question and hides the warning. It then turns off every
    /// toggle before restoring this question's saved value, if any, so the shared toggles show each
    /// question's own answer. Example: a saved value of 2 turns on the third toggle, labelled 3.
    /// </summary>
    void ScaleQuestion()
    {
        Scale scale = survey.scales [scaleData.questionIndex];
      
        scaleData.unanswered.color = notAnswered;

        scaleData.question.text = scale.question;
        scaleData.start.text = scale.start;
        scaleData.end.text = scale.end;
        scaleData.why.text = scale.why;

        scaleData.uncommented.text = scale.explanation;
        scaleData.uncommented.color = unansweredInputField;
        scaleData.unansweredImage.enabled = false;

        scaleData.questionParent.SetAllTogglesOff();
        if (surveySendData.scale [scaleData.questionIndex].value >= 0)
        {
            scaleData.questions [scaleData.questionIndex].questions [surveySendData.scale [scaleData.questionIndex].value].toggle.isOn = true;
        }
    }

    /// <summary>
    /// From the first scale question, Back returns to the radio page. Otherwise it goes to the
    /// previous question, whose saved value ScaleQuestion restores.
    /// </summary>
    public void ScaleOnButtonBack()
    {
        if (scaleData.questionIndex == 0)
        {
            scaleData.scale.SetActive(false);
            RadioTry();
        }
        else
        {
            --scaleData.questionIndex;
            ScaleQuestion();
        }
    }

    /// <summary>
    /// Saves the field's text as the current question's comment. It moves the progress bar one step
    /// down when the text is empty and one step up otherwise.
    /// </summary>
    public void ScaleCommentOnEnd (InputField inputField)
    {
        scaleData.questions [scaleData.questionIndex].comment = inputField.text;
        if(scaleData.questions [scaleData.questionIndex].comment == string.Empty)
        {
            DecrementProgress();
        }
        else
        {
            IncrementProgress();
        }
    }

    /// <summary>
    /// The value stored is the position of the toggle that is on. The comment is optional: only a
    /// chosen value is needed to go on. Comments are copied into the send data after the last
    /// question.
    /// </summary>
    public void ScaleOnButtonNext()
    {
        ScaleData.ScaleDataQuestion q = scaleData.questions [scaleData.questionIndex];

        foreach (SurveyRadio surveyRadio in q.questions)
        {
            if (surveyRadio.toggle.isOn)
            {
                surveySendData.scale [scaleData.questionIndex].value = q.questions.IndexOf(surveyRadio);
                ++scaleData.questionIndex;

                if (scaleData.questionIndex < survey.scales.Count)
                {
                    ScaleQuestion();
                }
                else
                {
                    for (int i = 0; i < scaleData.questions.Count; ++i)
                    {
                        surveySendData.scale[i].comment = scaleData.questions [i].comment;
                    }

                    scaleData.scale.SetActive(false);
                    EndingTry();
                }

                return;
            }
        }

        // No toggle is on, so the warning colour, the explanation text and the warning image are
        // shown.
        scaleData.unanswered.color = unanswered;
        scaleData.uncommented.text = survey.scales [scaleData.questionIndex].explanation;

        scaleData.unansweredImage.enabled = true;
    }

    #endregion

	#region Ending
	/// <summary>
	/// The Next button reads Finished here; EndingOnButtonBack sets it back to Next when leaving.
	/// </summary>
	public void EndingOnEnable()
	{
		ClearDelegates ();
        endingData.endingText.text = survey.ending;
        nextButtonText.text = translate.instance.ConvertString("Finished");
		onButtonBack += EndingOnButtonBack;
		onButtonNext += EndingOnButtonNext;
	}

	public void EndingOnButtonBack()
	{
        nextButtonText.text = translate.instance.ConvertString("Next");
        endingData.ending.SetActive(false);
		ScaleTry();
	}

	/// <summary>
	/// Finished sends the answers. The thanks page appears only later, from OnSurveyDataSent, once
	/// the server accepts them.
	/// </summary>
	public void EndingOnButtonNext()
	{
		SendSurveyData();
	}
	#endregion

	#region Thanks
	/// <summary>
	/// Hides the button bar. The Next handler registered here quits through GeneralData.
	/// </summary>
	public void ThanksOnEnable()
	{
        thanksData.thanksText.text = survey.thanks;
		ClearDelegates ();
		onButtonBack += ThanksOnButtonBack;
		onButtonNext += ThanksOnButtonNext;
        buttons.SetActive(false);
	}

	public void ThanksOnButtonBack()
	{
	}

	public void ThanksOnButtonNext()
	{
        GeneralData.Instance.Quit();
	}
	#endregion

	#region Survey Server Interface
	/// <summary>
	/// Requests the survey from SurveyURL, with the public id both in the path and as a public_id
	/// field, and returns true once it is sent. It returns false without sending when
	/// GeneralData.serverRegistrationData is null. callback runs when the request completes.
	/// </summary>
	public bool GetServerSurveyData(OnRequestFinishedDelegate callback)
    {
        GeneralData.Instance.serverPanel.Message (translate.instance.ConvertString("Getting survey questions"));
        UV.Url url = GeneralData.SurveyURL + "/" + GeneralData.Public_id;
        if (GeneralData.serverRegistrationData == null)
        {
        	Debug.LogError("Oops - GeneralData.srd is null, GetServerSurveyData skipped");
        	return false;
        }

        url.AddField("public_id", GeneralData.Public_id);
        Debug.Log((string)url);
		HTTPRequest req = new HTTPRequest(new Uri (url), HTTPMethods.Get, callback);

        // For survey quizzes as they are being changed frequently
        if (req != null)
        {
            req.DisableCache = true;
            req.Send();
        }

        return true;
    }

    /// <summary>
    /// Callback for the error dialogue: true repeats the download with the same completion handler,
    /// and false only logs.
    /// </summary>
    public void RetryLoad(bool retry)
    {
        if (retry)
        {
            GetServerSurveyData(OnGetLatestSurveyFinished);
        }
        else
        {
            Debug.LogError("What do I do here?");
        }
    }

    /// <summary>
    /// Shows the shared error dialogue with translate.errorOops before the message. The dialogue
    /// reports the user's choice to retryCallback.
    /// </summary>
    public void ShowLoadError (string errorMessage, DialogueResponseCallback retryCallback)
    {
        GeneralData.Instance.serverPanel.errorScreen.SetupDialogue(translate.errorOops + errorMessage, retryCallback);
    }

    /// <summary>
    /// A retry resends the whole current answer set, serialized again.
    /// </summary>
    public void RetrySend(bool retry)
    {
        if (retry)
        {
            SendSurveyData();
        }
        else
        {
            Debug.LogError("What do I do here?");
        }
    }

	/// <summary>
	/// Only 200 and 304 with a body load the survey; a 200 or 304 with no text does nothing. Every
	/// other status, and each failure state listed, opens the error dialogue wired to RetryLoad.
	/// </summary>
	public void OnGetLatestSurveyFinished(HTTPRequest request, HTTPResponse response)
	{
        switch (request.State)
        {
            // The request finished without any problem.
            case HTTPRequestStates.Finished:
                switch (response.StatusCode)
                {
                    case 200:
                    case 304:
                        if (response.DataAsText != null)
                        {
                            SurveyLoaded(response.DataAsText);
                        }
                        break;

                    case 201:
                    case 204: // No content - no fresh copy
                        {
                            ShowLoadError(response.StatusCode.ToString(), RetryLoad);
                        }
                        break;

                    case 401:
                    case 404: // Not authorised or user not found
                        {
                            ShowLoadError(response.StatusCode.ToString(), RetryLoad);
                        }
                        break;

                    default:
                        ShowLoadError(response.StatusCode.ToString(), RetryLoad);
                        break;
                }
                break;

            case HTTPRequestStates.Error:
            case HTTPRequestStates.Aborted:
            case HTTPRequestStates.ConnectionTimedOut:
            case HTTPRequestStates.TimedOut:
                // Mobile builds add advice about finding a better WIFI signal to the same timeout
                // message.
                if (GeneralData.IsMobileBuild)
                {
                    ShowLoadError(translate.instance.ConvertString("The server timed out. You may have a very poor internet connection.") + translate.instance.ConvertString("Please find somewhere with a better WIFI signal and try again."), RetryLoad);
                }
                else
                {
                    ShowLoadError(translate.instance.ConvertString("The server timed out. You may have a very poor internet connection.") + translate.instance.ConvertString("Please try again."), RetryLoad);
                }
                break;

            // Other request states do not end a request.
            default:
                break;
        }
	}

    /// <summary>
    /// Null until LoadAssets sets it. Update takes the change to non-null as its signal to
    /// initialise, and every page reads its questions from here.
    /// </summary>
    public SurveyData.Survey survey { get; set; }

	/// <summary>
	/// When GeneralData.DontAccessInternet() is true, the JSON is the bare survey object and is
	/// parsed into a new SurveyData.Survey. Otherwise the JSON is the full wrapper and overwrites
	/// surveyData, including quiz.
	/// </summary>
	public void SurveyLoaded(string json)
	{
        if (GeneralData.DontAccessInternet())
        { // Getting data from a file
            surveyData.quiz = new SurveyData.Survey();
            JsonUtility.FromJsonOverwrite(json, surveyData.quiz);
        }
        else
        { // From the server
            JsonUtility.FromJsonOverwrite(json, surveyData);
        }

        StartCoroutine(LoadAssets());
    }

    /// <summary>
    /// When a logo is named, it waits frame by frame for the logo bundle to finish. It then hides
    /// the server panel and publishes the survey, and Update initialises on a later frame.
    /// </summary>
    IEnumerator LoadAssets()
    {
        if (surveyData.quiz.logo != null)
        {
            GeneralDataAssetBundle.instance.LoadPulse(surveyData.quiz.logo, true);
            while (!GeneralDataAssetBundle.instance.finished)
            {
                yield return new WaitForEndOfFrame();
            }
        }

        GeneralData.Instance.serverPanel.Hide();

        survey = surveyData.quiz;

        yield return null;
    }

    /// <summary>
    /// Sends the survey answers to the server,
    /// messaging the user "Sending data".
    /// </summary>
    public bool SendSurveyData()
    {
        // The answers go as a PUT to SurveyAnswers plus the public id, with the JSON of
        // surveySendData in a session form field, for example
        // {"selectors":["UK","London"],"stars":[4,5],"radio":[0],"scale":[{"value":2,"comment":"ok"}]}.
        // The JSON is built at this call. Any exception is logged and returns false; true means
        // Send accepted the request.
        try
        {
            // Send quiz answers to Server
            UV.Url url = GeneralData.SurveyAnswers + "/" + GeneralData.Public_id;
            HTTPRequest request = new HTTPRequest(new Uri(url), HTTPMethods.Put, OnSurveyDataSent);

            if (request != null)
            {
                request.Tag = surveySendData;
                GeneralData.Instance.serverPanelLight.Message(translate.instance.ConvertString("Sending Data"));
                request.AddField("session", JsonUtility.ToJson(surveySendData));
                if (request.Send() != null)
                {
                    return true;
                }
            }
        }
        catch (Exception e)
        {
            Debug.LogError("Exception in SendSurveyData" + e.Message);
        }

        return false;
    }

    /// <summary>
    /// A finished request with an error status is reported, and the user is offered a resend. Any
    /// other status marks the hub feedback complete, resending the object built in Initialise, and
    /// shows thanks. Connection failures and timeouts also offer a resend.
    /// </summary>
    public void OnSurveyDataSent(HTTPRequest request, HTTPResponse response)
    {
        switch (request.State)
        {
            // The request finished without any problem.
            case HTTPRequestStates.Finished:
                {
                    if (GeneralData.IsStatusAnError(response.StatusCode))
                    {
                        GeneralData.ReportFail(request, response);
                        GeneralData.Instance.serverPanelLight.HideWithMessage();
                        ShowLoadError(response.StatusCode.ToString(), RetrySend);
                    }
                    else
                    {
                        hubFeedbackData.status = HUB_Feedback.Status.completeDone;
                        hubFeedback.Send(hubFeedbackData);

                        ThanksTry();
                        GeneralData.Instance.serverPanelLight.HideWithMessage();
                    }
                }
                break;

            case HTTPRequestStates.Error:
            case HTTPRequestStates.ConnectionTimedOut:
            case HTTPRequestStates.TimedOut:
                if (GeneralData.IsMobileBuild)
                {
                    ShowLoadError(translate.instance.ConvertString("The server timed out. You may have a very poor internet connection.") + translate.instance.ConvertString("Please find somewhere with a better WIFI signal and try again."), RetrySend);
                }
                else
                {
                    ShowLoadError(translate.instance.ConvertString("The server timed out. You may have a very poor internet connection.") + translate.instance.ConvertString("Please try again."), RetrySend);
                }
                break;

            default:
                break;
        }
    }

	/// <summary>
	/// Clears the survey, deactivates it and quits.
	/// </summary>
	public void Done ()
    {
        // Clearing survey makes HasSurvey false, and deactivating stops Update. A later enable
        // starts a new download from OnEnable.
        survey = null;
        this.gameObject.SetActive(false);
        GeneralData.Instance.Quit ();
    }

  	/// <summary>
  	/// True only while a survey is loaded and the component's object is inactive; after Done clears
  	/// survey, it is false.
  	/// </summary>
  	public bool HasSurvey()
    {
        return survey != null && !gameObject.activeSelf;
    }

	#endregion
}
