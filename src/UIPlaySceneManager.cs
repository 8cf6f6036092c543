/*
 * The play scene. On start it builds the HUD for the game mode, loads the chart through the mode's
 * loading screen, and starts the song (a battle starts when both players are ready). When the
 * song ends (a battle also when the other player leaves) it opens the mode's result screen; the
 * result screens' buttons come back here to watch the replay, play again or leave. Leaving clears
 * the play info and returns to the main menu (the chart tool to its own scene).
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using PriveRen;
using PriveRen.Network;

public class UIPlaySceneManager : UISceneManager
{
	//--------------------------------------------------------------------------------
	// Inspector Settings
	public UINoteManager		noteManager = null;
	public UIPlayStoneSprite	stoneSprites = null;
	public UIBackEffect			backEffect = null;
	public UIGameLoading		gameLoading = null;
	public UIResult				result = null;
	public UITutorialManager	tutorial = null;

	//--------------------------------------------------------------------------------
	// private
	private bool m_bLoaded = false;
	private bool m_bResult = false;
	private bool m_bExit = false;

	//--------------------------------------------------------------------------------
	// static
	public static UIPlaySceneManager instance
	{
		get { return s_instance as UIPlaySceneManager; }
	}

	//--------------------------------------------------------------------------------
	// from UISceneManager.cs
	protected override void Awake()
	{
		base.Awake();

		if (enabled == false)
		{
			return;
		}

		if (PlayInfo.gameMode == GameMode.NONE)
		{
			gameObject.SetActive(false);
			SceneManager.LoadScene("LogoScene");
			return;
		}

		if (Me.IsLoggedIn)
		{
			Me.status = UserStatus.Playing;
		}
		result.gameObject.SetActive(false);
		tutorial.gameObject.SetActive(PlayInfo.gameMode == GameMode.TUTORIAL);
	}

	void Start()
	{
		if (PlayInfo.gameMode == GameMode.NONE)
		{
			return;
		}

		backEffect.SetOption(noteManager.audioSource, Me.gameOption);
		noteManager.playStatus.CreateObject();
		gameLoading.Load(OnLoadComplete);
	}

	void OnEnable()
	{
		PlayScore.onPlayComplete += OnPlayComplete;
		BattleNet.onStart += OnBattleStart;
		BattleNet.onStop += OnBattleStop;
		BattleNet.onResult += OnBattleResult;
		BattleNet.onOtherTimeOut += OnBattleOtherLeave;
	}

	void OnDisable()
	{
		PlayScore.onPlayComplete -= OnPlayComplete;
		BattleNet.onStart -= OnBattleStart;
		BattleNet.onStop -= OnBattleStop;
		BattleNet.onResult -= OnBattleResult;
		BattleNet.onOtherTimeOut -= OnBattleOtherLeave;
	}

	void Update()
	{
		if (Input.GetKeyDown(KeyCode.Escape) && UpdateBackButton() == false)
		{
			OnButtonPause();
		}
	}

	//--------------------------------------------------------------------------------
	// Play flow

	/// <summary>
	/// The chart is loaded: the note manager, then the song (a battle waits
	/// for the other player). A failed load leaves the scene.
	/// </summary>
	private void OnLoadComplete(bool success)
	{
		if (success == false)
		{
			Debug.LogError("UIPlaySceneManager : loading failed");
			OnButtonExit();
			return;
		}

		m_bLoaded = true;
		noteManager.Init();

		if (PlayInfo.gameMode == GameMode.BATTLE)
		{
			BattleNet.SendReady();
		}
		else
		{
			noteManager.Play();
		}
	}

	private void OnBattleStart()
	{
		if (m_bLoaded && PlayInfo.gameMode == GameMode.BATTLE)
		{
			noteManager.Play();
		}
	}

	private void OnBattleStop()
	{
		if (PlayInfo.gameMode == GameMode.BATTLE)
		{
			BattleNet.SendResult(noteManager.playScore);
		}
	}

	private void OnBattleResult()
	{
		if (PlayInfo.gameMode == GameMode.BATTLE)
		{
			OpenResult(noteManager.playScore);
		}
	}

	/// <summary>
	/// The other player left the battle (no connection past the time-out): the battle ends here,
	/// the song stops and the result opens with this player's play as it stands.
	/// </summary>
	private void OnBattleOtherLeave()
	{
		if (PlayInfo.gameMode == GameMode.BATTLE)
		{
			noteManager.Stop();
			BattleNet.SendResult(noteManager.playScore);
			OpenResult(noteManager.playScore);
		}
	}

	/// <summary>
	/// The player's song ended (cleared or failed). A battle waits for both results, an AI battle
	/// for SetAiResult; the chart tool stays in its editor, the tutorial goes to the main menu.
	/// </summary>
	private void OnPlayComplete(PlayScore score)
	{
		if (score != noteManager.playScore)
		{
			return;
		}

		switch (PlayInfo.gameMode)
		{
			case GameMode.BATTLE:
			case GameMode.AI:
			case GameMode.TOOL:
				break;

			case GameMode.TUTORIAL:
				OnButtonExit();
				break;

			default:
				OpenResult(score);
				break;
		}
	}

	private void OpenResult(PlayScore score)
	{
		if (m_bResult || m_bExit)
		{
			return;
		}

		m_bResult = true;
		result.Open(score);
	}

	/// <summary>
	/// Both sides of an AI battle have ended.
	/// </summary>
	public void SetAiResult()
	{
		OpenResult(noteManager.playScore);
	}

	//--------------------------------------------------------------------------------
	// Buttons

	public void OnButtonPause()
	{
		if (m_bResult || m_bExit || PlayInfo.gameMode == GameMode.BATTLE)
		{
			return;
		}

		if (noteManager.Pause())
		{
			noteManager.playStatus.Pause();
		}
	}

	/// <summary>
	/// Counts down, then plays on.
	/// </summary>
	public void OnButtonResume()
	{
		if (noteManager.isPause)
		{
			noteManager.playStatus.Resume(() => noteManager.Resume());
		}
	}

	/// <summary>
	/// Watches the play just made (or the replay again).
	/// </summary>
	public void OnButtonReplay()
	{
		if (PlayInfo.recordData != null)
		{
			PlayInfo.InitReplay(PlayInfo.recordData);
			noteManager.playStatus.CreateObject();
		}
		else if (PlayInfo.replayData == null)
		{
			return;
		}

		HideResult();
		noteManager.Replay();
	}

	/// <summary>
	/// Plays the same song again; a single play first asks the server for a new play key (and
	/// the rankers' replays are loaded again).
	/// </summary>
	public void OnButtonRestart()
	{
		if (m_bExit)
		{
			return;
		}

		if (PlayInfo.gameMode == GameMode.SINGLE && !string.IsNullOrEmpty(PlayInfo.playkey) && PlayInfo.curMusic.music != null)
		{
			NetPlaySingle.Param param = new NetPlaySingle.Param();
			param.musicid = PlayInfo.curMusic.music.id;
			param.noteid = PlayInfo.curMusic.note.noteid;
			param.ranker = Me.gameOption.singleRanker;

			GameNet.Request<NetPlaySingle>("playSingle", param, (error, data) =>
			{
				if (error == 0)
				{
					PlayInfo.RetrySingle(data.playkey, data.rankers);
					gameLoading.ReloadRanker(Restart);
				}
				else
				{
					OnButtonExit();
				}
			}, true);
		}
		else
		{
			Restart();
		}
	}

	private void Restart()
	{
		HideResult();
		PlayInfo.FirstMusic();
		noteManager.Retry();
	}

	/// <summary>
	/// Leaves the play: the main menu (the tool scene from the chart tool).
	/// </summary>
	public void OnButtonExit()
	{
		if (m_bExit)
		{
			return;
		}

		string scene = PlayInfo.gameMode == GameMode.TOOL ? "ToolScene" : "MainScene";
		Leave();
		LoadScene(scene);
	}

	/// <summary>
	/// A friend's challenge was accepted during play: on to the challenge scene.
	/// </summary>
	public void ExitForChallenge()
	{
		if (m_bExit)
		{
			return;
		}

		Leave();
		LoadScene("ChallengeScene");
	}

	private void Leave()
	{
		m_bExit = true;
		if (noteManager.isInit)
		{
			noteManager.Stop();
		}

		if (PlayInfo.gameMode == GameMode.BATTLE || PlayInfo.gameMode == GameMode.AI)
		{
			BattleNet.Leave();
		}

		PlayInfo.Clear();
		if (Me.IsLoggedIn)
		{
			Me.status = UserStatus.StandBy;
		}
	}

	private void HideResult()
	{
		m_bResult = false;
		result.Hide();
	}
}
