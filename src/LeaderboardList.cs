/*
 * Shows the global leaderboard for the table chosen by NudgeData.Table. When go_1stPlace is set,
 * ranks 1 to 3 go to podium panels, and the other ranks go to a pool of row objects that Awake
 * builds once from itemPrefab and then reuses. OnEnable and ScoreUpdateFromServer restart the
 * UpdateList coroutine, which fills rows from the cached LeaderboardScores, hides unused rows and
 * asks to scroll to the local player's entry. Each frame, Update re-reads the scores, carries out
 * any pending scroll held in nScrollToIndex and pulses the highlighted entry's image colour.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.U2D;
using TMPro;
using Newtonsoft.Json;

public class leaderboardlist : MonoBehaviour
{
    public GameObject itemPrefab;
    public GridLayoutGroup gridLayout;
    public ScrollRect scrollRect;
    public GameObject go_1stPlace;
    public GameObject go_2nd3rdPlace;
    public GameObject go_theList;
    public TextMeshProUGUI messageText;

    public leaderboardItem panel1st;
    public leaderboardItem panel2nd;
    public leaderboardItem panel3rd;

    public GridLayoutGroup glg;
    private RectTransform scrollContent;
    private GameObject scrollToItem;

    public float pulseTime = 1.0f;
    public float pulseScale = 0.05f;

    /// <summary>
    /// Row transforms in rank order: index i holds rank i + 1.
    /// </summary>
    public List<Transform> list = new List<Transform>();
    [System.Serializable]
    public class NudgeBoard
    {
        public GameObject nudgeHeader;
        public TextMeshProUGUI nudgeHelpNameText;
        public GameObject nudgeHelpNameSelected;
        public GameObject nudgeHelp;
    }
    public NudgeBoard[] nudgeBoards;
    public Color[] nudgeNameColors;

    public Color ninjaBaseColor;
    public Color ninjaFlashColor;
    public float colorBaseV;
    public float colorFlashV;

    public Transform continueButton;

    /// <summary>
    /// When positive, this becomes a pending scroll the next time a grid content height is
    /// recalculated, and is then reset to 0.
    /// </summary>
    public int scrollIndexTest;

    /// <summary>
    /// A value of -1 means no scroll is pending. SetScrollToEntry sets it, and ScrollToIndexPoint
    /// consumes it during Update.
    /// </summary>
    private int nScrollToIndex = -1;
    /// <summary>
    /// The prefab's first child Image colour, used as the base of the highlight pulse.
    /// </summary>
    private Color itemColor;

    /// <summary>
    /// The last count applied by SetContentHeight. OnEnable sets it to -1 so the next call always
    /// recalculates.
    /// </summary>
    private int totalscrollEntries;

    void ClearOldElementList()
    {
        if (gridLayout)
        {
            // Destroy is deferred to the end of the frame, so childCount stays stable while this
            // loop runs.
            for (int i = 0; i < gridLayout.transform.childCount; i++)
            {
                Destroy(gridLayout.transform.GetChild(i).gameObject);
            }
        }
        else
        {
            var dummyItems = scrollRect.gameObject.GetComponentsInChildren<DummyListItem>(true);
            foreach (DummyListItem d in dummyItems)
            {
                // The DummyListItem on the scroll view itself is skipped; only its children are
                // hidden.
                if (d.gameObject == scrollRect.gameObject)
                    continue;
                d.gameObject.SetActive(false);
            }
        }
    }

    private void Awake()
    {
        // GetComponentInChildren skips inactive objects by default, so the prefab is activated
        // just long enough to read its Image colour.
        itemPrefab.SetActive(true);
        itemColor = itemPrefab.GetComponentInChildren<Image>().color;
        itemPrefab.SetActive(false);

        scrollContent = scrollRect.content;

        // get rid of all old elements, we have an updated list
        list.Clear();
        ClearOldElementList();

        // The loop builds 101 inactive rows. UpdateList addresses ranks 1 to 100 through
        // list[position - 1].
        for (int i = 0; i < 101; i++)
        {
            GameObject item = Instantiate(itemPrefab);
            item.name = "LB List " + i;
            item.transform.SetParent(scrollRect.content.transform, false);
            item.transform.localScale = Vector3.one;
            list.Add(item.transform);
            item.SetActive(false);
        }
        ClearOldElement();
    }

    private void ScrollToIndexPoint()
    {
        if (nScrollToIndex >= 0)
        {
            scrollToItem = null;

            if (nScrollToIndex < list.Count)
            {
                // With the podium shown, the top three are its panels, not list rows.
                scrollToItem = (go_1stPlace != null && nScrollToIndex < 3) ? new[] { panel1st, panel2nd, panel3rd }[nScrollToIndex].gameObject : list[nScrollToIndex].gameObject;

                // With a podium, ranks 1 to 3 scroll to row index 3, and indexes past the entry
                // count clamp to the last entry. For example, nScrollToIndex 1 highlights panel2nd
                // while the content scrolls to list[3].
                int useScrollIndex = nScrollToIndex;

                if (go_1stPlace != null)
                {
                    if (useScrollIndex < 3)
                    {
                        useScrollIndex = 3;
                    }
                }
                if (useScrollIndex < list.Count)
                {
                    if (useScrollIndex >= totalscrollEntries)
                    {
                        useScrollIndex = totalscrollEntries - 1;
                    }

                    // scroll the list
                    Vector3 pos = scrollContent.localPosition;
                    // The content's y is set to the negated row y, which lifts that row to the top
                    // of the viewport. Re-assigning the clamped normalized position then pulls the
                    // content back inside its range when the row is near the end.
                    pos.y = -list[useScrollIndex].transform.localPosition.y;
                    scrollContent.localPosition = pos;

                    scrollRect.verticalNormalizedPosition = Mathf.Clamp(scrollRect.verticalNormalizedPosition, 0f, 1f);
                }
                // A request is cleared only when its index is below list.Count. A larger index
                // stays pending and is checked again every frame.
                nScrollToIndex = -1;
            }
        }
    }

    private void ClearOldElement()
    {
        // don't destroy the old list as this would cause us to need to rebuild
        // the whole leaderboard each time.
        if (go_1stPlace)
        {
            go_1stPlace.SetActive(false);
            go_2nd3rdPlace.SetActive(false);
            messageText.gameObject.SetActive(false);
            messageText.text = string.Empty;
        }
    }

    public void SetContentHeight(int scrollEntries)
    {
        // The work runs only when the count changes. Update calls this every frame through
        // GetLeaderboardScores, so the check keeps that cheap.
        if (totalscrollEntries != scrollEntries)
        {
            totalscrollEntries = scrollEntries;

            if (gridLayout != null)
            {
                if (scrollEntries >= 2)
                {
                    // Calculate content height so scrolling doens't go on forever
                    var size = scrollContent.sizeDelta;
                    // Row height is the y gap between the last two used rows. For example, rows at
                    // y -500 and -600 give 100, and 10 entries give 100 * 8 = 800. A negative
                    // result is ignored.
                    var rowHeight = -(list[scrollEntries - 1].transform.localPosition.y - list[scrollEntries - 2].transform.localPosition.y);
                    size.y = rowHeight * (scrollEntries - 2);
                    if (size.y >= 0)
                    {
                        scrollContent.sizeDelta = size;
                    }
                }

                if (scrollIndexTest > 0)
                {
                    nScrollToIndex = scrollIndexTest;
                    scrollIndexTest = 0;
                }
            }
            else
            {
                var h = 0f;
                // Without includeInactive, only active items count here, unlike
                // ClearOldElementList. The total item height plus the gaps, minus the viewport
                // height, is floored at 0.
                var dummyItems = scrollRect.gameObject.GetComponentsInChildren<DummyListItem>();
                foreach (DummyListItem d in dummyItems)
                {
                    if (d.gameObject == scrollRect.gameObject)
                        continue;
                    h += d.gameObject.transform.rectTransform().rect.height;
                }
                var layout = scrollRect.content.gameObject.GetComponent<VerticalLayoutGroup>();
                if (layout)
                {
                    h += layout.spacing * (dummyItems.Length - 1);
                }
                h -= scrollRect.viewport.GetComponent<RectTransform>().sizeDelta.y;

                if (h < 0)
                {
                    h = 0;
                }
                scrollContent.sizeDelta = new Vector2(0, h);
            }
        }
    }

    private LeaderboardScores GetLeaderboardScores()
    {
        LeaderboardScores lbs = Leaderboards.GetGlobalLeaderboard((uint)NudgeData.Table);

        if (LeaderboardScores.debugScoresLengthHack >= 0)
        {
            // When debugScoresLengthHack is 0 or more, the cached score list itself is trimmed to
            // that many entries.
            lbs.scores.RemoveRange(LeaderboardScores.debugScoresLengthHack, lbs.scores.Count - LeaderboardScores.debugScoresLengthHack);
        }
        SetContentHeight(lbs.scores.Count);
        return lbs;
    }

    public static Coroutine updateCoroutine;
    IEnumerator UpdateList()
    {
        // The coroutine yields at i = 0, 10, 20 and so on, spreading row setup over several
        // frames.
        ClearOldElement();
        scrollToItem = null;

        var lbs = GetLeaderboardScores();

        if (GeneralData.GetServerData_Error)
        {
            messageText.gameObject.SetActive(true);
            messageText.text = translate.instance.ConvertString("There was a problem communicating with the server.");
        }
        else if (lbs.scores.Count == 0)
        {
            messageText.gameObject.SetActive(true);
            messageText.text = "The high score table is empty.";
        }
        else
        {
            messageText.gameObject.SetActive(false);
            messageText.text = string.Empty;
        }

        // First place appears when there is at least one score, and the 2nd/3rd group when there
        // are at least two.
        if (go_1stPlace)
        {
            if (lbs.scores.Count > 0)
            {
                go_1stPlace.SetActive(true);
            }
            else
            {
                go_1stPlace.SetActive(false);
            }

            if (lbs.scores.Count > 1)
            {
                go_2nd3rdPlace.SetActive(true);
            }
            else
            {
                go_2nd3rdPlace.SetActive(false);
            }
        }

        for (int i = 0; i < lbs.scores.Count; i++)
        {
            GameObject useScrollItem = SetupItem(i + 1, lbs.scores[i]);

            // If a scroll to this index is already pending, this row becomes the highlighted one.
            if (nScrollToIndex == i)
            {
                scrollToItem = useScrollItem;
            }
            if (i % 10 == 0)
            {
                yield return null;
            }
        }

        // Ranks past the score count get a null entry, which hides their rows and podium slots.
        for (int i = lbs.scores.Count; i < 100; i++)
        {
            SetupItem(i + 1, null);
        }

        // hack to enforce top row trophy images to align to mask

        SetContentHeight(lbs.scores.Count - 3);

        // A negative index leaves nothing pending, because ScrollToIndexPoint acts only on values
        // of 0 or more.
        int index = lbs.FindMyScoreIndex(GeneralData.Public_id);
        SetScrollToEntry(index);
    }

    GameObject Set123Data(int position, Sprite avatarSprite, LeaderboardScores.ScoreEntry se)
    {
        // With no entry, rank 1 hides the whole podium and rank 2 hides the 2nd/3rd group. Rank 3
        // leaves the group visible, since rank 2 may still fill it. The panel object is returned
        // even when it is empty.
        if (se == null)
        {
            switch (position)
            {
                case 1: go_1stPlace.SetActive(false); return panel1st.gameObject;
                case 2: go_2nd3rdPlace.SetActive(false); return panel2nd.gameObject;
                case 3: return panel3rd.gameObject;
            }
        }
        else
        {
            switch (position)
            {
                case 1:
                    panel1st.SetText(se.name, avatarSprite, position, se.score, se.stars, se.timeInSeconds, se.ninja);
                    go_1stPlace.SetActive(true);
                    return panel1st.gameObject;

                case 2:
                    panel2nd.SetText(se.name, avatarSprite, position, se.score, se.stars, se.timeInSeconds, se.ninja);
                    go_2nd3rdPlace.SetActive(true);
                    return panel2nd.gameObject;

                case 3:
                    panel3rd.SetText(se.name, avatarSprite, position, se.score, se.stars, se.timeInSeconds, se.ninja);
                    go_2nd3rdPlace.SetActive(true);
                    return panel3rd.gameObject;

                default:
                    Debug.LogError("Ooops - value of of range 1..3, got " + position);
                    break;
            }
        }
        return null;
    }

    GameObject SetupItem(int position, LeaderboardScores.ScoreEntry se)
    {
        Sprite avatarSprite = null;
        if (se != null)
        {
            avatarSprite = AvatarNameMapping.Instance.FindSpriteFromName(se.avatarName);
        }
        // Position is 1-based. Ranks 1 to 3 go to the podium only when it exists; otherwise they
        // use list[0..2].
        if (position <= 3 && go_1stPlace != null)
        {
            return Set123Data(position, avatarSprite, se);
        }

        GameObject item = list[position - 1].gameObject;
        if (se == null)
        {
            item.SetActive(false);
        }
        else
        {
            if (!go_theList.activeSelf)
            {
                go_theList.SetActive(true);
            }
            leaderboardItem lbi = item.GetComponentInChildren<leaderboardItem>();
            float nTime;
            // A nonzero timeInSeconds is used, divided by 1000 when the course scoreVersion is
            // below 1 (65000 becomes 65). A zero value falls back to the entry's TimeSpan.
            if (se.timeInSeconds != 0)
            {
                nTime = se.timeInSeconds;
                if (GeneralData.Instance.courseDataLoader.courseData.scoreVersion < 1)
                {
                    nTime /= 1000f;
                }
            }
            else
            {
                nTime = (float)se.time.TotalSeconds;
            }
            // Nudge mode passes a time of 0 to the row.
            if (NudgeData.IsNudgeMode())
            {
                lbi.SetText(se.name, avatarSprite, position, se.score, se.stars, 0, se.ninja);
            }
            else
            {
                lbi.SetText(se.name, avatarSprite, position, se.score, se.stars, nTime, se.ninja);
            }
            item.SetActive(true);
        }
        return item;
    }

    private void Update()
    {
        // Calling this every frame lets a changed score count resize the content and lets a
        // pending scroll run.
        GetLeaderboardScores();
        ScrollToIndexPoint();
        if (scrollToItem != null)
        {
            Image im = scrollToItem.GetComponentInChildren<Image>();
            if (im.enabled == false)
            {
                im.enabled = true;
            }
            // The phase runs from 0 to 1 over each pulseTime. The blend is (1 + sin(2π·phase)) / 2
            // · pulseScale, which ranges from 0 to pulseScale. With the defaults of 1 s and 0.05,
            // the blend is 0.05 at 0.25 s and 0 at 0.75 s.
            float phase = Time.time % pulseTime;
            phase /= pulseTime;
            float blend = (1.0f + Mathf.Sin(phase * Mathf.PI * 2.0f)) * 0.5f * pulseScale;

            Color startC = StandardButton.ColorModV(itemColor, colorBaseV);
            Color endC = StandardButton.ColorModV(itemColor, colorFlashV);
            // Ninja entries pulse between the fixed ninja colours instead of the tinted item
            // colour.
            if (scrollToItem.GetComponent<leaderboardItem>().ninja == true)
            {
                startC = ninjaBaseColor;
                endC = ninjaFlashColor;
            }
            im.color = Color.Lerp(startC, endC, blend);
        }
    }

    public void SelectType(int table)
    {
        // The table is switched, server data is requested, and OnEnable is re-run to rebuild the
        // list for the new table.
        NudgeData.Table = table;

        GeneralData.GetLeaderboardDataNow((uint)NudgeData.Table);

        OnEnable();
    }

    public void ShowType()
    {
    }

    void OnEnable()
    {
        totalscrollEntries = -1;
        // hide all the table help messages
        foreach (var nb in nudgeBoards)
        {
            nb.nudgeHeader.SetActive(false);
        }

        ShowType();

        // The debug flag adds a dummy score to table 0 before the list is built.
        if (GeneralData.debugInfo.bAddDummyHighscore)
        {
            Leaderboards.AddMyGlobalScore(0, 1, 2, 1000f);
        }

        if (glg)
        {
            glg.enabled = true; // force the layout to recalc attached leaderboards.
        }

        // Topic 0 matches any table, so the current table is always rebuilt.
        ScoreUpdateFromServer(0);

        var lbs = Leaderboards.GetGlobalLeaderboard((uint)NudgeData.Table);

        int index = lbs.FindMyScoreIndex(GeneralData.Public_id);
        // A scroll is requested right away from the cached scores, and UpdateList requests it
        // again once the rows are filled.
        SetScrollToEntry(index);
    }

    public void ScoreUpdateFromServer(uint topicID)
    {
        // Topic 0 acts as a wildcard; any other topic triggers a rebuild only if it is the table
        // on show. updateCoroutine is static, so a rebuild stops the previous run before starting
        // a new one.
        if (topicID == 0 || topicID == (uint)NudgeData.Table)
        {
            if (updateCoroutine != null)
            {
                StopCoroutine(updateCoroutine);
            }
            updateCoroutine = StartCoroutine(UpdateList());
        }
    }

    public void ScrollToObect(GameObject item)
    {
        // IndexOf returns -1 for objects outside the row pool, such as podium panels, which leaves
        // no scroll pending.
        SetScrollToEntry(list.IndexOf(item.transform));
    }

    public void SetScrollToEntry(int nIndex)
    {
        nScrollToIndex = nIndex;
    }
}
