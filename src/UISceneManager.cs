/*
 * Keeps one scene-level UI manager reachable through static accessors, which return null when no
 * instance exists. LoadLevel falls back to a plain synchronous load without an instance. With an
 * instance it loads asynchronously while an input-wait token blocks input. Back-button handlers
 * form a stack: each subscriber is appended and UpdateBackButton runs only the newest. On pause or
 * quit it reschedules local notifications for a logged-in user with push alarms on, then flushes
 * prefs.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

public class UISceneManager : MonoBehaviour 
{
	/// <summary>
	/// A handler added while no instance exists is silently dropped. The list belongs to the
	/// instance, so a newly awoken manager starts with no handlers.
	/// </summary>
	public static event System.Action onBackButton
	{
		add 
		{
			if(s_instance != null)
			{
				s_instance.m_backList.Add(value);
			}
		}
		remove 
		{
			if(s_instance != null)
			{
				// List.Remove drops only the first matching delegate, so a handler added twice
				// needs two removals.
				if (s_instance.m_backList.Remove(value) == false)
				{
					Debug.LogWarning("backEventStack : invalid object");
				}
			}
		}
	}

	const string	ID_NotificationFestivalStart	= "msg_notification_festival_start";
	const string	ID_NotificationFestivalEnd		= "msg_notification_festival_end";
	const string	ID_NotificationDailyReward		= "msg_notification_daily_reward";

	public UIInputWait	inputWait;
	protected static UISceneManager		s_instance = null;
	/// <summary>
	/// Awake overwrites this, so the manager that woke most recently wins, and OnDestroy clears it
	/// only if it still points at itself.
	/// </summary>
	public static UISceneManager instance {get{return s_instance;}}

	private Transform			m_cachedTransform;
	public static Transform cachedTransform			{ get{return s_instance ? s_instance.m_cachedTransform : null;} }

	// Popup Manager
	private IPopupManager		m_popupMgr;
	public static IPopupManager popMgr { get {return s_instance ? s_instance.m_popupMgr : null; } }

	private List<Action>		m_backList = new List<Action>();


	// Functions
	public void SetPopupManager(IPopupManager mgr)
	{
		m_popupMgr = mgr;
	}

	public static void LoadLevel(string levelName, bool instant = false)
	{
		if(s_instance == null)
		{
			SceneManager.LoadScene(levelName);
		}
		else
		{
			s_instance.LoadScene(levelName, instant);
		}
	}

	/// <summary>
	/// The instant flag takes the same synchronous path as having no instance at all.
	/// </summary>
	protected void LoadScene(string levelName, bool instant = false)
	{
		if(instant == true)
		{
			SceneManager.LoadScene(levelName);
		}
		else
		{
			StartCoroutine(LoadLevelAsync(levelName));
		}
	}

	public IEnumerator LoadLevelAsync(string levelName)
	{
		UIInputWait.Add("LoadLevel");

		// One frame passes between taking the input lock and starting the load.
		yield return null;

		AsyncOperation async = SceneManager.LoadSceneAsync(levelName);
		yield return async;

		UIInputWait.Remove("LoadLevel");
	}

	/// <summary>
	/// Returns true when the press is consumed, either because input is blocked and nothing runs,
	/// or because the newest handler was invoked. The handler is not popped here, so it must
	/// unsubscribe itself to expose the one beneath it.
	/// </summary>
	protected bool UpdateBackButton()
	{
		if(UIInputWait.isPlaying == true)
		{
			return true;
		}

		if(m_backList.Count > 0)
		{
			Action action = m_backList[m_backList.Count - 1];
			action();
			return true;
		}

		return false;
	}

	protected virtual void Awake() 
	{
		s_instance = this;
		m_cachedTransform = transform;

		PriveRen.GameTools.ScreenWidthAdjustment(gameObject);
	}

	protected virtual void OnDestroy()
	{
		if(s_instance == this)
		{
			s_instance = null;
		}
	}

	// MonoBehaviour
	protected virtual void OnApplicationPause(bool pauseStatus)
	{
		// Pausing schedules reminders and saves prefs; resuming cancels every pending
		// notification, so reminders only fire while the app is in the background.
		if(pauseStatus == true)
		{
			if(PriveRen.Me.IsLoggedIn == true)
			{
				if(PriveRen.Me.gameOption.pushAlram == true)
				{
					UpdateNotification();
				}
			}

			PriveRen.GamePrefs.Flush();
		}
		else
		{
			PriveRen.GameTools.DisableNavUI();

			// Notification 초기화.
			PriveRen.Notification.NotificationManager.Clear();
		}
	}

	protected virtual void OnApplicationQuit()
	{
		if(PriveRen.Me.IsLoggedIn == true)
		{
			if(PriveRen.Me.gameOption.pushAlram == true)
			{
				UpdateNotification();
			}
		}

		PriveRen.GamePrefs.Flush();
	}


	/// <summary>
	/// Clears before pushing so repeated pauses do not stack duplicate notifications. Each delay is
	/// the target time minus server time; a contest starting two hours from now is pushed with a
	/// two-hour delay.
	/// </summary>
	private void UpdateNotification()
	{
		// Notification 초기화.
		PriveRen.Notification.NotificationManager.Clear();

		// Notification Festival
		if(PriveRen.FestivalManager.status != PriveRen.FestivalManager.Status.None)
		{
			var startMsg = Localization.Get(ID_NotificationFestivalStart);
			var endMsg = Localization.Get(ID_NotificationFestivalEnd);

			// Festival reminders are skipped entirely if either localized text is missing.
			if(string.IsNullOrEmpty(startMsg) == false && string.IsNullOrEmpty(endMsg) == false)
			{
				switch(PriveRen.FestivalManager.status)
				{
				case PriveRen.FestivalManager.Status.Coming:
					PriveRen.Notification.NotificationManager.Push("MIDALIX", startMsg, PriveRen.FestivalManager.nextContest.start - PriveRen.ServerTime.Now);	// NextContest기준.
					PriveRen.Notification.NotificationManager.Push("MIDALIX", endMsg, PriveRen.FestivalManager.nextContest.end - PriveRen.ServerTime.Now);		// NextContest기준.
					break;

				// While a contest is running, its end is announced, then the next contest's start
				// and end. The Coming and Ended cases announce only the next contest.
				case PriveRen.FestivalManager.Status.Playing:
					PriveRen.Notification.NotificationManager.Push("MIDALIX", endMsg, PriveRen.FestivalManager.curContest.end - PriveRen.ServerTime.Now);		// CurContest기준.
					PriveRen.Notification.NotificationManager.Push("MIDALIX", startMsg, PriveRen.FestivalManager.nextContest.start - PriveRen.ServerTime.Now);	// NextContest기준.
					PriveRen.Notification.NotificationManager.Push("MIDALIX", endMsg, PriveRen.FestivalManager.nextContest.end - PriveRen.ServerTime.Now);		// NextContest기준.
					break;

				case PriveRen.FestivalManager.Status.Ended:
					PriveRen.Notification.NotificationManager.Push("MIDALIX", startMsg, PriveRen.FestivalManager.nextContest.start - PriveRen.ServerTime.Now);	// NextContest기준.
					PriveRen.Notification.NotificationManager.Push("MIDALIX", endMsg, PriveRen.FestivalManager.nextContest.end - PriveRen.ServerTime.Now);		// NextContest기준.
					break;
				}
			}
		}

		// Notification DailyReward
		switch(PriveRen.Me.dailyReward.step)
		{
		// Only the five in-progress steps schedule a reward reminder; any other step schedules
		// none.
		case PriveRen.UserDailyReward.Step.Step1Progress:
		case PriveRen.UserDailyReward.Step.Step2Progress:
		case PriveRen.UserDailyReward.Step.Step3Progress:
		case PriveRen.UserDailyReward.Step.Step4Progress:
		case PriveRen.UserDailyReward.Step.Step5Progress:
			{
				var rewardMsg = Localization.Get(ID_NotificationDailyReward);

				if(string.IsNullOrEmpty(rewardMsg) == false)
				{
					PriveRen.Notification.NotificationManager.Push("MIDALIX", rewardMsg, PriveRen.Me.dailyReward.nextTime - PriveRen.ServerTime.Now);
				}
			}
			break;
		}
	}
}
