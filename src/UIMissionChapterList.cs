/*
 * Builds the mission chapter list for a recycling scroll view. OpenList creates one ItemData per
 * chapter on its first call and afterwards only rewrites the clear counts, then hands the row
 * count to UIScrollView2, whose OnIndexChanged callback binds recycled rows. Row clicks arrive
 * through the static UIMissionChapterItem.onClick while this object is enabled and are passed on
 * as onSelectChapter.
 */
using System;
using UnityEngine;
using PriveRen;

public class UIMissionChapterList : MonoBehaviour
{
    #region [[ Class ]]

    public class ItemData
    {
        public int chapterID;
        public string title;
        public string count;
    }

    #endregion

    public UIScrollView2 scrollView;

    private FastList<ItemData> m_viewList;

    public event System.Action<int> onSelectChapter;

    //------------------------------------------------
    private void OnEnable()
    {
        UIMissionChapterItem.onClick += OnSelectChapter;
    }

    private void OnDisable()
    {
        UIMissionChapterItem.onClick -= OnSelectChapter;
    }

    //------------------------------------------------
    public void OpenList(UIMissionPanel.UserChapter userChapter)
    {
        if (m_viewList == null)
        {
            m_viewList = new FastList<ItemData>();

            // Chapter IDs run from 1 up to MaxChapter minus one; with MaxChapter 5 the rows are
            // chapters 1 to 4.
            for (int i = 1; i < GameApp.missionTable.MaxChapter; i++)
            {
                ItemData itemData = new ItemData();
                itemData.chapterID = i;
                itemData.title = string.Format("MISSION CHAPTER {0}", i);
                // Count text is cleared over total, so 3 cleared of 10 missions gives "3 / 10".
                itemData.count = string.Format("{0} / {1}", userChapter.GetClearCount(i), GameApp.missionTable.GetChapter(i).missions.Count);
                m_viewList.Add(itemData);
            }
        }
        else
        {
            // Later calls keep the cached rows and only refresh their counts.
            for (int i = 0; i < m_viewList.Count; i++)
            {
                ItemData itemData = m_viewList[i];
                itemData.count = string.Format("{0} / {1}", userChapter.GetClearCount(itemData.chapterID), GameApp.missionTable.GetChapter(itemData.chapterID).missions.Count);
            }
        }

        scrollView.Init(m_viewList.Count, OnIndexChanged);

        gameObject.SetActive(true);
    }

    //------------------------------------------------
    private void OnSelectChapter(int chapterID)
    {
        if (onSelectChapter != null)
        {
            onSelectChapter(chapterID);
        }
    }

    private void OnIndexChanged(GameObject item, int index)
    {
        if (m_viewList.Count == 0)
        {
            return;
        }

        // Rows past the end of the list are hidden rather than bound.
        if (index < m_viewList.Count)
        {
            if (item.activeSelf == false)
            {
                item.SetActive(true);
            }

            UIMissionChapterItem contentItem = item.GetComponent<UIMissionChapterItem>();
            contentItem.SetChapter(m_viewList[index]);
        }
        else if (item.activeSelf)
        {
            item.SetActive(false);
        }
    }

    //------------------------------------------------
}
