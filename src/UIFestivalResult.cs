/*
 * Runs the festival result screen: a countdown to the next festival or to closing, a reward
 * notice, the diamond counter and the top three players. OnEnable subscribes to Me and
 * FestivalManager events and applies the current status at once, and OnDisable removes the same
 * handlers. The top three are fetched once. A ranking request fills the uid, stage and score of
 * each slot, profiles missing from GameUser are requested, and InitTop3 then shows each slot in
 * the Concours or Survival layout. If either request fails, m_bLoadTop3 is cleared so the next
 * enable tries again.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using PriveRen;
using PriveRen.Network;

public class UIFestivalResult : MonoBehaviour
{
	[Serializable]
	public class TimeComp
	{
		public UILabel days;
		public UILabel hours;
		public UILabel minutes;
		public UILabel seconds;

		/// <summary>
		/// Last time shown, used to skip label writes for fields that have not changed.
		/// </summary>
		TimeSpan m_lastTime = new TimeSpan();

		/// <summary>
		/// Writes only the parts that differ from the last call; reset forces all four, as when a
		/// countdown is first made visible.
		/// </summary>
		public void Set(TimeSpan ts, bool reset)
		{
			if (reset || m_lastTime.Days != ts.Days)
				days.text = ts.Days.ToString("D2");

			if (reset || m_lastTime.Hours != ts.Hours)
				hours.text = ts.Hours.ToString("D2");

			if (reset || m_lastTime.Minutes != ts.Minutes)
				minutes.text = ts.Minutes.ToString("D2");

			if (reset || m_lastTime.Seconds != ts.Seconds)
				seconds.text = ts.Seconds.ToString("D2");

			m_lastTime = ts;
		}
	}

	[Serializable]
	public class NextFestival
	{
		public GameObject gameObject;
		public UITexture texture;
		public TimeComp timeComp;
	}

	[Serializable]
	public class CloseFestival
	{
		public GameObject gameObject;
		public TimeComp timeComp;
	}

	[Serializable]
	public class RewardNotice
	{
		public GameObject gameObject;
		public UILabel noticeCount;
	}

	[Serializable]
	public class Top3Result
	{
		public GameObject gameObject;
		public UILabel name;
		public UITable stageTable;
		public UILabel stage;
		public UITable scoreTable;
		public UILabel score;

		public bool enabled
		{
			// Tables are repositioned before activation so the layout reflects labels set while
			// hidden.
			set
			{
				if (value)
				{
					if (stageTable != null)
						stageTable.Reposition();
					if (scoreTable != null)
						scoreTable.Reposition();
				}
				gameObject.SetActive(value);
			}
		}
	}

	[Serializable]
	public class Top3User
	{
		public GameObject gameObject;
		public UIUserPhoto photo;
		public Top3Result concours;
		public Top3Result survival;
		public int uid { get; set; }
		/// <summary>
		/// These setters write to both layouts and skip labels left unassigned, so the data is
		/// ready whichever layout InitTop3 shows.
		/// </summary>
		public string stage { set { if (concours.stage != null) concours.stage.text = value; if (survival.stage != null) survival.stage.text = value; } }
		public string score { set { if (concours.score != null) concours.score.text = value; if (survival.score != null) survival.score.text = value; } }
		public string name { set { if (concours.name != null) concours.name.text = value; if (survival.name != null) survival.name.text = value; } }
	}

	public RewardNotice rewardNotice;
	public NextFestival nextFestival;
	public CloseFestival closeFestival;
	public UIIntEffect labelDiamond;
	/// <summary>
	/// Three fixed slots, filled in rank order.
	/// </summary>
	public Top3User[] top3User = new Top3User[3];
	public Color backColor = Color.white;
	public STweenPlayer tweenPlayer;

	UIFestivalMode m_festivalMode;
	Action m_onBack;
	/// <summary>
	/// Set once the top three load has started; cleared on failure to allow a retry.
	/// </summary>
	bool m_bLoadTop3 = false;


	void OnEnable()
	{
		UISceneManager.onBackButton += OnButtonBack;

		Me.onChangeDiamond += OnChangeDiamond;
		FestivalManager.onChangeStatus += OnFestivalChangeStatus;
		FestivalManager.onContestNextTimeLeft += OnContestNextLeftTime;
		FestivalManager.onChangeContestReward += UpdateContestReward;

		// Applies the current status on every open instead of waiting for the next status event.
		OnFestivalChangeStatus(FestivalManager.status);

		// The counter starts from the current diamond count; later changes arrive through
		// OnChangeDiamond.
		labelDiamond.initValue = Me.diamond;

		UIMainBG.SetColor(backColor);

		tweenPlayer.PlayForward();

		if (!m_bLoadTop3)
		{
			m_bLoadTop3 = true;

			RequestTop3();
		}
	}

	void OnDisable()
	{
		UISceneManager.onBackButton -= OnButtonBack;

		Me.onChangeDiamond -= OnChangeDiamond;
		FestivalManager.onChangeStatus -= OnFestivalChangeStatus;
		FestivalManager.onContestNextTimeLeft -= OnContestNextLeftTime;
		FestivalManager.onChangeContestReward -= UpdateContestReward;
	}

	public void Open(UIFestivalMode festivalMode, Action onBack)
	{
		m_festivalMode = festivalMode;
		m_onBack = onBack;

		gameObject.SetActive(true);
	}

	public void OnButtonRanking()
	{
		m_festivalMode.OnRanking();
	}

	public void OnButtonShop()
	{
		m_festivalMode.OnShop();
	}

	public void OnButtonContestReward()
	{
		m_festivalMode.OnContestReward();
	}

	public void OnButtonBack()
	{
		// Deactivates only after the reverse tween ends, then invokes onBack once and clears it so
		// a later back press does not repeat it.
		tweenPlayer.PlayReverse(() =>
		{
			gameObject.SetActive(false);

			if (m_onBack != null)
			{
				m_onBack();
				m_onBack = null;
			}
		});
	}

	private void UpdateContestReward()
	{
        // The notice shows a count of 1 when a reward id is set and the reward has not been taken
        // yet.
        if (!FestivalManager.isRewardTaken && FestivalManager.rewardID > 0)
		{
			rewardNotice.gameObject.SetActive(true);
			rewardNotice.noticeCount.text = "1";
		}
		else
		{
			rewardNotice.gameObject.SetActive(false);
		}
	}

	void OnChangeDiamond(int point)
	{
		labelDiamond.changeValue = point;
	}

	void OnContestNextLeftTime(TimeSpan ts)
	{
		// Updates whichever countdown is currently visible.
		if (nextFestival.gameObject.activeSelf)
		{
			nextFestival.timeComp.Set(ts, false);
		}

		if (closeFestival.gameObject.activeSelf)
		{
			closeFestival.timeComp.Set(ts, false);
		}
	}

	void OnFestivalChangeStatus(FestivalManager.Status status)
	{
		// All three are hidden first; only Ended and Closed show anything, so None and Playing
		// leave them hidden.
		rewardNotice.gameObject.SetActive(false);
		nextFestival.gameObject.SetActive(false);
		closeFestival.gameObject.SetActive(false);
		switch (status)
		{
			case FestivalManager.Status.None:
			case FestivalManager.Status.Playing:
				break;
			case FestivalManager.Status.Ended:
			case FestivalManager.Status.Closed:
				// With a valid next contest, its poster and countdown are shown; otherwise the
				// closing countdown is shown and uses the same nextLeftTime.
				if (FestivalManager.nextContest.isValid)
				{
					nextFestival.texture.mainTexture = FestivalManager.GetPoster(FestivalManager.nextContest.contestType);
					nextFestival.gameObject.SetActive(true);
					nextFestival.timeComp.Set(FestivalManager.nextLeftTime, true);
				}
				else
				{
					closeFestival.gameObject.SetActive(true);
					closeFestival.timeComp.Set(FestivalManager.nextLeftTime, true);
				}
				UpdateContestReward();
				break;
		}
	}

	void RequestTop3()
	{
		// Slots are cleared and hidden until InitTop3 runs.
		for (int i = 0; i < top3User.Length; ++i)
		{
			top3User[i].uid = 0;
			top3User[i].gameObject.SetActive(false);
		}

		NetGetFestivalRanking.Param param = new NetGetFestivalRanking.Param(1, 3);
		GameNet.Request<NetGetFestivalRanking>("getFestivalRanking", param, (err, data) =>
		{
			if (err == 0)
			{
				int index = 0;
				List<int> newUid = new List<int>();

				// users alternates uid and packed value; the high 32 bits hold the stage and the
				// low 32 bits the score.
				for (int i = 0; i < data.users.Length; i += 2)
				{
					int uid = int.Parse(data.users[i]);
					long value = long.Parse(data.users[i + 1]);

					int stage = (int)(value >> 32);
					int score = (int)(value & 0xFFFFFFFF);

					top3User[index].uid = uid;
					top3User[index].stage = string.Format("{0}/{1}", stage, GameApp.commonTable.FestivalSurvivalStage);
					top3User[index].score = score.ToString("N0");

					++index;

					// Only uncached players are requested; if all are cached, the slots are shown
					// at once.
					if (!GameUser.Contains(uid))
						newUid.Add(uid);
				}

				if (newUid.Count > 0)
				{
					RequestUser(newUid);
				}
				else
				{
					InitTop3();
				}
			}
			else
			{
				m_bLoadTop3 = false;
			}
		}, true);
	}

	void RequestUser(List<int> uids)
	{
		NetGetUserByUID.Param param = new NetGetUserByUID.Param();
		param.uids = uids;

		GameNet.Request<NetGetUserByUID>("getUserByUID", param, (err, data) =>
		{
			if (err == 0)
			{
				GameUser.Add(data.users);

				InitTop3();
			}
			else
			{
				m_bLoadTop3 = false;
			}
		}, true);
	}

	void InitTop3()
	{
		for (int i = 0; i < top3User.Length; ++i)
		{
			// A slot shows a player only if it received a uid and the profile is cached. Otherwise
			// both layouts are hidden and the photo is cleared, but the slot itself is still
			// activated.
			if (top3User[i].uid != 0 && GameUser.Contains(top3User[i].uid))
			{
				GameUser.User userInfo = GameUser.GetUser(top3User[i].uid);
				top3User[i].name = userInfo.name;
				top3User[i].photo.SetImage(userInfo.image, userInfo.name);
				switch (FestivalManager.contestType)
				{
					case ContestType.Concours:
						top3User[i].survival.enabled = false;
						top3User[i].concours.enabled = true;
						break;
					case ContestType.Survival:
						top3User[i].concours.enabled = false;
						top3User[i].survival.enabled = true;
						break;
				}
			}
			else
			{
				top3User[i].survival.enabled = false;
				top3User[i].concours.enabled = false;
				top3User[i].photo.SetImage(null, null);
			}

			top3User[i].gameObject.SetActive(true);
		}
	}

	/// <summary>
	/// Each slot button opens a profile only when that slot holds a player.
	/// </summary>
	public void OnButtonTopUser1()
	{
		if (top3User[0].uid != 0)
		{
			UISceneManager.popMgr.OpenProfile(top3User[0].uid);
		}
	}

	public void OnButtonTopUser2()
	{
		if (top3User[1].uid != 0)
		{
			UISceneManager.popMgr.OpenProfile(top3User[1].uid);
		}
	}

	public void OnButtonTopUser3()
	{
		if (top3User[2].uid != 0)
		{
			UISceneManager.popMgr.OpenProfile(top3User[2].uid);
		}
	}
}
