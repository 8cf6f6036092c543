/*
 * Festival banner on the main screen, driven by FestivalManager.status: a poster, one of three
 * state objects, a countdown and a reward-count badge. ResetFestival hides everything and unhooks
 * the countdown before InitFestival shows the parts for the current status. Repeated status
 * changes therefore never leave the countdown subscribed twice. FestivalManager's time-left events
 * feed the countdown, and TimeComp rewrites only the digits that changed. Mission and
 * contest-reward events recompute the badge.
 */
using UnityEngine;
using PriveRen;
using System;

public class UIMainFestival : MonoBehaviour
{
#region Members
    public UITexture texPoster;
    public GameObject comingSoonObject;
    public GameObject endedObject;
    public GameObject nowOpenObject;
    public TimeComp timeCount;
    public RewardNotice rewardNotice;
#endregion


#region MonoBehaviour
    void Awake()
    {
        // Zeroes the digits and hides the countdown once, before any status is shown.
        timeCount.Init();
    }

    void OnEnable()
    {
        FestivalManager.onChangeStatus += OnChangeFestival;
        FestivalManager.onChangeMission += OnUpdateRewardNotice;
        FestivalManager.onChangeContestReward += OnUpdateRewardNotice;
        ResetFestival();
    }
    
    void OnDisable()
    {
        FestivalManager.onChangeStatus -= OnChangeFestival;
        FestivalManager.onChangeMission -= OnUpdateRewardNotice;
        FestivalManager.onChangeContestReward -= OnUpdateRewardNotice;
        // The countdown may be hooked to either event, so both are removed.
        FestivalManager.onContestEndTimeLeft -= timeCount.OnUpdate;
        FestivalManager.onContestNextTimeLeft -= timeCount.OnUpdate;
    }
    #endregion

    #region Methods
    void ResetFestival()
    {
        texPoster.gameObject.SetActive(false);       
        comingSoonObject.SetActive(false);
        endedObject.SetActive(false);
        nowOpenObject.SetActive(false);
        rewardNotice.gameObject.SetActive(false);
        timeCount.gameObject.SetActive(false);
        // Removing before InitFestival may re-add keeps at most one subscription per event.
        FestivalManager.onContestEndTimeLeft -= timeCount.OnUpdate;
        FestivalManager.onContestNextTimeLeft -= timeCount.OnUpdate;

        // With status None, every part stays hidden.
        if (FestivalManager.status != FestivalManager.Status.None)
        {
            switch (FestivalManager.status)
            {
            case FestivalManager.Status.Coming:
                // Coming prefers the next contest's poster and falls back to the current one when
                // the next is invalid.
                if (FestivalManager.nextContest.isValid)
                {
                    texPoster.mainTexture = FestivalManager.GetPoster(FestivalManager.nextContest.contestType);
                }
                else
                {
                    texPoster.mainTexture = FestivalManager.GetPoster(FestivalManager.curContest.contestType);
                }
                break;
            case FestivalManager.Status.Playing:
                texPoster.mainTexture = FestivalManager.GetPoster(FestivalManager.curContest.contestType);
                break;
            case FestivalManager.Status.Ended:
                texPoster.mainTexture = FestivalManager.GetPoster(FestivalManager.curContest.contestType);
                break;
            case FestivalManager.Status.Closed:
                texPoster.mainTexture = FestivalManager.GetPoster(FestivalManager.curContest.contestType);
                break;
            }

            texPoster.MakePixelPerfect();
            InitFestival();
        }
    }

    void InitFestival()
    {
        switch(FestivalManager.status)
        {
        case FestivalManager.Status.Playing:
            nowOpenObject.SetActive(true);
            // Shows the remaining time at once, before the first tick event arrives.
            timeCount.OnUpdate(FestivalManager.endLeftTime);
            FestivalManager.onContestEndTimeLeft += timeCount.OnUpdate;
            break;
        case FestivalManager.Status.Coming:
            comingSoonObject.SetActive(true);
            timeCount.OnUpdate(FestivalManager.nextLeftTime);
            FestivalManager.onContestNextTimeLeft += timeCount.OnUpdate;
            break;
        // Ended and Closed show no countdown.
        case FestivalManager.Status.Ended:
        case FestivalManager.Status.Closed:
            endedObject.SetActive(true);
            break;
        }

        texPoster.gameObject.SetActive(true);
        OnUpdateRewardNotice();
    }

    void OnChangeFestival(FestivalManager.Status status)
    {
        ResetFestival();
    }

    /// <summary>
    /// Badge count is each mission's rewardCount summed, plus one for an untaken contest reward
    /// with a positive rewardID. Example: missions with 2 and 1, plus an untaken reward 5, shows 4.
    /// A total of zero or less hides the badge.
    /// </summary>
    void OnUpdateRewardNotice()
    {
        int totalCount = 0;
        var missions = FestivalManager.GetMissions();
        for (int i = 0; i < missions.Count; ++i)
        {
            totalCount += missions[i].rewardCount;
        }

        if (FestivalManager.isRewardTaken == false && FestivalManager.rewardID > 0)
        {
            totalCount++;
        }

        if( totalCount > 0 )
        {
            rewardNotice.gameObject.SetActive(true);
            rewardNotice.noticeCount.text = totalCount.ToString();
        }
        else
        {
            rewardNotice.gameObject.SetActive(false);
        }
    }
    #endregion

    #region Inner class
    /// <summary>
    /// Countdown display that redraws only the changed days, hours, minutes and seconds labels.
    /// </summary>
    [Serializable]
    public class TimeComp
    {
        public GameObject gameObject;
        public UILabel days;
        public UILabel hours;
        public UILabel minutes;
        public UILabel seconds;
        
        /// <summary>
        /// Last value drawn. It starts at zero, matching the "00" labels from Init.
        /// </summary>
        private TimeSpan m_lastTime = new TimeSpan();
        
        public void Init()
        {
            m_lastTime = new TimeSpan();
            // D2 pads to two digits, so 5 becomes "05"; values above 99 print in full.
            days.text = m_lastTime.Days.ToString("D2");
            hours.text = m_lastTime.Hours.ToString("D2");
            minutes.text = m_lastTime.Minutes.ToString("D2");
            seconds.text = m_lastTime.Seconds.ToString("D2");
            gameObject.SetActive(false);
        }
        
        /// <summary>
        /// Each label is written only when its part differs from the last value. The first call
        /// also shows the countdown object.
        /// </summary>
        public void OnUpdate(TimeSpan ts)
        {            
            if (m_lastTime.Days != ts.Days)
            {
                days.text = ts.Days.ToString("D2");
            }

            if (m_lastTime.Hours != ts.Hours)
            {
                hours.text = ts.Hours.ToString("D2");
            }

            if (m_lastTime.Minutes != ts.Minutes)
            {
                minutes.text = ts.Minutes.ToString("D2");
            }

            if (m_lastTime.Seconds != ts.Seconds)
            {
                seconds.text = ts.Seconds.ToString("D2");
            }

            if (gameObject.activeSelf == false)
            {
                gameObject.SetActive(true);
            }

            m_lastTime = ts;
        }
    }

    /// <summary>
    /// Badge shown when rewards are waiting; noticeCount holds the number.
    /// </summary>
    [Serializable]
    public class RewardNotice
    {
        public GameObject gameObject;
        public UILabel noticeCount;
    }
    #endregion
}
