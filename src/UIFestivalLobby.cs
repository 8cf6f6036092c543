/*
 * Drives the festival lobby screen: it shows the point counter, a scrollable day schedule with a
 * contest-progress slider, today's mission lines, reward badges and two countdowns. The parent
 * mode calls Open, which stores the mode and back callback and then activates the object; that
 * activation runs OnEnable, which subscribes to the festival-manager events and redraws everything
 * once from the current status. From then on, each manager event refreshes only its own part of
 * the screen. Start builds the day items once. The back and contest buttons both play the lobby
 * tween in reverse before handing control back to the mode.
 */
using UnityEngine;
using System.Collections.Generic;
using PriveRen;

public class UIFestivalLobby : MonoBehaviour
{
    public UIIntEffect labelPoint;
    public STweenPlayer tweenPlayer;
    public Schedule schedule;
    public TodayMission todayMission;
    public RewardNotice contestRewardNotice;
    public RewardNotice missionRewardNotice;
    public TimeLeft todayTimeLeft;
    public TimeComp endTimeLeft;
    public UITable eventTable;

    private UIFestivalMode m_festivalMode;
    private System.Action m_onBack;

    private List<UIFestivalDayItem> m_dayList = new List<UIFestivalDayItem>();

    public Color backColor = Color.white;


    /// <summary>
    /// Inspector-wired parts of the day schedule strip: the prefab is cloned into the grid once per
    /// schedule day, and the slider shows elapsed contest time.
    /// </summary>
    [System.Serializable]
    public class Schedule
    {
        public GameObject gameObject;
        public GameObject itemPrefab;
        public UIGrid itemGrid;
        public UIScrollView scorollView;
        public UISlider slider;
    }

    /// <summary>
    /// Labels for today's missions, filled in list order by UpdateTodayMission; labels beyond the
    /// mission count are hidden.
    /// </summary>
    [System.Serializable]
    public class TodayMission
    {
        public UITable itemTable;
        public UILabel[] items;

        public System.DateTime tody { get; set; }
    }

    [System.Serializable]
    public class TimeLeft
    {
        public GameObject gameObject;
        public UILabel labelTime;
    }

    [System.Serializable]
    public class RewardNotice
    {
        public GameObject gameObject;
        public UILabel noticeCount;
    }

    /// <summary>
    /// Countdown split into separate day, hour, minute and second labels.
    /// </summary>
    [System.Serializable]
    public class TimeComp
    {
        public GameObject gameObject;
        public UILabel days;
        public UILabel hours;
        public UILabel minutes;
        public UILabel seconds;

        /// <summary>
        /// Starts at zero, so with reset false a first value whose field is zero (for example 0
        /// days) leaves that label as authored.
        /// </summary>
        private System.TimeSpan m_lastTime = new System.TimeSpan();

        /// <summary>
        /// Rewrites only the labels whose component changed since the previous call, unless reset
        /// forces all four; each is padded to two digits, so 3 hours shows "03".
        /// </summary>
        public void Set(System.TimeSpan ts, bool reset)
        {
            if(reset || m_lastTime.Days != ts.Days) {
                days.text = ts.Days.ToString("D2");
            }

            if(reset || m_lastTime.Hours != ts.Hours) {
                hours.text = ts.Hours.ToString("D2");
            }

            if(reset || m_lastTime.Minutes != ts.Minutes) {
                minutes.text = ts.Minutes.ToString("D2");
            }

            if(reset || m_lastTime.Seconds != ts.Seconds) {
                seconds.text = ts.Seconds.ToString("D2");
            }

            m_lastTime = ts;
        }
    }


    //------------------
    // Function
    //-----------------

    void Start()
    {
        CreateSchedule();
    }

