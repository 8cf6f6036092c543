/*
 * Runs the campaign music-selection screen. It lists one level's musics as pooled items in a
 * scrolling grid and tints the background by level. Whichever item the scroll view reports as
 * centered becomes the selection, and its details and preview music are shown. Start, re-enable,
 * the level button and the level panel all change the level through UpdateList, which reuses items
 * and re-centers the view. Play asks the server for a play key, stores it in PlayInfo and loads
 * the play scene after a delay. While enabled, a "clear.level" console command saves finished
 * results for a level's uncleared musics one at a time.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using PriveRen;
using PriveRen.Network;
using PriveRen.Table;

public class UICampaignMode : MonoBehaviour
{
	[System.Serializable]
	public class CouponInfo
	{
		public UILabel labelEasy;
		public UILabel labelNormal;
		public UILabel labelHard;
		public UILabel labelExtreme;
	}
	[System.Serializable]
	public class LevelInfo
	{
		public UISlider sliderClear;
		public UILabel clearCount;
		public UITable clearTable;
		public PriveRen.Tween.UITween tween;
	}
	[System.Serializable]
	public class MusicInfo
	{
		public UILabel musicTitle;
		public UILabel musicArtist;
		public UILabel musicBPM;
		public UILabel musicNotes;
		public UILabel musicPlayTime;
		public UITable infoTable;
		public GameObject menuPlayObject;
		public GameObject menuUnlockLevelIObject;
	}
	/// <summary>
	/// Pairs one music with one of its note charts; both are set only by the constructor.
	/// </summary>
	public class MusicData
	{
		public MusicData(Music music, Note note)
		{
			this.music = music;
			this.note = note;
		}
		public PriveRen.Music music
		{
			get;
			private set;
		}
		public PriveRen.Note note
		{
			get;
			private set;
		}
	}

	public GameObject itemPrefab;
	public UIGrid itemGrid;
	public UICampaignScrollView scrollView;
	public UICenterOnChild centerOnChild;
	public LevelInfo levelInfo;
	public CouponInfo couponInfo;
	public MusicInfo musicInfo;
	public UILabel labelMusicLeve;
	public AudioClip slideSound;
	public STweenPlayer tweenPlayer; // 아웃게임 트윈
	public UISprite spriteDifficultyBG;
	public UICampaignLevelPanel levelPanel;
	public Color[] colorMode;

	/// <summary>
	/// Music whose preview is playing; OnEnable uses it to resume playback, and it is null when
	/// nothing is selected.
	/// </summary>
	Music m_curMusic = null;
	/// <summary>
	/// Selected item; OnButtonPlay reads its level and ids, and UpdateList clears it so that
	/// OnCenter selects afresh.
	/// </summary>
	UICampaignMusicItem m_curItem = null;
	/// <summary>
	/// Pool of created items reused across levels; surplus items are deactivated, not destroyed.
	/// </summary>
	List<UICampaignMusicItem> m_itemList = new List<UICampaignMusicItem>();
	/// <summary>
	/// Music id to center on during the next UpdateList; reset to 0 once matched, so 0 means none.
	/// </summary>
	int m_findMusicID = 0;
	/// <summary>
	/// Level currently listed; OnEnable compares it with the campaign level to decide whether to
	/// rebuild.
	/// </summary>
	MusicMode m_curMode = MusicMode.EASY;
	int m_curLevel = 0;
	/// <summary>
	/// Set after Start's first UpdateList so that OnEnable does not rebuild the list before Start
	/// has run.
	/// </summary>
	bool m_started = false;
	/// <summary>
	/// True from drag start until the drag finishes or scrolling stops; OnCenter plays the slide
	/// sound only while it is set.
	/// </summary>
	bool m_bMusicDarg = false;
	/// <summary>
	/// Callback passed to OpenMode; OnDisable invokes it once and clears it.
	/// </summary>
	System.Action m_onBack;

	public AudioClip startSound;
	public GameObject gameHelpPrefab;

	/// <summary>
	/// These handlers are added in Awake, not OnEnable, so they are added once and stay across
	/// disable and enable. onStoppedMoving also clears the drag flag when momentum scrolling ends.
	/// </summary>
	void Awake()
	{
		scrollView.onDragStarted += OnDragStarted;
		scrollView.onDragFinished += OnDragFinished;
		scrollView.onStoppedMoving += OnDragFinished;
	}

	IEnumerator Start()
	{
		// Waits 0.1 s before playing the opening tween and building the list.
		yield return new WaitForSeconds(0.1f);
		tweenPlayer.PlayForward();

		// After returning from a campaign play, reopen that level and center the played music;
		// otherwise show the player's current campaign level.
		if (PlayInfo.lastInfo.gameMode == GameMode.CAMPAIGN &&
			PlayInfo.lastInfo.musicID != 0 &&
			PlayInfo.lastInfo.campaignLevel > 0)
		{
			m_findMusicID = PlayInfo.lastInfo.musicID;
			UpdateList(PlayInfo.lastInfo.campaignLevel);
		}
		else
		{
			UpdateList(Me.campaign.currentLevel);
		}
		m_started = true;
	}

	void OnEnable()
	{
		UISceneManager.onBackButton += OnButtonBack;

		// The coupon labels are refreshed here because the change handler is removed in OnDisable,
		// so changes made while disabled are not heard.
		Me.onChangeCoupons += OnChangeCoupon;
		couponInfo.labelEasy.text = Me.GetCoupons(MusicMode.EASY).ToString();
		couponInfo.labelNormal.text = Me.GetCoupons(MusicMode.NORMAL).ToString();
		couponInfo.labelHard.text = Me.GetCoupons(MusicMode.HARD).ToString();
		couponInfo.labelExtreme.text = Me.GetCoupons(MusicMode.EXTREME).ToString();

		// On a re-enable after Start, rebuild if the campaign level has changed (for example after
		// a clear), otherwise resume the preview.
		if (m_started)
		{
			tweenPlayer.PlayForward();
			if (m_curLevel != Me.campaign.currentLevel)
			{
				UpdateList( Me.campaign.currentLevel );
			}
			else if (m_curMusic != null)
			{
				UIMainSceneManager.instance.mainSound.Play( m_curMusic );			
			}
		}
		else if (m_curMusic != null)
		{
			UIMainSceneManager.instance.mainSound.Play( m_curMusic );			
		}
		CC.Add("clear.level", OnCommandLevelClear);
	}

	void OnDisable()
	{
		UISceneManager.onBackButton -= OnButtonBack;
		Me.onChangeCoupons -= OnChangeCoupon;
		// Leaving the screen returns to the background music and fires the back callback once.
		UIMainSceneManager.instance.mainSound.PlayBGM();

		if (m_onBack != null)
		{
			m_onBack();
			m_onBack = null;
		}
		CC.Remove("clear.level");
	}
	/// <summary>
	/// If campaign data is not loaded yet, it is fetched first and the screen opens only when the
	/// fetch succeeds; on error it stays closed and the callback is kept.
	/// </summary>
	public void OpenMode(System.Action callback)
	{
		m_onBack = callback;

		if (Me.campaign.isInitialized == true)
		{
			gameObject.SetActive(true);
		}
		else
		{
			GameNet.Request<NetGetCampaignAll>("getCampaignAll", null, (int error, NetGetCampaignAll data) =>
			{
				if (error == 0)
				{
					Me.campaign.Reset(data);
					gameObject.SetActive(true);
				}
			}, true);
		}
	}

	public void OnButtonBack()
	{
		// Deactivation after the reverse tween triggers OnDisable, which restores the music and
		// calls m_onBack.
		tweenPlayer.PlayReverse(() => {	Me.status = UserStatus.StandBy; gameObject.SetActive(false); });
	}

	public void OnButtonHelp()
	{
		GameObject newGameObject = NGUITools.AddChild(gameObject, gameHelpPrefab);

		UIGameHelp gamHelp = newGameObject.GetComponent<UIGameHelp>();
		gamHelp.OpenHelp();
	}
	public void OnButtonPlayOption()
	{
		if (UISceneManager.popMgr != null) UISceneManager.popMgr.OpenPlayMode();
	}

	#region Start
	/// <summary>
	/// Ignored when nothing is selected or the item is locked (its note level is above the campaign
	/// level).
	/// </summary>
	public void OnButtonPlay()
	{
		if (m_curItem == null)
			return;
		if (m_curItem.noteData.level > Me.campaign.currentLevel)
			return;

		Me.status = UserStatus.Busy;
		UIInputWait.Add("StartGame", false);
		NetPlayCampaign.Param param = new NetPlayCampaign.Param();
		param.level = m_curItem.noteData.level;
		param.musicid = m_curItem.musicData.id;
		GameNet.Request<NetPlayCampaign>("playCampaign", param, (int error, NetPlayCampaign data) => {
			if (error != (int)PriveRen.Network.ErrorCode.Success) { }
			else
			{
				PlayInfo.InitCampaign(data.playkey, m_curItem.musicData, m_curItem.noteData);
				NGUITools.PlaySound(startSound);
				// The delay lets the start sound play before the scene loads; on success the busy
				// state is not undone here.
				Invoke("StartGame", 1.3f);
				return;
			}
			Me.status = UserStatus.StandBy;
			UIInputWait.Remove("StartGame");
		}, true);
	}
	void StartGame()
	{
		UISceneManager.LoadLevel("PlayScene", false);
	}

	/// <summary>
	/// Advances to the next level in table order; from the last level, or a level not in the table,
	/// it wraps to the first. Example: levels 1, 2, 3 with level 3 shown gives no match, so level 1
	/// is shown.
	/// </summary>
	public void OnButtonLevel()
	{
		List<PriveRen.Table.CampaignTable.LevelData> list = GameApp.campaignTable.LevelList;

		for (int i = 0; i < list.Count; i++)
		{
			if (i < list.Count - 1 && m_curLevel == list[i].level)
			{
				UpdateList(list[i + 1].level);
				return;
			}
		}
		if (list.Count > 0)
		{
			UpdateList(list[0].level);
		}
	}

	#endregion

	public void OnButtonLevelList()
	{
		// The panel calls UpdateList with the level the player picks.
		levelPanel.OpenPanel(UpdateList);

	}

	public void OnButtonCrystal()
	{
		if (UISceneManager.popMgr != null) UISceneManager.popMgr.OpenShopCrystal();
	}
	public void OnButtonGold()
	{
		if (UISceneManager.popMgr != null) UISceneManager.popMgr.OpenShopGold();
	}
	void OnChangeCoupon(MusicMode mode, int count)
	{
		// Modes without a label are ignored.
		switch(mode)
		{
		case MusicMode.EASY:
			couponInfo.labelEasy.text = count.ToString();
			break;
		case MusicMode.NORMAL:
			couponInfo.labelNormal.text = count.ToString();
			break;
		case MusicMode.HARD:
			couponInfo.labelHard.text = count.ToString();
			break;
		case MusicMode.EXTREME:
			couponInfo.labelExtreme.text = count.ToString();
			break;
		}
	}

	public void OnButtonUnlock()
	{
		if (m_curItem == null)
			return;


	}

	public void OnButtonCurrentUnlockMusic()
	{}

	/// <summary>
	/// A non-null music needs a non-null note. A null music clears the title and artist and returns
	/// to the background music, but only if something was being shown.
	/// </summary>
	void SetMusic(Music music, Note note)
	{
		if (music != null)
		{
			m_curMusic = music;
			musicInfo.musicTitle.text = m_curMusic.titleOnly;
			musicInfo.musicArtist.text = m_curMusic.artist;
			musicInfo.musicBPM.text = string.Format("[i]{0} BPM", music.bpm);
			musicInfo.musicNotes.text = string.Format("[i]{0} Notes", note.noteCount);
			musicInfo.musicPlayTime.text = "[i]" + music.playtime;
			musicInfo.infoTable.Reposition();


			// The play menu appears only for unlocked notes; locked ones show the unlock-level
			// menu instead.
			if (note.level <= Me.campaign.currentLevel)
			{
				musicInfo.menuPlayObject.SetActive(true);
				musicInfo.menuUnlockLevelIObject.SetActive(false);
			}
			else
			{
				musicInfo.menuPlayObject.SetActive(false);
				musicInfo.menuUnlockLevelIObject.SetActive(true);

			}
			UIMainSceneManager.instance.mainSound.Play(music);

		}
		else if (m_curMusic != null)
		{
			musicInfo.musicTitle.text = string.Empty;
			musicInfo.musicArtist.text = string.Empty;
			UIMainSceneManager.instance.mainSound.PlayBGM();
			m_curMusic = null;
		}
	}

	void UpdateList(int level)
	{
		m_curLevel = level;
		labelMusicLeve.text = string.Format("LEVEL {0}", level);

		// Maps the level onto the colorMode gradient. Example: 3 colors and MaxLevel 10 at level 5
		// gives 2*0.5 = 1.0, so index 1 with fraction 0, which is colorMode[1]. At level 10 it
		// gives 2.0, which is clamped to index 1 with fraction 1, which is colorMode[2].
		if (colorMode.Length > 1)
		{
			float flerpValue = (colorMode.Length - 1) * ((float)m_curLevel / GameApp.campaignTable.MaxLevel);
			int iColorIndex = (int)flerpValue;

			if (iColorIndex >= colorMode.Length - 1)
			{
				iColorIndex = Mathf.Max(0, colorMode.Length - 2);
				flerpValue = 1; 
			}
			else
				flerpValue -= iColorIndex;
		

			if (iColorIndex < colorMode.Length - 1)
			{
				Color newColor = Color.Lerp(colorMode[iColorIndex],colorMode[iColorIndex+1], flerpValue);
				TweenColor.Begin(spriteDifficultyBG.gameObject, 0.2f, newColor);
				UIMainBG.SetColor(newColor);
			}
		}

		UICampaignMusicItem lastItem = null;
		UICampaignMusicItem findItem = null;
		int index = 0;

		// If the level is not in the table, the clear info is left unchanged and every pooled item
		// is hidden.
		CampaignTable.LevelData levelData = GameApp.campaignTable.Find(level);
		if (levelData != null)
		{
			int clearCount = 0;
			List<CampaignTable.LevelMusic> list = levelData.musics;
			for (int i = 0; i < list.Count; i++)
			{
				CampaignTable.LevelMusic item = list[i];

				UICampaignMusicItem musicItem = null;
				// Pooled items are reused by position, and new ones are created only when the list
				// is longer than the pool.
				if (index < m_itemList.Count)
				{
					musicItem = m_itemList[index];
					musicItem.gameObject.SetActive(true);
				}
				else
				{
					GameObject go = NGUITools.AddChild(itemGrid.gameObject, itemPrefab);
					musicItem = go.GetComponent<UICampaignMusicItem>();
					m_itemList.Add(musicItem);
				}
				lastItem = musicItem;
				musicItem.SetMusic(item.music, item.note);

				// The search id is consumed on its first match, so later rebuilds do not jump back
				// to it.
				if (m_findMusicID == item.music.id)
				{
					findItem = musicItem;
					m_findMusicID = 0;
				}
				// Clears are recorded per music id and note level.
				if (Me.campaign.Contains(item.music.id, item.note.level))
				{
					++clearCount;
				}
				++index;
			}
			levelInfo.clearCount.text = string.Format("{0}/{1}", clearCount, list.Count);
			levelInfo.sliderClear.value = (float)clearCount / (float)list.Count;
			levelInfo.clearTable.Reposition();
			levelInfo.tween.Play();
		}
		// Hides pooled items left over from a longer previous list.
		for (;index < m_itemList.Count; index++)
		{
			m_itemList[index].gameObject.SetActive(false);
		}
		itemGrid.Reposition();

		// Resets the scroll view's center tracking so that the next scroll update reports the
		// centered item again.
		scrollView.InitView(OnCenter);


		// Centers on the searched item. Any other previous selection is deselected and cleared so
		// that OnCenter selects the new one and updates the details.
		if (findItem != null)
		{
			if (findItem == m_curItem)
			{
				m_curItem.SetSelect(true);
			}
			else
			{
				centerOnChild.CenterOn(findItem.transform);
				if (m_curItem != null)
				{
					m_curItem.SetSelect(false);
					m_curItem = null;
				}
			}
		}
		else if (m_curItem != null)
		{
			if (m_curItem.gameObject.activeSelf)
			{
				centerOnChild.CenterOn(m_curItem.transform);
			}
			else if (lastItem != null)
			{
				centerOnChild.CenterOn(lastItem.transform);
			}
			else
			{
				centerOnChild.CenterOn(m_itemList[0].transform);
			}
			m_curItem.SetSelect(false);
			m_curItem = null;
		}
		else
		{
			centerOnChild.CenterOn(m_itemList[0].transform);
		}

	}

	void OnDragStarted()
	{
		m_bMusicDarg = true;
	}

	void OnDragFinished()
	{
		m_bMusicDarg = false;
	}


	/// <summary>
	/// Called by the scroll view when a different item reaches the clip center; an item already
	/// selected is not reselected.
	/// </summary>
	void OnCenter(GameObject gameObject)
	{
		if (gameObject != null)
		{
			UICampaignMusicItem item = gameObject.GetComponent<UICampaignMusicItem>();

			if (m_curItem != item)
			{
				m_curItem = item;
				m_curItem.SetSelect(true);
				SetMusic(m_curItem.musicData, m_curItem.noteData);

				// 음악변경 소리
				if (m_bMusicDarg == true)
					NGUITools.PlaySound(slideSound);
			}

		}
	}

	void OnCommandLevelClear(string[] args, System.Action<string> output)
	{
		// args[1] must parse as an integer level, otherwise the usage text is returned.
		if (args.Length < 2)
		{
			output("Invalid argument : ex) clear.level 1");
			return;
		}

		int level = 0;
		try
		{
			level = int.Parse(args[1]);
		}
		catch
		{
			output("Invalid argument : ex) clear.level 1");
			return;
		}
		StartCoroutine(DevCampaignClear(level, output));
	}

	/// <summary>
	/// Counts the level's cleared musics, then takes each uncleared one through a play request and
	/// a save of a finished result. It waits a frame at a time until both callbacks complete, so
	/// the requests run one at a time.
	/// </summary>
	IEnumerator DevCampaignClear(int level, System.Action<string> output)
	{
		List<PriveRen.Table.CampaignTable.LevelData> list = GameApp.campaignTable.LevelList;
		for (int i = 0; i < list.Count; i++)
		{
			if (list[i].level != level)
				continue;

			int clear = 0;
			for (int j = 0; j < list[i].musics.Count; j++)
			{
				if (Me.campaign.Contains(list[i].musics[j].music.id, list[i].level))
				{
					++clear;
				}
			}

			// Stops once five musics count as cleared, counting ones cleared before the command
			// ran.
			for (int j = 0; clear < 5 && j < list[i].musics.Count; j++)
			{
				int id = list[i].musics[j].music.id;
				MusicMode mode = list[i].musics[j].note.musicMode;

				if ( ! Me.campaign.Contains(id, list[i].level))
				{
					bool bRequest = true;
					// bRequest is captured by the callbacks and cleared on every outcome, so the
					// wait loop below always ends once a response arrives.
					DevRequestPlay(level, id, (playkey) =>
					{
						if (playkey != null)
						{
							UIInputWait.Add("NetSaveCampaign", false);

							NetSaveCampaign.Param param = new NetSaveCampaign.Param();
							param.playkey = playkey;
							param.result.finish = 1;
							GameNet.Request<NetSaveCampaign>("saveCampaign", param, (int error, NetSaveCampaign data) =>
							{
								UIInputWait.Remove("NetSaveCampaign");

								if (error == 0)
								{
									// The campaign level is raised only to a higher level that is
									// still within the table's maximum.
									if (data.level > Me.campaign.currentLevel && data.level <= GameApp.campaignTable.MaxLevel)
									{
										Me.campaign.SetLevel(data.level);
									}
									// Compares coupons in the note's mode before and after the
									// server's new totals; the music is recorded as cleared only
									// if coupons increased, but clear is incremented either way.
									int oldCoupon = Me.GetCoupons(mode);
									Me.SetCoupons(data.coupons);
									int reward = Me.GetCoupons(mode) - oldCoupon;
									if (reward > 0)
									{
										Me.campaign.Add(id, level);
									}
									++clear;
									output(string.Format("level {0} complete", level));
									bRequest = false;
								}
								else
								{
									output("NetSaveCampaign error");
									bRequest = false;
								}
							}, false);

						}
						else
							bRequest = false;
					});
					while (bRequest)
					{
						yield return null;
					}
				}
			}
		}
	}


	/// <summary>
	/// Passes the play key to the callback on success, or null on any error, after removing the
	/// input wait.
	/// </summary>
	void DevRequestPlay(int level, int musicid, System.Action<string> callback)
	{
		UIInputWait.Add("NetPlayCampaign", false);

		NetPlayCampaign.Param param = new NetPlayCampaign.Param();
		param.level = level;
		param.musicid = musicid;
		GameNet.Request<NetPlayCampaign>("playCampaign", param, (int error, NetPlayCampaign data) => 
		{
			UIInputWait.Remove("NetPlayCampaign");
			if (error != (int)PriveRen.Network.ErrorCode.Success) { }
			else
			{
				callback(data.playkey);
				return;
			}
			callback(null);
		}, false);

	}
	void DevRequestSave(int level, int musicid, string playkey)
	{

	}
}
