/*
 * Runs the daily contest screen. OpenMode fetches stage data, builds one page per scheduled day
 * with six stages each, and then activates the object. Activation runs OnEnable, which subscribes
 * to festival, back-button and stage-selection events and plays the intro tween. Centering a page
 * updates the date bar and clears the selection. Picking a stage updates the info panel, the
 * preview music and the play buttons, and Play goes through a play panel and then a server request
 * before the play scene loads.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIConcoursMode : UIContestMode
{
	[Serializable]
	public class TimeLeft
	{
		public UILabel labelTime;
		public GameObject timeObject;
		public GameObject endedObject;
	}

	[Serializable]
	public class DateStep
	{
		public UILabel labelStep;

		public UIButton prevButton;

		public UIButton nextButton;

		public Color todayColor = Color.white;

		public Color otherColor = Color.white;

		public DateTime stepDate { get; set; }
	}

	[Serializable]
	public class PlayButtons
	{
		public enum State
		{
			None,
			Default,
			Play,
			Retry,
			NotYet,
			Ended
		}

		private State m_state;

		public GameObject noneButton;

		public GameObject playButton;

		public GameObject retryButton;

		public GameObject notyetButton;

		public GameObject endedButton;

		/// <summary>
		/// Each button object is active only for its matching state, and None has no button, so
		/// switching to None hides all five. Repeated calls with the current state do nothing;
		/// m_state starts as None, so a first call with None changes nothing.
		/// </summary>
		public void SetState(State value)
		{
			if (m_state != value)
			{
				noneButton.SetActive(value == State.Default);
				playButton.SetActive(value == State.Play);
				retryButton.SetActive(value == State.Retry);
				notyetButton.SetActive(value == State.NotYet);
				endedButton.SetActive(value == State.Ended);
				m_state = value;
			}
		}
	}

	/// <summary>
	/// Bookkeeping for one day page: its schedule date, the label text for the date bar, and the
	/// page object with its step component.
	/// </summary>
	private class StepInfo
	{
		public DateTime dateTime;

		public string text;

		public UIConcoursStep comp;

		public GameObject gameObject;

		public Transform transform => comp.transform;
	}

	public DateStep dateStep;

	public TimeLeft timeLeft;

	public GameObject itemPrefab;

	public UIScrollView scrollView;

	public UIGrid itemGrid;

	public UIConcoursOnCenter centerOnChild;

	public UIWidget screenWidget;

	public UIConcoursStageInfo stageInfo;

	public PlayButtons buttons;

	public STweenPlayer tweenPlayer;

	public AudioClip selectSound;

	public AudioClip startSound;

	public GameObject gameHelpPrefab;

	public GameObject playPrefab;

	public UIMessageBox msgboxClosing;

	private UIFestivalMode m_festivalMode;

	private Action m_onBack;

	/// <summary>
	/// Set by the first CreateStage; later OpenMode calls only refresh the existing pages.
	/// </summary>
	private bool m_bStageCreated;

	public Color backColor = Color.white;

	/// <summary>
	/// One entry per day page in schedule order; prev/next navigation uses these indices.
	/// </summary>
	private List<StepInfo> m_stepList = new List<StepInfo>();

	private GameObject m_curObject;

	/// <summary>
	/// When set, OnCenter ignores centering reports for any other object until this one arrives.
	/// </summary>
	private GameObject m_tarObject;

	private UIConcoursStage m_seletedStage;

	private UIConcoursPlay m_playPanel;

	private void Awake()
	{
		centerOnChild.onCenter = OnCenter;
		buttons.SetState(PlayButtons.State.Default);
	}

	private void Start()
	{
	}

	private void OnEnable()
	{
		UISceneManager.onBackButton += OnButtonBack;
		UIConcoursStage.onSelected += OnStageSelected;
		PriveRen.FestivalManager.onChangeStatus += OnFestivalChangeStatus;
		PriveRen.FestivalManager.onChageDate += OnChageDate;
		PriveRen.FestivalManager.onTodayTimeLeft += OnTodayTimeLeft;
		// Applies the current status at once; for None, Coming, Ended or Closed this runs
		// OnButtonBack, which reverses the tween and hides the screen.
		OnFestivalChangeStatus(PriveRen.FestivalManager.status);
		if (PriveRen.FestivalManager.status != PriveRen.FestivalManager.Status.None && PriveRen.FestivalManager.status != PriveRen.FestivalManager.Status.Closed)
		{
			UIMainBG.SetColor(backColor);
			// InitStep waits for the forward tween to finish, so the first page is chosen once the
			// screen is shown.
			tweenPlayer.PlayForward(delegate
			{
				InitStep();
			});
		}
	}

	private void OnDisable()
	{
		UISceneManager.onBackButton -= OnButtonBack;
		UIConcoursStage.onSelected -= OnStageSelected;
		PriveRen.FestivalManager.onChangeStatus -= OnFestivalChangeStatus;
		PriveRen.FestivalManager.onChageDate -= OnChageDate;
		PriveRen.FestivalManager.onTodayTimeLeft -= OnTodayTimeLeft;
	}

	/// <summary>
	/// Uses getContest and Init the first time, and getContestUpdate and Update once stage data is
	/// initialized. Both paths then keep the mode and back callback, build or refresh the pages,
	/// and activate the object, which triggers OnEnable. On a request error the callback runs at
	/// once and the screen stays hidden.
	/// </summary>
	public override void OpenMode(UIFestivalMode festivalMode, Action callback)
	{
		if (PriveRen.FestivalManager.stage.isInitialized)
		{
			PriveRen.Network.GameNet.Request("getContestUpdate", null, delegate(int error, PriveRen.Network.NetGetContestUpdate data)
			{
				if (error == 0)
				{
					PriveRen.FestivalManager.stage.Update(data.stages);
					m_festivalMode = festivalMode;
					m_onBack = callback;
					if (!m_bStageCreated)
					{
						CreateStage();
					}
					else
					{
						// The pages already exist, so each step only re-reads its stages' results.
						for (int i = 0; i < m_stepList.Count; i++)
						{
							m_stepList[i].comp.UpdateStage();
						}
					}
					base.gameObject.SetActive(true);
				}
				else
				{
					Debug.LogError((object)("NetGetContest error : " + error));
					if (callback != null)
					{
						callback();
					}
				}
			}, bWaiting: true);
		}
		else
		{
			PriveRen.Network.GameNet.Request("getContest", null, delegate(int error, PriveRen.Network.NetGetContest data)
			{
				if (error == 0)
				{
					PriveRen.FestivalManager.stage.Init(data.stages);
					m_festivalMode = festivalMode;
					m_onBack = callback;
					if (!m_bStageCreated)
					{
						CreateStage();
					}
					else
					{
						for (int i = 0; i < m_stepList.Count; i++)
						{
							m_stepList[i].comp.UpdateStage();
						}
					}
					base.gameObject.SetActive(true);
				}
				else
				{
					Debug.LogError((object)("NetGetContest error : " + error));
					if (callback != null)
					{
						callback();
					}
				}
			}, bWaiting: true);
		}
	}

	/// <summary>
	/// Builds pages from the schedule and stops at the first entry marked as ended. Every day gets
	/// six consecutive stage ids starting at 1: day 1 gets 1 to 6, day 2 gets 7 to 12. Existing
	/// entries are reused in place, so a second call only reassigns ids.
	/// </summary>
	private void CreateStage()
	{
		m_bStageCreated = true;
		int stageId = 1;
		for (int i = 0; i < PriveRen.FestivalManager.schedule.Count; i++)
		{
			if (PriveRen.FestivalManager.schedule[i].isEnd)
			{
				break;
			}
			DateTime date = PriveRen.FestivalManager.schedule[i].date;
			UIConcoursStep step = null;
			if (i < m_stepList.Count)
			{
				step = m_stepList[i].comp;
			}
			else
			{
				StepInfo stepInfo = new StepInfo();
				stepInfo.dateTime = date;
				// For a first day on March 5 this gives "Day 1 (3.05)"; the day is padded to two
				// digits but the month is not.
				stepInfo.text = $"Day {i + 1} ({date.Month}.{date.Day:D2})";
				stepInfo.gameObject = NGUITools.AddChild(itemGrid.gameObject, itemPrefab);
				stepInfo.comp = stepInfo.gameObject.GetComponent<UIConcoursStep>();
				m_stepList.Add(stepInfo);
				step = stepInfo.comp;
				step.InitStep(date);
			}
			for (int j = 0; j < 6; j++)
			{
				step.SetStage(j, stageId);
				stageId++;
			}
		}
		// Each page is one screen wide, so centering a page fills the view.
		itemGrid.cellWidth = screenWidget.width;
		itemGrid.Reposition();
	}

	/// <summary>
	/// While the festival is playing: a selected stage dated after today shows NotYet, an unplayed
	/// stage (status None) shows Play, any other played stage shows Retry, and no selection shows
	/// Default. Coming is not handled, so the buttons stay as they were.
	/// </summary>
	private void UpdateButton()
	{
		switch (PriveRen.FestivalManager.status)
		{
		case PriveRen.FestivalManager.Status.None:
			buttons.SetState(PlayButtons.State.Default);
			break;
		case PriveRen.FestivalManager.Status.Playing:
			if (m_seletedStage != null)
			{
				if (m_seletedStage.dateTime > PriveRen.FestivalManager.GetToday())
				{
					buttons.SetState(PlayButtons.State.NotYet);
				}
				else if (m_seletedStage.stageData.status == PriveRen.Festival.Stage.Status.None)
				{
					buttons.SetState(PlayButtons.State.Play);
				}
				else
				{
					buttons.SetState(PlayButtons.State.Retry);
				}
			}
			else
			{
				buttons.SetState(PlayButtons.State.Default);
			}
			break;
		case PriveRen.FestivalManager.Status.Ended:
		case PriveRen.FestivalManager.Status.Closed:
			buttons.SetState(PlayButtons.State.Ended);
			break;
		}
	}

	public void OnButtonHelp()
	{
		GameObject helpObject = NGUITools.AddChild(base.gameObject, gameHelpPrefab);
		helpObject.GetComponent<UIGameHelp>().OpenHelp();
	}

	public void OnButtonRanking()
	{
		m_festivalMode.OnRanking();
	}

	public void OnButtonPlayOption()
	{
		if (UISceneManager.popMgr != null)
		{
			UISceneManager.popMgr.OpenPlayMode();
		}
	}

	/// <summary>
	/// Acts only with a selected stage while the festival is playing; past the contest's ending
	/// time it opens the closing box instead. The play panel is created on first use and then
	/// reused, and its play callback is wired to OnStagePlay.
	/// </summary>
	public void OnButtonPlay()
	{
		if (!(m_seletedStage == null) && PriveRen.FestivalManager.status == PriveRen.FestivalManager.Status.Playing)
		{
			if (PriveRen.ServerTime.Now > PriveRen.FestivalManager.curContest.ending)
			{
				msgboxClosing.OpenBox();
				return;
			}
			if (m_playPanel == null)
			{
				GameObject playObject = NGUITools.AddChild(base.gameObject, playPrefab);
				m_playPanel = playObject.GetComponent<UIConcoursPlay>();
				m_playPanel.onPlay = OnStagePlay;
			}
			if (m_playPanel != null)
			{
				NGUITools.PlaySound(selectSound);
				m_playPanel.Open(m_seletedStage.stageData.id);
			}
		}
	}

	/// <summary>
	/// Marks the user busy and blocks input under "StartGame" before the request. On success it
	/// stores the new gold and prepares the play info from the selected stage, its following
	/// stages, music, note and stones, then loads the scene 1.3 s later. On failure it restores
	/// StandBy, lifts the block and refreshes the buttons.
	/// </summary>
	private void OnStagePlay(int stageid, List<PriveRen.Stone> stoneList)
	{
		if (PriveRen.FestivalManager.status != PriveRen.FestivalManager.Status.Playing)
		{
			return;
		}
		PriveRen.Me.status = PriveRen.UserStatus.Busy;
		UIInputWait.Add("StartGame", bInstance: false);
		PriveRen.Network.NetPlayContest.Param param = new PriveRen.Network.NetPlayContest.Param();
		param.stage = m_seletedStage.stageData.id;
		PriveRen.Network.GameNet.Request("playContest", param, delegate(int error, PriveRen.Network.NetPlayContest data)
		{
			if (error == 0)
			{
				PriveRen.Me.gold = data.gold;
				List<int> nextStageList = PriveRen.FestivalManager.stage.GetNextStageList(PriveRen.ContestType.Concours, m_seletedStage.stageData.id);
				PriveRen.PlayInfo.InitContest(data.playkey, PriveRen.FestivalManager.contestType, m_seletedStage.stageData, nextStageList, m_seletedStage.musicData, m_seletedStage.noteData, stoneList);
				NGUITools.PlaySound(startSound);
				// Invoke finds the method by name, so renaming StartGame means changing this
				// string.
				Invoke("StartGame", 1.3f);
			}
			else
			{
				PriveRen.Me.status = PriveRen.UserStatus.StandBy;
				UIInputWait.Remove("StartGame");
				UpdateButton();
			}
		}, bWaiting: true);
	}

	private void StartGame()
	{
		UISceneManager.LoadLevel("PlayScene");
	}

	public void OnButtonRetry()
	{
		OnButtonPlay();
	}

	public void OnButtonClosing()
	{
		msgboxClosing.OpenBox();
	}

	/// <summary>
	/// The selection is cleared before hiding, so the preview music stops. The back callback is
	/// nulled after its call, so it runs at most once per OpenMode.
	/// </summary>
	public void OnButtonBack()
	{
		tweenPlayer.PlayReverse(delegate
		{
			OnStageSelected(null);
			base.gameObject.SetActive(value: false);
			if (m_onBack != null)
			{
				m_onBack();
				m_onBack = null;
			}
		});
	}

	/// <summary>
	/// Prev and Next both find the centered page in m_stepList; if the centered object is not a
	/// page (index -1), neither moves.
	/// </summary>
	public void OnButtonPrev()
	{
		int index = m_stepList.FindIndex((StepInfo item) => item.gameObject == m_curObject);
		if (index > 0)
		{
			centerOnChild.CenterOn(m_stepList[index - 1].gameObject.transform);
		}
	}

	public void OnButtonNext()
	{
		int index = m_stepList.FindIndex((StepInfo item) => item.gameObject == m_curObject);
		if (index >= 0 && index < m_stepList.Count - 1)
		{
			centerOnChild.CenterOn(m_stepList[index + 1].gameObject.transform);
		}
	}

	/// <summary>
	/// Centers on the last page whose date is before the server time, or on the last page if none
	/// is. With three pages and the time after day 2's date but before day 3's, day 2 is centered.
	/// </summary>
	private void InitStep()
	{
		if (m_stepList.Count > 0)
		{
			DateTime now = PriveRen.ServerTime.Now;
			Transform target = m_stepList[m_stepList.Count - 1].transform;
			for (int i = 0; i < m_stepList.Count; i++)
			{
				if (m_stepList[i].dateTime < now)
				{
					target = m_stepList[i].transform;
				}
			}
			centerOnChild.CenterOn(target);
		}
	}

	/// <summary>
	/// Reselecting the current item, including null, does nothing. Otherwise the old stage is
	/// deselected, and the panel and buttons are updated. The new stage then plays the select sound
	/// and its music; a null selection stops the music.
	/// </summary>
	private void OnStageSelected(UIConcoursStage stageItem)
	{
		if (!(m_seletedStage == stageItem))
		{
			if (m_seletedStage != null)
			{
				m_seletedStage.selected = false;
			}
			m_seletedStage = stageItem;
			stageInfo.SetStage(stageItem);
			UpdateButton();
			if (m_seletedStage != null)
			{
				m_seletedStage.selected = true;
				NGUITools.PlaySound(selectSound);
				UIMainSceneManager.instance.mainSound.Play(stageItem.musicData);
			}
			else
			{
				UIMainSceneManager.instance.mainSound.Stop();
			}
		}
	}

	/// <summary>
	/// Both time displays are hidden first, and only Playing turns the countdown back on. Every
	/// other listed status closes the screen.
	/// </summary>
	private void OnFestivalChangeStatus(PriveRen.FestivalManager.Status status)
	{
		timeLeft.timeObject.SetActive(value: false);
		timeLeft.endedObject.SetActive(value: false);
		switch (status)
		{
		case PriveRen.FestivalManager.Status.None:
		case PriveRen.FestivalManager.Status.Coming:
		case PriveRen.FestivalManager.Status.Ended:
		case PriveRen.FestivalManager.Status.Closed:
			OnButtonBack();
			break;
		case PriveRen.FestivalManager.Status.Playing:
			OnTodayTimeLeft(PriveRen.FestivalManager.todayLeftTime);
			timeLeft.timeObject.SetActive(value: true);
			UpdateButton();
			break;
		}
	}

	/// <summary>
	/// Writes only while the countdown is visible. Hours excludes whole days, so 5 h 3 min 9 s
	/// shows 05:03:09 and 1 day 2 h shows 02:00:00.
	/// </summary>
	private void OnTodayTimeLeft(TimeSpan ts)
	{
		if (timeLeft.timeObject.activeSelf)
		{
			timeLeft.labelTime.text = $"{ts.Hours:D2}:{ts.Minutes:D2}:{ts.Seconds:D2}";
		}
	}

	/// <summary>
	/// A report for the page already centered is ignored, and an object that is not a page blanks
	/// the label and disables both arrows. For a page, the label is colored by whether its date is
	/// today. Prev is disabled on the first page and next on the last, and the selection is cleared
	/// because it belonged to the previous page.
	/// </summary>
	private void OnCenter(GameObject obj)
	{
		if (m_tarObject != null)
		{
			if (m_tarObject != obj)
			{
				return;
			}
			m_tarObject = null;
		}
		if (!(m_curObject == obj))
		{
			m_curObject = obj;
			int index = m_stepList.FindIndex((StepInfo item) => item.gameObject == obj);
			if (index < 0)
			{
				dateStep.labelStep.text = string.Empty;
				dateStep.prevButton.isEnabled = false;
				dateStep.nextButton.isEnabled = false;
				return;
			}
			dateStep.labelStep.text = m_stepList[index].text;
			dateStep.stepDate = m_stepList[index].dateTime;
			dateStep.labelStep.color = ((PriveRen.FestivalManager.GetToday() == dateStep.stepDate) ? dateStep.todayColor : dateStep.otherColor);
			if (index == 0)
			{
				dateStep.prevButton.isEnabled = false;
				dateStep.nextButton.isEnabled = true;
			}
			else if (index == m_stepList.Count - 1)
			{
				dateStep.prevButton.isEnabled = true;
				dateStep.nextButton.isEnabled = false;
			}
			else
			{
				dateStep.prevButton.isEnabled = true;
				dateStep.nextButton.isEnabled = true;
			}
			OnStageSelected(null);
		}
	}

	/// <summary>
	/// Recolors the label when the festival day changes, comparing the shown page's date with the
	/// new day.
	/// </summary>
	private void OnChageDate(DateTime today)
	{
		dateStep.labelStep.color = ((dateStep.stepDate == today) ? dateStep.todayColor : dateStep.otherColor);
	}
}
