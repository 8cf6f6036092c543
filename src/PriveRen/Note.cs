using System;

namespace PriveRen
{
    /// <summary>
    /// One chart (difficulty) of a Music, a row of the note table. NoteTable stores these with
    /// BinaryFormatter, so only the table columns are serialized; the player's own record (score,
    /// rank, lock, all combo) is read from Me.musicRecord each time.
    /// </summary>
    [Serializable]
    public class Note
    {
        /// <summary>
        /// Note table columns: 0 musicid, 1 noteid (the MusicMode slot), 2 level, 3 fileName (the
        /// chart asset in the song's bundle), 4 noteCount, 5 maxCombo.
        /// </summary>
        public Note(string[] csvRow)
        {
            m_musicid = int.Parse(csvRow[0]);
            m_noteid = int.Parse(csvRow[1]);
            m_level = int.Parse(csvRow[2]);
            m_fileName = csvRow[3];
            m_noteCount = int.Parse(csvRow[4]);
            m_maxCombo = int.Parse(csvRow[5]);
        }

        private int m_musicid;
        private int m_noteid;
        private int m_level;
        private string m_fileName;
        private int m_noteCount;
        private int m_maxCombo;

        public int musicid { get { return m_musicid; } }
        public int noteid { get { return m_noteid; } }
        public int level { get { return m_level; } }
        public string fileName { get { return m_fileName; } }
        public int noteCount { get { return m_noteCount; } }
        public int maxCombo { get { return m_maxCombo; } }

        public MusicMode musicMode { get { return (MusicMode)m_noteid; } }

        /// <summary>The player's best score on this chart.</summary>
        public int score { get { return Me.musicRecord.GetScore(m_musicid, m_noteid); } }
        public MusicRank rank { get { return Me.musicRecord.GetRank(m_musicid, m_noteid); } }
        public bool isLock { get { return Me.musicRecord.IsLock(m_musicid, m_noteid); } }
        public bool isAllCombo { get { return Me.musicRecord.IsAllCombo(m_musicid, m_noteid); } }

        /// <summary>
        /// Medals earned on this chart, one each for a clear, rank A, rank S, rank SS and an all
        /// combo (the medals the single result screen awards).
        /// </summary>
        public int GetStarCount()
        {
            MusicRank r = rank;
            int count = 0;
            if (r > MusicRank.FAIL) count++;
            if (r >= MusicRank.RANK_A) count++;
            if (r >= MusicRank.RANK_S) count++;
            if (r >= MusicRank.RANK_SS) count++;
            if (isAllCombo) count++;
            return count;
        }

        /// <summary>The difficulty label, e.g. "HARD".</summary>
        public override string ToString()
        {
            return musicMode.ToString();
        }
    }
}
