/*
 * Holds one song's catalog entry, built from a single split table row, plus runtime state that is
 * filled in later: the difficulty charts through AddNote, the cover texture through SetTexture,
 * and the popularity rank and like count through their setters. AddNote must run before any chart
 * accessor, totalScore or isPlayed, because m_notes stays null until then. The static helpers look
 * songs up in the shared GameApp.musicTable, and SendChangeEvent lets other code notify a song's
 * onChange subscribers. The extension classes turn difficulty modes and grades into short labels,
 * sprite names and colours.
 */
using System;
using System.IO;
using UnityEngine;
using PriveRen.Network;

namespace PriveRen
{
    //! @brief 곡정보
    [System.Serializable]
    public class Music
    {
        //! @param temp [0]=id... CSV 컬럼 분할값
        public Music(string[] temp)
        {
            // Columns are read by fixed position and column 10 is skipped, so the row must have at
            // least 13 entries. int.Parse and float.Parse throw on a malformed id, length, price,
            // version or flag cell.
            id = int.Parse(temp[0]);
            title = temp[1];
            artist = temp[2];
            pattern = temp[3];
            bpm = temp[4];
            // Column 5 is the length in seconds and becomes "mm:ss". For example, 185.7 gives
            // (int)(185.7/60) = 3 minutes and 185 % 60 = 5 seconds, so the result is "03:05".
            float time = float.Parse(temp[5], System.Globalization.CultureInfo.InvariantCulture);
            playtime = String.Format("{0:D2}:{1:D2}", (int)(time / 60), ((int)time % 60));
            price = int.Parse(temp[6]);
            date = temp[7];
            assetName = temp[8];
            assetVersion = int.Parse(temp[9]);
            // A flag is true only when its cell parses to exactly 1. Any other integer gives
            // false.
            isNew = int.Parse(temp[11]) == 1;
            isFree = int.Parse(temp[12]) == 1;
        }

        //! @brief 곡ID
        public int id { get; private set; }
        //! @brief 곡 제목
        public string title { get; private set; }
        //! @brief 곡 작곡가
        public string artist { get; private set; }
        //! @brief 제작자
        public string pattern { get; private set; }
        //! @brief BPM
        public string bpm { get; private set; }
        //! @brief 재생시간
        public string playtime { get; private set; }
        //! @brief 곡 쿠폰 구입 가격
        public int price { get; private set; }
        //! @brief NOTE 파일명
        public string assetName { get; private set; }
        //! @brief NOTE 버전
        public int assetVersion { get; private set; }
        //! @brief 추가 날짜
        public string date { get; private set; }
        //! @brief NEW 마크
        public bool isNew { get; private set; }
        //! @brief FREE 마크
        public bool isFree { get; private set; }
        //! @brief 좋아요 선곡 인기 마크
        public bool isHot { get { return hotRanking > 0; } }
        //! @brief 커버 이미지 텍스쳐 
        public Texture texture { get { return m_texture; } }
        //! @brief 곡 변경시 이벤트
        public event Action onChange;

        //! @brief 해당 모드의 노트
        [NonSerialized]
        private Note[] m_notes;

        //! @brief EASY Note
        public Note easy { get { return m_notes[0]; } }
        //! @brief NORMAL Note
        public Note normal { get { return m_notes[1]; } }
        //! @brief HARD Note
        public Note hard { get { return m_notes[2]; } }
        //! @brief EXTREME Note
        public Note extra { get { return m_notes[3]; } }
        //! @brief ANOTHER Note
        public Note another { get { return m_notes[4]; } }
        
        /// <summary>
        /// The cached URLs, charts, texture, rank and like count are marked NonSerialized, so
        /// serializing this class carries only the table-row values.
        /// </summary>
        [NonSerialized]
        private string m_musicUrl = null;
        [NonSerialized]
        private string m_assetUrl = null;

        //! @brief 곡파일 경로
        public string mp3URL
        {
            get
            {
                // The path is built on first access and cached, so a later change to
                // GameApp.musicURL or assetName does not reach an already built URL.
                if (m_musicUrl == null)
                {
                    m_musicUrl = System.IO.Path.Combine(GameApp.musicURL, string.Format("{0}.mp3", assetName));
					//pc mac 도 deploy된 하나의 파일만 로드하기 때문에 파일블록 캐시 기능이 필요없다.
                }
                return m_musicUrl;
            }
        }

