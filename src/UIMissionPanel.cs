/*
 * Mission entry panel. Start requests the player's mission progress from the server and fills a
 * UserChapter with each chapter's stage and status. It then opens the chapter list or, when
 * returning from a mission game, that mission's chapter. Selecting a chapter hides the chapter
 * list and opens the mission list with the same UserChapter, and the star label follows
 * Me.onChangeStar while enabled.
 */
using UnityEngine;
using System.Collections.Generic;

using PriveRen;
using PriveRen.Network;

/// <summary>
/// Mission panel.
/// </summary>
public class UIMissionPanel : UIPopupPanel
{
    // Debug

    public static bool	isMissionTest = false;

	// UI

	public UILabel		        labelStar;
	public UIMissionChapterList	chapterList;
	public UIMissionList		missionList;
	public AudioClip	        closeSound;

	// User Chapter Info

	UserChapter			m_userChapter;

    Mission             m_lastMisstion;

    /// <summary>
    /// UserChapter
    /// </summary>
    public class UserChapter
    {
		public struct Data
		{
			public int		stage;
			public int		status;

			public Data(int stage, int status)
			{
				this.stage = stage;
				this.status = status;
			}
		}

		/// <summary>
		/// Holds each chapter's current stage and its status. Status 2 counts as cleared, and an
		/// unlock in UIMissionPlay records 1. A chapter with no entry reads as stage 1, status 0.
		/// </summary>
		Dictionary<int, Data>	m_data = new Dictionary<int, Data>();

		public Data Find(int chapterID)
		{
			if (m_data.ContainsKey(chapterID) == true)
				return m_data[chapterID];

			return new Data(1, 0);
		}

		public int GetClearCount(int chapterID)
		{
			Data	data = Find(chapterID);

			// e.g. stage 3 with status 2 gives 3 cleared, stage 3 with status 0 gives 2, and an
			// unknown chapter gives 0.
			return (data.status == 2) ? data.stage : data.stage - 1;
		}

		public bool isClear(Mission mission)
		{
			Data	data = Find(mission.chapterID);

			// Stages before the current one count as cleared, the current one only with status 2,
			// and later ones never.
			if (mission.stageID == data.stage)
				return (data.status == 2);

			if (mission.stageID < data.stage)
				return true;

			return false;
		}

		public void Add(int chapterID, int stageID, int status)
        {
            // A clear below the chapter's last stage advances the record to the next stage with
            // status 0. With a last stage of 10, Add(c, 4, 2) stores stage 5 status 0, while
            // Add(c, 10, 2) keeps stage 10 status 2. A later call for a chapter overwrites the
            // earlier one.
            if (status == 2)
            {
                int maxStage = GameApp.missionTable.GetMaxStageID(chapterID);
                if (stageID < maxStage)
                {
                    m_data[chapterID] = new Data(stageID + 1, 0);
                    return;
                }
            }

            m_data[chapterID] = new Data(stageID, status);
        }
    }

    void Start()
    {
        // When returning from a mission game, the mission is remembered and the mode reset, so
        // later openings show the chapter list.
        if (PlayInfo.lastInfo.gameMode == GameMode.MISSION)
        {
            m_lastMisstion = PlayInfo.lastInfo.mission;
            PlayInfo.lastInfo.gameMode = GameMode.NONE;
        }
        else
            m_lastMisstion = null;
        // Get Mission All List
        GameNet.Request<NetGetMissionAll>("getMissionAll", null,
            (int error, NetGetMissionAll data) =>
            {
                // A UserChapter is made even on error, but the lists open only on success. Each
                // row must be [chapter, stage, status]; other lengths are logged and skipped.
                m_userChapter = new UserChapter();

                if (error == 0)
                {
                    for (int i = 0; i < data.mission.Length; ++i)
                    {
                        if (data.mission[i].Length == 3)
                        {
                            int     chapter = data.mission[i][0];
                            int     stage = data.mission[i][1];
                            int     status = data.mission[i][2];

                            m_userChapter.Add(chapter, stage, status);
                        }
                        else
                        {
                            Debug.LogWarning("Invalid Mission Data");
                        }
                    }

                    if (m_lastMisstion != null)
                    {
                        missionList.OpenList(m_lastMisstion.chapterID, m_userChapter);
                        m_lastMisstion = null;
                    }
                    else
                    {
                        chapterList.OpenList(m_userChapter);
                    }
                }
            }, true);
    }

    void OnEnable()
	{
		UISceneManager.onBackButton += OnButtonClose;
		Me.onChangeStar += OnChangeStar;
		chapterList.onSelectChapter += OnSelectChapter;

		labelStar.text = Me.star.ToString();

		OpenTween(null);

        //목록 다시 로드
        if (m_userChapter != null)
        {
            if (missionList.gameObject.activeSelf)
                missionList.gameObject.SetActive(false);

            if(!missionList.gameObject.activeSelf)
                chapterList.OpenList(m_userChapter);
        }
    }

    void OnDisable()
	{		
		UISceneManager.onBackButton -= OnButtonClose;
		Me.onChangeStar -= OnChangeStar;
		chapterList.onSelectChapter -= OnSelectChapter;
	}

	public void OpenMission()
	{
		gameObject.SetActive(true);
	}

	void OnSelectChapter(int chapter)
	{
		chapterList.gameObject.SetActive(false);
		missionList.OpenList(chapter, m_userChapter);
	}

	public void OnButtonClose()
	{
		NGUITools.PlaySound(closeSound);
		CloseTween();
	}

	// Mission List

	public void OnButtonBack()
	{
		missionList.gameObject.SetActive(false);
		chapterList.OpenList(m_userChapter);
	}

	void OnChangeStar()
	{
		labelStar.text = Me.star.ToString();
	}
}
