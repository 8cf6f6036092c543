/*
 * Popup for one survival-contest stage that shows music info, stage statistics, the top three
 * rankers, the equipped contest stones and a set of action buttons. Each Open overload fills the
 * labels from FestivalManager.stage data and records m_stageID, m_targetStageID and m_status. It
 * then fetches or reuses the top-three list and calls UpdateButton to choose the single visible
 * button. The button handlers recheck festival status and contest times first; play passes the
 * stage id and stones to onPlay, and revive reports the server reply through onRevive. Stone picks
 * are saved through Me.SetStoneSlot under "contest".
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using PriveRen;
using PriveRen.Festival;
using PriveRen.Network;


public class UISurvivalPlay : UIPopupPanel
{
	/// <summary>
	/// One row of the top-three list. The enable flag records whether the row currently shows a
	/// ranker, so Clear resets the widgets only once and OnClick ignores empty rows.
	/// </summary>
	[Serializable]
	public class Ranker
	{
		public UIUserPhoto	photo;
		public UILabel		name;
		public UILabel		level;
		public UILabel		score;
		public UISprite		nation;

		/// <summary>
		/// Starts true so the first Clear after creation does reset the widgets, even though Set
		/// was never called.
		/// </summary>
		bool enable = true;

		public int uid { get; private set; }

		public void		Set(NetGetContestStageTop3.Ranker data)
		{
			enable = true;
			uid = data.uid;
			photo.SetImage(data.image, data.name);
			name.text = data.name;
			// Level is derived from the ranker's sp value through the shared level table.
			level.text = PriveRen.GameApp.levelTable.GetLevel(data.sp).ToString();
			// "N0" adds group separators and drops decimals, e.g. 1234567 becomes "1,234,567"
			// under an English culture.
			score.text = data.score.ToString("N0");
			nation.spriteName = data.nation;
			nation.MakePixelPerfect();
		}

		public void		Clear()
		{
			if (enable)
			{
				uid = 0;
				enable = false;
				photo.SetImage(null, null);
				name.text = "-";
				level.text = "-";
				score.text = "-";
				nation.spriteName = string.Empty;
			}
		}

		public void OnClick()
		{
			// Needs a filled row, a nonzero uid and a popup manager; otherwise the click does
			// nothing.
			if (enable && uid != 0 && UISceneManager.popMgr != null)
				UISceneManager.popMgr.OpenProfile(uid);
		}
	}


	/// <summary>
	/// Widgets of the retry confirmation box, filled with cost and gold by OnButtonRetry just
	/// before it opens.
	/// </summary>
	[Serializable]
	public class RetryMsgBox
	{
		public UITable			table;
		public UILabel			labelRetryConst;
		public UILabel			labelMyGold;
		public UIButton			button;
		public UIMessageBox		msgbox;
	}


	/// <summary>
	/// Shows up to skills.Length stage stone icons; Open hides the whole group when the stage has
	/// no stones.
	/// </summary>
	[Serializable]
	public class StageSkills
	{
		public UITable			table;
		public GameObject		gameObject;
		public UIGrid			skillGrid;
		public UISprite[]		skills;
	}


	[Serializable]
	public class PlayButtons
	{
		public enum State
		{
			None,
			Play,
			Retry,
			Revive,
			Ended,
			NotYet,
		}

		/// <summary>
		/// Starts at None, so the first SetState call with any other state always applies.
		/// </summary>
		State	m_state = State.None;

		public GameObject		playButton;
		public GameObject		retryButton;
		public GameObject		reviveButton;
		public GameObject		endedButton;
		public GameObject		notyetButton;

		public void		SetState(State value)
		{
			// After a change exactly one button is active, or none for State.None; a repeated call
			// with the same state does no work.
			if (m_state != value)
			{
				this.playButton.SetActive(value == State.Play);
				this.retryButton.SetActive(value == State.Retry);
				this.reviveButton.SetActive(value == State.Revive);
				this.endedButton.SetActive(value == State.Ended);
				this.notyetButton.SetActive(value == State.NotYet);

				m_state = value;
			}
		}
	}


	public UILabel		musicTitle;
	public UITexture	musicAlbum;
	public UILabel		musicDifficulty;
	public UILabel		musicLevel;
	public GameObject	passObject;
	public GameObject	failObject;

	public UILabel		labelPlayed;
	public UILabel		labelPassed;
	public UILabel		labelDeath;
	public UILabel		labelAvg;
	public UILabel		labelScore;
	public Ranker[]		ranker;

	/// <summary>
	/// Slot indexes 0 to 2 match the indexes used with Me's "contest" stone slots.
	/// </summary>
	public UIStone[]	stoneSlot = new UIStone [3];
	public StageSkills	stageSkill;

	public UILabel		labelLife;
	public GameObject	reviveEffect;
	public RetryMsgBox	retryMsgBox;
	public UIMessageBox closingBox;
	public PlayButtons	buttons;

	/// <summary>
	/// Called by OnButtonPlay with the shown stage id and only the filled stone slots, after the
	/// close tween has started.
	/// </summary>
	public Action<int, List<Stone>> onPlay;
	/// <summary>
	/// Called after a successful revive with the stage id and life taken from the server reply.
	/// </summary>
	public Action<int, int> onRevive;

	/// <summary>
	/// Furthest stage the player may play; when the shown stage is beyond it, UpdateButton shows
	/// NotYet.
	/// </summary>
	int m_targetStageID;
	/// <summary>
	/// Stage whose details are on screen; network callbacks compare against it so that a late reply
	/// for another stage doesn't overwrite the display.
	/// </summary>
	int m_stageID;
	Stage.Status m_status;
	/// <summary>
	/// 1-based slot chosen in OpenSelectStone; 0 means no slot, and OnSkillChanged ignores it.
	/// </summary>
	int m_selectedSlot;

	void	OnEnable()
	{
		UISceneManager.onBackButton += OnButtonClose;
		FestivalManager.onChangeStatus += OnFestivalChangeStatus;

		OpenTween();

		// Slots are reloaded on every enable so they reflect choices saved through
		// Me.SetStoneSlot; this assumes stoneSlot has at least three entries.
		for (var i = 0; i < 3; i++)
			stoneSlot[i].stone = Me.GetStoneSlot("contest", i);
	}

	void	OnDisable()
	{
		// Removes the same handlers, so a disabled panel doesn't react to back presses or status
		// changes.
		UISceneManager.onBackButton -= OnButtonClose;
		FestivalManager.onChangeStatus -= OnFestivalChangeStatus;
	}

	/// <summary>
	/// Opens by stage id alone. It always rebuilds the display, and because the target is set equal
	/// to the shown stage, the NotYet state can't come up from this path.
	/// </summary>
	public void		Open(int stageID)
	{
		this.m_stageID = stageID;

		var stage = FestivalManager.stage.Find(stageID);

		var music = Music.Find(stage.musicid);
		if (music == null)
			return;

		var note = music.GetNote(stage.noteid);
		if (note == null)
			return;

		musicTitle.text = music.titleOnly;
		musicLevel.text = string.Format("Lv.{0}", note.level);
		musicDifficulty.text = note.musicMode.ToString();
		musicDifficulty.color = note.musicMode.ToColor();
		passObject.SetActive(stage.status == Stage.Status.Success);
		failObject.SetActive(stage.status == Stage.Status.Failed);

		var stageStones = stage.GetStageStones();
		// Icons beyond the stage's stone count are hidden; stones beyond skills.Length get no
		// icon.
		if(stageStones != null && stageStones.Count > 0)
		{
			stageSkill.gameObject.SetActive(true);

			for(var i = 0; i < stageSkill.skills.Length; i++)
			{
				if(i < stageStones.Count)
				{
					stageSkill.skills[i].spriteName = stageStones[i].spriteName;
					stageSkill.skills[i].gameObject.SetActive(true);
				}
				else
				{
					stageSkill.skills[i].gameObject.SetActive(false);
				}
			}

			// The grid and table re-layout after icons are shown or hidden.
			stageSkill.skillGrid.repositionNow = true;
			stageSkill.table.repositionNow = true;
		}
		else
		{
			stageSkill.gameObject.SetActive(false);
			// The table still repositions, so the rest of the layout closes the gap left by the
			// hidden skill group.
			stageSkill.table.repositionNow = true;
		}

		labelPlayed.text = stage.playedCount.ToString("N0");
		labelPassed.text = stage.passCount.ToString("N0");
		labelDeath.text = stage.failCount.ToString("N0");
		labelAvg.text = stage.average.ToString("N0");
		labelScore.text = stage.score.ToString("N0");

		m_status = stage.status;
		m_targetStageID = stageID;
		labelLife.text = FestivalManager.stage.Life.ToString();
		reviveEffect.SetActive(false);
		// A null cache means the rows are cleared and a server request is always made.
		RequestTop3(stageID, null);
		UpdateButton();

		// The panel must be active before StartCoroutine below, because Unity won't start a
		// coroutine on an inactive object; activation also runs OnEnable when the panel was
		// inactive.
		gameObject.SetActive(true);

		if(music.texture != null)
		{
			musicAlbum.mainTexture = music.texture;
		}
		else
		{
			StartCoroutine(LoadMusicTexture(music));
		}
	}

	/// <summary>
	/// Loads the asset bundle at the update URL for Me.assetVersion from cache or download, then
	/// takes the music's album texture by assetName. Unload(false) frees the bundle but keeps the
	/// loaded texture. On error the album texture is left unchanged; the WWW is disposed either
	/// way.
	/// </summary>
	IEnumerator		LoadMusicTexture(Music music)
	{
		var url = GameApp.GetUpdateURL(Me.assetVersion);
		var www = WWW.LoadFromCacheOrDownload(url, 1);
		yield return www;
		if (www.error == null)
		{
			musicAlbum.mainTexture = www.assetBundle.LoadAsset(music.assetName, typeof(Texture)) as Texture;
			www.assetBundle.Unload(false);
		}
		www.Dispose();
	}

	/// <summary>
	/// Opens from a map marker with a shared top-three cache. Music and skill widgets are rebuilt
	/// only when the stage differs from the one shown, but counts, status, buttons and the music
	/// preview always refresh. targetStageID may be below the shown stage, which gives NotYet.
	/// </summary>
	public void		Open(int targetStageID, UISurvivalStage stage, Dictionary<int, NetGetContestStageTop3.Ranker[]> top3Dic)
	{
		var stageData = FestivalManager.stage.Find(stage.stageID);

		var music = Music.Find(stageData.musicid);
		if (music == null)
			return;

		if (this.m_stageID != stage.stageID)
		{
			var note = music.GetNote(stageData.noteid);
			if (note == null)
				return;

			this.m_stageID = stage.stageID;
			musicTitle.text = music.titleOnly;
			// May assign null; the check at the end of this method then starts the download.
			musicAlbum.mainTexture = music.texture;
			musicLevel.text = string.Format("Lv.{0}", note.level);
			musicDifficulty.text = note.musicMode.ToString();
			musicDifficulty.color = note.musicMode.ToColor();
			passObject.SetActive(stage.stageData.status == Stage.Status.Success);
			failObject.SetActive(stage.stageData.status == Stage.Status.Failed);

			var stageStones = stageData.GetStageStones();
			if (stageStones != null && stageStones.Count > 0)
			{
				stageSkill.gameObject.SetActive(true);

				for (var i = 0; i < stageSkill.skills.Length; i++)
				{
					if (i < stageStones.Count)
					{
						stageSkill.skills[i].spriteName = stageStones[i].spriteName;
						stageSkill.skills[i].gameObject.SetActive(true);
					}
					else
					{
						stageSkill.skills[i].gameObject.SetActive(false);
					}
				}

				stageSkill.skillGrid.repositionNow = true;
				stageSkill.table.repositionNow = true;
			}
			else
			{
				stageSkill.gameObject.SetActive(false);
				stageSkill.table.repositionNow = true;
			}
		}
		labelPlayed.text = stage.stageData.playedCount.ToString("N0");
		labelPassed.text = stage.stageData.passCount.ToString("N0");
		labelDeath.text = stage.stageData.failCount.ToString("N0");
		labelAvg.text = stage.stageData.average.ToString("N0");
		labelScore.text = stage.stageData.score.ToString("N0");

		if (UIMainSceneManager.instance != null)
			UIMainSceneManager.instance.mainSound.Play(music);

		m_status = stage.stageData.status;
		m_targetStageID = targetStageID;
		labelLife.text = FestivalManager.stage.Life.ToString();
		reviveEffect.SetActive(false);
		// With the cache, a list fetched earlier shows without a request, and new replies are
		// stored back into it for later opens.
		RequestTop3(stage.stageID, top3Dic);
		UpdateButton();

		gameObject.SetActive(true);

		// Runs after activation so the coroutine can start. It also covers an unchanged stage
		// whose texture is still missing.
		if (musicAlbum.mainTexture == null)
			StartCoroutine(LoadMusicTexture(music));
	}

	void	OnFestivalChangeStatus(FestivalManager.Status status)
	{
		switch(status)
		{
		case FestivalManager.Status.Playing:	break;
		case FestivalManager.Status.Ended:		break;
		case FestivalManager.Status.Closed:		break;
		}

		// Whatever status arrives, only this recomputation affects the panel, and UpdateButton
		// reads FestivalManager.status itself.
		UpdateButton();
	}

	/// <summary>
	/// While Playing, with shown stage 5 and target 4 the result is NotYet; an unplayed stage gives
	/// Play; failed with Life 2 gives Revive; failed with Life 0, or passed, gives Retry. Festival
	/// statuses not listed leave the buttons unchanged.
	/// </summary>
	void	UpdateButton()
	{
		switch (FestivalManager.status)
		{
		case FestivalManager.Status.None:
		case FestivalManager.Status.Ended:
		case FestivalManager.Status.Closed:
			buttons.SetState(PlayButtons.State.Ended);
			break;

		case FestivalManager.Status.Playing:
			if (m_stageID > m_targetStageID)
				buttons.SetState(PlayButtons.State.NotYet);
			else if (m_status == Stage.Status.None)
				buttons.SetState(PlayButtons.State.Play);
			else if (m_status == Stage.Status.Failed && FestivalManager.stage.Life > 0)
				buttons.SetState(PlayButtons.State.Revive);
			else
				buttons.SetState(PlayButtons.State.Retry);
			break;
		}
	}

	/// <summary>
	/// A cached entry is used when present. Otherwise the rows are cleared and the server is asked.
	/// On success each ranker is registered with GameUser and the cache is updated; on error the
	/// cache entry is removed.
	/// </summary>
	void	RequestTop3(int stage, Dictionary<int, NetGetContestStageTop3.Ranker[]> top3Dic)
	{
		if (top3Dic != null && top3Dic.ContainsKey(stage))
		{
			UpdateTop3(top3Dic[stage]);
			return;
		}

		for (var i = 0; i < ranker.Length; i++)
			ranker[i].Clear();

		var param = new NetGetContestStageTop3.Param();
		param.stage = stage;

		GameNet.Request<NetGetContestStageTop3>("getContestStageTop3", param, delegate (int error, NetGetContestStageTop3 data)
		{
			if (error == 0)
			{
				for (var i = 0; i < data.top3.Length; i++)
					GameUser.Add(data.top3[i].uid, data.top3[i].name, data.top3[i].nation, data.top3[i].sp, data.top3[i].bp, data.top3[i].image);
				
				if (top3Dic != null)
					top3Dic[stage] = data.top3;

				// The user may have switched stages before the reply arrived; this check keeps a
				// stale reply off the newer stage's rows.
				if (this.m_stageID == stage)
					UpdateTop3(data.top3);
			}
			else
			{
				if (top3Dic != null && top3Dic.ContainsKey(stage))
					top3Dic.Remove(stage);
				if (this.m_stageID == stage)
					UpdateTop3(null);
			}
		}, true);
	}

	/// <summary>
	/// Fills rows in order and clears the rest; e.g. two rankers fill rows 0 and 1 and clear row 2,
	/// while null clears every row.
	/// </summary>
	void	UpdateTop3(NetGetContestStageTop3.Ranker[] data)
	{
		if (data == null)
		{
			for (var i = 0; i < ranker.Length; i++)
				ranker[i].Clear();
			return;
		}
			
		for (var i = 0; i < ranker.Length; i++)
		{
			if (i < data.Length)
				ranker[i].Set(data[i]);
			else
				ranker[i].Clear();
		}
	}

	public void		OnButtonClose()
	{
		// Stops the music preview that the map Open overload started.
		if (UIMainSceneManager.instance != null)
			UIMainSceneManager.instance.mainSound.Stop();

		CloseTween();
	}

	/// <summary>
	/// Order of checks: festival not Playing only refreshes the buttons; after curContest.ending
	/// the closing box opens; before curContest.end the stage starts; between end and ending only
	/// the buttons refresh.
	/// </summary>
	public void		OnButtonPlay()
	{
		if (FestivalManager.status != FestivalManager.Status.Playing)
		{
			UpdateButton();
			return;
		}
		else if(ServerTime.Now > FestivalManager.curContest.ending)
		{
			closingBox.OpenBox();
			return;
		}
		else if (ServerTime.Now < FestivalManager.curContest.end)
		{
			// Only filled slots are collected, so an empty middle slot moves the later stone
			// forward in the list.
			var selStones = new List<Stone>(stoneSlot.Length);
			for (var i = 0; i < stoneSlot.Length; i++)
			{
				if (stoneSlot[i].stone != null)
					selStones.Add(stoneSlot[i].stone);
			}
			CloseTween();
			if(onPlay != null)
				onPlay(this.m_stageID, selStones);
		}
		else
		{
			UpdateButton();
		}
	}

	public void		OnButtonRetry()
	{
		if (FestivalManager.status != FestivalManager.Status.Playing)
		{
			UpdateButton();
		}
		else if (ServerTime.Now > FestivalManager.curContest.ending)
		{
			closingBox.OpenBox();
		}
		else
		{
			// The confirm button is disabled when gold is below the retry cost. Confirming runs
			// OnButtonPlay's checks again, and cancelling re-evaluates the buttons.
			this.retryMsgBox.labelRetryConst.text = GameApp.commonTable.FestivalRetryCost.ToString("N0");
			this.retryMsgBox.labelMyGold.text = Me.gold.ToString("N0");
			this.retryMsgBox.button.isEnabled = (Me.gold >= GameApp.commonTable.FestivalRetryCost);
			// Repositions because the cost and gold labels may change width.
			this.retryMsgBox.table.repositionNow = true;
			this.retryMsgBox.msgbox.OpenBox(delegate (bool bOK)
			{
				if (bOK)
					OnButtonPlay();
				else
					UpdateButton();
			});
		}
	}

	public void		OnButtonRevive()
	{
		if (FestivalManager.status != FestivalManager.Status.Playing)
		{
			UpdateButton();
		}
		else if (ServerTime.Now > FestivalManager.curContest.ending)
		{
			closingBox.OpenBox();
		}
		else if (FestivalManager.stage.Life > 0)
		{
			GameNet.Request<NetSetSurvivalLife>("setSurvivalLife", null, delegate (int error, NetSetSurvivalLife data)
			{
				if(error == 0)
				{
					FestivalManager.stage.SetStageRevive(this.m_stageID);
					// Resetting the local status to None lets UpdateButton show Play for this
					// stage afterwards.
					m_status = Stage.Status.None;
					FestivalManager.stage.Life = data.life;
					buttons.SetState(PlayButtons.State.Play);
					passObject.SetActive(false);
					failObject.SetActive(false);
					reviveEffect.SetActive(true);
					// Invoke finds HideRevive by name, so renaming that method leaves the effect
					// visible without any compile error.
					Invoke("HideRevive", 0.6f);

					if (onRevive != null)
						onRevive(data.stageid, data.life);
				}
				else
				{
					UpdateButton();
				}
			}, true);
		}
		else
		{
			UpdateButton();
		}
	}

	void	HideRevive()
	{
		reviveEffect.SetActive(false);
	}

	public void		OnButtonRanker1()
	{
		// The three row handlers expect ranker to have at least three entries.
		ranker[0].OnClick();
	}

	public void		OnButtonRanker2()
	{
		ranker[1].OnClick();
	}

	public void		OnButtonRanker3()
	{
		ranker[2].OnClick();
	}

	public void		OnStoneSlot1()
	{
		// The slot handlers pass 1-based numbers; OpenSelectStone converts them to 0-based
		// indexes.
		OpenSelectStone(1);
	}

	public void		OnStoneSlot2()
	{
		OpenSelectStone(2);
	}

	public void		OnStoneSlot3()
	{
		OpenSelectStone(3);
	}

	/// <summary>
	/// A filled slot offers to unequip its stone. An empty slot opens the picker with the equipped
	/// stones, and the chosen stone comes back through OnSkillChanged.
	/// </summary>
	void			OpenSelectStone(int slot)
	{
		if (UISceneManager.popMgr == null)
			return;

		m_selectedSlot = slot;
		var index = slot - 1;

		if (this.stoneSlot[index].stone != null)
		{
			UISceneManager.popMgr.OpenUnequipStone(this.stoneSlot[index].stone, delegate ()
			{
				// The lambda captures index, so confirming clears the slot that was clicked and
				// its saved value.
				this.stoneSlot[index].stone = null;
				Me.SetStoneSlot("contest", index, null);
			});
		}
		else
		{
			var lstStones = new List<Stone>();
			for (var i = 0; i < this.stoneSlot.Length; i++)
			{
				if (stoneSlot[i].stone != null)
					lstStones.Add(stoneSlot[i].stone);
			}
			UISceneManager.popMgr.OpenSelectStone(lstStones, OnSkillChanged);
		}
	}

	/// <summary>
	/// Relies on m_selectedSlot from the last OpenSelectStone call; it updates both the panel slot
	/// and Me's saved contest slot.
	/// </summary>
	void OnSkillChanged(Stone stone)
	{
		if (m_selectedSlot != 0)
		{
			stoneSlot[m_selectedSlot - 1].stone = stone;
			Me.SetStoneSlot("contest", m_selectedSlot-1, stone);
		}
	}
}
