/*
 * Keeps the game's festival state in static fields. Init, which every festival network event also
 * calls, rebuilds the current and next contest, the day schedule, reward state and quests from
 * server data, then starts the UpdateTime coroutine once the table has loaded. UpdateTime derives
 * the Status from server time, steps it forward about once a second, raises the countdown and
 * day-change events, and starts RequestContestReward when a contest ends or closes. The schedule
 * helpers split the contest into cycles of s_cycleMinutes counted from the current contest's
 * start. Clear resets this state and stops both coroutines.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using PriveRen.Festival;
using PriveRen.Network;

namespace PriveRen
{
    public class FestivalManager
    {
        public enum Status
        {
            None,
            Coming,
            Playing,
            Ended,
            Closed
        }

        #region Member

        private const string PosterNameFormat = "festival_type_{0}";
        private const int EventCrystal = 20;
        private const int EventDiamond = 5;

        /// <summary>
        /// Length of one festival day in minutes; 0 means nothing is loaded, and then the schedule
        /// helpers return day 1 or default(DateTime).
        /// </summary>
        private static int s_cycleMinutes = 0;
        private static FestivalTable s_table = new FestivalTable();
        private static FestivalQuest s_quest = new FestivalQuest();
        private static FestivalStage s_stage = new FestivalStage();
        private static List<DayInfo> s_schedule = new List<DayInfo>();

		private static Contest s_curTime;
		private static Contest s_nextTime;

        private static TimeSpan s_tsZero = new TimeSpan(0);

        private static Dictionary<ContestType, Texture> s_texDic = new Dictionary<ContestType, Texture>();

        /// <summary>
        /// Handles to the running coroutines, kept so Init and Clear can stop them before a
        /// restart.
        /// </summary>
        private static IEnumerator s_updateRoutine;
        private static IEnumerator s_rewardRoutine;
        #endregion


        public struct Contest
        {
            public Contest(int type, long startTime, long endTime, bool valid) : this()
            {
                isValid = valid;

                contestType = (ContestType)type;
                start = ServerTime.ToDateTime(startTime);
                end = ServerTime.ToDateTime(endTime);
                // ending marks five minutes before the contest end.
                ending = end.AddMinutes(-5);
            }

            public bool isValid
            {
                get;
                private set;
            }

            public ContestType contestType
            {
                get;
                private set;
            }

            public DateTime start
            {
                get;
                private set;
            }

            public DateTime end
            {
                get;
                private set;
            }

            public DateTime ending
            {
                get;
                private set;
            }
        }

        static FestivalManager()
        {
            // A static constructor runs once, so the handler is attached once and every festival
            // network event runs Init.
            status = Status.None;
            GameNet.onEventFestival += OnNetEventFestival;
        }

        public static event Action<Status> onChangeStatus;
        public static event Action<DateTime> onChageDate;
		public static event Action<TimeSpan> onTodayTimeLeft;
		public static event Action<TimeSpan> onContestEndTimeLeft;
        public static event Action<TimeSpan> onContestNextTimeLeft;
		public static event Action onChangeMission;
        public static event Action onChangeContestReward;

        /// <summary>
        /// Only UpdateTime and Clear change status; Init leaves it for UpdateTime to recompute.
        /// </summary>
        public static Status status { get; private set; }
        public static int order { get; private set; }
        public static ContestType contestType { get { return s_curTime.contestType; } }
        public static int endDay { get; private set; }
        public static bool isRewardTaken { get; private set; }
        public static int rewardID { get; private set; }
        public static int eventCrystal { get { return FestivalManager.EventCrystal; } }
        public static int eventDiamond { get { return FestivalManager.EventDiamond; } }
        public static List<DayInfo> schedule { get { return s_schedule; } }
        public static FestivalStage stage { get { return s_stage; } }
        public static Contest curContest { get { return s_curTime; } }
        public static Contest nextContest { get { return s_nextTime; } }

        public static TimeSpan todayLeftTime
        {
            get
            {
                // Outside Playing this reports zero rather than the time to the next boundary.
                if (FestivalManager.status == FestivalManager.Status.Playing)
                {
                    return FestivalManager.GetNextDay() - ServerTime.Now;
                }

                return FestivalManager.s_tsZero;
            }
        }

        public static TimeSpan endLeftTime
        {
            get
            {
                return FestivalManager.status == FestivalManager.Status.Playing ?
                    FestivalManager.s_curTime.end - ServerTime.Now : FestivalManager.s_tsZero;
            }
        }

        public static TimeSpan nextLeftTime
        {
            get 
            { 
                // Nonzero only while Coming, Playing or Ended, measured to the next contest's
                // start.
                return FestivalManager.status != FestivalManager.Status.None && FestivalManager.status != FestivalManager.Status.Closed ? 
                    FestivalManager.s_nextTime.start - ServerTime.Now : FestivalManager.s_tsZero;
            }
        }

        private static void Clear()
        {
            // Fields are reset only when a festival was active, but the coroutines are stopped in
            // every case.
            if (status != Status.None)
            {
                status = Status.None;

                s_cycleMinutes = 0;

                isRewardTaken = false;
                rewardID = 0;
                endDay = 0;

                s_curTime = default(Contest);
                s_nextTime = default(Contest);

                s_table.Clear();
                s_stage.Clear();
                s_quest.Clear();

                s_schedule.Clear();
            }

            if (s_updateRoutine != null) GameApp.StopCoroutine(s_updateRoutine);
            if (s_rewardRoutine != null) GameApp.StopCoroutine(s_rewardRoutine);
        }

		public static void Init(FestivalData data)
		{
			// The old loops stop before any new data is applied.
			if (s_updateRoutine != null) GameApp.StopCoroutine(s_updateRoutine);
			if (s_rewardRoutine != null) GameApp.StopCoroutine(s_rewardRoutine);

            // With no data, or neither contest valid, the festival is torn down, and listeners
            // hear None only if one was active.
            if (data == null || (!data.valid && !data.next.valid))
            {
				if (status != Status.None)
				{
                    Clear();

					if(onChangeStatus != null)
					{
						onChangeStatus(Status.None);
					}
				}

                return;
            }

            order = data.order;
            s_curTime = new Contest(data.contest, data.start, data.end, data.valid);
            s_nextTime = new Contest(data.next.contest, data.next.start, data.next.end, data.next.valid);

            // data.cycle is read as milliseconds and truncated to whole minutes, so 86,400,000
            // becomes 1440; anything under a minute is forced to 1 so the loops below always
            // advance.
            s_cycleMinutes = (int)new TimeSpan(0, 0, 0, 0, data.cycle).TotalMinutes;
            if(s_cycleMinutes < 1)
            {
                UnityEngine.Debug.LogError("Invalid cycle");
                s_cycleMinutes = 1;
            }
			
            if (s_curTime.isValid)
            {
                // Builds one DayInfo per cycle from start up to and including end. With a
                // 1440-minute cycle, start Monday 00:00 and end Wednesday 23:59, Monday is day 1,
                // Tuesday day 2, and Wednesday, less than one cycle before the end, is marked
                // last, so endDay becomes 3.
                int day = 1;
                s_schedule.Clear();

                DateTime time = s_curTime.start;
				while (time <= s_curTime.end)
				{
                    // Day 1 is flagged first and is never marked last.
                    if(day == 1)
                    {
                        s_schedule.Add(new DayInfo(day, time, true, false, false));
                    }
					else if (UnityEngine.Mathf.Abs((float)(s_curTime.end - time).TotalMinutes) < s_cycleMinutes)
					{
                        endDay = day;
                        s_schedule.Add(new DayInfo(day, time, false, true, false));
					}
					else
					{
						s_schedule.Add(new DayInfo(day, time, false, false, false));
					}

                    ++day;
					time = time.AddMinutes(s_cycleMinutes);
				}
            }
			else
			{
				endDay = 0;
			}

			// Reward and quest progress come from the user block; without it quests and stage data
			// are cleared.
			if (data.user != null)
			{
				isRewardTaken = data.user.reward.taken;
                rewardID = data.user.reward.id;

				s_quest.Reset(data.user.quest.day, data.user.quest.missions);
			}
			else
			{
				isRewardTaken = false;
				rewardID = 0;

				s_quest.Clear();
				s_stage.Clear();
			}

            // The update loop starts only in this callback, after the table is initialized, so
            // status stays as it was until then.
            s_table.InitTable(order, s_quest, () =>
            {
                if (s_updateRoutine != null) GameApp.StopCoroutine(s_updateRoutine);
                // A fresh iterator is needed each time, since a finished one cannot be restarted.
                s_updateRoutine = UpdateTime();
                GameApp.StartCoroutine(s_updateRoutine);
            });
        }

		private static void OnNetEventFestival(NetEventFestival data)
		{
			Init(data.festival);
		}

        public static void LoadPoster(AssetBundle assetBundle)
        {
            Array values = Enum.GetValues(typeof(ContestType));
            foreach (ContestType type in values)
            {
                if(type == ContestType.None)
                {
                    continue;
                }

                // Textures are named by the enum's integer value, so type 3 loads festival_type_3,
                // and an existing entry is overwritten.
                string texName = string.Format(FestivalManager.PosterNameFormat, (int)type);
                Texture tex = assetBundle.LoadAsset<Texture>(texName);

                if (FestivalManager.s_texDic.ContainsKey(type))
                {
                    FestivalManager.s_texDic[type] = tex;
                }
                else
                {
                    FestivalManager.s_texDic.Add(type, tex);
                }
            }
        }

        public static Texture GetPoster(ContestType type)
        {
            // Returns null for a type with no loaded poster.
            Texture tex = null;
            FestivalManager.s_texDic.TryGetValue(type, out tex);

            return tex;
        }

        #region Contest Reward

        /// <summary>
        /// Records a reward result directly and notifies listeners the same way
        /// RequestContestReward does.
        /// </summary>
        public static void SetContestReward(int id, bool taken)
        {
            isRewardTaken = taken;
            rewardID = id;

            if (onChangeContestReward != null)
            {
                onChangeContestReward();
            }
        }

        #endregion

        #region Schedule

        public static int GetDay(DateTime dateTime)
        {
            // Counts cycles from the contest start, and a time exactly on a boundary belongs to
            // the earlier day: with 1440-minute cycles from Monday 00:00, Tuesday 00:00 gives 1
            // and Tuesday 00:01 gives 2. Times before the start give 1.
            int day = 1;
            if(s_cycleMinutes > 0)
            {
                DateTime time = s_curTime.start;
				while (time.AddMinutes(s_cycleMinutes) < dateTime)
                {
				    time = time.AddMinutes(s_cycleMinutes);
                    ++day;
                }
            }

            return day;
        }

        public static DateTime GetToday()
        {
            if(s_cycleMinutes > 0)
            {
                DateTime time = s_curTime.start;
                DateTime now = ServerTime.Now;

				// Walks to the start of the cycle containing now, with the same boundary rule as
				// GetDay; before the contest starts it returns the start itself.
				while (time.AddMinutes(s_cycleMinutes) < now)
				{
					time = time.AddMinutes(s_cycleMinutes);
				}

				return time;            
            }

            return default(DateTime);
        }

        public static DateTime GetNextDay()
        {
            if(s_cycleMinutes > 0)
            {
				DateTime time = s_curTime.start;
                DateTime now = ServerTime.Now;

				// Returns the first boundary at or after now: before the start this is the start,
				// exactly on a boundary it is now, and the walk costs one step per elapsed cycle.
				while (time < now)
				{
					time = time.AddMinutes(s_cycleMinutes);
				}

                return time;
            }
            
            return default(DateTime);
        }

        #endregion

        #region Mission

        public static List<Quest> GetMissions()
        {
            return FestivalManager.s_quest.GetMissions();
        }

        public static void SetMission(int day, List<int[]> data)
        {
            // Quests are replaced first so onChangeMission listeners read the new list.
            FestivalManager.s_quest.Reset(day, data);

			if (onChangeMission != null)
			{
				onChangeMission();
			}            
        }

        public static bool IsMissionEnabled(QuestType type)
        {
            // Missions count as disabled whenever the festival is not Playing, whatever the quest
            // data says.
            if(FestivalManager.status != Status.Playing)
            {
                return false;
            }

            return FestivalManager.s_quest.IsEnabled((int)type);
        }
        
        #endregion


        #region Reward & Shop

        public static List<RewardData>.Enumerator GetRewardEnumerator()
        {
            return FestivalManager.s_table.GetRewardEnumerator();
        }

        public static List<ShopData>.Enumerator GetShopEnumerator()
        {
            return FestivalManager.s_table.GetShopEnumerator();
        }

        #endregion

        #region IEnumerator

        /// <summary>
        /// Runs in two phases: a one-time status computation from scratch, then a loop that
        /// advances the status step by step.
        /// </summary>
        private static IEnumerator UpdateTime()
		{
			DateTime now = ServerTime.Now;

			Status newStatus = Status.None;

			// Validity is checked before any time, so with no current contest but a valid next one
			// the status is Coming whatever the clock says.
			if (!s_curTime.isValid && !s_nextTime.isValid)
			{
				newStatus = Status.None;
			}
			else if (!s_curTime.isValid && s_nextTime.isValid)
			{
				newStatus = Status.Coming;
			}
			else if (now >= s_curTime.start && now < s_curTime.end)
			{
				newStatus = Status.Playing;
			}
            else if (now >= s_curTime.end && now < s_nextTime.start)
            {
                newStatus = Status.Ended;
            }
			else if (now >= s_nextTime.start)
			{
				newStatus = Status.Closed;
			}

			if (newStatus != status)
			{
				status = newStatus;

				if (onChangeStatus != null)
				{
					onChangeStatus(status);
				}

                // A reward request starts on entering Ended only if the reward is not yet taken,
                // and on entering Closed in any case.
                if( (!isRewardTaken && status == Status.Ended) || status == Status.Closed)
                {
                    if (s_rewardRoutine != null) GameApp.StopCoroutine(s_rewardRoutine);
                    s_rewardRoutine = RequestContestReward();
                    GameApp.StartCoroutine(s_rewardRoutine);
                }
			}
			
			yield return null;

            WaitForSeconds waitTime = new WaitForSeconds(0.2f);
			// Setting lastTime one second back makes the first pass of the loop normally see a new
			// second and act at once.
			DateTime lastTime = now.AddSeconds(-1);

            DateTime nextDay = FestivalManager.GetNextDay();

			while (true)
			{
				now = ServerTime.Now;

				// The loop wakes every 0.2 seconds but acts only when the clock's second changes,
				// so events fire about once per second.
				if (lastTime.Second != now.Second)
				{
					switch (status)
					{
						case Status.None:
							// With status None, Clear resets no fields and only stops the
							// coroutines; yield break ends this one either way.
							Clear();

							yield break;
						case Status.Coming:
							// Coming waits for the next contest's start, sends a final zero
							// countdown, then moves to Playing.
							if (now >= s_nextTime.start)
							{
                                if (onContestNextTimeLeft != null)
                                {
                                    onContestNextTimeLeft(FestivalManager.s_tsZero);
                                }

                                status = Status.Playing;

								if (onChangeStatus != null)
								{
									onChangeStatus(status);
								}
							}
                            else if (onContestNextTimeLeft != null)
                            {
                                onContestNextTimeLeft(s_nextTime.start - now);
                            }
							break;

						case Status.Playing:
							// At the end the countdown gets a final zero, status becomes Ended,
							// and a reward request starts without checking isRewardTaken.
							if (now >= s_curTime.end)
							{
                                if (onContestEndTimeLeft != null)
                                {
                                    onContestEndTimeLeft(FestivalManager.s_tsZero);
                                }

                                status = Status.Ended;

								if (onChangeStatus != null)
								{
									onChangeStatus(status);
								}

                                if (s_rewardRoutine != null) GameApp.StopCoroutine(s_rewardRoutine);
                                s_rewardRoutine = RequestContestReward();
                                GameApp.StartCoroutine(s_rewardRoutine);
							}
                            else if (onContestEndTimeLeft != null)
                            {
                                onContestEndTimeLeft(s_curTime.end - now);
                            }
							break;

                        case Status.Ended:
                            // Ended lasts until the next contest starts, then moves to Closed,
                            // which this loop never leaves.
                            if (now >= s_nextTime.start)
                            {
                                if (onContestNextTimeLeft != null)
                                {
                                    onContestNextTimeLeft(FestivalManager.s_tsZero);
                                }

                                status = Status.Closed;

                                if (onChangeStatus != null)
                                {
                                    onChangeStatus(status);
                                }
                            }
                            else if (onContestNextTimeLeft != null)
                            {
                                onContestNextTimeLeft(s_nextTime.start - now);
                            }
                            break;
                        case Status.Closed:
                            break;
					}

                    // When now passes the stored boundary, listeners get the boundary that was
                    // crossed and the next one is computed; this runs in every status, not only
                    // Playing.
                    if(now > nextDay)
                    {
                        if(onChageDate != null)
                        {
                            onChageDate(nextDay);
                        }
                        nextDay = FestivalManager.GetNextDay();
                    }

                    if(onTodayTimeLeft != null)
                    {
                        // Unlike todayLeftTime, this countdown is sent whatever the status.
                        onTodayTimeLeft(nextDay - now);
                    }

					lastTime = now;
				}

				yield return waitTime;
			}
		}

        private static IEnumerator RequestContestReward()
        {
            // bRequest blocks a second request while one is pending, and bLoop ends polling after
            // the first success.
            bool bRequest = false, bLoop = true;
            while (bLoop)
            {
                if (!bRequest)
                {
                    bRequest = true;

                    GameNet.Request("getFestivalReward", null, delegate(int error, NetGetFestivalReward data)
                        {
                            // A failed reply only clears bRequest, so the request is sent again on
                            // a later five-second pass.
                            bRequest = false;

                            if(error == 0)
                            {
                                bLoop = false;

                                FestivalManager.isRewardTaken = data.taken;
                                FestivalManager.rewardID = data.id;

                                if (onChangeContestReward != null)
                                {
                                    onChangeContestReward();
                                }
                            }
                        });
                }

                // After a success the loop still finishes this wait before it exits.
                yield return new WaitForSeconds(5);
            }
        }

        #endregion
    }
}
