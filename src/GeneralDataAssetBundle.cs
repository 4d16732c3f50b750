using AssetBundles;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class GeneralDataAssetBundle : MonoBehaviour
{
    public delegate void LoadMinigameCallback(GameObject go);

    private AssetBundle bundle;

    private String assetPath = "https://cdn.example/apps/AssetTest/AssetBundles/";

    public static GeneralDataAssetBundle instance;

    public bool finished
    {
        get;
        set;
    }

    public Image[] pulseLogos;

    public Transform minigameParent;

    private void Awake()
    {
        instance = this;
    }

    public void LoadPulse(string logo, bool wait = true)
    {
        finished = !wait;
        StartCoroutine(BeginPulse(logo));
    }

    protected IEnumerator Initialize()
    {
        // Initialize AssetBundleManager with the AssetBundleManifest object.
        AssetBundleManager.SetSourceAssetBundleURL(assetPath);
        var request = AssetBundleManager.Initialize();
        if (request != null)
            yield return StartCoroutine(request);
    }

    private IEnumerator BeginPulse(string logo)
    {
        yield return StartCoroutine(Initialize());

        if (logo != string.Empty)
        {
            yield return StartCoroutine(PulseTexture2DAsync("pulse", logo));
        }

        finished = true;

        yield return null;
    }

    protected IEnumerator PulseTexture2DAsync(string assetBundleName, string logo)
    {
        var request = AssetBundleManager.LoadAssetAsync(assetBundleName, logo, typeof(Texture2D));
        if (request == null)
            yield break;

        yield return StartCoroutine(request);

        // Get the asset.
        Texture2D tex = request.GetAsset<Texture2D>();
        if (tex)
        {
            Sprite sp = Sprite.Create(tex, new UnityEngine.Rect(0, 0, tex.width, tex.height), new Vector2(0, 1), 1);

            // And apply it to the images.
            foreach (Image i in pulseLogos)
            {
                i.sprite = sp;
            }
        }
    }

    protected IEnumerator AsyncGameObjectMinigame(string assetBundleName, string assetName, int index)
    {
        var request = AssetBundleManager.LoadAssetAsync(assetBundleName, assetName, typeof(GameObject));
        if (request == null)
            yield break;

        yield return StartCoroutine(request);

        yield return null;
    }

    protected IEnumerator AsyncMinigame(string levelName, LoadMinigameCallback loadMinigameCallback)
    {
        yield return StartCoroutine(InitializeLevelAsync(levelName, loadMinigameCallback));

        if (GeneralData.Instance.panelMinigameIntro != null && GeneralData.Instance.panelMinigame != null)
        {
            GeneralData.Instance.panelMinigameIntro.GetComponentInChildren<PlaceholderPanel>(true).nextObject =
                GeneralData.Instance.panelMinigame;
            GeneralData.Instance.panelMinigame.GetComponentInChildren<PlaceholderPanel>(true).nextObject =
                GeneralData.Instance.gameOver;
        }

        yield return null;
    }

    protected IEnumerator InitializeLevelAsync(string levelName, LoadMinigameCallback loadMinigameCallback)
    {
#if true
        AsyncOperation request = null;

        request = SceneManager.LoadSceneAsync(levelName, LoadSceneMode.Additive);
        if (request == null)
            yield break;

        while (!request.isDone)
        {
            yield return null;
        }

        Scene scene = SceneManager.GetSceneByName(levelName);
        GameObject go = scene.GetRootGameObjects()[0];

        var courseDataLoaders = GeneralData.Instance.GetComponentsInChildren<CourseDataLoader>(true);
        foreach(var c in courseDataLoaders)
        {
            if (c.gameObject.name.EndsWith(levelName, StringComparison.CurrentCultureIgnoreCase))
            {
                translate.instance.LoadCourseTranslation(c);
                break;
            }
        }

        MinigameIntro[] intros = go.GetComponentsInChildren<MinigameIntro>(true);
        foreach (MinigameIntro m in intros)
        {
            m.transform.SetParent(minigameParent,false);
            translate.instance.ProcessStrings(m.gameObject);
            m.gameObject.SetActive(false);
            GeneralData.Instance.panelMinigameIntro = m.gameObject;
            break;   // first one SHOULD be the parent
        }

        Minigame[] minigames = go.GetComponentsInChildren<Minigame>(true);
        foreach (Minigame m in minigames)
        {
            m.transform.SetParent(minigameParent,false);
            translate.instance.ProcessStrings(m.gameObject);
            m.gameObject.SetActive(false);
            GeneralData.Instance.panelMinigame = m.gameObject;
            break;   // first one SHOULD be the parent
        }

        if (loadMinigameCallback != null)
        {
            loadMinigameCallback(GeneralData.Instance.panelMinigame);
        }

        if (GeneralData.Instance.panelMinigameIntro.gameObject.name.EndsWith(GeneralData.CourseMnemonic, StringComparison.CurrentCultureIgnoreCase))
        {
            GeneralData.Instance.panelMinigameIntro.GetComponentInChildren<PlaceholderPanel>(true).nextObject = GeneralData.Instance.panelMinigame;
            GeneralData.Instance.panelMinigame.GetComponentInChildren<PlaceholderPanel>(true).nextObject = GeneralData.Instance.gameOver;
        }

        SceneManager.UnloadSceneAsync(scene);
#endif
}

    public IEnumerator GetAssetBundle(String bundleName)
    {
        yield return null;
    }

    public void LoadMinigame(string levelName, LoadMinigameCallback loadMinigameCallback, bool wait = true)
    {
        finished = !wait;
        StartCoroutine(BeginMinigame(levelName, loadMinigameCallback));
    }

    private IEnumerator BeginMinigame(string levelName, LoadMinigameCallback loadMinigameCallback)
    {
        yield return StartCoroutine(AsyncMinigame(levelName, loadMinigameCallback));

        finished = true;

        yield return null;
    }
}
