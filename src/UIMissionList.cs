/*
 * Shows the missions of one chapter in a recycling scroll view and scrolls it to the current
 * stage. OpenList sets the heading, activates the object and starts UpdateList, which rebuilds
 * ItemData rows from the mission table and the player's chapter progress a frame after clearing
 * the view. When the scroll view reports it is initialized, OnScrollViewInit sets the drag
 * position; row clicks and reward-song clicks from UIMissionItem open the play box or the song
 * info popup.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using PriveRen;

public class UIMissionList : MonoBehaviour
{
    #region [[ Class ]]

    public class ItemData
    {
        public Mission mission;
        public List<Mission.MusicNote> musicList;
        public string starCost;

        // Award
        public string rewardCount;                  // Gold, Refining stone
        public Stone rewardStons;                   // Stone
        public Music rewardMusic;                   // Note
        // Game Play
        public bool isCurStage;
        public int status;                          // 0 : Close, 1 : Open, 2 : Clear
    }

    #endregion

    //------------------------------------------------
    public UIScrollView2 scrollView;
    public UILabel labelChapter;

    // Popup
    public UIMissionPlay missionPlay;
    public UIMusicInfo musicInfo;

    /// <summary>
    /// Kept from the last UpdateList so mission clicks can pass it to the play box.
    /// </summary>
    private UIMissionPanel.UserChapter m_userChapter;
    private FastList<ItemData> m_viewList = new FastList<ItemData>();

    //------------------------------------------------
    private void OnEnable()
    {
        UIMissionItem.onClick += OnMissionClick;
        UIMissionItem.onClickRewardMusic += OnRewardMusicInfo;
        scrollView.onInitilized += OnScrollViewInit;
    }

    private void OnDisable()
    {
        UIMissionItem.onClick -= OnMissionClick;
        UIMissionItem.onClickRewardMusic -= OnRewardMusicInfo;
        scrollView.onInitilized -= OnScrollViewInit;
    }

    //------------------------------------------------
    public void OpenList(int chapterID, UIMissionPanel.UserChapter userChapter)
    {
        // Heading example: chapter 3 with 4 of 10 missions cleared reads "Chapter 3  4 / 10".
        labelChapter.text = string.Format("Chapter {0}  {1} / {2}", chapterID, userChapter.GetClearCount(chapterID), GameApp.missionTable.GetChapter(chapterID).missions.Count);
        gameObject.SetActive(true);
        StartCoroutine(UpdateList(chapterID, userChapter));
    }

    private IEnumerator UpdateList(int chapterID, UIMissionPanel.UserChapter userChapter)
    {
        m_userChapter = userChapter;

        UIMissionPanel.UserChapter.Data chapterData = userChapter.Find(chapterID);

        // Existing ItemData objects are copied aside and reused in order for the new rows, so only
        // extra rows are allocated.
        var cachedItem = m_viewList.Count > 0 ? new List<ItemData>(m_viewList.ToArray()) : new List<ItemData>();

        m_viewList.Clear();
        scrollView.Clear();

        // Resumes on the next frame, so the list and scroll view stay empty for one frame before
        // the rebuild.
        yield return null;

        PriveRen.Table.MissionTable.Chapter chapter = GameApp.missionTable.GetChapter(chapterID);

        for (int i = 0; i < chapter.missions.Count; i++)
        {
            ItemData item;

            if (i < cachedItem.Count)
            {
                item = cachedItem[i];
            }
            else
            {
                item = new ItemData();
            }

            Mission mission = chapter.missions[i];
            item.mission = mission;
            item.musicList = mission.GetMusicNote();
            item.starCost = mission.starCost.ToString();
            // Status follows the chapter's current stage: with stage 4 at status 1, stages 1 to 3
            // become 2, stage 4 becomes 1 and later stages 0.
            item.isCurStage = mission.stageID == chapterData.stage;

            if (mission.stageID < chapterData.stage)
            {
                item.status = 2;
            }
            else if (mission.stageID == chapterData.stage)
            {
                item.status = chapterData.status;
            }
            else
            {
                item.status = 0;
            }
            
            // 보상아이템
            if (mission.rewardGold > 0 || mission.rewardRefine > 0)
            {
                item.rewardCount = mission.rewardGold > 0 ? mission.rewardGold.ToString() : mission.rewardRefine.ToString();
            }
            else if (mission.rewardStone > 0)
            {
                item.rewardStons = mission.rewardStone > 0 ? mission.GetRewardStone() : null;
            }
            else if (mission.rewardMusicID > 0)
            {
                item.rewardMusic = Music.Find(mission.rewardMusicID);
            }

            m_viewList.Add(item);
        }

        // Init sets the row count and binds visible rows through OnIndexChanged.
        scrollView.Init(m_viewList.Count, OnIndexChanged);
    }

    private void OnScrollViewInit()
    {
        // Half the number of rows that fit in the clip height; a 600 high clip with 100 high cells
        // gives 3.
        float halfCount = scrollView.panel.baseClipRegion.w / scrollView.itemGrid.cellHeight * 0.5f;
        int currentStage = 0;

        // Counts the rows before the first current stage; with none it ends at the row count. The
        // increment after the loop makes it one-based.
        for (int i = 0; i < m_viewList.Count; i++)
        {
            if (m_viewList[i].isCurStage)
            {
                break;
            }
            ++currentStage;
        }

        ++currentStage;
        float result;

        // Near the top scroll to 0, near the bottom to 1, otherwise in proportion: 20 rows,
        // halfCount 3 and the current stage at index 9 give currentStage 10 and result (10 - 3) /
        // (20 - 6) = 0.5.
        if (currentStage < halfCount)
        {
            result = 0;
        }
        else if (m_viewList.Count - currentStage <= halfCount)
        {
            result = 1;
        }
        else
        {
            result = Mathf.Max(0, currentStage - halfCount) / Mathf.Max(1, m_viewList.Count - halfCount * 2);
        }

        scrollView.SetDragAmount(0, result, false);
    }

    //------------------------------------------------
    private void OnMissionClick(UIMissionItem item)
    {
        if (item != null)
        {
            missionPlay.OpenBox(item, m_userChapter);
        }
    }

    private void OnRewardMusicInfo(Music music, Note note)
    {
        musicInfo.OpenMusic(music, note, null);
    }

    private void OnIndexChanged(GameObject item, int index)
    {
        if (m_viewList.Count == 0)
        {
            return;
        }

        // Same binding rule as the chapter list: recycled rows past the end are hidden.
        if (index < m_viewList.Count)
        {
            if (item.activeSelf == false)
            {
                item.SetActive(true);
            }

            UIMissionItem contentItem = item.GetComponent<UIMissionItem>();
            contentItem.SetMission(m_viewList[index]);
        }
        else if (item.activeSelf)
        {
            item.SetActive(false);
        }
    }

    //------------------------------------------------
}
