/*
 * Keeps the festival stage table as raw int rows and wraps a row in a new Stage on each read. Init
 * stores the table, and Update copies server progress into columns 7 to 11 of the matching rows.
 * Find, GetIterator and GetNextStageList build Stage objects from those same arrays. After Clear,
 * Update does nothing until Init runs again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace PriveRen.Festival
{
    public class FestivalStage
    {
        /// <summary>
        /// Stage ids are grouped in sixes for concours: ids 1 to 6 form group 0 and ids 7 to 12
        /// form group 1.
        /// </summary>
        public const int ConcourMusicPerStage = 6;
        
        // 스테이지 목록
        List<int[]> m_stage;

        public FestivalStage()
        {
            m_stage = new List<int[]>();
            isInitialized = false;
        }

        public bool isInitialized { get; private set; }

        public int Count { get { return m_stage.Count; } }
        public int Life { get; set; }

        public void Init(List<int[]> data)
        {
            // Null or empty data is only logged; it is still stored, and the table is marked
            // initialized.
            if (data == null || data.Count < 1)
            {
                Debug.LogError("Festival stage data Invalid.");
            }

            // Keeps the caller's list itself, so Update writes into arrays that the caller also
            // holds.
            m_stage = data;
            isInitialized = true;
        }

        public void Update(List<int[]> data)
        {
            if (!isInitialized)
            {
                return;
            }

            // A row-count mismatch drops the whole update without a message; rows are paired by
            // position.
            if (m_stage.Count != data.Count)
            {
                return;
            }

            for (int i = 0; i < m_stage.Count; i++)
            {
                int[] td = m_stage[i];
                int[] cd = data[i];

                // Server column 0 must equal the table id; columns 1 to 5 go to table columns 7 to
                // 11, so every table row needs at least 12 entries.
                if (td[0] == cd[0])
                {
                    td[7] = cd[1];  // 기록
                    td[8] = cd[2];  // 등급
                    td[9] = cd[3];  // 당일 클리어
                    td[10] = cd[4]; // 부활 사용
                    td[11] = cd[5]; // 보상 받음
                }
                else
                {
                    Debug.LogError("Invalid stage id");
                }
            }
        }

        public void Clear()
        {
            m_stage.Clear();
            isInitialized = false;
            Life = 0;
        }

        public int GetLastStageID()
        {
            // Returns 0 when there are no stages.
            if (m_stage.Count > 0)
            {
                return m_stage[m_stage.Count - 1][0];
            }

            return 0;
        }

        /// <summary>
        /// Yields the rows in table order, each wrapped in a new Stage.
        /// </summary>
        public IEnumerable GetIterator()
        {
            for (int i = 0; i < m_stage.Count; i++)
            {
                yield return new Stage(m_stage[i]);
            }
        }

        public void SetStageRevive(int stageid)
        {
            int[] data = m_stage.Find((item) =>
            {
                return item[0] == stageid;
            });

            // Unknown ids are ignored.
            if (data != null)
            {
                Stage s = new Stage(data);
                s.SetRevive();
            }
        }

        public Stage Find(int stageid)
        {
            int[] data = m_stage.Find((item) =>
            {
                return item[0] == stageid;
            });

            if (data != null)
            {
                return new Stage(data);
            }

            // An unknown id returns Stage.Empty rather than null.
            return Stage.Empty;
        }

        public List<int> GetNextStageList(ContestType contestType, int stageid)
        {
            List<int> list = new List<int>();

            switch (contestType)
            {
                // Survival lists every stage with a higher id in table order; from stage 3 that is
                // ids 4, 5 and onward.
                case ContestType.Survival:
                    for (int i = 0; i < m_stage.Count; i++)
                    {
                        Stage s = new Stage(m_stage[i]);

                        if (s.id > stageid)
                        {
                            list.Add(s.id);
                        }
                    }
                    break;

                case ContestType.Concours:
                    // Integer division groups ids in sixes: stage 8 gives (8 - 1) / 6 = 1, the
                    // same group as ids 7 to 12.
                    int festivalIndex = (stageid - 1) / ConcourMusicPerStage;

                    for (int i = 0; i < m_stage.Count; i++)
                    {
                        Stage s = new Stage(m_stage[i]);

                        if (s.id == stageid)
                        {
                            continue;
                        }

                        var CurrentplayIndex = (s.id - 1) / ConcourMusicPerStage;

                        // Only other open stages in the same group are listed.
                        if (CurrentplayIndex == festivalIndex)
                        {
                            if (s.status == Stage.Status.None)
                            {
                                list.Add(s.id);
                            }
                        }
                    }
                    break;
                // Any other contest type gets an empty list.
                default:
                    break;
            }

            return list;
        }
    }
}
