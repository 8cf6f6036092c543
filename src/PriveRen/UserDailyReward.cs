/*
 * Models a five-step daily reward ladder. Each order becomes claimable a table-defined number of
 * minutes after the previous claim; the first is timed from the start of the server day. Reset
 * turns the server's claimed order and last claim time into a Step and a next-ready time, and
 * Login, ReceiveReward and RequestDailyReward all feed it. While anyone listens to onChangeStep, a
 * one-second coroutine promotes Progress steps to Ready once the time passes and reloads from the
 * server after a failed request.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using PriveRen.Network;

namespace PriveRen
{
	public class UserDailyReward
	{
        /// <summary>
        /// Each Progress value is odd and its Ready value the next even one, so UpdateStep advances
        /// with step+1. Keep that pairing if steps change.
        /// </summary>
        public enum Step
        {
            None = 0, 
            Step1Progress = 1, Step1Ready = 2, 
            Step2Progress = 3, Step2Ready = 4, 
            Step3Progress = 5, Step3Ready = 6, 
            Step4Progress = 7, Step4Ready = 8, 
            Step5Progress = 9, Step5Ready = 10, 
            Done = 11,
        }

        /// <summary>
        /// Amounts gained by one claim, not totals. stone is passed through from the server as is.
        /// </summary>
        public struct Reward
        {
            public int gold;
            public int refine;
            public int[] stone;
            public int diamond;
        }

        /// <summary>
        /// Refine and stone values of the last reward, as reported at login or by getDailyReward.
        /// ReceiveReward keeps the values it already holds.
        /// </summary>
        public struct FinalReward
        {
            public int lastRefine { get; private set; }
            public int lastStone { get; private set; }

            public FinalReward(int refine, int stone)
            {
                this.lastRefine = refine;
                this.lastStone = stone;
            }

            public Stone GetStone()
            {
                // A stone id of 0 means none and yields null without a table lookup.
                return lastStone != 0 ? GameApp.stoneTable.Find(lastStone) : null;
            }
        }


        public Step step { get; private set; }

        public FinalReward finalReward { get; private set; }

        public DateTime nextTime { get { return m_nextTime; }}

        public DateTime recvTime { get { return m_recvTime; }}

        /// <summary>
        /// The first add starts the polling coroutine and removing the last listener stops it. With
        /// no listeners, Progress never turns into Ready and failed requests are not retried.
        /// </summary>
        public event Action<Step> onChangeStep
        {
            add {
                bool bNeedStart = (m_onStepEvent == null);
                m_onStepEvent += value;
                if (bNeedStart)
                {
                    m_updateStepRoutine = UpdateStep();
                    GameApp.StartCoroutine(m_updateStepRoutine);
                }
            }
            remove {
                m_onStepEvent -= value;
                if (m_onStepEvent == null && m_updateStepRoutine != null)
                {
                    GameApp.StopCoroutine(m_updateStepRoutine);
                    m_updateStepRoutine = null;
                }
            }
        }

        private event Action<Step> m_onStepEvent;

        private IEnumerator m_updateStepRoutine;

        /// <summary>
        /// Set after a failed request. The coroutine consumes it and issues getDailyReward on its
        /// next tick.
        /// </summary>
        private bool m_bNeedReload;

        private DateTime m_nextTime;
        
        private DateTime m_recvTime;

        private DateTime m_resetTime;


        public UserDailyReward()
        {
            this.step = Step.None;
            this.finalReward = new FinalReward();
        }

        //=================================================

        private int currentOrder
        {
            get
            {
                switch (step)
                {
                case Step.Step1Progress:
                case Step.Step1Ready:
                    return 1;
                case Step.Step2Progress:
                case Step.Step2Ready:
                    return 2;
                case Step.Step3Progress:
                case Step.Step3Ready:
                    return 3;
                case Step.Step4Progress:
                case Step.Step4Ready:
                    return 4;
                case Step.Step5Progress:
                case Step.Step5Ready:
                case Step.Done:
                    return 5;
                default:
                    return 0;
                }
            }
        }

        public void Login(LoginData data)
        {
            // The login profile supplies the claimed order and time, and lastreward supplies the
            // final reward.
            Reset(data.profile.dailyreward.order, data.profile.dailyreward.recvtime, data.lastreward.refine, data.lastreward.stone);
        }

        public void ReceiveReward(Action<bool, Reward> callback)
        {
            var rewardWrap = new Reward();
            GameNet.Request<NetSetDailyReward>("setDailyReward", null, (error, data) => {
                
                if (error == AckCode.SUCCESS)
                {
                    // Reset runs before the totals are applied, so step listeners fire before the
                    // callback. The final reward is passed back unchanged.
                    Reset(data.dailyreward.order, data.dailyreward.recvtime, finalReward.lastRefine, finalReward.lastStone);

                    if (data.gold > 0)
                    {
                        // The server sends new totals, and the gain is the difference from the
                        // local value: Me.gold 100 and data.gold 150 give 50. A total of 0 is
                        // treated as absent and leaves Me unchanged.
                        rewardWrap.gold = data.gold - Me.gold;
                        Me.gold = data.gold;
                    }
                    if (data.refine > 0)
                    {
                        rewardWrap.refine = data.refine - Me.refine;
                        Me.refine = data.refine;
                    }
                    if (data.diamond > 0)
                    {
                        rewardWrap.diamond = data.diamond - Me.diamond;
                        Me.diamond = data.diamond;
                    }
                    if (data.stone != null)
                    {
                        rewardWrap.stone = data.stone;
                        Me.AddUserStone(data.stone);
                    }

                    if (callback != null)
                    {
                        callback(true, rewardWrap);
                    }
                }
                else
                {
                    // Step drops to None, and the coroutine, if running, refetches the state.
                    m_bNeedReload = true;
                    step = Step.None;
                    if (callback != null)
                    {
                        callback(false, rewardWrap);
                    }
                }

            });
        }

        private void RequestDailyReward()
        {
            m_bNeedReload = false;
            GameNet.Request<NetGetDailyReward>("getDailyReward", null, (error, data) => {

                if (error == AckCode.SUCCESS)
                {
                    Reset(data.dailyreward.order, data.dailyreward.recvtime, data.lastreward.refine, data.lastreward.stone);
                }
                else
                {
                    // Failure re-arms the flag, so the coroutine retries about once per second
                    // until a request succeeds.
                    m_bNeedReload = true;
                    step = Step.None;
                }
            }, false);
        }

        private void Reset(int receOrder, long recvTick, int finalRefine, int finalStone)
        {
            var newStep = Step.None;
            m_recvTime = ServerTime.ToDateTime(recvTick);

            // No claim yet, or a last claim from an earlier server day, restarts the ladder at
            // order 1, timed from the day start. With an order-1 interval of 30, order 1 becomes
            // ready at 00:30 server time.
            if (receOrder <= 0 || m_recvTime < ServerTime.Today)
            {
                var data = GameApp.dailyRewardTable.Find(1);
                m_nextTime = ServerTime.Today.AddMinutes(data.interval);
                m_recvTime = ServerTime.Today;

                if (ServerTime.Now < m_nextTime)
                {
                    newStep = Step.Step1Progress;
                }
                else
                {
                    newStep = Step.Step1Ready;
                }
            }
            else if (receOrder >= GameApp.dailyRewardTable.lastOrder)
            {
                // Every order is claimed. m_nextTime keeps its previous value on this path.
                newStep = Step.Done;
            }
            else
            {
                // The next order is receOrder+1, timed from the last claim. For example, receOrder
                // 2 claimed at 10:00 with an order-3 interval of 60 gives 11:00: Step3Progress
                // before then and Step3Ready after.
                var data = GameApp.dailyRewardTable.Find(receOrder+1);
                m_nextTime = m_recvTime.AddMinutes(data.interval);
                
                if (ServerTime.Now < m_nextTime)
                {
                    switch (receOrder)
                    {
                    case 1: 
                        newStep = Step.Step2Progress; 
                        break;
                    case 2: 
                        newStep = Step.Step3Progress; 
                        break;
                    case 3: 
                        newStep = Step.Step4Progress; 
                        break;
                    case 4: 
                        newStep = Step.Step5Progress; 
                        break;
                    // Orders above 4 that are still below lastOrder map to None.
                    default: 
                        newStep = Step.None; 
                        break;
                    }
                }
                else
                {
                    switch (receOrder)
                    {
                    case 1: 
                        newStep = Step.Step2Ready; 
                        break;
                    case 2: 
                        newStep = Step.Step3Ready; 
                        break;
                    case 3: 
                        newStep = Step.Step4Ready; 
                        break;
                    case 4: 
                        newStep = Step.Step5Ready; 
                        break;
                    default: 
                        newStep = Step.None; 
                        break;
                    }
                }
            }

            // A new FinalReward is built only when a value differs.
            if (this.finalReward.lastRefine != finalRefine || this.finalReward.lastStone != finalStone)
            {
                this.finalReward = new FinalReward(finalRefine, finalStone);
            }

            // Listeners hear only real changes, so a Reset that lands on the same step stays
            // silent.
            if (this.step != newStep)
            {
                this.step = newStep;
                if (m_onStepEvent != null)
                {
                    m_onStepEvent(this.step);
                }
            }
        }

        private IEnumerator UpdateStep()
        {
            var waitOneSec = new WaitForSeconds(1.0f);
            while (true)
            {
                // Requests are asynchronous, and their result arrives later through Reset.
                if (m_bNeedReload)
                {
                    m_bNeedReload = false;
                    RequestDailyReward();
                }

                switch (step)
                {
                case Step.None:
                    break;
                case Step.Step1Progress:
                case Step.Step2Progress:
                case Step.Step3Progress:
                case Step.Step4Progress:
                case Step.Step5Progress:
                    // Only Progress steps move. This transition fires the event directly rather
                    // than through Reset.
                    if (ServerTime.Now >= m_nextTime)
                    {
                        step = (Step)(step+1);
                        if (m_onStepEvent != null)
                        {
                            m_onStepEvent(step);
                        }
                    }
                    break;
                case Step.Step1Ready:
                case Step.Step2Ready:
                case Step.Step3Ready:
                case Step.Step4Ready:
                case Step.Step5Ready:
                case Step.Done:
                    break;
                }

                yield return waitOneSec;
            }
        }
    }
}
