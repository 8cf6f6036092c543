/*
 * Runs the battle loading screen: StartLoad fills both players' panels and tells the battle server
 * through BattleNet that this side is ready, and the rest is driven by server events. The note
 * chart starts loading only when the server fires onLoadStart, and its progress is mirrored to the
 * opponent. The opponent's own progress arrives through onLoadProgress. Three flags (notes loaded,
 * own image list sent, opponent images loaded) must all be set before CheckLoadComplete tells the
 * server this side is done. The caller's callback gets true after the server's onLoadComplete and
 * both bars reaching full, and false on a failed note load, a timeout or the opponent leaving.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using PriveRen;
using PriveRen.Network;
using PriveRen.SocialPlatforms;

public class UIBattleLoading : UILoading
{
	/// <summary>
	/// Song labels, filled by SetMusicInfo.
	/// </summary>
	[Serializable]
	public class MusicInfo
	{
		public UILabel musicTitle;
		public UILabel musicArtist;
		public UILabel musicLevel;
		public UILabel musicDifficulty;
	}

	/// <summary>
	/// One player's panel: user1P is the local player and user2P the opponent.
	/// </summary>
	[Serializable]
	public class BattleUser
	{
		public UIUserPhoto userPhoto;
		public UISprite userGrade;
		public UISprite userGradeLevel;
		public UISprite userNation;
		public UILabel userName;
		public UILabel userLevel;
		public UILoadingBar loadProgress;

		public bool isLoadStart { get; set; }
		public bool isLoadComplete { get; set; }
	}

	private enum State
	{
		None,
		WaitForServerStart,
		WaitForClientComplete,
		WaitforPlay,
	}

	private const float SendLoadTickTime = 0.5f;
	private const float SendCompleteTickTime = 1f;
	private const float WaitForStartSeconds = (2.0f + 0.2f);

	public MusicInfo musicInfo;
	public BattleUser user1P;
	public BattleUser user2P;
	public UINoteLoader noteLoader;
	public GameObject freeMusic;
	public GameObject msgboxMatchUserLeave;
	public GameObject msgboxMatchUserTimeOut;

	/// <summary>
	/// Caller's result callback from StartLoad; each ending path shown reports through it.
	/// </summary>
	Action<bool> m_onComplete;
	DateTime m_startTime;
	bool m_noteComplete;
	bool m_sendImageComplete;
	bool m_loadImageComplete;

	void OnEnable()
	{
		BattleNet.onLoadStart += OnBattleLoadStart;
		BattleNet.onLoadImage += OnBattleLoadImage;
		BattleNet.onLoadTimeOut += OnBattleLoadTimeOut;
		BattleNet.onLoadProgress += OnBattleLoading;
		BattleNet.onLoadComplete += OnBattleLoadComplete;
		BattleNet.onLoadLeave += OnBattleLoadLeave;
	}

	void OnDisable()
	{
		BattleNet.onLoadStart -= OnBattleLoadStart;
		BattleNet.onLoadImage -= OnBattleLoadImage;
		BattleNet.onLoadTimeOut -= OnBattleLoadTimeOut;
		BattleNet.onLoadProgress -= OnBattleLoading;
		BattleNet.onLoadComplete -= OnBattleLoadComplete;
		BattleNet.onLoadLeave -= OnBattleLoadLeave;
	}

	public override void StartLoad(Action<bool> callback)
	{
		// Only battle mode is handled; any other mode fails at once without touching the network.
		if (PlayInfo.gameMode != GameMode.BATTLE)
		{
			callback(false);
			return;
		}

		m_noteComplete = false;
		m_onComplete = callback;

		SetMusicInfo();
		SetUserInfo();

		// facebook friend
		if (PlayInfo.playUser.HasStone(PrimaryAttribute.Friendly))
		{
			// With the Friendly stone the local player sends the opponent an image list (own photo
			// plus friends' photos); without it there is nothing to send, so the flag is set at
			// once.
			m_sendImageComplete = false;
			SocialConnect.RequestFacebookFriends((success, fbList) =>
			{
				if (success)
				{
					RequestFacebookFriend(fbList, images =>
					{
						BattleNet.SendLoadImage(images);
						m_sendImageComplete = true;
						CheckLoadComplete();
					});
				}
				else
				{
					// When the friend list can't be fetched, only the player's own photo is sent,
					// or an empty list if there is none.
					var images = new List<string>(1);
					if (!string.IsNullOrEmpty(Me.image))
						images.Add(Me.image);
					BattleNet.SendLoadImage(images);
					m_sendImageComplete = true;
					CheckLoadComplete();
				}
			});
		}
		else
		{
			m_sendImageComplete = true;
		}

		// This flag follows the opponent's stone: if the opponent has Friendly, their image list
		// is expected through onLoadImage and must be loaded before completion.
		if (PlayInfo.matchUser.HasStone(PrimaryAttribute.Friendly))
		{
			m_loadImageComplete = false;
		}
		else
		{
			m_loadImageComplete = true;
		}

		// The flags above are set before the server is told this side is ready, so the completion
		// check sees their starting values.
		BattleNet.LoadReady();
	}

	/// <summary>
	/// Turns friend link ids into photo URLs with two chained requests: link ids to user records,
	/// then uids to full users. The own photo comes first, and on a request error the callback
	/// still gets what was collected so far, so each branch calls back.
	/// </summary>
	void RequestFacebookFriend(List<string> fbList, Action<List<string>> callback)
	{
		var imageList = new List<string>(10);
		if (!string.IsNullOrEmpty(Me.image))
			imageList.Add(Me.image);

		var param = new NetFindUserbyLink.Param();
		param.linkcode = LinkCode.FB.ToString();
		param.linkids = fbList;
		GameNet.Request<NetFindUserbyLink>("findUserByLink", param, (error, data) =>
		{
			if (error == 0)
			{
				var param2 = new NetGetUserByUID.Param();
				param2.uids = new List<int>(data.users.Count);
				for (var i = 0; i < data.users.Count; ++i)
				{
					param2.uids.Add(data.users[i].uid);
				}

				GameNet.Request<NetGetUserByUID>("getUserByUID", param2, (error2, data2) =>
				{
					if (error2 == 0)
					{
						// Capacity must not drop below Count; Count is at most 1 here, so Length +
						// 1 is enough. Example: three friends found gives capacity 4 and a list of
						// own photo plus three.
						imageList.Capacity = data2.users.Length + 1;
						for (var i = 0; i < data2.users.Length; ++i)
						{
							imageList.Add(data2.users[i].image);
						}

						if (callback != null)
							callback(imageList);
					}
					else
					{
						if (callback != null)
							callback(imageList);
					}
				}, true);
			}
			else
			{
				if (callback != null)
					callback(imageList);
			}
		}, true);
	}

	void OnBattleLoadStart()
	{
		noteLoader.Load(OnProgress, OnNoteComplete);
	}

	void OnBattleLoadImage(object imageObject)
	{
		// The payload is untyped; anything that is not a non-empty List<object> counts as no
		// images.
		var imageList = imageObject as List<object>;
		if (imageList != null && imageList.Count > 0)
		{
			LoadUserImage(imageList, () =>
			{
				m_loadImageComplete = true;
				CheckLoadComplete();
			});
		}
		else
		{
			m_loadImageComplete = true;
			CheckLoadComplete();
		}
	}

	/// <summary>
	/// Loads photos one at a time by recursion: each step removes the head, so the passed list is
	/// consumed. Entries that are not non-empty strings, or whose texture fails, are skipped.
	/// Example: ["a", "", "b"] loads a, skips the empty entry, loads b, then calls back.
	/// </summary>
	void LoadUserImage(List<object> imageList, Action callback)
	{
		if (imageList.Count > 0)
		{
			var image = imageList[0] as string;
			if (!string.IsNullOrEmpty(image))
			{
				StartCoroutine(PhotoManager.Load(image, (image2, texture) =>
				{
					if (texture != null)
					{
						PlayInfo.matchUser.AddFriend(texture);
					}

					imageList.RemoveAt(0);
					LoadUserImage(imageList, callback);
				}));
			}
			else
			{
				imageList.RemoveAt(0);
				LoadUserImage(imageList, callback);
			}
		}
		else
		{
			if (callback != null)
				callback();
		}
	}

	void SetMusicInfo()
	{
		// Both music and note are needed; otherwise all four labels are blanked rather than left
		// from an earlier use.
		if (PlayInfo.curMusic.music != null && PlayInfo.curMusic.note != null)
		{
			musicInfo.musicTitle.text = PlayInfo.curMusic.music.title;
			musicInfo.musicArtist.text = PlayInfo.curMusic.music.artist;
			musicInfo.musicLevel.text = PlayInfo.curMusic.note.level.ToString();
			musicInfo.musicDifficulty.text = PlayInfo.curMusic.note.ToString();
		}
		else
		{
			musicInfo.musicTitle.text = string.Empty;
			musicInfo.musicArtist.text = string.Empty;
			musicInfo.musicLevel.text = string.Empty;
			musicInfo.musicDifficulty.text = string.Empty;
		}

		// The free-music marker shows for a locked note.
		freeMusic.SetActive(PlayInfo.curMusic.note != null && PlayInfo.curMusic.note.isLock);
	}

	void SetUserInfo()
	{
		// Fills the local player from Me and the opponent from PlayInfo.matchUser, and resets both
		// bars and flags so the screen starts at zero.
		user1P.userName.text = Me.name;
		user1P.userLevel.text = Me.level.ToString();
		user1P.userNation.spriteName = Me.nation;
		user1P.userNation.MakePixelPerfect();
		user1P.userPhoto.SetImage(Me.image, Me.name);

		var grade = new BattleGrade(Me.battlePoint);
		user1P.userGrade.spriteName = grade.ToGradeSprite();
		user1P.userGradeLevel.spriteName = grade.ToLevelSprite();

		user1P.loadProgress.value = 0f;
		user1P.isLoadStart = false;
		user1P.isLoadComplete = false;

		user2P.userName.text = PlayInfo.matchUser.name;
		// The opponent's level is derived from singlePoint through the level table, not read
		// directly.
		user2P.userLevel.text = GameApp.levelTable.GetLevel(PlayInfo.matchUser.singlePoint).ToString();
		user2P.userNation.spriteName = PlayInfo.matchUser.nation;
		user2P.userNation.MakePixelPerfect();
		user2P.userPhoto.SetImage(PlayInfo.matchUser.image, PlayInfo.matchUser.name);

		var grade2 = new BattleGrade(PlayInfo.matchUser.battlePoint);
		user2P.userGrade.spriteName = grade2.ToGradeSprite();
		user2P.userGradeLevel.spriteName = grade2.ToLevelSprite();

		user2P.loadProgress.value = 0f;
		user2P.isLoadStart = false;
		user2P.isLoadComplete = false;
	}

	/// <summary>
	/// Local note progress goes both to the own bar and to the server so the opponent's screen can
	/// show it.
	/// </summary>
	void OnProgress(float value)
	{
		user1P.loadProgress.value = value;
		BattleNet.SendLoadProgress(value);
	}

	/// <summary>
	/// A failed note load ends loading at once with false; the server is not sent a completion
	/// message.
	/// </summary>
	void OnNoteComplete(bool success)
	{
		if (success)
		{
			user1P.loadProgress.value = 1f;
			m_noteComplete = true;
			CheckLoadComplete();
		}
		else
		{
			if (m_onComplete != null)
				m_onComplete(false);
		}
	}

	/// <summary>
	/// Called from each of the three completion points, so whichever finishes last sends the
	/// completion message.
	/// </summary>
	void CheckLoadComplete()
	{
		if (m_noteComplete && m_sendImageComplete && m_loadImageComplete)
		{
			BattleNet.SendLoadComplete();
		}
	}

	/// <summary>
	/// On timeout the note load is stopped and a popup on the Popup sorting layer is shown; false
	/// is reported after the box is closed, or at once when the prefab has no message box.
	/// </summary>
	void OnBattleLoadTimeOut()
	{
		noteLoader.Stop();

		var go = NGUITools.AddChild(gameObject, msgboxMatchUserTimeOut);
		go.GetComponent<UIPanel>().sortingLayerName = "Popup";
		var msgbox = go.GetComponent<UIMessageBox>();
		if (msgbox != null)
		{
			msgbox.OpenBox(bOk =>
			{
				UnityEngine.Object.Destroy(go);

				if (m_onComplete != null)
					m_onComplete(false);
			});
		}
		else
		{
			if (m_onComplete != null)
				m_onComplete(false);
		}
	}

	/// <summary>
	/// Same flow as the timeout, with the opponent-left popup.
	/// </summary>
	void OnBattleLoadLeave()
	{
		noteLoader.Stop();

		var go = NGUITools.AddChild(gameObject, msgboxMatchUserLeave);
		go.GetComponent<UIPanel>().sortingLayerName = "Popup";
		var msgbox = go.GetComponent<UIMessageBox>();
		if (msgbox != null)
		{
			msgbox.OpenBox(bOk =>
			{
				UnityEngine.Object.Destroy(go);

				if (m_onComplete != null)
					m_onComplete(false);
			});
		}
		else
		{
			if (m_onComplete != null)
				m_onComplete(false);
		}
	}

	/// <summary>
	/// Progress reported by the opponent drives only the second bar.
	/// </summary>
	void OnBattleLoading(float value)
	{
		user2P.loadProgress.value = value;
	}

	void OnBattleLoadComplete()
	{
		// The server reports both sides done; the result waits for the bars to fill first.
		StartCoroutine(UpdateLoadProgress());
	}

	IEnumerator UpdateLoadProgress()
	{
		// Polls once per frame; the own bar is set to 1 in OnNoteComplete and the opponent's rises
		// from their progress reports.
		while (user1P.loadProgress.value < 1f || user2P.loadProgress.value < 1f)
		{
			yield return null;
		}

		if (m_onComplete != null)
			m_onComplete(true);
	}
}
