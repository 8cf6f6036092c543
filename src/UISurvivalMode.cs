/*
 * Runs the survival contest screen. OpenMode loads the full contest state from the server the
 * first time, or only an update after that; it then builds the stage list and activates the panel.
 * If the request fails, it calls the caller's callback instead. While the panel is active it
 * listens for the back button, stage clicks, festival status changes and the countdown. A stage
 * click opens a play panel that is created once and shares this panel's ranker cache. Starting a
 * stage checks the contest status, stage, music and note, then asks the server to play. On success
 * it sets up PlayInfo and loads the play scene after a short delay.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using PriveRen;
using PriveRen.Network;

public class UISurvivalMode : UIContestMode
{
	[System.Serializable]
	public class TimeLeft
	{
		public UILabel labelTime;
		public GameObject timeObject;
		public GameObject endedObject;
	}

	public UILabel labelLife;
	public TimeLeft timeLeft;
	public UISurvivalStageList stageList;
	public STweenPlayer tweenPlayer;
	public GameObject playPrefab;
	public GameObject gameHelpPrefab;
	public AudioClip selectSound;
	public AudioClip startSound;
	public Color backColor = Color.white;

	private UIFestivalMode m_festivalMode;
	private UISurvivalPlay m_playPanel;
	private Action m_onBack;

	/// <summary>
	/// Passed by reference to the play panel on every open and emptied when this panel is disabled.
	/// </summary>
	private Dictionary<int, NetGetContestStageTop3.Ranker[]> m_ranker = new Dictionary<int, NetGetContestStageTop3.Ranker[]>();

	void OnEnable()
	{
		UISceneManager.onBackButton += OnButtonBack;
		UISurvivalStage.onClick += OnStageClick;
		FestivalManager.onChangeStatus += OnFestivalChangeStatus;
		FestivalManager.onContestEndTimeLeft += OnContestTimeLeft;

		UIMainBG.SetColor(backColor);
		// Applies the current status at once, so the panel starts closing immediately if the
		// contest is not running.
		OnFestivalChangeStatus(FestivalManager.status);

		tweenPlayer.PlayForward();
	}

	void OnDisable()
	{
		UISceneManager.onBackButton -= OnButtonBack;
		UISurvivalStage.onClick -= OnStageClick;
		FestivalManager.onChangeStatus -= OnFestivalChangeStatus;
		FestivalManager.onContestEndTimeLeft -= OnContestTimeLeft;

		m_ranker.Clear();
		m_festivalMode = null;
	}

	public override void OpenMode(UIFestivalMode festivalMode, Action callback)
	{
		if (FestivalManager.stage.isInitialized == false) {
			// Life is read only on this first load; later opens take stage updates alone.
			GameNet.Request<NetGetContest>("getContest", null, (error, data) =>
			{
				if (error == 0) {
					FestivalManager.stage.Init(data.stages);
					FestivalManager.stage.Life = data.life;
					m_festivalMode = festivalMode;
					m_onBack = callback;
					labelLife.text = data.life.ToString();
					stageList.InitStage();
					gameObject.SetActive(true);
				} else {
					Debug.LogError("NetGetContest error : " + error);
					// On failure the panel stays inactive and the callback lets the caller carry
					// on.
					if (callback != null) {
						callback();
					}
				}
			}, true);
		} else {
			GameNet.Request<NetGetContestUpdate>("getContestUpdate", null, (error, data) =>
			{
				if (error == 0) {
					FestivalManager.stage.Update(data.stages);
					m_festivalMode = festivalMode;
					m_onBack = callback;
					stageList.InitStage();
					gameObject.SetActive(true);
				} else {
					Debug.LogError("NetGetContest error : " + error);
					if (callback != null) {
						callback();
					}
				}
			}, true);
		}
	}

	public void OnButtonBack()
	{
		stageList.HideStage();
		// Deactivation and the callback wait until the reverse tween ends; clearing m_onBack makes
		// the callback fire at most once per open.
		tweenPlayer.PlayReverse(()=> {
			gameObject.SetActive(false);
			if (m_onBack != null) {
				m_onBack();
				m_onBack = null;
			}
		});
	}

	public void OnButtonHelp()
	{
		GameObject helpObject = NGUITools.AddChild(gameObject, gameHelpPrefab);
		helpObject.GetComponent<UIGameHelp>().OpenHelp();
	}

	public void OnButtonRanking()
	{
		m_festivalMode.OnRanking();
	}

	public void OnButtonPlayOption()
	{
		if (UISceneManager.popMgr != null) {
			UISceneManager.popMgr.OpenPlayMode();
		}
	}

	private void OnStageClick(UISurvivalStage stage)
	{
		// The play panel is created on first use and reused; its play and revive handlers are
		// attached only at creation.
		if (m_playPanel == null) {
			GameObject playObject = NGUITools.AddChild(gameObject, playPrefab);
			m_playPanel = playObject.GetComponent<UISurvivalPlay>();
			m_playPanel.onPlay = OnStagePlay;
			m_playPanel.onRevive = OnStageRevive;
		}	
		if (m_playPanel != null) {
			NGUITools.PlaySound(selectSound);
			m_playPanel.Open(stageList.targetStageID, stage, m_ranker);
		}
	}

	private void OnStagePlay(int stageid, List<Stone> stoneList)
	{
		if (FestivalManager.status != FestivalManager.Status.Playing) {
			return;
		}
		PriveRen.Festival.Stage stageData = FestivalManager.stage.Find(stageid);
		// A stage id of 0 is treated as stage not found.
		if (stageData.id == 0) {
			Debug.LogError("Invalid stage id");
			return;
		}

		Music music = Music.Find(stageData.musicid);
		if (music == null) {
			return;
		}

		Note note = music.GetNote(stageData.noteid);
		if (note == null) {
			return;
		}

		// Busy status and the StartGame input wait hold until the scene loads; a failed request
		// undoes both.
		Me.status = UserStatus.Busy;

		UIInputWait.Add("StartGame", false);

		NetPlayContest.Param param = new NetPlayContest.Param();
		param.stage = stageid;

		GameNet.Request<NetPlayContest>("playContest", param, (error, data) => {
			if (error == 0) {
				Me.gold = data.gold;
				// Stages following this one in survival order, handed to PlayInfo for the play
				// scene.
				List<int> nextStageList = FestivalManager.stage.GetNextStageList(ContestType.Survival, stageid);
				PlayInfo.InitContest(data.playkey, FestivalManager.contestType, stageData, nextStageList, music, note, stoneList);

				NGUITools.PlaySound(startSound);
				// Invoke looks the method up by name, so renaming StartGame would silently break
				// the scene change.
				Invoke("StartGame", 1.3f);
			} else {
				Me.status = UserStatus.StandBy;
				UIInputWait.Remove("StartGame");
			}
		}, true);
	}

	private void OnStageRevive(int stageid, int life)
	{
		// The revive handler reports the new life count, which is shown here, and resets the
		// revived stage in the list.
		labelLife.text = life.ToString();

		stageList.ResetStage(stageid);
	}

	private void StartGame()
	{
		UISceneManager.LoadLevel("PlayScene", false);
	}

	private void OnFestivalChangeStatus(FestivalManager.Status status)
	{
		// Both indicators are hidden first; None, Coming, Ended and Closed close the panel,
		// Playing shows the countdown, and any other status leaves both hidden.
		timeLeft.timeObject.SetActive(false);
		timeLeft.endedObject.SetActive(false);
		switch (status) {
		case FestivalManager.Status.None:
		case FestivalManager.Status.Coming:
		case FestivalManager.Status.Ended:
		case FestivalManager.Status.Closed:
			OnButtonBack();
			break;
		case FestivalManager.Status.Playing:
			OnContestTimeLeft(FestivalManager.endLeftTime);
			timeLeft.timeObject.SetActive(true);
			break;
		}
	}

	private void OnContestTimeLeft(TimeSpan ts)
	{
		if (timeLeft.timeObject.activeSelf) {
			// For example, 1 day, 2 hours, 3 minutes and 4 seconds reads "1d 02:03:04"; nothing is
			// written while the countdown object is hidden.
			timeLeft.labelTime.text = string.Format("{0}d {1:D2}:{2:D2}:{3:D2}", ts.Days, ts.Hours, ts.Minutes, ts.Seconds);
		}
	}
}
