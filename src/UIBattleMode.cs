/*
 * Runs the battle lobby screen. It shows the player's grade, battle points and record, lets them
 * fill three stone slots, and handles matchmaking either by arena or by challenging a friend.
 * OnEnable subscribes to back-button, match, disconnect and opponent-leave events, and OnDisable
 * removes them, resets the panels and calls the OpenMode callback. A successful "match" reply sets
 * m_bMatching, which lets OnNetEventMatch act. That handler either connects to a peer battle or
 * runs a two-second NPC search, and both paths end by loading PlayScene. The failure paths shown
 * set status back to StandBy, show the main panel and replay the open tween.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using PriveRen.Network;

public class UIBattleMode : MonoBehaviour
{
	/// <summary>
	/// Shown for the ranking while it is zero or not yet loaded.
	/// </summary>
	private const string EmptyValue		= "-";
	private const string ZeroValue		= "0";

	/// <summary>
	/// Widgets filled by OnEnable from battle points and by OnChangeBattleRecord from the record.
	/// </summary>
	[System.Serializable]
	public class UserInfo
	{
		public UISprite		userGrade;
		public UISprite		userGradeLevel;
		public UILabel		userGradeText;
		public UIProgressBar userGradeProgress;
		public UILabel		userGradeRatio;
		public UILabel		userBattlePoint;
		public UILabel		userRanking;
		public UILabel		userArena;
		public UILabel		userWins;
		public UILabel		userLose;
		public UILabel		userWinStreak;
	}

	/// <summary>
	/// userSearch is shown while waiting for a match; npcSearch and npcProgress are shown while
	/// UpdateNpcSearch runs.
	/// </summary>
	[System.Serializable]
	public class SearchProgress
	{
		public GameObject	userSearch;
		public GameObject	npcSearch;
		public UIProgressBar npcProgress;
	}

	public UserInfo			userInfo;
	public AudioClip		startSound;
	public AudioClip		warningSound;
	/// <summary>
	/// Index i holds the stone for slot number i+1 in OpenSelectStone; OnEnable fills the first
	/// three from the "battle" slot set.
	/// </summary>
	public UIStone[]		stoneSlot;

	public GameObject		mainObject;
	public GameObject		matchObject;
	public UIBattleArena	battleArena;
	public UIBattleSearchMoving	searchMoving;
	public GameObject		selectMatchObject;
	public GameObject		friendListObject;
	public STweenPlayer		tweenPlayer;
	public SearchProgress	searchProgress;
	public GameObject		gameHelpPrefab;
	public GameObject		historyPrefab;
	public GameObject		msgboxTimeOver;
	public GameObject		msgboxMatchUserLeave;
	public GameObject		msgboxServerError;

	/// <summary>
	/// Uid of the friend last challenged, or zero when none; OnBattleRequestCancel reads it and
	/// clears it.
	/// </summary>
	private int				m_requestUser			= 0;
	/// <summary>
	/// 1-based slot chosen in OpenSelectStone; zero means no slot, and OnStoneChanged then does
	/// nothing.
	/// </summary>
	private int				m_selectedSlot			= 0;
	/// <summary>
	/// Set only after the server accepts a "match" request. It blocks the back button and gates
	/// OnNetEventMatch, and is cleared by a match event, a cancel, a match error or a disconnect.
	/// </summary>
	private bool			m_bMatching				= false;
	/// <summary>
	/// Set in Start so that OnEnable replays the open tween only on later enables; PlayOpenTween
	/// covers the first one.
	/// </summary>
	private bool			m_bStarted				= false;
	/// <summary>
	/// Callback from OpenMode, invoked once by OnDisable and then cleared.
	/// </summary>
	private System.Action	m_onBack				= null;
	private GameObject		m_historyObject			= null;
	/// <summary>
	/// AI match data, kept until UpdateNpcSearch starts the game, OnButtonAICancel voids it or
	/// OnDisable drops it.
	/// </summary>
	private NetEventMatch	m_mathData				= null;
	/// <summary>
	/// Handle for UpdateNpcSearch so that OnButtonAICancel can stop it.
	/// </summary>
	private Coroutine		m_npcSearch				= null;

	//-------------------------------------------------------------------------------------------
	void Awake()
	{
		// Default layout: lobby and match selection shown, search panel and friend list hidden.
		mainObject.SetActive(true);
		matchObject.SetActive(false);
        selectMatchObject.SetActive(true);
		friendListObject.SetActive(false);
	}

	//-------------------------------------------------------------------------------------------
	void Start()
	{
		m_bStarted = true;
		StartCoroutine(PlayOpenTween());
	}

	//-------------------------------------------------------------------------------------------
	private IEnumerator PlayOpenTween()
	{
		// The first open tween runs a tenth of a second after Start.
		yield return new WaitForSeconds(0.1f);
		this.tweenPlayer.PlayForward();		
	}

	//-------------------------------------------------------------------------------------------
	void OnEnable()
	{
		// Each handler is subscribed only while enabled and removed in OnDisable.
		UISceneManager.onBackButton += OnButtonBack;
		GameNet.onEventMatch += OnNetEventMatch;
		GameNet.onDisconnect += OnNetDisconnect;
		BattleNet.onOtherLeave += OnBattleNetUserLeave;

		UIMainBG.SetMode(UIMainBG.ColorMode.BATTLE);
		
		// Grade sprites and text are derived from the current battle points.
		var grade = new PriveRen.BattleGrade(PriveRen.Me.battlePoint);
		userInfo.userGrade.spriteName = grade.ToGradeSprite();
		userInfo.userGradeLevel.spriteName = grade.ToLevelSprite();
        userInfo.userGradeText.text = grade.ToString();
		userInfo.userBattlePoint.text = PriveRen.Me.battlePoint.ToString("N0");

		// NextGradeRate gives the fraction of the way to the next grade; "P1" shows it as a
		// percent with one decimal, so 0.375 reads as 37.5 percent.
		userInfo.userGradeProgress.value = PriveRen.GameApp.gradeTable.NextGradeRate(PriveRen.Me.battlePoint);
		userInfo.userGradeRatio.text = userInfo.userGradeProgress.value.ToString("P1");

		userInfo.userArena.text = PriveRen.Me.arenaMode.ToString();
		// A loaded record is shown at once; otherwise placeholders are shown until RequestInfo
		// calls OnChangeBattleRecord back.
		if (PriveRen.Me.battleRecord.isInitialized)
		{
			OnChangeBattleRecord();
		}
		else
		{
			userInfo.userRanking.text = EmptyValue;
			userInfo.userWins.text = ZeroValue;
			userInfo.userLose.text = ZeroValue;
			userInfo.userWinStreak.text = ZeroValue;
			PriveRen.Me.battleRecord.RequestInfo(OnChangeBattleRecord);
		}

		// Loops over a fixed count of three, so stoneSlot needs at least three entries.
		for (int i = 0; i < 3; i++)
		{
			stoneSlot[i].stone = PriveRen.Me.GetStoneSlot("battle", i);
		}

		if (m_bStarted)
			tweenPlayer.PlayForward();
	}

	//-------------------------------------------------------------------------------------------
	void OnDisable()
	{
		UISceneManager.onBackButton -= OnButtonBack;
		GameNet.onEventMatch -= OnNetEventMatch;
		GameNet.onDisconnect -= OnNetDisconnect;
		BattleNet.onOtherLeave -= OnBattleNetUserLeave;

		// Restores the Awake layout so the next open starts on match selection.
		mainObject.SetActive(true);
		matchObject.SetActive(false);
		selectMatchObject.SetActive(true);
		friendListObject.SetActive(false);

		m_mathData = null;
		// Cleared after the call so the callback fires once per OpenMode.
		if (m_onBack != null)
		{
			m_onBack();
			m_onBack = null;
		}
	}

	//-------------------------------------------------------------------------------------------
	public void OpenMode(System.Action callback)
	{
		// Stored before activation, because SetActive(true) runs OnEnable and a later deactivation
		// runs OnDisable, which calls it.
		m_onBack = callback;
		gameObject.SetActive(true);
	}

	//-------------------------------------------------------------------------------------------
	void OnChangeBattleRecord()
	{
		// A ranking of zero shows "-". "N0" adds group separators, so 12345 reads as 12,345 in
		// cultures that use commas.
		userInfo.userRanking.text = (PriveRen.Me.battleRecord.ranking != 0) ? PriveRen.Me.battleRecord.ranking.ToString("N0") : EmptyValue;
		userInfo.userWins.text = PriveRen.Me.battleRecord.win.ToString("N0");
		userInfo.userLose.text = PriveRen.Me.battleRecord.lose.ToString("N0");
		userInfo.userWinStreak.text = PriveRen.Me.battleRecord.winning.ToString("N0");
	}	

	//-------------------------------------------------------------------------------------------
	public void OnButtonBack()
	{
		// Back is ignored while a match is in flight or the player is not StandBy. Otherwise the
		// reverse tween finishes first, then the object is deactivated, which runs OnDisable.
		if (m_bMatching || PriveRen.Me.status != PriveRen.UserStatus.StandBy)
			return;
		tweenPlayer.PlayReverse(delegate {
			PriveRen.Me.status = PriveRen.UserStatus.StandBy;
			gameObject.SetActive(false);
		});
	}

	//-------------------------------------------------------------------------------------------
	public void OnButtonHelp()
	{
		GameObject helpObject = NGUITools.AddChild(gameObject, gameHelpPrefab);
		UIGameHelp help = helpObject.GetComponent<UIGameHelp>();
		help.OpenHelp();
	}

	//-------------------------------------------------------------------------------------------
	public void OnButtonHistory()
	{
		// The history panel is created once and reused; later clicks only reactivate it.
		if (m_historyObject == null)
		{
			m_historyObject = NGUITools.AddChild(this.gameObject, historyPrefab);
		}
		if (m_historyObject != null)
		{
			m_historyObject.SetActive(true);
		}
	}
	
	//-------------------------------------------------------------------------------------------
	public void OnButtonRanking()
	{
		// Without a popup manager these buttons do nothing.
		if (UISceneManager.popMgr != null)
		{
			UISceneManager.popMgr.OpenBattleRanking();
		}
	}

	//-------------------------------------------------------------------------------------------
	public void OnButtonPlayOption()
	{
        if (UISceneManager.popMgr != null)
        {
            UISceneManager.popMgr.OpenPlayMode();
        }
	}

	//-------------------------------------------------------------------------------------------
	public void OnButtonAutoMatch()
	{
		// The arena picker comes first. Picking an arena hides the lobby with the reverse tween,
		// then shows the search panel and sends the request; the null argument gives the picker no
		// cancel action.
		battleArena.OpenArena(delegate(int arenaid)
		{
			tweenPlayer.PlayReverse(delegate
			{
				mainObject.SetActive(false);
				matchObject.SetActive(true);
				searchProgress.userSearch.SetActive(true);
				searchProgress.npcSearch.SetActive(false);
				RequestMatch(arenaid);
			});
		}, null);
	}

	//-------------------------------------------------------------------------------------------
	public void OnButtonMatchCancel()
	{
		// The search animation stops before the server replies. The reply's error code is ignored,
		// and the arena picker reopens so the player can search again through RequestMatch or
		// return to the lobby through the second callback.
		searchMoving.StopSearch(PriveRen.Me.nation);
		GameNet.Request("cancelMatch", null, delegate(int error)
		{
			m_bMatching = false; 
			battleArena.OpenArena(RequestMatch, delegate {
				PriveRen.Me.status = PriveRen.UserStatus.StandBy;
				mainObject.SetActive(true);
				matchObject.SetActive(false);
				tweenPlayer.PlayForward();
			});
		}, true);
	}

	//-------------------------------------------------------------------------------------------
	void RequestMatch(int arenaid)
	{
		searchMoving.StartSearch(arenaid);
		searchProgress.userSearch.SetActive(true);
		searchProgress.npcSearch.SetActive(false);

		// Only filled slots are sent, as stone uids, so the list can be empty.
		var stoneslot = new List<int>();
		for (int i = 0; i < stoneSlot.Length; i++)
		{
			if (stoneSlot[i].stone != null)
			{
				stoneslot.Add(stoneSlot[i].stone.uid);
			}
		}
		// Busy is set before the request. An error reply reverts it and restores the lobby;
		// success sets m_bMatching so OnNetEventMatch accepts the result.
		PriveRen.Me.status = PriveRen.UserStatus.Busy;

		var param = new NetMatch.Param();
		param.noteid = arenaid;
		param.stoneslot = stoneslot;

		GameNet.Request("match", param, delegate(int error)
		{
			if (error != 0)
			{
				PriveRen.Me.status = PriveRen.UserStatus.StandBy;
				mainObject.SetActive(true);
				matchObject.SetActive(false);
				tweenPlayer.PlayForward();
				m_bMatching = false;
			}
			else
			{
				m_bMatching = true;
			}
		}, true);		
	}

	//-------------------------------------------------------------------------------------------
	public void OnButtonFriendlyOpen()
	{
		selectMatchObject.SetActive(false);
		friendListObject.SetActive(true);
	}

	//-------------------------------------------------------------------------------------------
	public void OnButtonFriendlyClose()
	{
		selectMatchObject.SetActive(true);
		friendListObject.SetActive(false);
	}

	//-------------------------------------------------------------------------------------------
	public void OnBattleRequest(int useruid)
	{
		// Builds the same stone list as RequestMatch. Status stays Busy after a successful
		// challenge and reverts to StandBy only on an error reply.
		var stoneslot = new List<int>();
		for (int i = 0; i < stoneSlot.Length; i++)
		{
			if (stoneSlot[i].stone != null)
			{
				stoneslot.Add(stoneSlot[i].stone.uid);
			}
		}
		PriveRen.Me.status = PriveRen.UserStatus.Busy;
		m_requestUser = useruid;

		var param = new NetRequestChallenge.Param();
		param.uid = useruid;
		param.musicid = 0;
		param.noteid = 0;
		param.stoneslot = stoneslot;

		GameNet.Request("requestChallenge", param, delegate(int error)
		{
			if (error != 0)
			{
				PriveRen.Me.status = PriveRen.UserStatus.StandBy;
			}
		}, true);
	}

	//-------------------------------------------------------------------------------------------
	public void OnBattleRequestCancel()
	{
		// Status resets locally in every case. cancelChallenge is sent only for a pending
		// challenge, and m_requestUser is cleared first, so a second cancel sends nothing.
		PriveRen.Me.status = PriveRen.UserStatus.StandBy;
		if (m_requestUser != 0)
		{
			var param = new NetCancelChallenge.Param();
			param.uid = m_requestUser;
			m_requestUser = 0;
			GameNet.Request("cancelChallenge", param, delegate(int error)
			{
			}, true);
		}
	}

	//-------------------------------------------------------------------------------------------
	public void OnStoneChanged(PriveRen.Stone stone)
	{
		// Slots are 1-based, so slot 2 writes stoneSlot[1] and "battle" index 1.
		if (m_selectedSlot != 0)
		{
			stoneSlot[m_selectedSlot - 1].stone = stone;
			PriveRen.Me.SetStoneSlot("battle", m_selectedSlot - 1, stone);
		}
	}

	//-------------------------------------------------------------------------------------------
	public void OnButtonStoneSlot1()
	{
		OpenSelectStone(1);
	}

	//-------------------------------------------------------------------------------------------
	public void OnButtonStoneSlot2()
	{
		OpenSelectStone(2);
	}

	//-------------------------------------------------------------------------------------------
	public void OnButtonStoneSlot3()
	{
		OpenSelectStone(3);
	}

	//-------------------------------------------------------------------------------------------
	public void OnButtonAICancel()
	{
		// Stops the NPC progress coroutine, voids any pending AI match by its playkey, then
		// returns to the lobby.
		searchMoving.StopSearch("UN");
		if (m_npcSearch != null)
		{
			StopCoroutine(m_npcSearch);
			m_npcSearch = null;
		}
		if (m_mathData != null)
		{
			var param = new NetVoidMatch.Param();
			param.playkey = m_mathData.playkey;
			GameNet.Request<NetVoidMatch>("voidMatch", param, null, true);
			m_mathData = null;
		}		
		PriveRen.Me.status = PriveRen.UserStatus.StandBy;
		mainObject.SetActive(true);
		matchObject.SetActive(false);
		tweenPlayer.PlayForward();
	}

	//-------------------------------------------------------------------------------------------
	private void OpenSelectStone(int slot)
	{
		// Without a popup manager no slot is recorded and nothing opens.
		if (UISceneManager.popMgr == null)
			return;

		m_selectedSlot = slot;
		var index = slot - 1;
		// A filled slot opens the unequip popup, and confirming empties it. An empty slot opens a
		// picker given the equipped stones, and the picker's result reaches m_selectedSlot through
		// OnStoneChanged.
		if (stoneSlot[index].stone != null)
		{
			UISceneManager.popMgr.OpenUnequipStone(stoneSlot[index].stone, delegate {
				stoneSlot[index].stone = null;
				PriveRen.Me.SetStoneSlot("battle", index, null);
			});
		}
		else
		{		
			var equippedStone = new List<PriveRen.Stone>();
			for (int i = 0; i < stoneSlot.Length; i++)
			{
				if (stoneSlot[i].stone != null)
				{
					equippedStone.Add(stoneSlot[i].stone);
				}
			}
			UISceneManager.popMgr.OpenSelectStone(equippedStone, OnStoneChanged);
		}
	}

	//-------------------------------------------------------------------------------------------
	private void OnNetEventMatch(NetEventMatch data)
	{
		// Match events count only while a request is in flight. The flag is cleared first, so a
		// repeated event is dropped.
		if (!m_bMatching)
			return;
		m_bMatching = false;

		switch(data.matchtype)
		{
		case 0:	//양측 유저 대전
			PriveRen.Me.status = PriveRen.UserStatus.Busy;
			// This input wait is removed on a failed connect; after a successful one, StartGame
			// clears it with UIInputWait.Clear.
			UIInputWait.Add("BattleNet.Enter", false);
			BattleNet.Connect(data, delegate(bool success)
			{
				if (success)
				{
					searchMoving.StopSearch(data.user.nation);
					var stone = new List<PriveRen.Stone>();
					for (int i = 0; i < stoneSlot.Length; i++)
					{
						if (stoneSlot[i].stone != null)
						{
							stone.Add(stoneSlot[i].stone);
						}
					}
					PriveRen.PlayInfo.InitBattle(false, data, stone);
					StartCoroutine(StartGame());
				}
				else
				{
					UIInputWait.Remove("BattleNet.Enter");
					// Tells the game server the player is leaving before the error box appears.
					GameNet.Request("leave", null, null, true);
					OpenMessageBox(msgboxServerError, delegate(bool bOK)
					{
						PriveRen.Me.status = PriveRen.UserStatus.StandBy;
						mainObject.SetActive(true);
						matchObject.SetActive(false);
						tweenPlayer.PlayForward();
					});
				}
			});
			break;

		case 1:	//컴퓨터와 대전
			// The game starts only after the two-second search display in UpdateNpcSearch.
			m_mathData = data;
			m_npcSearch = StartCoroutine(UpdateNpcSearch());
			break;

		// Any other match type is handled like a server error.
		default:
			OpenMessageBox(msgboxServerError, delegate(bool bOK)
			{
				PriveRen.Me.status = PriveRen.UserStatus.StandBy;
				mainObject.SetActive(true);
				matchObject.SetActive(false);
				tweenPlayer.PlayForward();
			});
			break;
		}
	}

	//-------------------------------------------------------------------------------------------
	private IEnumerator UpdateNpcSearch()
	{
		searchProgress.userSearch.SetActive(false);
		searchProgress.npcSearch.SetActive(true);
		searchProgress.npcProgress.value = 0.0f;
		// Fills the bar over two seconds; at t = 0.5 it shows 0.25. The last frame can push t past
		// the duration, so the bar is set to exactly 1 afterwards.
		float t = 0.0f;
		const float duration = 2.0f;
		while (t < duration)
		{
			t += Time.deltaTime;
			searchProgress.npcProgress.value = t / duration;
			yield return null;
		}
		// The AI game starts only if the match data is still set when the wait ends.
		if (m_mathData != null)
		{
			searchMoving.StopSearch("UN");
			searchProgress.npcProgress.value = 1.0f;
			searchProgress.npcSearch.SetActive(false);
			var stone = new List<PriveRen.Stone>();
			for (int i = 0; i < stoneSlot.Length; i++)
			{
				if (stoneSlot[i].stone != null)
				{
					stone.Add(stoneSlot[i].stone);
				}
			}
			PriveRen.PlayInfo.InitAI(m_mathData, stone);
			m_mathData = null;
			StartCoroutine(StartGame());
		}
	}

	//-------------------------------------------------------------------------------------------
	private void OnNetDisconnect()
	{
		Debug.Log("BattleMode - OnNetDisconnect");
		// A disconnect matters only while waiting for a match; at other times it is only logged.
		if (m_bMatching)
		{
			m_bMatching = false;
			PriveRen.Me.status = PriveRen.UserStatus.StandBy;
			mainObject.SetActive(true);
			matchObject.SetActive(false);
			tweenPlayer.PlayForward();
		}
	}

	//-------------------------------------------------------------------------------------------
	private void OnBattleNetUserLeave()
	{
		// Stops pending coroutines such as StartGame or the NPC search so no scene loads. Then it
		// leaves both the game and battle servers and shows the notice.
		StopAllCoroutines();
		GameNet.Request("leave", null, null, true);
		BattleNet.Leave();
		OpenMessageBox(msgboxMatchUserLeave, delegate(bool bOK)
		{
			PriveRen.Me.status = PriveRen.UserStatus.StandBy;
			mainObject.SetActive(true);
			matchObject.SetActive(false);
			tweenPlayer.PlayForward();
		});
	}

	//-------------------------------------------------------------------------------------------
	private IEnumerator StartGame()
	{
		NGUITools.PlaySound(startSound);
		// The start sound has 1.6 seconds before the scene loads; Clear removes every input wait,
		// including "BattleNet.Enter".
		yield return new WaitForSeconds(1.6f);
		UIInputWait.Clear();
		UISceneManager.LoadLevel("PlayScene", false);		
	}

	//-------------------------------------------------------------------------------------------
	private void OpenMessageBox(GameObject prefab, System.Action<bool> callback)
	{
		// The box is a child that is destroyed once answered. A prefab without UIMessageBox is
		// destroyed at once, and the callback gets false.
		var obj = NGUITools.AddChild(gameObject, prefab);
		var msgbox = obj.GetComponent<UIMessageBox>();
		if (msgbox != null)
		{
			msgbox.OpenBox(delegate(bool bOK) {
				GameObject.Destroy(obj);
				if (callback != null)
					callback(bOK);
			});
		}
		else
		{
			GameObject.Destroy(obj);
			if (callback != null)
				callback(false);
		}	
	}
}