    /// <summary>
    /// Unity runs OnEnable before the first Start, so on first activation m_dayList is still empty
    /// and UpdateSchedule skips itself; CreateSchedule in Start then sets the scroll position.
    /// </summary>
    void OnEnable()
    {
        UISceneManager.onBackButton += OnButtonBack;
        Me.onChangeDiamond += OnChangeDiamond;

        PriveRen.FestivalManager.onChangeStatus += OnFestivalChangeStatus;
        PriveRen.FestivalManager.onChangeMission += OnChangeMission;
        PriveRen.FestivalManager.onTodayTimeLeft += OnTodayTimeLeft;
        PriveRen.FestivalManager.onContestEndTimeLeft += OnContestEndLeftTime;
        PriveRen.FestivalManager.onChageDate += OnChangeDate;

        // Each += here has a matching -= in OnDisable, so events stop reaching the lobby while it
        // is hidden.
        PriveRen.FestivalManager.onChangeContestReward += UpdateContestReward;

        labelPoint.initValue = Me.diamond;

        // Forces an immediate redraw from the current status instead of waiting for the next
        // change event.
        OnFestivalChangeStatus(PriveRen.FestivalManager.status);

        UIMainBG.SetColor(backColor);
        tweenPlayer.PlayForward();
    }

    void OnDisable()
    {
        UISceneManager.onBackButton -= OnButtonBack;
        Me.onChangeDiamond -= OnChangeDiamond;

        PriveRen.FestivalManager.onChangeStatus -= OnFestivalChangeStatus;
        PriveRen.FestivalManager.onChangeMission -= OnChangeMission;
        PriveRen.FestivalManager.onContestEndTimeLeft -= OnContestEndLeftTime;
        PriveRen.FestivalManager.onTodayTimeLeft -= OnTodayTimeLeft;
        PriveRen.FestivalManager.onChangeContestReward -= UpdateContestReward;
        PriveRen.FestivalManager.onChageDate -= OnChangeDate;
    }

    /// <summary>
    /// m_festivalMode must be set before the buttons can be used, because they forward to it
    /// without a null check; SetActive then triggers OnEnable.
    /// </summary>
    public void Open(UIFestivalMode festivalMode, System.Action onBack)
    {
        m_festivalMode = festivalMode;
        m_onBack = onBack;
        gameObject.SetActive(true);
    }

