/*
 * Popup for one mission. OpenBox shows its objectives and picks one of four states from the
 * chapter progress: playable with three stone slots, unlockable for stars, needing more stars, or
 * not yet reachable. Unlocking and starting go through server requests. A started game sets the
 * player busy, adds a "StartGame" input wait and loads PlayScene after a short delay. Stone slots
 * read and write the saved "mission" slot set, and the UserChapter given to OpenBox is updated in
 * place on unlock.
 */
using UnityEngine;

using PriveRen;
using PriveRen.Network;
using System.Collections.Generic;

/// <summary>
/// Mission play.
/// </summary>
public class UIMissionPlay : UIPopupPanel
{
	[System.Serializable]
	public class LockObject
	{
		public GameObject		gameObject;
		public UILabel 			labelCost;
    }

	[System.Serializable]
	public class NeedMedalObject
	{
		public GameObject		gameObject;
		public UILabel 			labelCost;
	}

	[System.Serializable]
	public class PlayObject
	{
		public GameObject		gameObject;
		/// <summary>
		/// Three slots: the buttons 1–3 map to indexes 0–2, and OpenBox fills exactly three.
		/// </summary>
		public UIStone[]		stoneSlot = new UIStone[3];
	}

	[System.Serializable]
    public class Objective
    {
        public UIGrid       grid;

        public GameObject   scoreObject;
        public GameObject   maxComboObject;
        public GameObject   allComboObject;
        public GameObject   missObject;        
        public GameObject   speedObject;
        public GameObject   healthObject;
        public GameObject   justGreatObject;
        public GameObject   npcObject;

        public UILabel      score;
        public UILabel      maxCombo;
        public UILabel      allCombo;
        public UILabel      missCount;
        public UILabel      speed;
        public UILabel      health;
        public UILabel      justGreat;
        public UILabel      survival;

        public UISprite[]   npcSkill;

        public UILocalizeLabels labels;

        /// <summary>
        /// Hides every objective row, then shows and fills one row per condition the mission has.
        /// The labels hold format strings at indexes 0–7, filled with the condition's value.
        /// </summary>
        public void SetData(Mission mission)
        {
            scoreObject.SetActive(false);
            maxComboObject.SetActive(false);
            allComboObject.SetActive(false);
            missObject.SetActive(false);
            speedObject.SetActive(false);
            healthObject.SetActive(false);
            justGreatObject.SetActive(false);
            npcObject.SetActive(false);

            for (var conditions = mission.Conditions; conditions.MoveNext(); )
            {
                var item = conditions.Current;
                switch (item.Key)
                {
                    case Mission.Condition.Score:
                        score.text = string.Format(labels.GetText(0), item.Value);
                        scoreObject.SetActive(true);
                        break;
                    case Mission.Condition.MaxCombo:
                        maxCombo.text = string.Format(labels.GetText(1), item.Value);
                        maxComboObject.SetActive(true);
                        break;
                    case Mission.Condition.AllCombo:
                        allCombo.text = labels.GetText(2);
                        allComboObject.SetActive(true);
                        break;
                    case Mission.Condition.MissCount:
                        missCount.text = string.Format(labels.GetText(3), item.Value);
                        missObject.SetActive(true);
                        break;
                    case Mission.Condition.Speed:
                        // The speed condition's value is cast to SpeedMode and shown by its text.
                        speed.text = string.Format(labels.GetText(4), ((SpeedMode)item.Value).ToText());
                        speedObject.SetActive(true);
                        break;
                    case Mission.Condition.Health:
                        health.text = string.Format(labels.GetText(5), item.Value);
                        healthObject.SetActive(true);
                        break;
                    case Mission.Condition.JustGreat:
                        justGreat.text = labels.GetText(6);
                        justGreatObject.SetActive(true);
                        break;
                    case Mission.Condition.Npc:
                        survival.text = labels.GetText(7);
                        npcObject.SetActive(true);

                        List<Stone>     npcSkillList = mission.GetNpcStones();

                        // Shows one sprite per NPC stone, up to the number of sprite slots, and
                        // hides the rest; 4 slots and 2 stones show slots 0 and 1.
                        for (int i = 0; i < npcSkill.Length; ++i)
                        {
                            if (i < npcSkillList.Count)
                            {
                                npcSkill[i].spriteName = npcSkillList[i].spriteName;
                                npcSkill[i].gameObject.SetActive(true);
                            }
                            else
                            {
                                npcSkill[i].gameObject.SetActive(false);
                            }
                        }

                        npcObject.GetComponent<UITable>().Reposition();
                        break;
                }
            }

            // Runs after all rows are toggled, so only the visible rows are arranged.
            grid.Reposition();
        }
    }