        //! @brief 곡정보 Asset 경로
        public string assetURL
        {
            get
            {
                // Argument {1} is the version and {0} is the lower-cased asset name. For example,
                // "Song" at version 3 gives note_3/song_3.unity3d under GameApp.assetURL.
                if (m_assetUrl == null)
                {
                    m_assetUrl = System.IO.Path.Combine(GameApp.assetURL, string.Format("note_{1}/{0}_{1}.unity3d", assetName.ToLower(), assetVersion));
					//file:/// 의 사용법이 달라지는 문제 때문에 캐시 파라메터 사용을 보류한다.
                }
                return m_assetUrl;
            }
        }      

        //! @brief 채보 SCORE 총합
        public int totalScore
        {
            get
            {
                // Adds the score of every chart slot that AddNote filled. Empty slots count as 0.
                int score = 0;
                for(int i = 0; i < m_notes.Length; i++)
                    score += (m_notes[i]!= null?m_notes[i].score:0);

                return score;
            }
        }
        //! @brief 좋아요
        public bool isLike
        {
            get
            {
                // Asks Me on every read rather than caching, so the result follows like and unlike
                // actions at once.
                return Me.IsLikeMusic(id);
            }
        }

        //! @brief 좋아요 선곡 인기 순위
        public int hotRanking
        {
            get { return m_ranking; }
            set { m_ranking = value; }
        }
        //! @brief 좋아요 개수
        public int likeCount
        {
            get { return m_likeCount; }
            set { m_likeCount = value; }
        }
        //! @brief 제목만
        public string titleOnly
        {
            get
            {
                // Cuts at the first "(" and keeps the text before it. For example, "Abc (Remix)"
                // gives "Abc " with its trailing space.
                if (title.Contains("(")) return title.Substring(0, title.IndexOf("("));
                return title;
            }
        }
  

        [NonSerialized]
        int m_ranking = 0;
        [NonSerialized]
        int m_likeCount = 0;

        //! @brief 이 노트를 플레이한 경우
        public bool isPlayed
        {
            get
            {
                // The song counts as played as soon as any loaded chart has a rank other than
                // NONE.
                for (int i = 0; i < m_notes.Length; i++)
                    if(m_notes[i] != null && m_notes[i].rank != MusicRank.NONE) return true;

                return false;
            }
        }
        //! @brief 커버 텍스쳐 설정
        public void SetTexture(Texture texture)
        {
            // A non-null texture replaces the current reference without destroying the previous
            // one. Passing null destroys the current texture, including asset-backed ones, and
            // clears it.
            if (texture != null)
            {
                m_texture = texture;
            }
            else if (m_texture != null)
            {
                UnityEngine.Object.DestroyImmediate(m_texture, true);
                m_texture = null;
            }
        }

        [NonSerialized]
        private Texture m_texture = null;


        /// ------- Note ----
        public Note GetNote(int noteID) { return m_notes[noteID]; }
        /// <summary>
        /// The enum value is used directly as the array index, so MusicMode order must match the
        /// chart ids given to AddNote.
        /// </summary>
        public Note GetNote(MusicMode mode) { return m_notes[(int)mode]; }

        public void AddNote(System.Collections.Generic.List<Note> newNotes)
        {
            // The array has one slot per MusicMode name, and every call rebuilds it, which
            // discards any charts added earlier. Modes missing from the list stay null, so easy,
            // normal and the other accessors can return null.
            int count = System.Enum.GetNames(typeof(MusicMode)).Length;
            m_notes = new Note[count];

            for (int i = 0; i < newNotes.Count; i++)
            {
                // Each chart goes into the slot named by its noteid. An id at or beyond the mode
                // count throws, and a duplicate id keeps the last chart in the list.
                m_notes[newNotes[i].noteid] = newNotes[i];
            }
        }

        //! @brief 단어가 포함하는 체크
        public bool ContainText(string text)
        {
            // The match is a case-insensitive substring test on the title or the artist. An empty
            // search text matches every song.
            string t = text.ToLower();
            if (title.ToLower().Contains(t)) return true;
            if (artist.ToLower().Contains(t)) return true;
            return false;
        }

        //! @brief 곡정보를 찾는다.
        public static Music Find(int musicid)
        {
            // The result comes from the shared table, which FindNote and SendChangeEvent also use.
            return GameApp.musicTable.Find(musicid);
        }
        //! @brief 노트기록을 찾는다.
        public static Note FindNote(int musicid, int noteid)
        {
            Music music = GameApp.musicTable.Find(musicid);
            return music != null ? music.GetNote(noteid) : null;
        }
        public static void SendChangeEvent(int musicid)
        {
            // Nothing happens when the id is unknown or when the song has no subscribers.
            Music music = GameApp.musicTable.Find(musicid);
            if (music != null && music.onChange != null) music.onChange();
        }

