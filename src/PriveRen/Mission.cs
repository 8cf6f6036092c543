/*
 * Turns one data-table row of text cells into a fixed stage mission. The constructor parses every
 * cell once and derives one reward type, a table of clear conditions, and lists of opponent skill
 * stones and granted songs. The condition queries read that table. The reward methods look up the
 * stored ids in the game tables each time they are called, so every call builds new lists.
 */
using System.Collections.Generic;

namespace PriveRen
{
    [System.Serializable]
    public class Mission
    {
        #region Constructor
        /// <summary>
        /// The row needs at least 24 integer cells in the column order listed below. int.Parse
        /// throws on any non-integer cell, and a shorter row throws when indexed.
        /// </summary>
        public Mission(string[] buffer)
        {
            m_conditions = new Dictionary<Condition, int>();
            m_musics = new List<MusicInfo>();

            //chapterid	stageid	starcost	goldreward	stonereward	refinereward	musicreward	scorecondition	maxcombocondition	allcombocondition	misscountcondition	speedcondition	healthcondition	justgreatcondition	npc	npc	npc	skillcolltime	givemusic	givenote	givemusic	givenote	givemusic	givenote

            chapterID = int.Parse(buffer[0]);
            stageID = int.Parse(buffer[1]);
            starCost = int.Parse(buffer[2]);

            rewardGold = int.Parse(buffer[3]);
            rewardStone = int.Parse(buffer[4]);
            rewardRefine = int.Parse(buffer[5]);
            rewardMusicID = int.Parse(buffer[6]);

            // Only one reward type is kept, checked in the order gold, refine, stone, then hidden
            // note, which differs from the column order; a row with stone 5 and refine 3 becomes
            // Refine.
            if (rewardGold > 0) rewardType = RewardType.Gold;
            else if (rewardRefine > 0) rewardType = RewardType.Refine;
            else if (rewardStone > 0) rewardType = RewardType.Stone;
            else if (rewardMusicID > 0) rewardType = RewardType.HiddenNote;
            else rewardType = RewardType.None;

            // Columns 7 to 13 map to Condition values 0 to 6 through i - 7, so column 11 becomes
            // Speed. Cells of zero or less add no entry.
            for (int i = 7; i <= 13; ++i)
            {
                int value = int.Parse(buffer[i]);
                if (value > 0)
                    m_conditions.Add((Condition)(i - 7), value);
            }

            // The list is created only when an opponent column is positive, so null means the
            // stage has no opponent.
            for (int i = 14; i <= 16; ++i)
            {
                int value = int.Parse(buffer[i]);
                if (value > 0)
                {
                    if (m_stoneSkills == null)
                        m_stoneSkills = new List<int>();

                    m_stoneSkills.Add(value);
                }
            }

            // Npc stores the number of opponent stones and is added only when at least one exists.
            if (m_stoneSkills != null)
                m_conditions.Add(Condition.Npc, m_stoneSkills.Count);

            skillCollTime = float.Parse(buffer[17], System.Globalization.CultureInfo.InvariantCulture);

            // Reads the pairs at 18-19, 20-21 and 22-23. A pair is kept only when its song id is
            // positive; its note id is stored as read.
            for (int i = 18; i <= 23; i += 2)
            {
                int musicid = int.Parse(buffer[i]);
                int noteid = int.Parse(buffer[i + 1]);
                if (musicid > 0)
                {
                    MusicInfo mi = new MusicInfo();

                    mi.musicid = musicid;
                    mi.noteid = noteid;

                    m_musics.Add(mi);
                }
            }
        }
        #endregion



        #region Properties
        public int chapterID { get; private set; }
        public int stageID { get; private set; }
        public int starCost { get; private set; }

        public int rewardGold { get; private set; }
        public int rewardStone { get; private set; }
        public int rewardRefine { get; private set; }
        public int rewardMusicID { get; private set; }

        public RewardType rewardType { get; private set; }

        public float skillCollTime { get; private set; }
        #endregion

        #region Condition
        /// <summary>
        /// Returns a new struct enumerator that callers step with MoveNext. It holds only the
        /// conditions that were stored with positive values.
        /// </summary>
        public Dictionary<Condition, int>.Enumerator Conditions
        {
            get { return m_conditions.GetEnumerator(); }
        }

        public bool HasCondition(Condition key)
        {
            return m_conditions.ContainsKey(key);
        }

        /// <summary>
        /// Only positive values are stored, so a result of 0 always means the condition is absent.
        /// </summary>
        public int GetCondition(Condition key)
        {
            if (m_conditions.ContainsKey(key))
                return m_conditions[key];

            return 0;
        }

        /// <summary>
        /// Casts the stored speed value to SpeedMode; with no speed condition it sets NONE and
        /// returns false.
        /// </summary>
        public bool GetSpeedMode(out SpeedMode outMode)
        {
            int speedMode;
            if (m_conditions.TryGetValue(Condition.Speed, out speedMode))
            {
                outMode = (SpeedMode)speedMode;
                return true;
            }

            outMode = SpeedMode.NONE;
            return false;
        }
        #endregion

        #region Reward Function
        public Stone GetRewardStone()
        {
            if (rewardStone > 0)
                return GameApp.stoneTable.Find(rewardStone);

            return null;
        }

        public List<MusicNote> GetMusicNote()
        {
            List<MusicNote> l = new List<MusicNote>(m_musics.Count);
            for (int i = 0; i < m_musics.Count; ++i)
            {
                MusicInfo mi = m_musics[i];
                // Songs the table does not find are skipped, so the list can be shorter than the
                // pairs read.
                Music m = GameApp.musicTable.Find(mi.musicid);
                if (m != null)
                {
                    MusicNote mn = new MusicNote();
                    mn.music = m;
                    mn.note = m.GetNote(mi.noteid);

                    l.Add(mn);
                }
            }
            return l;
        }

        /// <summary>
        /// Builds new Stone objects from the stored ids on each call, and returns an empty list,
        /// never null, when there is no opponent.
        /// </summary>
        public List<Stone> GetNpcStones()
        {
            List<Stone> l = new List<Stone>(3);
            if (m_stoneSkills != null)
            {
                for (int i = 0; i < m_stoneSkills.Count; ++i)
                {
                    l.Add(new Stone(m_stoneSkills[i]));
                }
            }
            return l;
        }
        #endregion

        #region External Type

        /// <summary>
        /// The order must match columns 7 to 13, because the constructor casts the column offset to
        /// this type; Npc comes from the opponent columns instead.
        /// </summary>
        public enum Condition
        {
            Score = 0,
            MaxCombo,
            AllCombo,
            MissCount,
            Speed,
            Health,
            JustGreat,

            Npc
        }

        public enum RewardType
        {
            None = 0,
            Gold,
            Stone,
            Refine,
            HiddenNote
        }

        public struct MusicNote
        {
            public Music music;
            public Note note;
        }
        #endregion

        #region Private Fields
        private Dictionary<Condition, int> m_conditions;
        private List<MusicInfo> m_musics;

        private List<int> m_stoneSkills;

        [System.Serializable]
        private struct MusicInfo
        {
            public int musicid;
            public int noteid;
        }
        #endregion
    }

}