    public Objective        condition;

    public NeedMedalObject  needObject;
	public LockObject		lockObject;
	public PlayObject		playObject;
    public GameObject       dontPlayObject;
	public AudioClip		startSound;

	// Mission Item

	UIMissionItem			m_item = null;

	// Selelct Stone

	int				m_selectedSlot;

	// User Chapter Info

	UIMissionPanel.UserChapter m_userChapter;

	void OnEnable()
	{
		UISceneManager.onBackButton += OnButtonCancel;

		OpenTween(null);
	}

	void OnDisable()
	{		
		UISceneManager.onBackButton -= OnButtonCancel;
		m_item = null;
	}

	public void OpenBox(UIMissionItem item, UIMissionPanel.UserChapter userChapter)
	{
		gameObject.SetActive(true);

		// Mission Item

		m_item = item;
		m_userChapter = userChapter;

		// Progress for the mission's chapter, which is stage 1 status 0 when nothing is recorded.
		UIMissionPanel.UserChapter.Data	data = userChapter.Find(item.mission.chapterID);

        //조건 세팅.
        condition.SetData(m_item.mission);

        // All four state objects are hidden first, so only the one chosen below shows.
        dontPlayObject.SetActive(false);
        needObject.gameObject.SetActive(false);
        lockObject.gameObject.SetActive(false);
        playObject.gameObject.SetActive(false);
		// Earlier stages, or any stage under the test flag, are playable at once. With a recorded
		// stage of 4, stage 2 plays, stage 4 depends on its status, and stage 6 shows the
		// not-yet-available object.
		if (UIMissionPanel.isMissionTest == true 
            || m_item.mission.stageID < data.stage)
		{
			playObject.gameObject.SetActive(true);

			for (int i = 0; i < 3; ++i)
			     playObject.stoneSlot[i].stone = Me.GetStoneSlot("mission", i);
		}
		else if (m_item.mission.stageID == data.stage)
		{
			// Status 0 at the current stage means locked. With enough stars the unlock cost is
			// shown; otherwise the need object shows cost and stars with the stars in red markup,
			// so cost 30 and 20 stars give "30 / [ff2222]20[-]".
			if (data.status == 0)
			{
                var cost = m_item.mission.starCost;
			    if (Me.star >= cost)
			    {
				    lockObject.gameObject.SetActive(true);
				    lockObject.labelCost.text = cost.ToString();
			    }
			    else
			    {
				    needObject.gameObject.SetActive(true);
				    needObject.labelCost.text = string.Format("{0} / [ff2222]{1}[-]", cost, Me.star);
			    }
			}
			else
			{
				// Status 1 or 2 at the current stage is playable.
				playObject.gameObject.SetActive(true);

				for (int i = 0; i < 3; ++i)
					playObject.stoneSlot[i].stone = Me.GetStoneSlot("mission", i);
			}
		}
		else
		{
            dontPlayObject.SetActive(true);
        }
    }

	/// <summary>
	/// Sends chapter and stage. On success it records status 1 for this stage, updates the list
	/// item, takes the star total from the reply and swaps the lock view for the play view with the
	/// saved stones. On error only a log is written, and the lock view stays.
	/// </summary>
	public void OnButtonUnlock()
    {
		NetUnlockMission.Param 		param = new NetUnlockMission.Param();

		param.chapter = m_item.mission.chapterID;
		param.stage = m_item.mission.stageID;

        GameNet.Request<NetUnlockMission>("unlockMission", param,
            (int error, NetUnlockMission data) =>
            {
                if (error == 0)
                {
                    m_userChapter.Add(m_item.mission.chapterID, m_item.mission.stageID, 1);
                    m_item.SetUnlock();

                    // Star

                    Me.star = data.star;

                    // Play Object

                    lockObject.gameObject.SetActive(false);
                    playObject.gameObject.SetActive(true);

                    for (int i = 0; i < 3; ++i)
                        playObject.stoneSlot[i].stone = Me.GetStoneSlot("mission", i);
                }
                else
                {
                    Debug.LogError("mission unlock failed.");
                }
            }, true);
    }

