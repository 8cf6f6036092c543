namespace PriveRen
{
    /// <summary>
    /// Judging rules of a play: the timing windows, the accuracy and HP each judgement is worth,
    /// mana regeneration, the grade for an accuracy, and the player's sound sync offset.
    /// </summary>
    public static class NoteSettings
    {
        private const string SoundSyncKey = "note_sound_sync_ms";

        private static bool s_soundSyncLoaded;
        private static float s_soundSyncTime;

        /// <summary>Offset of judging from the chart's note times (the charts are judged as written).</summary>
        public static float NoteSyncTime
        {
            get { return 0f; }
        }

        /// <summary>
        /// The player's offset, in seconds, between the music and the notes; kept in GamePrefs to
        /// the millisecond (the finest step the sync screens set).
        /// </summary>
        public static float SoundSyncTime
        {
            get
            {
                if (!s_soundSyncLoaded)
                {
                    s_soundSyncTime = GamePrefs.GetInt(SoundSyncKey, 0) * 0.001f;
                    s_soundSyncLoaded = true;
                }
                return s_soundSyncTime;
            }
            set
            {
                int ms = (int)System.Math.Round(value * 1000f);
                s_soundSyncTime = ms * 0.001f;
                s_soundSyncLoaded = true;
                GamePrefs.SetInt(SoundSyncKey, ms);
            }
        }

        /// <summary>
        /// Timing windows, in seconds after the note's time, within which a touch gets each
        /// judgement (a touch before the time is judged by distance on the ring).
        /// </summary>
        public static class DecideTime
        {
            public static float great = 0.05f;
            public static float cool = 0.09f;
            public static float good = 0.13f;
            public static float bad = 0.18f;
        }

        /// <summary>Accuracy, in percent, each judgement adds to the average; a miss adds 0.</summary>
        public static class AccuracyScore
        {
            public static int great = 100;
            public static int cool = 85;
            public static int good = 60;
            public static int bad = 30;
        }

        public static class Mana
        {
            public static float regainPerSec = 2f;
        }

        /// <summary>HP gained by great, cool and good; HP lost by bad and miss (taken as absolute values).</summary>
        public struct HealthValue
        {
            public float great;
            public float cool;
            public float good;
            public float bad;
            public float miss;

            public HealthValue(float great, float cool, float good, float bad, float miss)
            {
                this.great = great;
                this.cool = cool;
                this.good = good;
                this.bad = bad;
                this.miss = miss;
            }
        }

        /// <summary>Health values of a chart played from a file (tool): those of a HARD chart.</summary>
        public static HealthValue GetDecideHealth(string notePath)
        {
            return GetDecideHealth(MusicMode.HARD);
        }

        /// <summary>Health values of a chart; harder charts cost more HP per mistake. Null (tutorial) is as EASY.</summary>
        public static HealthValue GetDecideHealth(Note note)
        {
            return GetDecideHealth(note != null ? note.musicMode : MusicMode.EASY);
        }

        private static HealthValue GetDecideHealth(MusicMode mode)
        {
            float scale;
            switch (mode)
            {
                case MusicMode.EASY: scale = 0.6f; break;
                case MusicMode.NORMAL: scale = 0.8f; break;
                case MusicMode.HARD: scale = 1.0f; break;
                case MusicMode.EXTREME: scale = 1.2f; break;
                default: scale = 1.4f; break;
            }
            return new HealthValue(4f, 2f, 1f, -20f * scale, -50f * scale);
        }

        /// <summary>
        /// Grade of a finished play from its accuracy (0..100). A failed play is graded F by its
        /// caller, so a finished one gets at least D.
        /// </summary>
        public static MusicRank GetRank(float accuracy)
        {
            if (accuracy >= 100f) return MusicRank.RANK_P;
            if (accuracy >= 95f) return MusicRank.RANK_SS;
            if (accuracy >= 90f) return MusicRank.RANK_S;
            if (accuracy >= 80f) return MusicRank.RANK_A;
            if (accuracy >= 70f) return MusicRank.RANK_B;
            if (accuracy >= 60f) return MusicRank.RANK_C;
            return MusicRank.RANK_D;
        }
    }
}
