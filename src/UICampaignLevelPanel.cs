/*
 * Campaign level popup built on a recycled scroll view. Start waits a frame, builds one ItemData
 * per campaign level, initializes the scroll view with OnIndexChanged as the row filler and
 * subscribes to row clicks. OnEnable refreshes the localized text if the language changed and
 * scrolls to the current level. Choosing a level passes it to the OpenPanel callback and closes
 * the panel.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using PriveRen;
using PriveRen.Table;

public class UICampaignLevelPanel : UIPopupPanel
{
    public class ItemData
    {
        public ItemData(CampaignTable.LevelData data)
        {
            // Counts this level's songs the player has cleared; 2 cleared of 5 songs gives
            // clearText "2/5".
            int clearCount = 0;
            for (int i = 0; i < data.musics.Count; i++)
            {
                if (Me.campaign.Contains(data.musics[i].music.id, data.level))
                {
                    clearCount++;
                }
            }
            level = data.level;
            objectiveCount = data.clearCount;
            // Levels above the current one are locked, and only the current level is marked.
            isLock = data.level > Me.campaign.currentLevel;
            isCurrentLevel = Me.campaign.currentLevel == data.level;
            levelText = string.Format("LEVEL {0}", data.level);
            clearText = string.Format("{0}/{1}", clearCount, data.musics.Count);
            objectiveText = string.Format(Localization.Get("fmt_campaign_objective"), objectiveCount);
            // Divides by the level's required clear count, not its song count, so 2 cleared with 4
            // required gives 0.5.
            objectiveProgress = (float)clearCount / (float)data.clearCount;
        }
        public bool isLock { get; private set; }
        public bool isCurrentLevel { get; private set; }
        public int level { get; private set; }
        public string levelText { get; private set; }
        public string clearText { get; private set; }
        public string objectiveText { get; private set; }
        public float objectiveProgress { get; private set; }
        public int objectiveCount { get; private set; }
        /// <summary>
        /// Only the objective text is localized, so only it is rebuilt when the language changes.
        /// </summary>
        public void UpdateLanguage()
        {
            objectiveText = string.Format(Localization.Get("fmt_campaign_objective"), objectiveCount);
        }

    }
	public UIScrollView2		scrollView;
    /// <summary>
    /// One entry per campaign level, in the same order as the scroll view indices.
    /// </summary>
    private FastList<ItemData>  m_viewList;
    private Action<int>         m_onClickLevel;
    private string              m_language;

    /// <summary>
    /// Start is a coroutine, so the first OnEnable runs before the list exists and skips scrolling.
    /// OnScrollViewInit then runs when the scroll view reports it is initialized.
    /// </summary>
    private IEnumerator Start()
    {
        yield return null;
        var levelList = PriveRen.GameApp.campaignTable.LevelList;
        m_viewList = new FastList<ItemData>(levelList.Count);
        for (int i = 0; i < levelList.Count; i++)
        {
            var data = new ItemData(levelList[i]);
            m_viewList.Add(data);
        }
        yield return null;

		scrollView.onInitilized += OnScrollViewInit;
		scrollView.Init(m_viewList.Count, OnIndexChanged);

        UICampaignLevelItem.onClick += OnLevelClick;
    }

	void OnDestroy()
	{
		scrollView.onInitilized -= OnScrollViewInit;
		UICampaignLevelItem.onClick -= OnLevelClick;
	}

    void OnEnable()
    {
        UISceneManager.onBackButton += OnButtonClose;

        // The first enable only records the language; later enables compare against it.
        if (string.IsNullOrEmpty(m_language))
        {
            m_language = Localization.language;
        }
        else if (m_language != Localization.language)
        {
            // language changed
            m_language = Localization.language;
            if (m_viewList != null)
            {
                for (int i = 0; i < m_viewList.Count; i++)
                {
                    m_viewList[i].UpdateLanguage();
                }
            }
        }
        if (m_viewList != null)
        {
            OnScrollViewInit();
        }
        OpenTween(null);
    }

    void OnDisable()
    {
        UISceneManager.onBackButton -= OnButtonClose;
        // Cleared on hide, so each OpenPanel call has to supply the callback again.
        m_onClickLevel = null;
    }

    public void OpenPanel(Action<int> onClickLevel)
    {
        m_onClickLevel = onClickLevel;
        gameObject.SetActive(true);
    }

	public void OnButtonClose()
	{
		CloseTween();
	}

    private void OnLevelClick(int level)
    {
        if (m_onClickLevel != null)
        {
            m_onClickLevel(level);
        }
        CloseTween();
    }

    private void OnScrollViewInit()
    {
        // showCount is half the visible rows, and idx becomes the 1-based position of the current
        // level. With a 600-high clip, 100-high cells and 20 levels, showCount is 3. A current
        // level at index 9 gives idx 10 and a drag amount of (10-3)/(20-6) = 0.5.
        float showCount = scrollView.panel.baseClipRegion.w / scrollView.itemGrid.cellHeight * 0.5f;
        int idx = 0;
        for (; idx < m_viewList.Count; idx++)
        {
            if (m_viewList[idx].level == Me.campaign.currentLevel)
                break;
        }
        ++idx;
        float amount;
        if (idx < showCount)
        {
            amount = 0;
        }
        else if (m_viewList.Count - idx <= showCount)
        {
            amount = 1;
        }
        else
        {
            amount = Mathf.Max(0, idx - showCount) / Mathf.Max(1, m_viewList.Count - showCount * 2);
        }
        scrollView.SetDragAmount(0, amount, false);
    }
   
	private void OnIndexChanged(GameObject item, int index)
	{
        // Indices past the list end hide their recycled row; reused rows are reactivated.
        if (m_viewList.Count == 0)
            return;
		if (index < m_viewList.Count)
		{
			item.GetComponent<UICampaignLevelItem>().SetData(m_viewList[index]);
            if (item.activeSelf == false)
                item.SetActive(true);
		}
		else
		{
            if (item.activeSelf)
                item.SetActive(false);
		}
    }
}
