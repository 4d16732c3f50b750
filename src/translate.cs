/*
 * Localises UI text at runtime from JSON dictionaries held in TextAssets. On its first enable the
 * component becomes the shared instance and maps the device's system language to a language name.
 * It then loads every general translation asset whose name contains that name, plus the first
 * matching course asset, and rewrites the Text and TextMeshProUGUI components under its own
 * object. Lookups search the loaded dictionaries in load order and take the first hit. Text
 * written as [key] is looked up, plain text is replaced only on a hit, and ![text] is shown
 * literally and kept for ChangeString.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class TranslationData
{
    /// <summary>
    /// Filled by Newtonsoft from JSON shaped as an object whose data property maps keys to
    /// translated strings.
    /// </summary>
    public Dictionary<string, string> data = new Dictionary<string, string>();
}

public class translate : MonoBehaviour
{
    /// <summary>
    /// These hold their English keys until ProcessAllStrings replaces them with translated text.
    /// </summary>
    public static string errorOops = "Error Oops...";
    public static string errorPleaseMakeSure = "Error Please make sure...";

    //when working out what is missing check the language using [] and ![]
    [Serializable]
    public class Language
    {
        /// <summary>
        /// Compared with the enum name of Application.systemLanguage. useLanguage is the text
        /// searched for inside TextAsset names.
        /// </summary>
        public string language;
        public string useLanguage;
    }

    public List<TextAsset> translations;
    public List<Language> languages;

    /// <summary>
    /// Set by the first component to be enabled; later components leave it alone and do no
    /// processing in OnEnable.
    /// </summary>
    public static translate instance;

    private string usingLanguage = string.Empty;
    /// <summary>
    /// Set at the end of every ProcessStrings call, so after any such call ProcessAllStrings
    /// returns at once.
    /// </summary>
    private bool processed = false;
    /// <summary>
    /// Components marked ![...] are recorded here for ChangeString.
    /// </summary>
    private List<Text> untranslated = new List<Text>();
    private List<TextMeshProUGUI> untranslatedTextMeshPros = new List<TextMeshProUGUI>();
    private StreamWriter writetext;
    /// <summary>
    /// Searched in load order, so a general translation outranks the course's translation for the
    /// same key.
    /// </summary>
    private List<TranslationData> translationList = new List<TranslationData>();

    private void OnEnable()
    {
        if (instance == null)
        {
            instance = this;
            ProcessAllStrings();
        }
    }

    public void ProcessAllStrings()
    {
        if (processed)
        {
            return;
        }
        string systemLanguage = Application.systemLanguage.ToString();
        if (Debug.isDebugBuild)
        {
        }
        foreach (Language language in languages)
        {
            // The first matching entry wins. An entry whose useLanguage is empty counts as no
            // match and falls back to English.
            if (systemLanguage == language.language)
            {
                usingLanguage = language.useLanguage;
                break;
            }
        }

        if (usingLanguage == string.Empty)
        {
            Debug.LogError("Could not find language " + systemLanguage);
            usingLanguage = "English";
        }
        else
        {
            Debug.Log("Sytem language " + systemLanguage + " maps to " + usingLanguage);
        }
        
        // Every asset whose name contains the language is loaded, so one language can span several
        // files. Contains is a case-sensitive substring test.
        foreach (TextAsset translation in translations)
        {
            if (translation.name.Contains(usingLanguage))
            {
                LoadJSON(translation);
            }
        }
        // The course's own translations; the hub has no GeneralData (and no course).
        if (GeneralData.Instance != null)
            LoadCourseTranslation(GeneralData.Instance.courseDataLoader);
        // Only this object's own hierarchy, inactive children included, is translated here; other
        // objects need their own ProcessStrings call.
        ProcessStrings(gameObject);

        // These statics are converted from their keys, so a later instance (after a scene reload)
        // converts them again rather than looking up text already translated.
        errorOops = ConvertString("Error Oops...");
        errorPleaseMakeSure = ConvertString("Error Please make sure...");
    }

    public void LoadCourseTranslation(CourseDataLoader courseDataLoader)
    { 
        // Unlike the general list, only the first matching course asset is loaded. courseData must
        // be set.
        foreach (TextAsset translation in courseDataLoader.courseData.translations)
        {
            if (translation.name.Contains(usingLanguage))
            {
                LoadJSON(translation);
                break;
            }
        }
    }

    /// <summary>
    /// Returns true only when some dictionary holds the key with a non-null value, and
    /// translatedString then carries that value.
    /// </summary>
    private bool LookupTranslation(string originalString, ref string translatedString)
    {
        bool found = false;
        foreach (TranslationData translationData in translationList)
        {
            if(translationData.data.TryGetValue(originalString, out translatedString))
            {
                found = true;
                break;
            }
        }

        if (translatedString == null)
        {
            return false;
        }
        return found;
    }

    private bool TranslateTextEntry(ref string textItemString, GameObject item, string itemName)
    {
        // TrimStart and TrimEnd drop every leading '[' and trailing ']', so '[Start]' and
        // '[[Start]]' both look up 'Start'. On a miss, the string passed in is left unchanged.
        string originalString = textItemString.TrimEnd(']').TrimStart('[');
        string translation = "missing";
        if (LookupTranslation(originalString, ref translation))
        {
            textItemString = translation;
            return true;
        }
        return false;
    }

    public void ProcessStrings(GameObject go)
    {
        Text[] texts = go.GetComponentsInChildren<Text>(true);
        foreach (Text text in texts)
        {
            string trimmed = text.text;
            trimmed = trimmed.Trim();
            // On a miss, textString still holds the bracketed text, so a missing key shows as
            // '[key]' with its surrounding whitespace removed.
            if (trimmed.StartsWith("[")) // only do text boxes with [] as items that do not need translation using ![]
            {
                trimmed = trimmed.TrimEnd(']').TrimStart('[');
                string textString = text.text.Trim();
                TranslateTextEntry(ref textString, text.gameObject, text.name);
                text.text = textString;
            }
            else if (trimmed.StartsWith("![")) // mark items that do not need translation
            {
                untranslated.Add(text); // Debug marker
                // Literal text: '![Score]' becomes 'Score'.
                text.text = trimmed.TrimEnd(']').TrimStart('!').TrimStart('[');
            }
            else if (trimmed != string.Empty)
            {
                // Plain text is looked up untrimmed, so leading or trailing spaces become part of
                // the key. The text changes only on a hit.
                string textString = text.text;
                if (TranslateTextEntry(ref textString, text.gameObject, text.name))
                {
                    text.text = textString;
                }
            }
        }

        TextMeshProUGUI[] textMeshPros = go.GetComponentsInChildren<TextMeshProUGUI>(true);
        foreach (TextMeshProUGUI text in textMeshPros)
        {
            string trimmed = text.text;

            // Unlike the Text loop, the prefix checks use the raw text. So ' [key]' with leading
            // whitespace falls to the plain branch and is looked up as ' [key'.
            if (trimmed.StartsWith("[")) // only do text boxes with [] as items that do not need translation using ![]
            {
                trimmed = trimmed.Trim();
                trimmed = trimmed.TrimEnd(']').TrimStart('[');
                string textString = text.text.Trim();
                TranslateTextEntry(ref textString, text.gameObject, text.name);
                text.text = textString;
            }
            else if (trimmed.StartsWith("![")) // mark items that do not need translation
            {
                untranslatedTextMeshPros.Add(text); // Debug marker
                text.text = trimmed.TrimEnd(']').TrimStart('!').TrimStart('[');
            }
            else if (trimmed != string.Empty)
            {
                string textString = text.text;
                if (TranslateTextEntry(ref textString, text.gameObject, text.name))
                {
                    text.text = textString;
                }
            }
        }
        processed = true;
    }

    /// <summary>
    /// Logs error and text against item. When the first Minigame or MinigameIntro found from item
    /// upward is tagged EditorOnly, it returns false without logging.
    /// </summary>
    private bool Report(GameObject item, string error, string name, string text)
    {
        Minigame[] mgs = item.GetComponentsInParent<Minigame>(true);

        if (mgs.Length > 0 && mgs[0].gameObject.tag == "EditorOnly")
        {
            return false;
        }

        MinigameIntro[] mgis = item.GetComponentsInParent<MinigameIntro>(true);
        if (mgis.Length > 0 && mgis[0].gameObject.tag == "EditorOnly")
        {
            return false;
        }

        Debug.Log(error + " " + text, item);
        return true;
    }

    public string ConvertStringWithBraces(string lookupString)
    {
        // Text starting with '!' is literal and yields an empty string. Otherwise every '[' and
        // ']' anywhere is removed, so '[Score]' looks up 'Score'.
        if (!lookupString.StartsWith("!"))
        {
            lookupString = lookupString.Replace("[", string.Empty);
            lookupString = lookupString.Replace("]", string.Empty);
            return ConvertString(lookupString);
        }
        return string.Empty;
    }

    public string ConvertString(string lookupString)
    {
        string translatedString;
        foreach (TranslationData translationData in translationList)
        {
            if (translationData.data.TryGetValue(lookupString, out translatedString))
            {
                return translatedString;
            }
        }
        // A miss returns a visible marker instead of the key, so untranslated text shows on screen
        // as well as in the log.
        Debug.LogError("Missing Translation '" + lookupString + "'");
        return "<LanguageError>";
    }

    /// <summary>
    /// Only components recorded from ![...] markers are affected, matched on their whole current
    /// text. After '![Score]' has become 'Score', ChangeString('Score', '42') sets every such
    /// component to 42.
    /// </summary>
    public void ChangeString(string lookupString, string replacement)
    {
        foreach (Text text in untranslated)
        {
            if (text.text == lookupString)
            {
                text.text = replacement;
            }
        }
        foreach (TextMeshProUGUI text in untranslatedTextMeshPros)
        {
            if (text.text == lookupString)
            {
                text.text = replacement;
            }
        }
    }

    /// <summary>
    /// Returns null for an empty asset and an empty TranslationData on a parse error. Only a
    /// successful parse is added to translationList.
    /// </summary>
    private TranslationData LoadJSON(TextAsset textFile)
    {
        string jsonString = textFile.ToString();
        if (string.IsNullOrEmpty(jsonString))
        {
            return null;
        }

        // fix both def of a special character into  the same type of special character
        jsonString = jsonString.Normalize(System.Text.NormalizationForm.FormKC);
        // KD is applied last, so the text ends up in compatibility-decomposed form and the keys
        // are stored decomposed.
        jsonString = jsonString.Normalize(System.Text.NormalizationForm.FormKD);

        var data = new TranslationData();

        try
        {
            data = JsonConvert.DeserializeObject<TranslationData>(jsonString);
            translationList.Add(data);
            return data;
        }
        catch (Exception ex)
        {
            Debug.LogError("Exception :" + ex.Message);
            return data;
        }
    }
}