        //! @brief 곡 목록 개수
        static public int TotalCount { get { return GameApp.musicTable.Count; } }
        //! @brief 곡 목록 반복자
        static public System.Collections.Generic.Dictionary<int, Music>.Enumerator GetEnumerator()
        {
            return GameApp.musicTable.GetEnumerator();
        }
    }

    public static class MusicModeExtensions
    {
        static Color EasyColor = new Color32(0, 255, 168, 255);
        static Color NormalColor = new Color32(26, 166, 255, 255);
        static Color HardColor = new Color32(255, 56, 134, 255);
        static Color ExtremeColor = new Color32(187, 45, 255, 255);
        static Color AnotherColor = new Color32(201, 255, 13, 255);
        static Color EasyCouponColor = new Color32(210, 232, 0, 255);
        static Color NormalCouponColor = new Color32(0, 198, 255, 255);
        static Color HardCouponColor = new Color32(255, 147, 49, 255);
        static Color ExtremeCouponColor = new Color32(255, 98, 190, 255);

        static public string ToShortString(this MusicMode mode)
        {
            switch (mode)
            {
                // Modes not listed here get an empty label.
                case MusicMode.EASY: return "E";
                case MusicMode.NORMAL: return "N";
                case MusicMode.HARD: return "H";
                case MusicMode.EXTREME: return "EX";
                case MusicMode.ANOTHER: return "A";
            }
            return string.Empty;
        }

        static public string ToMedalSprite(this MusicMode mode)
        {
            switch (mode)
            {
                case MusicMode.EASY: return "icon_MedalEasy";
                case MusicMode.NORMAL: return "icon_MedalNormal";
                case MusicMode.HARD: return "icon_MedalHard";
                case MusicMode.EXTREME: return "icon_MedalExtreme";
                // ANOTHER has no medal or coupon sprite, so it gets an empty name here and in
                // ToCouponSprite.
                default: return string.Empty;  
            }
        }

        static public string ToCouponSprite(this MusicMode mode)
        {
            switch (mode)
            {
                case MusicMode.EASY: return "icon_CouponEasy";
                case MusicMode.NORMAL: return "icon_CouponNormal";
                case MusicMode.HARD: return "icon_CouponHard";
                case MusicMode.EXTREME: return "icon_CouponExtreme";
                default: return string.Empty;
            }
        }

        static public Color ToCouponColor(this MusicMode mode)
        {
            switch (mode)
            {
                case MusicMode.EASY: return EasyCouponColor;
                case MusicMode.NORMAL: return NormalCouponColor;
                case MusicMode.HARD: return HardCouponColor;
                case MusicMode.EXTREME: return ExtremeCouponColor;
                // ANOTHER and any unlisted mode fall back to the EASY difficulty colour, not a
                // coupon colour.
                default: return EasyColor;
            }
        }

        static public Color ToColor(this MusicMode mode)
        {
            switch (mode)
            {
                case MusicMode.EASY: return EasyColor;
                case MusicMode.NORMAL: return NormalColor;
                case MusicMode.HARD: return HardColor;
                case MusicMode.EXTREME: return ExtremeColor;
                case MusicMode.ANOTHER: return AnotherColor;
            }
            // Unlisted values get white.
            return Color.white;
        }
    }

    public static class MusicRankExtensions
    {
        static public string ToString(this MusicRank rank)
        {
            switch (rank)
            {
                // Both switches map each grade to a fixed label or sprite name. NONE and any
                // unlisted grade fall through to an empty string.
                case MusicRank.RANK_P: return "P";
                case MusicRank.RANK_SS: return "S+";
                case MusicRank.RANK_S: return "S";
                case MusicRank.RANK_A: return "A";
                case MusicRank.RANK_B: return "B";
                case MusicRank.RANK_C: return "C";
                case MusicRank.RANK_D: return "D";
                case MusicRank.RANK_F: return "F";
            }
            return string.Empty;
        }

        static public string ToSprite(this MusicRank rank)
        {
            switch (rank)
            {
                case MusicRank.RANK_P: return "music_RankP";
                case MusicRank.RANK_SS: return "music_RankSS";
                case MusicRank.RANK_S: return "music_RankS";
                case MusicRank.RANK_A: return "music_RankA";
                case MusicRank.RANK_B: return "music_RankB";
                case MusicRank.RANK_C: return "music_RankC";
                case MusicRank.RANK_D: return "music_RankD";
                case MusicRank.RANK_F: return "music_RankF";
            }
            return string.Empty;
        }
    }
}