    public void OnButtonPlay()
	{
		// Stones

		List<Stone>	stones = new List<Stone>(playObject.stoneSlot.Length);

		// Empty slots are skipped, so the list may hold 0 to 3 stones.
		for (int i = 0; i < playObject.stoneSlot.Length; ++i)
		{
			if (playObject.stoneSlot[i].stone != null)
				stones.Add(playObject.stoneSlot[i].stone);
		}

		// Test mode skips the server request and starts straight away.
		if (UIMissionPanel.isMissionTest == true)
		{
			Me.status = UserStatus.Busy;
			UIInputWait.Add("StartGame", false);
																						//not use
            PlayInfo.InitMission("", m_item.mission, m_userChapter.isClear(m_item.mission), stones);
		
			NGUITools.PlaySound(startSound);

			Invoke("StartGame", 1.3f);
		}
		else
		{
			// Busy status and the input wait are set before the request, so OnButtonCancel is
			// ignored while waiting. A failed reply restores StandBy and removes the wait.
			Me.status = UserStatus.Busy;
			UIInputWait.Add("StartGame", false);

			NetPlayMission.Param param = new NetPlayMission.Param();

			param.chapter = m_item.mission.chapterID;
			param.stage = m_item.mission.stageID;

            GameNet.Request<NetPlayMission>("playMission", param,
                (int error, NetPlayMission data) =>
                {
                    if (error == 0)
                    {
                        PlayInfo.InitMission(data.playkey, m_item.mission, m_userChapter.isClear(m_item.mission), stones);

                        NGUITools.PlaySound(startSound);

                        // StartGame runs 1.3 seconds later, after the start sound begins. It
                        // removes the input wait and loads PlayScene.
                        Invoke("StartGame", 1.3f);
                    }
                    else
                    {
                        Me.status = UserStatus.StandBy;
                        UIInputWait.Remove("StartGame");

                        Debug.LogError("mission play failed.");
                    }
                }, true);
        }
	}

	void StartGame()
	{
		UIInputWait.Remove("StartGame");

		UISceneManager.LoadLevel("PlayScene", false);
	}

	// Buttons

	public void OnButtonCancel()
	{
		// Closing is refused while a start is in progress.
		if (Me.status == UserStatus.Busy)
			return;

		CloseTween();
	}

	public void OnSelectStone1()
    {
		OpenSelectStone(1);
	}

	public void OnSelectStone2()
	{
		OpenSelectStone(2);
	}

	public void OnSelectStone3()
	{
		OpenSelectStone(3);
	}

	/// <summary>
	/// Slot numbers are 1-based, as the buttons pass them. A filled slot opens the unequip popup,
	/// whose callback clears both the view and the saved slot at the captured index. An empty slot
	/// opens the picker, passing the stones already equipped as the except list, and the choice
	/// arrives in OnStoneChanged.
	/// </summary>
	void OpenSelectStone(int slot)
	{
		if (UISceneManager.popMgr == null)
			return;

		m_selectedSlot = slot;

		int index = slot - 1;

		if (playObject.stoneSlot[index].stone != null)
		{
			UISceneManager.popMgr.OpenUnequipStone(playObject.stoneSlot[index].stone, () => 
			{
				playObject.stoneSlot[index].stone = null;
				Me.SetStoneSlot("mission", index, null);
			});
		}
		else
		{
			List<Stone>	except = new List<Stone>();

			for (int i = 0; i < playObject.stoneSlot.Length; ++i)
			{
				if (playObject.stoneSlot[i].stone != null)
					except.Add(playObject.stoneSlot[i].stone);
			}
			UISceneManager.popMgr.OpenSelectStone(except, OnStoneChanged);
		}
	}

	void OnStoneChanged(Stone stone)
	{
		// m_selectedSlot keeps its default 0 until a slot button is pressed, so a choice made with
		// no slot selected is ignored.
		if (m_selectedSlot == 0)
			return;

		int	slot = m_selectedSlot - 1;

		playObject.stoneSlot[slot].stone = stone;
		Me.SetStoneSlot("mission", slot, stone);
	}
}