    public void OnButtonContest()
    {
        // The object is deactivated only when the reverse tween finishes, so the contest UI opens
        // after the lobby has animated out.
        tweenPlayer.PlayReverse(delegate {
            gameObject.SetActive(false);
            m_festivalMode.OpenContest();
        });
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

    public void OnButtonMission()
    {
        m_festivalMode.OnMission();
    }

    /// <summary>
    /// The back callback runs at most once: it is cleared after its first call, so a repeated back
    /// press does nothing.
    /// </summary>
    public void OnButtonBack()
    {
        tweenPlayer.PlayReverse(delegate {
            gameObject.SetActive(false);
            if(m_onBack != null) {
                m_onBack();
                m_onBack = null;
            }
        });
    }

    /// <summary>
    /// Builds one day item per schedule entry, sizes the slider to the strip and scrolls so the
    /// current day is visible.
    /// </summary>
    private void CreateSchedule()
    {
        System.DateTime now = ServerTime.Now;
        int dayIndex = 0;
        // currentDayNum is passed to every item so each can compare itself with today.
        int currentDayNum = PriveRen.FestivalManager.GetDay(ServerTime.Now);
        for(int i=0; i<FestivalManager.schedule.Count; i++) {
            System.DateTime itemTime = FestivalManager.schedule[i].date;

            GameObject itemObj = NGUITools.AddChild(schedule.itemGrid.gameObject, schedule.itemPrefab);
            UIFestivalDayItem item = itemObj.GetComponent<UIFestivalDayItem>();
            item.SetDay(FestivalManager.schedule[i], currentDayNum);
            m_dayList.Add(item);

            // Keeps the last entry whose date is not after now, so dayIndex ends on today's (or
            // the latest started) day.
            if(now >= itemTime) {
                dayIndex = i;
            }
            // The entry flagged isEnd is still added, and the loop stops after it, so later
            // entries get no item.
            if(FestivalManager.schedule[i].isEnd) {
                break;
            }
        }

        // Track width spans from the first to the last item centre, less 30: 7 items at cellWidth
        // 100 give 6*100-30 = 570.
        int scrolBarWidth = (int)((m_dayList.Count-1) * schedule.itemGrid.cellWidth) - 30;
        if(schedule.slider.backgroundWidget != null) {
            schedule.slider.backgroundWidget.SetDimensions(scrolBarWidth, schedule.slider.backgroundWidget.height);
        }
        if(schedule.slider.foregroundWidget != null) {
            schedule.slider.foregroundWidget.SetDimensions(scrolBarWidth, schedule.slider.foregroundWidget.height);
        }

        // Fraction of the contest elapsed in minutes: a 10-day contest at 2.5 days in gives 0.25.
        schedule.slider.value = (float)((ServerTime.Now - FestivalManager.curContest.start).TotalMinutes / (FestivalManager.curContest.end - FestivalManager.curContest.start).TotalMinutes);

        schedule.itemGrid.Reposition();
        schedule.scorollView.ResetPosition();

        if(schedule.scorollView.horizontalScrollBar != null) {
            // Half the number of cells that fit in the clip width: width 600 and cellWidth 100
            // give (int)(6*0.5) = 3.
            int normalItemCount = (int)(schedule.scorollView.panel.baseClipRegion.z / schedule.itemGrid.cellWidth * 0.5f);
            if(dayIndex < normalItemCount) {
                schedule.scorollView.horizontalScrollBar.value = 0.0f;
            }
            else if(m_dayList.Count - dayIndex < normalItemCount) {
                schedule.scorollView.horizontalScrollBar.value = 1.0f;
            }
            else {
                // Between the two ends, the offset is scaled over the scrollable count: dayIndex 5
                // of 14 items with 3 gives (5-3)/(14-3) ≈ 0.18. Max(1, …) keeps the divisor
                // positive.
                schedule.scorollView.horizontalScrollBar.value = Mathf.Max(0f, dayIndex -normalItemCount) / Mathf.Max(1f, m_dayList.Count - normalItemCount);
            }
        }
    }

    /// <summary>
    /// Recomputes the current day and scroll position. Unlike CreateSchedule, it scans every
    /// schedule entry without stopping at isEnd.
    /// </summary>
    private void UpdateSchedule()
    {
        if(m_dayList.Count > 0 && schedule.scorollView.horizontalScrollBar != null) {
            int dayIndex = 0;
            System.DateTime now = ServerTime.Now;
            for(int i=0; i<FestivalManager.schedule.Count; i++) {
                if(now >= FestivalManager.schedule[i].date) {
                    dayIndex = i;
                }
            }

            int normalItemCount = (int)(schedule.scorollView.panel.baseClipRegion.z / schedule.itemGrid.cellWidth * 0.5f);
            if(dayIndex < normalItemCount) {
                schedule.scorollView.horizontalScrollBar.value = 0.0f;
            }
            else if(m_dayList.Count - dayIndex < normalItemCount) {
                schedule.scorollView.horizontalScrollBar.value = 1.0f;
            }
            else {
                schedule.scorollView.horizontalScrollBar.value = Mathf.Max(0f, dayIndex - normalItemCount) / Mathf.Max(1f, m_dayList.Count - normalItemCount);
            }
        }
    }

    /// <summary>
    /// Adds up rewardCount over all missions; the badge is shown with that total only when it is
    /// above zero.
    /// </summary>
    private void UpdateMissionRewardNotice()
    {
        int rewardCount = 0;
        List<PriveRen.Festival.Quest> missions = PriveRen.FestivalManager.GetMissions();

        for(int i=0; i<missions.Count; i++) {
            rewardCount += missions[i].rewardCount;
        }

        if(rewardCount > 0) {
            missionRewardNotice.gameObject.SetActive(true);
            missionRewardNotice.noticeCount.text = rewardCount.ToString();
        }
        else {
            missionRewardNotice.gameObject.SetActive(false);
        }
    }

    private void UpdateContestReward()
    {
        // One badge is shown while a reward ID above zero exists and has not been taken.
        if(PriveRen.FestivalManager.isRewardTaken == false && PriveRen.FestivalManager.rewardID > 0) {
            contestRewardNotice.gameObject.SetActive(true);
            contestRewardNotice.noticeCount.text = "1";
        }
        else {
            contestRewardNotice.gameObject.SetActive(false);
        }
    }

    private void UpdateDays()
    {
        int dayNum = PriveRen.FestivalManager.GetDay(ServerTime.Now);
        for(int i=0; i<m_dayList.Count; i++) {
            m_dayList[i].UpdateDateTime(dayNum);
        }
    }

    void OnChangeDiamond(int point)
    {
        labelPoint.changeValue = point;
    }

    /// <summary>
    /// Only Playing refreshes anything. The other statuses leave the screen as it is, since the
    /// parent mode swaps panels on those changes.
    /// </summary>
    void OnFestivalChangeStatus(PriveRen.FestivalManager.Status status)
    {
        switch(status) {
            case PriveRen.FestivalManager.Status.None: {
                break;
            }
            case PriveRen.FestivalManager.Status.Playing: {
                OnContestEndLeftTime(PriveRen.FestivalManager.endLeftTime);
                OnTodayTimeLeft(PriveRen.FestivalManager.todayLeftTime);
                UpdateTodayMission();
                UpdateContestReward();
                UpdateDays();
                UpdateSchedule();
                break;
            }
            case PriveRen.FestivalManager.Status.Ended:
            case PriveRen.FestivalManager.Status.Closed: {
                break;
            }
        }
    }

    /// <summary>
    /// A new date brings a new mission set and shifts which day counts as today, so both are
    /// refreshed.
    /// </summary>
    void OnChangeDate(System.DateTime dt)
    {
        UpdateTodayMission();
        UpdateDays();
    }

    /// <summary>
    /// Fired repeatedly by the manager, so it also serves as the tick that advances the contest
    /// slider; hidden parts are skipped.
    /// </summary>
    void OnTodayTimeLeft(System.TimeSpan ts)
    {
        if(todayTimeLeft.gameObject.activeSelf) {
            todayTimeLeft.labelTime.text = string.Format("{0:D2}:{1:D2}:{2:D2}", ts.Hours, ts.Minutes, ts.Seconds);
        }

        if(schedule.gameObject.activeSelf) {
            schedule.slider.value = (float)((ServerTime.Now - FestivalManager.curContest.start).TotalMinutes / (FestivalManager.curContest.end - FestivalManager.curContest.start).TotalMinutes);
        }
    }

    void OnChangeMission()
    {
        UpdateTodayMission();
    }

    void OnContestEndLeftTime(System.TimeSpan ts)
    {
        if(endTimeLeft.gameObject.activeSelf) {
            endTimeLeft.Set(ts, false);
        }
    }

    /// <summary>
    /// Fills one label per mission in list order. Missions beyond the label count only log a
    /// warning, and unused labels are hidden: 3 missions with 5 labels show labels 0-2 and hide
    /// 3-4.
    /// </summary>
    private void UpdateTodayMission()
    {
        System.DateTime todayDate = PriveRen.FestivalManager.GetToday();
        todayMission.tody = todayDate;

        System.DateTime now = ServerTime.Now;


        List<PriveRen.Festival.Quest> missionList = PriveRen.FestivalManager.GetMissions();

        int i = 0;
        for(i=0; i<missionList.Count; i++) {
            PriveRen.Festival.Quest mission = missionList[i];
            if(i < todayMission.items.Length) {
                string missionKey = string.Format("fmt_festival_quest_{0}", mission.id);

                // Once the contest has ended, only the text is shown, without the current/target
                // progress suffix.
                if(now >= FestivalManager.curContest.end) {
                    todayMission.items[i].text = string.Format(Localization.Get(missionKey), mission.tarCount);
                }
                else {
                    // Russian gets a wider-spaced progress suffix; every other language gets the
                    // compact form.
                    if(Localization.language == "Russian")
                        todayMission.items[i].text = string.Format(Localization.Get(missionKey), mission.tarCount) + string.Format(" [44ffff]      (      {0}      /      {1}      )", mission.curCount, mission.tarCount);
                    else
                        todayMission.items[i].text = string.Format(Localization.Get(missionKey), mission.tarCount) + string.Format(" [44ffff]({0}/{1})", mission.curCount, mission.tarCount);
                }
                todayMission.items[i].gameObject.SetActive(true);
            }
            else {
                Debug.LogWarning("Invalid festival mission count");
            }
        }

        for(; i<todayMission.items.Length; i++) {
            todayMission.items[i].gameObject.SetActive(false);
        }

        // Both tables are flagged to re-lay out, because showing or hiding labels changes their
        // content height.
        eventTable.repositionNow = true;
        todayMission.itemTable.repositionNow = true;


        UpdateMissionRewardNotice();
    }
}
