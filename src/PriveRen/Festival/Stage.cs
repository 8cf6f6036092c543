/*
 * Stage reads one festival stage from a flat integer array by fixed slots: 0 id, 1 music, 2 note,
 * 3 justGreat, 4 to 6 stone ids, 7 score, 8 result, 9 and 10 play and pass counts, 11 average. The
 * struct holds the array by reference, so every copy shares it and sees SetRevive.
 */
using System.Collections.Generic;

namespace PriveRen.Festival
{
    public struct Stage
    {
        public enum Status
        {
            None,
            Failed,
            Success
        }

        private static List<Stone> EmptyStoneList = new List<Stone>();
        /// <summary>
        /// Twelve zeros cover every slot read, giving id 0, status None and no stones.
        /// </summary>
        public static Stage Empty = new Stage(new int[12]);

        private int[] m_data;

        public Stage(int[] data)
        {
            m_data = data;
        }

        public int id { get { return m_data[0]; } }
        public int musicid { get { return m_data[1]; } }
        public int noteid { get { return m_data[2]; } }
        public bool justGreat { get { return m_data[3] != 0; } }
        public bool hasStone { get { return m_data[4] != 0; } }
        public int score { get { return m_data[7]; } }

        public Status status
        {
            get
            {
                // Slot 8 value 0 is None, 1 is Failed, and any other value, negative included,
                // counts as Success.
                switch (m_data[8])
                {
                    case 0:
                        return Status.None;
                    case 1:
                        return Status.Failed;
                    default:
                        return Status.Success;
                }
            }
        }

        public int playedCount { get { return m_data[9]; } }
        public int passCount { get { return m_data[10]; } }
        public int failCount { get { return m_data[9] - m_data[10]; } }
        public int average { get { return m_data[11]; } }

        public void SetRevive()
        {
            if (status == Status.Failed)
            {
                m_data[8] = 0;
            }
        }

        public List<Stone> GetStageStones()
        {
            // Slot 4 alone decides whether slots 4 to 6 are read at all.
            if (hasStone)
            {
                List<Stone> stones = new List<Stone>(3);
                for (int i = 0; i < 3; i++)
                {
                    // Only positive ids become stones, so the list holds zero to three entries.
                    if (m_data[i + 4] > 0)
                    {
                        stones.Add(new Stone(m_data[i + 4]));
                    }
                }
                return stones;
            }

            // The same list instance comes back on every call without stones, so callers must not
            // add to it.
            return EmptyStoneList;
        }
    }
}
