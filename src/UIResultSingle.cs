/*
 * Result screen for a single play. Open shows what is known on the device and stores the score.
 * The next Update sends that score to the server once. The reply, or a fallback with no data, goes
 * to OnNetResult. That method starts the counters, updates medals, the record and the user's
 * state, and queues popups. The reveal runs as a chain: score counter, then rank tween, then
 * total-point count, and that last step unlocks the buttons and starts the popups. Popups wait in
 * a list and show one at a time. The level-up popup comes first, then each queued popup appears as
 * the one before it closes.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using PriveRen;
using PriveRen.Network;
using PriveRen.Tween;

public class UIResultSingle : MonoBehaviour
{

    [System.Serializable]
    public class MusicInfo
    {
        public UITexture album;
        public UILabel title;
        public UILabel difficulty;
        public UIToggle toggleBookmark;
    }

    [System.Serializable]
    public class UserInfo
    {
        public UIUserPhoto photo;
        public UILabel name;
        public UILabel userLevel;
        public UISprite nation;
        public UILabel gradeName;
        public UISprite grade;
        public UISprite gradeLevel;
    }

    /// <summary>
    /// The public properties hold the points and level from before and after the play. OnNetResult
    /// sets them, and the level animation reads and updates them.
    /// </summary>
    [System.Serializable]
    public class LevelInfo
    {
        public UIIntEffect totalScore;
        public UILabel userLevel;
        public UISlider sliderPoint;
        public UILabel pointRate;

        public int curScore { get; set; }
        public int newScore { get; set; }
        public int curLevel { get; set; }
        public bool levelup { get; set; }
    }

    [System.Serializable]
    public class ScoreInfo
    {
        public UIFloatEffect accuracy;
        public UIIntEffect great;
        public UIIntEffect cool;
        public UIIntEffect good;
        public UIIntEffect bad;
        public UIIntEffect miss;
        public UIIntEffect maxCombo;
        public UIIntEffect score;
        public UIIntEffect bestScore;
        public UIIntEffect topScore;
        public UIIntEffect ranking;
    }

    [System.Serializable]
    public class ResultRank
    {
        public GameObject gameObject;
        public UISprite rank;
        public UITween tween;
    }

    [System.Serializable]
    public class MedalData
    {
        /// <summary>
        /// Grey tint applied to both the medal and its rank widget while the medal is not earned.
        /// </summary>
        static Color disableColor = new Color(0.4f, 0.4f, 0.4f, 1.0f);

        public UISprite medal;
        public UIWidget rank;
        public GameObject newMedal;
        public GameObject complete;

        private bool m_enable;
        /// <summary>
        /// Setting this always hides the new marker, shows the complete mark only when earned, and
        /// tints both widgets white or grey.
        /// </summary>
        public bool enabled
        {
            get { return m_enable; }
            set
            {
                newMedal.SetActive(false);
                m_enable = value;
                complete.SetActive(value);
                medal.color = rank.color = (value ? Color.white : disableColor);
            }
        }

        /// <summary>
        /// The assigned value isn't stored. Setting this only turns on the new marker.
        /// </summary>
        public MusicMode mode
        {
            set
            {
                newMedal.SetActive(true);
            }
        }

        /// <summary>
        /// Lights the medal white and shows the new marker, but leaves the enabled flag unchanged.
        /// </summary>
        public void SetNewMedal()
        {
            medal.color = rank.color = Color.white;
            newMedal.SetActive(true);
        }
    }

    [System.Serializable]
    public class MedalInfo
    {
        public GameObject gameObject;
        public MedalData medalClear;
        public MedalData medalA;
        public MedalData medalS;
        public MedalData medalSS;
        public MedalData medalCombo;

        /// <summary>
        /// Sets each medal's mode before its enabled state. The enabled setter then hides the
        /// marker the mode setter showed, so only earned or grey states remain. The int casts rely
        /// on rank values rising with rank. For example, RANK_S lights clear, A and S and leaves SS
        /// grey. Clear needs any rank other than NONE and F.
        /// </summary>
        public void InitRank(MusicMode mode, MusicRank rank, bool isAllCombo)
        {
            medalClear.mode = mode;
            medalClear.enabled = (rank != MusicRank.RANK_NONE && rank != MusicRank.RANK_F);
            medalA.mode = mode;
            medalA.enabled = ((int)rank >= (int)MusicRank.RANK_A);
            medalS.mode = mode;
            medalS.enabled = ((int)rank >= (int)MusicRank.RANK_S);
            medalSS.mode = mode;
            medalSS.enabled = ((int)rank >= (int)MusicRank.RANK_SS);
            medalCombo.mode = mode;
            medalCombo.enabled = isAllCombo;
        }

        /// <summary>
        /// Marks only medals that InitRank left disabled, so medals earned before this play are not
        /// flagged as new. For example, a note stored at A and now played at SS flags S and SS.
        /// </summary>
        public void SetNewRank(MusicRank rank, bool isAllCombo)
        {
            if( medalClear.enabled == false && rank != MusicRank.RANK_NONE && rank != MusicRank.RANK_F )
            {
                medalClear.SetNewMedal();
            }

            if( medalA.enabled == false && rank >= MusicRank.RANK_A )
            {
                medalA.SetNewMedal();
            }

            if( medalS.enabled == false && rank >= MusicRank.RANK_S )
            {
                medalS.SetNewMedal();
            }

            if( medalSS.enabled == false && rank >= MusicRank.RANK_SS )
            {
                medalSS.SetNewMedal();
            }

            if( medalCombo.enabled == false && isAllCombo )
            {
                medalCombo.SetNewMedal();
            }
        }
    }

    public MusicInfo musicInfo;
    public UserInfo userInfo;
    public LevelInfo levelInfo;
    public ScoreInfo scoreInfo;
    public MedalInfo medalInfo;
    public ResultRank resultRank;
    public GameObject newRecordObject;
    public GameObject allComboObject;
    public GameObject perfectObject;

    public UILabel playDate;

    public UIResultMusicRanker musicRanker;
    public UIResultMedalReward medalReward;
    public UIResultArenaOpen arenaOpen;
    public UIResultUserLevelUp userLevelUp;

    public AudioClip newRecordSound;
    private int m_musicid;

    /// <summary>
    /// Holds the score between Open and the next Update. A non-null value means the save request
    /// has not been sent yet.
    /// </summary>
    private PlayScore m_playScore;
    /// <summary>
    /// Set when the total-point animation ends. It unlocks the buttons and lets OpenPopup show a
    /// popup right away.
    /// </summary>
    private bool m_rankComplete;

    private AudioSource m_audio;

    // 팝업 순차적으로 출력
    private List<GameObject> m_popupList = new List<GameObject>();

    void Awake()
    {
        m_audio = GetComponent<AudioSource>();

        resultRank.gameObject.SetActive(false);
    }

    /// <summary>
    /// The ranking event is listened to only while the screen is on, and OnDisable removes the
    /// handler.
    /// </summary>
    void OnEnable()
    {
        GameNet.onEventNewMusicRanking += OnNetEventMusicRanking;
    }

    void OnDisable()
    {
        GameNet.onEventNewMusicRanking -= OnNetEventMusicRanking;

        if( Me.IsLikeMusic(m_musicid) != (musicInfo.toggleBookmark.value) )
        {
            Me.SetLikeMusic(m_musicid, musicInfo.toggleBookmark.value, null);
        }
    }

    /// <summary>
    /// Sends the save request one frame after Open rather than inside it. The field is then
    /// cleared, so only one request is sent per Open.
    /// </summary>
    void Update()
    {
        if( m_playScore != null )
        {
            RequestSingleComplete(m_playScore);
            m_playScore = null;
        }
    }

    // score 값까지는 곡 플레이 후 바로 표시 가능
    public void Open(PlayScore score)
    {
        gameObject.SetActive(true);

        if( PlayInfo.curMusic.music != null && PlayInfo.curMusic.note != null )
        {
            m_musicid = PlayInfo.curMusic.musicid;
            musicInfo.album.mainTexture = PlayInfo.curMusic.music.texture;
            musicInfo.title.text = PlayInfo.curMusic.music.titleOnly;
            musicInfo.difficulty.text = string.Format("{0} Lv.{1}", PlayInfo.curMusic.note.ToString(), PlayInfo.curMusic.note.level);
            musicInfo.toggleBookmark.value = PlayInfo.curMusic.music.isLike;
            // Medals are hidden in ANOTHER mode. Otherwise they start from the note's stored rank
            // and all-combo state from before this play.
            if( PlayInfo.curMusic.note.musicMode != MusicMode.ANOTHER )
            {
                medalInfo.gameObject.SetActive(true);
                medalInfo.InitRank(PlayInfo.curMusic.note.musicMode, PlayInfo.curMusic.note.rank, PlayInfo.curMusic.note.isAllCombo);
            }
            else
            {
                medalInfo.gameObject.SetActive(false);
            }
        }

        BattleGrade grade = new BattleGrade(Me.battlePoint);
        userInfo.photo.SetImage(Me.image, Me.name);
        userInfo.name.text = Me.name;
        userInfo.userLevel.text = Me.level.ToString();
        userInfo.nation.spriteName = Me.nation;
        userInfo.nation.MakePixelPerfect();
        userInfo.gradeName.text = grade.ToString();

        userInfo.grade.spriteName = grade.ToGradeSprite();
        userInfo.gradeLevel.spriteName = grade.ToLevelSprite();

        // The level area starts from the points held before the play. P1 shows the next-level rate
        // as a percent with one decimal, so 0.4567 becomes about 45.7%.
        levelInfo.totalScore.initValue = Me.singlePoint;
        levelInfo.userLevel.text = string.Format("Level {0}", Me.level);
        levelInfo.sliderPoint.value = GameApp.levelTable.GetNextLevelRate(Me.singlePoint);
        levelInfo.pointRate.text = levelInfo.sliderPoint.value.ToString("P1");

        // Counters start at zero here, and OnNetResult gives them their real values once the save
        // finishes.
        scoreInfo.accuracy.initValue = 0.0f;
        scoreInfo.great.initValue = 0;
        scoreInfo.cool.initValue = 0;
        scoreInfo.good.initValue = 0;
        scoreInfo.bad.initValue = 0;
        scoreInfo.miss.initValue = 0;
        scoreInfo.maxCombo.initValue = 0;
        scoreInfo.score.initValue = 0;
        scoreInfo.bestScore.initValue = 0;
        scoreInfo.topScore.initValue = 0;
        scoreInfo.ranking.initValue = 0;

        // The rank sprite is chosen now, but its object stays hidden until the score counter
        // finishes.
        resultRank.rank.spriteName = score.Rank.ToSprite();

        newRecordObject.SetActive(false);
        allComboObject.SetActive(false);
        perfectObject.SetActive(false);

        // Shows today's date on the device, since this play has just ended.
        playDate.text = System.DateTime.Now.ToShortDateString();

        m_playScore = score;
    }

    /// <summary>
    /// Reached once per save, with null data when there is no playkey or the save failed. Counters
    /// and best, top and ranking values are always filled in. Medals, the new record, arena and
    /// level changes need data.
    /// </summary>
    void OnNetResult(PlayScore score, NetSaveSingle data)
    {
        scoreInfo.accuracy.value = score.accuracy;
        scoreInfo.great.value = score.nGreat;
        scoreInfo.cool.value = score.nCool;
        scoreInfo.good.value = score.nGood;
        scoreInfo.bad.value = score.nBad;
        scoreInfo.miss.value = score.nMiss;
        scoreInfo.maxCombo.value = score.nMaxCombo;
        // The score counter's completion starts the rest of the reveal chain through
        // OnScoreComplete.
        scoreInfo.score.SetValue(score.nScore, null, OnScoreComplete);

        if( m_audio != null )
        {
            m_audio.Play();
        }

        // new record
        if( PlayInfo.curMusic.music != null && PlayInfo.curMusic.note != null )
        {
            // Shows the larger of this score and the stored best. For example, stored 900000 and
            // new 850000 shows 900000.
            scoreInfo.bestScore.value = (score.nScore > PlayInfo.curMusic.note.score) ? score.nScore : PlayInfo.curMusic.note.score;
        }
        else
        {
            scoreInfo.bestScore.value = 0;
        }

        // A top score of zero is treated as no score and shown as none.
        int topScore = MusicTop3.GetTopScore(PlayInfo.curMusic.musicid, PlayInfo.curMusic.noteid);
        if( topScore != 0 )
        {
            scoreInfo.topScore.value = topScore;
        }
        else
        {
            scoreInfo.topScore.SetNone();
        }

        // With no data, or a ranking of zero or less, the ranking field shows none.
        int ranking = (data != null) ? data.GetRanking() : 0;
        if( ranking > 0 )
        {
            scoreInfo.ranking.value = ranking;
        }
        else
        {
            scoreInfo.ranking.SetNone();
        }

        // 풀콤, 퍼펙트 표시
        if( score.success == true )
        {
            if( score.Rank == MusicRank.RANK_P )
            {
                perfectObject.SetActive(true);
            }
            else if( score.nMiss == 0 )
            {
                allComboObject.SetActive(true);
            }
        }

        if( data != null )
        {
            #region (B)
            if( PlayInfo.curMusic.music != null && PlayInfo.curMusic.note != null )
            {
                MusicMode mode = PlayInfo.curMusic.note.musicMode;
                if( mode != MusicMode.ANOTHER )
                {
                    // medal
                    if( (data.star - Me.star) > 0 )
                    {
                        // Me.star still holds the count from before the play at this point. For
                        // example, 10 stored and 12 returned queues the reward popup with 2, and
                        // newly reached medals are marked.
                        medalReward.InitPanel(data.star - Me.star, OnClosePopup);
                        OpenPopup(medalReward.gameObject);
                        medalInfo.SetNewRank(score.Rank, score.isAllCombo);
                    }
                }

                // new record
                if( score.nScore > PlayInfo.curMusic.note.score )
                {
                    // Compared with the note's previous best. A tie is not a new record.
                    newRecordObject.SetActive(true);
                    NGUITools.PlaySound(newRecordSound);
                }

                // 결과 반영
                Me.star = data.star;
                // The star count and the record are updated only after the comparisons above,
                // because those need the values from before the play.
                Me.musicRecord.SetRecord(PlayInfo.curMusic.musicid, PlayInfo.curMusic.noteid, score.nScore, score.Rank, score.isAllCombo);
            }
            #endregion

            #region (C)
            // A higher arena value from the server queues the unlock popup, with the value cast to
            // a mode. Storing it in Me.arena means later results only trigger the popup when the
            // value rises again.
            if( data.arena > Me.arena )
            {
                arenaOpen.InitPanel((MusicMode)data.arena, OnClosePopup);
                OpenPopup(arenaOpen.gameObject);

                Me.arena = data.arena;
            }
            #endregion

            // levelup
            levelInfo.curLevel = Me.level;
            // The points from before and after are captured first, and then the user's points are
            // replaced. levelup starts false, and OnLevelScoreUpdate sets it when a higher level
            // is crossed.
            levelInfo.curScore = Me.singlePoint;
            levelInfo.newScore = data.sp;
            levelInfo.levelup = false;

            Me.singlePoint = data.sp;
        }
    }

    /// <summary>
    /// Without a playkey there is no server call. OnNetResult gets null data, so only the counters
    /// and stored values are shown.
    /// </summary>
    void RequestSingleComplete(PlayScore score)
    {
        // playkey가 없으면 score는 서버 연동안함
        if( string.IsNullOrEmpty(PlayInfo.playkey) )
        {
            OnNetResult(score, null);
            return;
        }

        NetSaveSingle.SuccessParam param = new NetSaveSingle.SuccessParam();
        param.playkey = PlayInfo.playkey;
        // The rank is sent as the int value of the rank.
        param.result.finish = 1;
        param.result.score = score.nScore;
        param.result.combo = score.nMaxCombo;
        param.result.accuracy = score.accuracy;
        param.result.rank = (int)score.Rank;
        param.result.great = score.nGreat;
        param.result.cool = score.nCool;
        param.result.good = score.nGood;
        param.result.bad = score.nBad;
        param.result.miss = score.nMiss;

        // 신기록 또는 처음 플래이 시만 replayData 전송해서 등록 시도
        if( PlayInfo.curMusic.note != null && score.nScore >= PlayInfo.curMusic.note.score )
        {
            // The recording is attached only when this score is at least the stored best, ties
            // included. When the note is missing, the request goes out without it.
            GameNet.Request<NetSaveSingle>(
                "saveSingle",
                (error, data)=>{
                    OnNetSaveSingle(score, error, data);
                },
                param,
                PlayInfo.recordData.ToBytes());
        }
        else
        {
            GameNet.Request<NetSaveSingle>(
                "saveSingle",
                (error, data)=>{
                    OnNetSaveSingle(score, error, data);
                },
                param,
                null);
        }
    }

    /// <summary>
    /// On success the game-entry flag is cleared. A rank of S or higher with the matching festival
    /// mission enabled first reports the quest. OnNetResult runs whether or not that report
    /// succeeds, so the screen always moves on. A failed save is logged and continues with null
    /// data.
    /// </summary>
    void OnNetSaveSingle(PlayScore score, int error, NetSaveSingle data)
    {
        if( error == 0 )
        {
            PlayInfo.bEnterGame = false;

            if( score.Rank >= MusicRank.RANK_S && FestivalManager.IsMissionEnabled(QuestType.SingleRankS) )
            {
                NetAddFestivalQuest.Param param = new NetAddFestivalQuest.Param();
                param.mission = (int)QuestType.SingleRankS;

                GameNet.Request<NetAddFestivalQuest>("addFestivalQuest", param, (int error2, NetAddFestivalQuest data2)=>
                {
                    if( error2 == 0 )
                    {
                        FestivalManager.SetMission(data2.quest.day, data2.quest.missions);
                    }
                    OnNetResult(score, data);
                }, true);
            }
            else
            {
                OnNetResult(score, data);
            }
        }
        else
        {
            Debug.LogError("setplay error : " + error);
            OnNetResult(score, null);
        }
    }

    /// <summary>
    /// Replay, Retry and Exit all ignore taps until the total-point animation has finished.
    /// </summary>
    public void OnButtonReplay()
    {
        if(!m_rankComplete)
        {
            return;
        }

        if( UIPlaySceneManager.instance != null )
        {
            UIPlaySceneManager.instance.OnButtonReplay();
        }
    }

    public void OnButtonRetry()
    {
        if(!m_rankComplete)
        {
            return;
        }

        if( UIPlaySceneManager.instance != null )
        {
            UIPlaySceneManager.instance.OnButtonRestart();
        }
    }

    public void OnButtonExit()
    {
        if(!m_rankComplete)
        {
            return;
        }

        if( UIPlaySceneManager.instance != null )
        {
            UIPlaySceneManager.instance.OnButtonExit();
        }
    }

    // 곡 전국 랭킹 갱신
    void OnNetEventMusicRanking(NetEventNewMusicRanking data)
    {
        // Only events for the current user open the popup. The panel is given the event's ranking
        // plus one, so a value of 0 appears as place 1.
        if( data.uid == Me.uid )
        {
            musicRanker.InitPanel(data.ranking + 1, PlayInfo.curMusic.music, OnClosePopup);
            OpenPopup(musicRanker.gameObject);
        }
    }

    /// <summary>
    /// Step after the score counter. It stops the audio and plays the rank tween, whose end calls
    /// OnRankComplete.
    /// </summary>
    void OnScoreComplete()
    {
        if( m_audio != null )
        {
            m_audio.Stop();
        }

        resultRank.gameObject.SetActive(true);
        resultRank.tween.Play(OnRankComplete);
    }

    /// <summary>
    /// Points are animated only if they went up, for example from 5000 to 5600. With no data both
    /// values stay zero, so it goes straight to completion.
    /// </summary>
    void OnRankComplete()
    {
        if( levelInfo.newScore > levelInfo.curScore )
        {
            levelInfo.totalScore.ChangeValue(levelInfo.newScore, OnLevelScoreUpdate, OnLevelScoreComplete);
        }
        else
        {
            OnLevelScoreComplete();
        }
    }

    /// <summary>
    /// Called for each value during the count. The level label only ever moves up and marks a
    /// level-up, while the bar and percent follow the next-level rate of the current count.
    /// </summary>
    void OnLevelScoreUpdate(int score)
    {
        int level = GameApp.levelTable.GetLevel(score);
        if( level > levelInfo.curLevel )
        {
            levelInfo.userLevel.text = string.Format("Level {0}", level);
            levelInfo.curLevel = level;
            levelInfo.levelup = true;
        }

        levelInfo.sliderPoint.value = GameApp.levelTable.GetNextLevelRate(score);
        levelInfo.pointRate.text = levelInfo.sliderPoint.value.ToString("P1");
    }

    /// <summary>
    /// The level-up popup is not in the list. When it closes, OnClosePopup's Remove finds nothing
    /// and shows the first queued popup. Without a level-up, the first queued popup is shown now.
    /// </summary>
    void OnLevelScoreComplete()
    {
        m_rankComplete = true;

        if( levelInfo.levelup )
        {
            userLevelUp.InitPanel(levelInfo.curScore, levelInfo.newScore, levelInfo.curLevel, OnClosePopup);
            userLevelUp.gameObject.SetActive(true);
        }
        else if( m_popupList.Count > 0 )
        {
            m_popupList[0].SetActive(true);
        }
    }

    /// <summary>
    /// Shows the popup at once only after the reveal is done and when nothing else is queued. For
    /// example, medal and arena popups queued earlier appear one after the other: the medal first,
    /// then the arena once the medal closes.
    /// </summary>
    void OpenPopup(GameObject popupObject)
    {
        m_popupList.Add(popupObject);

        if( m_rankComplete && m_popupList.Count == 1 )
        {
            popupObject.SetActive(true);
        }
    }

    /// <summary>
    /// Removes the closed popup, then shows whichever popup is now at the head of the list.
    /// </summary>
    void OnClosePopup(GameObject popupObject)
    {
        m_popupList.Remove(popupObject);

        if( m_popupList.Count > 0 )
        {
            m_popupList[0].SetActive(true);
        }
    }
}
