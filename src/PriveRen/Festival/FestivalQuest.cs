/*
 * Tracks festival quest progress keyed by QuestType value, and the constructor creates one entry
 * per enum value. InitTable fills in goals and diamond rewards from table rows. Reset loads the
 * saved current counts and reward state along with the day they belong to. Reads compare that
 * stored day with today's festival day, taken from server time, so progress saved on another day
 * comes back as fresh quests.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace PriveRen.Festival
{
    public class FestivalQuest
    {
        public class QuestData
        {
            public QuestData()
            {
            }

            public int id { get; set; }
            public int curCount { get; set; }     // 현재 진행 수
            public int tarCount { get; set; }     // 목표 수치
            public int rewardCount { get; set; }  // 다이아 받음 여부
            public int rewardDiamond { get; set; }// 보상 다이아
        }

        /// <summary>
        /// Holds one entry per QuestType value; row ids outside the enum are logged as errors and
        /// skipped.
        /// </summary>
        private Dictionary<int, QuestData> m_qeust = new Dictionary<int, QuestData>();
        /// <summary>
        /// The festival day that the stored counts belong to.
        /// </summary>
        private int m_day;

        public FestivalQuest()
        {
            // Add throws if two enum members share a value.
            foreach (int val in Enum.GetValues(typeof(QuestType)))
            {
                QuestData data = new QuestData();
                data.id = val;

                m_qeust.Add(data.id, data);
            }
        }

        public void Clear()
        {
            // Resets only progress, back to day 1; goals and diamond rewards from InitTable are
            // kept.
            m_day = 1;

            foreach (var d in m_qeust)
            {
                d.Value.curCount = 0;
                d.Value.rewardCount = 0;
            }
        }

        /// <summary>
        /// Each row is { id, goal, diamonds }; unknown ids are logged and skipped.
        /// </summary>
        public void InitTable(List<int[]> data)
        {
            for (int i = 0; i < data.Count; i++)
            {
                int id = data[i][0];
                int goal = data[i][1];
                int diamond = data[i][2];

                QuestData qd = null;
                if (m_qeust.TryGetValue(id, out qd))
                {
                    qd.tarCount = goal;
                    qd.rewardDiamond = diamond;
                }
                else
                {
                    Debug.LogErrorFormat("Invalid quest id : {0}", id);
                }
            }
        }

        /// <summary>
        /// The day is stored first so that later reads can tell whether these counts are today's.
        /// </summary>
        public void Reset(int day, List<int[]> data)
        {
            this.m_day = day;

            for (int i = 0; i < data.Count; i++)
            {
                int id = data[i][0];
                int cur = data[i][1];
                int reward = data[i][2];

                QuestData qd = null;
                if (m_qeust.TryGetValue(id, out qd))
                {
                    qd.curCount = cur;
                    qd.rewardCount = reward;
                }
                else
                {
                    Debug.LogErrorFormat("Invalid quest id : {0}", id);
                }
            }
        }
        
        public List<Quest> GetMissions()
        {
            var list = new List<Quest>(m_qeust.Count);

            int dayNo = FestivalManager.GetDay(ServerTime.Now);

            foreach (var item in m_qeust)
            {
                // When the stored day is not today, the Quest is built with the constructor that
                // takes no current count.
                if (dayNo == m_day)
                {
                    list.Add(new Quest(item.Value.curCount, item.Value));
                }
                else
                {
                    list.Add(new Quest(item.Value));
                }
            }

            return list;
        }

        public bool IsEnabled(int id)
        {
            QuestData d = null;
            if (m_qeust.TryGetValue(id, out d))
            {
                int dayNo = FestivalManager.GetDay(ServerTime.Now);

                if (dayNo == m_day)
                {
                    // Today a quest stays enabled until its count reaches the goal: 3 of 5 is
                    // enabled and 5 of 5 is not; on any other day every known quest is enabled.
                    return (d.curCount < d.tarCount);
                }

                return true;
            }

            return false;
        }

        public Quest Find(int id)
        {
            QuestData d = null;
            if (m_qeust.TryGetValue(id, out d))
            {
                int dayNo = FestivalManager.GetDay(ServerTime.Now);

                if (dayNo == m_day)
                {
                    return new Quest(d.curCount, d);
                }
                else
                {
                    return new Quest(d);
                }
            }

            // An unknown id falls back to quest 1 with no current count; m_qeust[1] throws if
            // QuestType has no value 1.
            return new Quest(m_qeust[1]);
        }
    }   
}
