/*
 * Shows one email-style page of a cyber security minigame and fills its sender, subject, details,
 * body, attachment, link, body images and avatar rows from a question in the game's JSON data,
 * picked by index. Awake finds child widgets by exact GameObject name and replaces the inspector
 * references with them. It then links the scrollbar, details, attachment or link, spam and reply
 * controls with explicit controller navigation, and raises onAwake at the end. FromJson runs on
 * enable and again on every OnGUI pass, but it rebuilds the page only when fromJson differs from
 * the index it last loaded successfully, kept in previousFromJson. Open and Close play the page's
 * open and close motion, and Open also restarts the countdown; Update then raises onCountedDown
 * while that countdown has run out and is not stopped.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;

public class Minigame_CyberSecurity_Page : MonoBehaviour
{
    /// <summary>
    /// Index of the question to show. A negative value makes FromJson do nothing, and changing the
    /// value at runtime makes the next FromJson call, from OnEnable or OnGUI, reload the page.
    /// </summary>
    public int fromJson = -1;

    public bool tutorial;

    /// <summary>
    /// Every TextMeshProUGUI that was active under this object when Awake ran. TestLink hit-tests
    /// only these, so texts activated later are not checked.
    /// </summary>
    private TextMeshProUGUI[] texts;

    public UnityEvent onAwake;
    public UnityEvent onCountedDown;

    public TextMeshProUGUI fromText;
    public TextMeshProUGUI subjectText;
    public TextMeshProUGUI detailsText;
    
    public TextMeshProUGUI bodyText;

    public TextMeshProUGUI attachmentText;
    public GameObject attachmentObject;

    public Image linkIcon;
    public TextMeshProUGUI linkText;
    public TextMeshProUGUI bodyText2;
    public GameObject linkObject;

    public Image bodyImageTop;
    public Image bodyImageMiddle;
    public Image bodyImageBottom;
    /// <summary>
    /// Awake appends every descendant named "Faceherd" in hierarchy order, after any entries set in
    /// the inspector. Slot i shows entry i of the question body's faceherd array.
    /// </summary>
    public List<GameObject> faceherd = new List<GameObject>();


    /// <summary>
    /// FromJson copies these four from the loaded question, and they keep their old values whenever
    /// a load is skipped. Nothing in this class reads them afterwards.
    /// </summary>
    public string answer;
    public string right;
    public string wrong;
    public string explanation;
    public EMOpenCloseMotion link;
    public GameObject detailsExpand;
    /// <summary>
    /// Optional motion on this same object. Awake closes it so the page starts closed until Open is
    /// called.
    /// </summary>
    private EMOpenCloseMotion anim;

    public Selectable scrollbar;
    public Selectable details;
    public Selectable attachOrLink;
    public Selectable spam;
    public Selectable reply;

    public SpriteNameMapping spriteNameMapping;

    /// <summary>
    /// First CountdownNumberTimer under this object, found in Awake. It may be null, and each use
    /// checks it first.
    /// </summary>
    public CountdownNumberTimer countDown { get; set; }

    /// <summary>
    /// selectables holds the active Selectables under this object, re-enabled on every OnEnable.
    /// dummy is the Selectable on this object itself, if there is one.
    /// </summary>
    Selectable[] selectables;
    Selectable dummy;

    /// <summary>
    /// Starts at -1 so the first non-negative fromJson always loads. It is set only after a
    /// question is found, so a missing question is looked up again on every call.
    /// </summary>
    private int previousFromJson = -1;

    void Awake()
    {
        dummy = GetComponent<Selectable>();

        selectables = GetComponentsInChildren<Selectable>();

        countDown = gameObject.GetComponentInChildren<CountdownNumberTimer>();

        texts = gameObject.GetComponentsInChildren<TextMeshProUGUI>();

        anim = gameObject.GetComponent<EMOpenCloseMotion>();
        if (anim)
        {
            anim.Close(true);
        }

        // Explicit mode moves focus only in the directions set here, and unset directions go
        // nowhere. Left and right from the scrollbar both go to reply.
        if (scrollbar)
        {
            Navigation navigation = Navigation.defaultNavigation;
            navigation.mode = Navigation.Mode.Explicit;
            navigation.selectOnLeft = reply;
            navigation.selectOnRight = reply;
            scrollbar.navigation = navigation;
        }

        // Down goes to the attachment or link control when one exists and otherwise wraps to
        // reply; left and right both go to the scrollbar.
        if (details)
        {
            Navigation navigation = Navigation.defaultNavigation;
            navigation.mode = Navigation.Mode.Explicit;
            navigation.selectOnUp = reply;
            if (attachOrLink)
            {
                navigation.selectOnDown = attachOrLink;
            }
            else
            {
                navigation.selectOnDown = reply;
            }
            navigation.selectOnLeft = scrollbar;
            navigation.selectOnRight = scrollbar;
            details.navigation = navigation;

            // Adds an InputWebGL only when neither the details object nor its children already
            // have one, and gives the new component an empty onSelect event if it has none, so
            // onSelect is never null.
            if (details.gameObject.GetComponentInChildren<InputWebGL>() == null)
            {
                InputWebGL inputWebGL = details.gameObject.AddComponent<InputWebGL>();

                if (inputWebGL && inputWebGL.onSelect == null)
                {
                    inputWebGL.onSelect = new UnityEvent();
                }
            }
        }

        // If details is missing, up is left unset. Down always goes to spam, even when spam is
        // null.
        if (attachOrLink)
        {
            Navigation navigation = Navigation.defaultNavigation;
            navigation.mode = Navigation.Mode.Explicit;
            if (details)
            { 
                navigation.selectOnUp = details;
            }
            navigation.selectOnDown = spam;
            navigation.selectOnLeft = scrollbar;
            navigation.selectOnRight = scrollbar;
            attachOrLink.navigation = navigation;
        }
    
        // Reply and spam form a left and right pair. Up goes to the attachment or link control, or
        // falls back to details, and down wraps to details.
        if (reply)
        {
            Navigation navigation = Navigation.defaultNavigation;
            navigation.mode = Navigation.Mode.Explicit;
            if (attachOrLink)
            {
                navigation.selectOnUp = attachOrLink;
            }
            else
            {
                navigation.selectOnUp = details;
            }
            navigation.selectOnDown = details;
            navigation.selectOnLeft = spam;
            navigation.selectOnRight = spam;
            reply.navigation = navigation;
        }

        if (spam)
        {
            Navigation navigation = Navigation.defaultNavigation;
            navigation.mode = Navigation.Mode.Explicit;
            if (attachOrLink)
            {
                navigation.selectOnUp = attachOrLink;
            }
            else
            {
                navigation.selectOnUp = details;
            }
            navigation.selectOnDown = details;
            navigation.selectOnLeft = reply;
            navigation.selectOnRight = reply;
            spam.navigation = navigation;
        }

        // The page's own Selectable gets explicit links only while it is still on Automatic, so
        // navigation set in the inspector is kept.
        if (dummy)
        {
            if (dummy.navigation.mode == Navigation.Mode.Automatic)
            { 
                Navigation navigation = Navigation.defaultNavigation;
                navigation.mode = Navigation.Mode.Explicit;
                navigation.selectOnUp = reply;
                navigation.selectOnDown = details;
                navigation.selectOnLeft = reply;
                navigation.selectOnRight = spam;
                dummy.navigation = navigation;
            }
        }

        // Find real texts.
        TextMeshProUGUI[] tmps = gameObject.GetComponentsInChildren<TextMeshProUGUI>(true);
        // Includes inactive children and matches exact names. When several objects share a name,
        // the last one in hierarchy order wins; when a name is absent, the inspector value stays.
        foreach (TextMeshProUGUI tmp in tmps)
        {
            if (tmp.gameObject.name == "Email From")
            {
                fromText = tmp;
            }

            if (tmp.gameObject.name == "Email Subject")
            {
                subjectText = tmp;
            }

            if (tmp.gameObject.name == "From")
            {
                detailsText = tmp;
            }

            if (tmp.gameObject.name == "Body Text")
            {
                bodyText = tmp;
            }

            if (tmp.gameObject.name == "Body Text 2")
            {
                bodyText2 = tmp;
            }

            if (tmp.gameObject.name == "Attachment Text")
            {
                attachmentText = tmp;
                // The attachment container is the nearest Image on the text or one of its parents,
                // and FromJson shows or hides that container.
                attachmentObject = attachmentText.GetComponentInParent<Image>().gameObject;
            }

            if (tmp.gameObject.name == "Link")
            {
                linkText = tmp;
                // The link container is the nearest Button on the text or above it. If that Button
                // sits on the page itself, linkObject is cleared, so FromJson skips the link
                // section instead of deactivating the whole page.
                linkObject = linkText.GetComponentInParent<Button>().gameObject;
                if (linkObject == gameObject)
                { 
                    linkObject = null;
                }
            }
        }

        // Same rule as the text search: inactive images are included, and the last image with a
        // matching name wins.
        Image[] images = gameObject.GetComponentsInChildren<Image>(true);
        foreach (Image image in images)
        {
            if (image.gameObject.name == "Link Icon")
            {
                linkIcon = image;
            }

            if (image.gameObject.name == "Body Image Top")
            {
                bodyImageTop = image;
            }

            if (image.gameObject.name == "Body Image Middle")
            {
                bodyImageMiddle = image;
            }

            if (image.gameObject.name == "Body Image Bottom")
            {
                bodyImageBottom = image;
            }
        }

        // Each matching Transform is added, including inactive ones. If Awake ran twice, slots
        // would be added twice.
        Transform[] ts = gameObject.GetComponentsInChildren<Transform>(true);
        foreach (Transform t in ts)
        {
            if (t.gameObject.name == "Faceherd")
            {
                faceherd.Add(t.gameObject);
            }
        }

        // Raised only after all references and navigation links are in place.
        onAwake.Invoke();
    }

    void OnEnable()
    {
        // Loads the question before re-enabling the controls; when fromJson is unchanged since the
        // last load, this call does nothing.
        FromJson();

        // Each Selectable found in Awake is switched back on, even one that other code disabled
        // while the page was hidden.
        foreach (Selectable selectable in selectables)
        {
            selectable.enabled = true;
        }
    }

    /// <summary>
    /// Returns the link motion when the mouse is over a TMP link tag in any text gathered in Awake,
    /// and null otherwise. The same motion comes back whichever text or link was hit. The camera
    /// passed in is the first Camera on this object or a parent.
    /// </summary>
    public EMOpenCloseMotion TestLink()
    {
        foreach (TextMeshProUGUI text in texts)
        {
            // Is our pointer intersecting with a link inside this text field?
            int linkIndex = TMP_TextUtilities.FindIntersectingLink(text, Input.mousePosition, gameObject.GetComponentInParent<Camera>());
            if (linkIndex != -1)
            {
                return link;
            }
        }

        return null;
    }

    /// <summary>
    /// Activates the page if needed, plays its open motion, and restarts the countdown at
    /// countDownTime so that Update can raise onCountedDown when time runs out.
    /// </summary>
    public void Open(float countDownTime)
    {
        if (!gameObject.activeSelf)
        {
            gameObject.SetActive(true);
        }

        if (anim)
        {
            anim.Open(true);
        }

        if (countDown)
        {
            countDown.SetCountDownAmount(countDownTime);
            countDown.StartCountDown();
        }
    }

    /// <summary>
    /// Only plays the close motion; the countdown keeps running and the GameObject stays active.
    /// </summary>
    public void Close()
    {
        if (anim)
        {
            anim.Close(true);
        }
    }

    /// <summary>
    /// Fires on every frame while the countdown is at or below zero and not stopped, so listeners
    /// are called again and again until something stops the countdown.
    /// </summary>
    public void Update()
    {
        if (countDown && countDown.GetCountDownTime() <= 0 && !countDown.IsStopped)
        {
            onCountedDown.Invoke();
        }
    }

    /// <summary>
    /// Toggles the expanded details panel, then fills the placeholders in its texts with the
    /// customer domain and the user's email. Just after the panel is hidden,
    /// GetComponentsInChildren without includeInactive finds no texts, so replacement happens only
    /// on opening. Once a placeholder has been replaced, later passes change nothing.
    /// </summary>
    public void Details()
    {
        if (detailsExpand)
        {
            detailsExpand.gameObject.SetActive(!detailsExpand.gameObject.activeSelf);

            foreach (TextMeshProUGUI tmp in detailsExpand.GetComponentsInChildren<TextMeshProUGUI>())
            {
                tmp.text = tmp.text.Replace("acme.e3", GameDataJSON_Data.data.customer_domain_name);
                tmp.text = tmp.text.Replace("%DOMAIN%", GameDataJSON_Data.data.customer_domain_name);
                tmp.text = tmp.text.Replace("%EMAIL%", GeneralData.UserEmailAddress);
            }
        }
    }

    /// <summary>
    /// Runs only when fromJson is non-negative, fromText is set and the index differs from the last
    /// loaded one. A null question returns before anything on the page changes.
    /// </summary>
    public void FromJson()
    {
        if (fromJson >= 0 && fromText && previousFromJson != fromJson)
        {
            MinigameQuestionCyber_Security question = null;
            question = GameDataJSON_Data.data.minigame_CYBER_SECURITY.GetQuestion(fromJson);
            if (question == null)
            { 
                return;
            }
      
            // %USER% becomes the user name, or "User" when the name is empty. The result is
            // assigned back to question.body.text, so later loads of the same question find no
            // placeholder left.
            if (GeneralData.UserName == string.Empty)
            { 
                question.body.text = question.body.text.Replace("%USER%", "User");
            }
            else
            { 
                question.body.text = question.body.text.Replace("%USER%", GeneralData.UserName);
            }

            fromText.text = question.header.from;

            if (subjectText)
            {
                subjectText.text = question.header.subject;
            }

            if (detailsText)
            {
                detailsText.text = question.header.details;
            }

            if (bodyText)
            {
                bodyText.text = question.body.text;
            }

            if (attachmentObject)
            {
                // An empty attachment name hides the attachment container; any other value shows
                // the container with that text.
                if (question.body.attach != string.Empty)
                {
                    attachmentObject.SetActive(true);
                    attachmentText.text = question.body.attach;
                }
                else
                {
                    attachmentObject.SetActive(false);
                }
            }

            if (linkObject && linkText)
            {
                // The link is handled only when both linkObject and linkText were found. An empty
                // link hides the button, and the icon state is left as it was.
                if (question.body.link != string.Empty)
                {
                    linkObject.SetActive(true);
                    linkText.text = question.body.link;
                    if (linkIcon != null)
                    {
                        // An empty icon name hides the icon; a later question with an icon
                        // shows it again.
                        if (question.body.linkIcon != string.Empty)
                        {
                            linkIcon.sprite = spriteNameMapping.FindSpriteFromName(question.body.linkIcon);
                            linkIcon.enabled = true;
                        }
                        else
                        { 
                            linkIcon.enabled = false;
                        }
                    }
                }
                else
                {
                    linkObject.SetActive(false);
                }
            }

            // The second body text shows only when the question supplies text2, so questions
            // without it collapse that block.
            if (bodyText2)
            {
                if (question.body.text2 != string.Empty)
                {
                    bodyText2.gameObject.SetActive(true);
                    bodyText2.text = question.body.text2;
                }
                else
                {
                    bodyText2.gameObject.SetActive(false);
                }
            }

            // Each body image shows only when its sprite name is non-empty, and the sprite is
            // looked up by name in spriteNameMapping. The tint is applied only when a colour
            // object is given; for example, imageTop set with imageTopColor null keeps whatever
            // colour the previous question left.
            if (bodyImageTop)
            {
                if (bodyImageTop && question.body != null && question.body.imageTop != null && question.body.imageTop != string.Empty)
                {
                    bodyImageTop.gameObject.SetActive(true);
                    if ( spriteNameMapping == null )
                    { 
                        Debug.LogError("WHAT!!");
                    }
                    bodyImageTop.sprite = spriteNameMapping.FindSpriteFromName(question.body.imageTop);
                    if (question.body.imageTopColor != null)
                    {
                        Color col;
                        col.r = question.body.imageTopColor.r;
                        col.g = question.body.imageTopColor.g;
                        col.b = question.body.imageTopColor.b;
                        col.a = question.body.imageTopColor.a;
                        bodyImageTop.color = col;
                    }
                }
                else
                {
                    bodyImageTop.gameObject.SetActive(false);
                }
            }

            if (bodyImageMiddle)
            {
                // Same rule as the top image: an empty or null sprite name hides the middle image.
                if (bodyImageMiddle && question.body.imageMiddle != null && question.body.imageMiddle != string.Empty)
                {
                    bodyImageMiddle.gameObject.SetActive(true);
                    bodyImageMiddle.sprite = spriteNameMapping.FindSpriteFromName(question.body.imageMiddle);
                    if (question.body.imageMiddleColor != null)
                    { 
                        Color col;
                        col.r = question.body.imageMiddleColor.r;
                        col.g = question.body.imageMiddleColor.g;
                        col.b = question.body.imageMiddleColor.b;
                        col.a = question.body.imageMiddleColor.a;
                        bodyImageMiddle.color =  col;
                    }
                }
                else
                {
                    bodyImageMiddle.gameObject.SetActive(false);
                }
            }

            if (bodyImageBottom)
            {
                // Same rule again for the bottom image.
                if (bodyImageBottom && question.body.imageBottom != null && question.body.imageBottom != string.Empty)
                {
                    bodyImageBottom.gameObject.SetActive(true);
                    bodyImageBottom.sprite = spriteNameMapping.FindSpriteFromName(question.body.imageBottom);
                    if (question.body.imageBottomColor != null)
                    { 
                        Color col;
                        col.r = question.body.imageBottomColor.r;
                        col.g = question.body.imageBottomColor.g;
                        col.b = question.body.imageBottomColor.b;
                        col.a = question.body.imageBottomColor.a;
                        bodyImageBottom.color = col;
                    }
                }
                else
                {
                    bodyImageBottom.gameObject.SetActive(false);
                }
            }

            answer = question.answer;
            right = question.right;
            wrong = question.wrong;
            explanation = question.explanation;

            // Marks this index as loaded only after every field is filled, so the following OnGUI
            // calls skip the rebuild.
            previousFromJson = fromJson;

            // A slot is hidden when it lies past the end of the question's faceherd array, or when
            // its entry or avatar is null. For example, with three slots and a two-entry array,
            // slot 2 is deactivated.
            if (faceherd != null)
            {
                for (int i = 0; i < faceherd.Count; i++)
                {
                    if (question.body.faceherd != null && i < question.body.faceherd.Length)
                    {
                        MinigameQuestionFaceherd faceherdbit = question.body.faceherd[i];
                        if (faceherdbit != null && faceherdbit.avatar != null)
                        {
                            faceherd[i].SetActive(true);

                            // Finds the avatar, title and text parts by exact name, including
                            // inactive ones. Each matching part sets the first Image or
                            // TextMeshProUGUI on itself or below it.
                            Transform[] ts = faceherd[i].GetComponentsInChildren<Transform>(true);
                            foreach (Transform t in ts)
                            {
                                if (t.gameObject.name == "avatar")
                                {
                                    t.GetComponentInChildren<Image>().sprite = spriteNameMapping.FindSpriteFromName(faceherdbit.avatar);
                                }

                                if (t.gameObject.name == "title")
                                {
                                    t.GetComponentInChildren<TextMeshProUGUI>().text = faceherdbit.title;
                                }

                                if (t.gameObject.name == "text")
                                {
                                    t.GetComponentInChildren<TextMeshProUGUI>().text = faceherdbit.text;
                                }
                            }
                        }
                        else
                        {
                            faceherd[i].SetActive(false);
                        }
                    }
                    else
                    {
                        faceherd[i].SetActive(false);
                    }
                }
            }
        }
    }

    /// <summary>
    /// OnGUI can run several times per frame, and previousFromJson keeps repeated calls cheap. A
    /// fromJson change made at runtime is picked up here without re-enabling the page.
    /// </summary>
    void OnGUI()
    {
        FromJson();
    }
}
