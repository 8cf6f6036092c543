/*
 * Drives the post-battle result screen for a two-player match. Open fills the music panel, the
 * local player's panel and the opponent's panel from PlayInfo and Me, then decides win, lose or
 * draw by comparing the two scores. It then either posts the match to the server or, for a
 * challenge, skips that save. Both paths end in OnNetBattleResult, which gives the play statistics
 * to the effect widgets and applies any returned ranking, gold and battle point changes to Me. The
 * higher score's effect calls OnScoreComplete, which reveals the outcome objects and, after a
 * short delay, asks the parent UIResultBattle to open the win, lose or draw popup using the state
 * kept in the private fields.
 */
using PriveRen;
using PriveRen.Network;
using System;
using System.Collections;
using UnityEngine;

//==============================================
/// <summary>
/// 배틀 결과 출력 정보
/// </summary>
//==============================================
public class UIResultBattleComplete : MonoBehaviour
{
    #region auto

    /// <summary>
    /// Widgets for the played song's header, filled in Open when both the current music and note
    /// are present.
    /// </summary>
    [Serializable]
    public class MusicInfo
    {
        public UITexture album;         //! 앨범
        public UILabel title;           //! 타이틀
        public UILabel difficulty;      //! 난이도
        public UIToggle toggleBookmark; //! 북마크
    }

    /// <summary>
    /// One player's panel, used twice: user1P for the local player and user2P for the opponent. The
    /// effect fields start at zero in Open and receive their final values in OnNetBattleResult.
    /// </summary>
    [Serializable]
    public class UserInfo
    {
        public UIUserPhoto photo;       //! 프로필 사진
        public UILabel name;            //! 사용자 이름
        public UILabel userLevel;       //! 사용자 레벨
        public UISprite nation;         //! 국가
        public UISprite grade;          //! 등급
        public UISprite gradeLevel;     //! 단계
        public UILabel gradeText;       //! 등급 레벨
        public UIProgressBar gradeProgress; //! 등급 레벨
        public UILabel gradeRate;        //! 등급 레벨
        public UIFloatEffect accuracy;  //! 정확도
        public UIIntEffect maxCombo;    //! 콤보 수
        public UIIntEffect score;       //! 배틀 결과 점수
        public UISprite rank;           //! 랭크
        public UIIntEffect great;       //! GREAT
        public UIIntEffect cool;        //! COOL
        public UIIntEffect good;        //! GOOD 수
        public UIIntEffect bad;         //! BAD
        public UIIntEffect miss;        //! MISS
        /// <summary>
        /// Fixed slots that Open fills in order from the player's stone list, clearing any slots
        /// beyond the list's length.
        /// </summary>
        public UIStone[] stones;      //! 내가 장착한 스톤
        /// <summary>
        /// The three outcome objects start hidden in Awake, and OnScoreComplete turns on one of
        /// them per player according to m_resultStatus.
        /// </summary>
        public GameObject winObject;    //! 승리 오브젝트
        public GameObject loseObject;   //! 패배 오브젝트
        public GameObject drawObject;   //! 무승부 오브젝트
    }

    /// <summary>
    /// Ranking and point readout for the local player, shown only for non-challenge matches and
    /// filled from the saveMatch reply.
    /// </summary>
    [Serializable]
    public class UserStatus
    {
        public GameObject gameObject;   //! 유저 정보 오브젝트
        public UIIntEffect userRanking; //! 유저 랭킹
        public UIIntEffect userPoint;   //! 유저 포인트
    }

    #endregion

    /// <summary>
    /// Parent result controller that supplies the stone info handler, receives the completion
    /// notice and opens the reward popups.
    /// </summary>
    public UIResultBattle battleResult;     //! 배틀 결과 UI

    public MusicInfo       musicInfo;       //! 음악 정보 UI
    public UserInfo        user1P;          //! 내 정보 UI
	public UserInfo        user2P;          //! 상대 정보 UI
    public UserStatus      userStatus;      //! 유저 기본 정보 UI

    public GameObject      resultObject;    //! 결과 오브젝트
    public GameObject      decideObject;    //! 승패 오브젝트
    public GameObject      nextButtonObject;//! 다음 버튼 오브젝트

    public UILabel         playDate;        //! 플레이 시간

    /// <summary>
    /// Song id captured in Open and used by OnDisable to save a changed bookmark; it keeps its
    /// earlier value when the music or note was missing.
    /// </summary>
    private int m_musicid;                  //! 음악 아이디ls
    /// <summary>
    /// Battle points before the server update. They are captured in Open before OnNetBattleResult
    /// overwrites Me.battlePoint, so the reward popups can animate from the old value.
    /// </summary>
    private int m_prePoint;                 //! 이전 포인트
    /// <summary>
    /// Gold difference between the server's reward total and Me.gold, e.g. 1,200 held and 1,350
    /// returned gives 150, or 0 when unchanged. OpenReward reads it only when save data exists.
    /// </summary>
    private int m_gainGold;                 //! 얻은 골드
    /// <summary>
    /// WinnerType value cast to int, decided from the scores in Open and read by OnScoreComplete
    /// and OpenReward.
    /// </summary>
    private int m_resultStatus;             //! 결과 상태

    /// <summary>
    /// saveMatch reply, stored only on a successful request. It stays null for challenge matches or
    /// on a network error, which makes OpenReward skip the popup.
    /// </summary>
    NetSaveMatch m_saveData;

    //==============================================
    void Awake()
    //==============================================
    {
        // Starts with the statistics page visible, and with every rank, outcome marker and the
        // next button hidden until OnScoreComplete reveals them.
        nextButtonObject.SetActive(false);
        resultObject.SetActive(true);
        decideObject.SetActive(false);
        user1P.rank.gameObject.SetActive(false);
        user1P.winObject.SetActive(false);
        user1P.loseObject.SetActive(false);
        user1P.drawObject.SetActive(false);
        user2P.rank.gameObject.SetActive(false);
        user2P.winObject.SetActive(false);
        user2P.loseObject.SetActive(false);
        user2P.drawObject.SetActive(false);
    }

    void OnDisable()
    {
        // Sends the bookmark only when the toggle differs from the cached like state, so closing
        // without touching it makes no request.
        if (Me.IsLikeMusic(m_musicid) != musicInfo.toggleBookmark.value)
        {
            Me.SetLikeMusic(m_musicid, musicInfo.toggleBookmark.value, null);
        }
    }

    public void Open()
    {
        gameObject.SetActive(true);
        // The music header is filled only when both music and note exist; otherwise the labels
        // keep what they showed before.
        if (PlayInfo.curMusic.music != null && PlayInfo.curMusic.note != null)
        {
            m_musicid = PlayInfo.curMusic.musicid;
            musicInfo.album.mainTexture = PlayInfo.curMusic.music.texture;
            musicInfo.title.text = PlayInfo.curMusic.music.titleOnly;
            // Shows the note's text and its level, e.g. a note printing as HARD with level 12
            // gives "HARD Lv.12".
            musicInfo.difficulty.text = string.Format("{0} Lv.{1}", PlayInfo.curMusic.note.ToString(), PlayInfo.curMusic.note.level);
            musicInfo.toggleBookmark.value = PlayInfo.curMusic.music.isLike;
        }

        // Read here because OnNetBattleResult later replaces Me.battlePoint with the server's
        // value.
        m_prePoint = Me.battlePoint;
        BattleGrade grade = new BattleGrade(Me.battlePoint);
        user1P.photo.SetImage(Me.image, Me.name);
        user1P.name.text = Me.name;
        user1P.userLevel.text = Me.level.ToString();
        user1P.nation.spriteName = Me.nation;
        user1P.nation.MakePixelPerfect();
        user1P.grade.spriteName = grade.ToGradeSprite();
        user1P.gradeLevel.spriteName = grade.ToLevelSprite();
        user1P.gradeText.text = grade.ToString();

        // NextGradeRate gives the bar fraction, and the P1 format shows it as a percentage with
        // one decimal, e.g. 0.4567 becomes 45.7%.
        user1P.gradeProgress.value = GameApp.gradeTable.NextGradeRate(Me.battlePoint);
        user1P.gradeRate.text = user1P.gradeProgress.value.ToString("P1");

        // The effects start from zero and get their targets later in OnNetBattleResult.
        user1P.accuracy.initValue = 0f;
        user1P.maxCombo.initValue = 0;
        user1P.score.initValue = 0;
        user1P.great.initValue = 0;
        user1P.cool.initValue = 0;
        user1P.good.initValue = 0;
        user1P.bad.initValue = 0;
        user1P.miss.initValue = 0;

        // The rank sprite is chosen from accuracy now but stays hidden until OnScoreComplete.
        user1P.rank.spriteName = NoteSettings.GetRank(PlayInfo.playUser.battleResult.accuracy).ToSprite();
        // Each slot takes the stone at the same index; with 3 slots and 2 stones, slot 2 is set to
        // null.
        for (int i = 0; i < user1P.stones.Length; i++)
        {
            if (i < PlayInfo.playUser.stones.Count)
            {
                user1P.stones[i].stone = PlayInfo.playUser.stones[i];
                user1P.stones[i].onStoneClick = battleResult.OpenStoneInfo;
            }
            else
            {
                user1P.stones[i].stone = null;
            }
        }

        BattleGrade grade2p = new BattleGrade(PlayInfo.matchUser.battlePoint);
        user2P.photo.SetImage(PlayInfo.matchUser.image, PlayInfo.matchUser.name);
        user2P.name.text = PlayInfo.matchUser.name;
        // The opponent's level is derived from its single-play points through the level table,
        // whereas the local level is read directly from Me.
        user2P.userLevel.text = GameApp.levelTable.GetLevel(PlayInfo.matchUser.singlePoint).ToString();
        user2P.nation.spriteName = PlayInfo.matchUser.nation;
        user2P.nation.MakePixelPerfect();
        user2P.grade.spriteName = grade2p.ToGradeSprite();
        user2P.gradeLevel.spriteName = grade2p.ToLevelSprite();
        user2P.gradeText.text = grade2p.ToString();
        user2P.gradeProgress.value = GameApp.gradeTable.NextGradeRate(PlayInfo.matchUser.battlePoint);
        user2P.gradeRate.text = user2P.gradeProgress.value.ToString("P1");

        user2P.accuracy.initValue = 0f;
        user2P.maxCombo.initValue = 0;
        user2P.score.initValue = 0;
        user2P.great.initValue = 0;
        user2P.cool.initValue = 0;
        user2P.good.initValue = 0;
        user2P.bad.initValue = 0;
        user2P.miss.initValue = 0;

        user2P.rank.spriteName = NoteSettings.GetRank(PlayInfo.matchUser.battleResult.accuracy).ToSprite();
        for (int i = 0; i < user2P.stones.Length; i++)
        {
            if (i < PlayInfo.matchUser.stones.Count)
            {
                user2P.stones[i].stone = PlayInfo.matchUser.stones[i];
                user2P.stones[i].onStoneClick = battleResult.OpenStoneInfo;
            }
            else
            {
                user2P.stones[i].stone = null;
            }
        }

        // Shows the device's current local date, not a time from the server.
        playDate.text = DateTime.Now.ToShortDateString();

        // The outcome depends only on score: 812,000 against 790,500 is a win for 1P, and equal
        // scores are a draw, regardless of accuracy or finish flags.
        if (PlayInfo.playUser.battleResult.score == PlayInfo.matchUser.battleResult.score)
        {
            m_resultStatus = (int)WinnerType.Draw;
        }
        else if (PlayInfo.playUser.battleResult.score > PlayInfo.matchUser.battleResult.score)
        {
            m_resultStatus = (int)WinnerType.WinnerUser;
        }
        else
        {
            m_resultStatus = (int)WinnerType.WinnerMatch;
        }

        // Challenge matches skip saveMatch and the status panel and go to OnNetBattleResult with
        // null data, so no ranking, gold or grade change and no reward popup follows.
        if (PlayInfo.isChallenge == true)
        {
            userStatus.gameObject.SetActive(false);
            StartCoroutine(ChallengeComplete(m_resultStatus));
        }
        else
        {
            userStatus.gameObject.SetActive(true);
            userStatus.userRanking.initValue = 0;
            userStatus.userPoint.initValue = 0;
            RequestBattleComplete(m_resultStatus);
        }
    }

    //==============================================
    /// <summary>
    /// 승패 보기
    /// </summary>
    //==============================================
    public void OnButtonDecide()
    //==============================================
    {
        // Switches between the statistics page and the win/lose page, keeping exactly one of the
        // two active.
        resultObject.SetActive(false);
        decideObject.SetActive(true);
    }

    //==============================================
    /// <summary>
    /// 결과 보기
    /// </summary>
    //==============================================
    public void OnButtonResult()
    //==============================================
    {
        resultObject.SetActive(true);
        decideObject.SetActive(false);
    }

    //==============================================
    IEnumerator ChallengeComplete(int status)
    //==============================================
    {
        // Short pause, then the challenge festival mission is reported if it is enabled. The
        // result display proceeds whether or not that request succeeds.
        yield return new WaitForSeconds(0.2f);

        if (FestivalManager.IsMissionEnabled(QuestType.Challenge) == true)
        {
            NetAddFestivalQuest.Param param = new NetAddFestivalQuest.Param();
            param.mission = (int)QuestType.Challenge;

            GameNet.Request<NetAddFestivalQuest>("addFestivalQuest", param, (error, data) =>
            {
                if (error == NetError.NONE)
                {
                    FestivalManager.SetMission(data.quest.day, data.quest.missions);
                }

                OnNetBattleResult(status, null);
            }, true);
        }
        else
        {
            OnNetBattleResult(status, null);
        }
    }

    //==============================================
    void RequestBattleComplete(int status)
    //==============================================
    {
        // Booleans are sent as 1 or 0, and winpoint carries the WinnerType value. The opponent's
        // part records their score, their finish flag and isBattleOnline as confirm.
        NetSaveMatch.Param param = new NetSaveMatch.Param();
        param.playkey = PlayInfo.playkey;
        param.result.finish = (PlayInfo.playUser.battleResult.finish == true) ? 1 : 0;
        param.result.winpoint = status;
        param.result.score = PlayInfo.playUser.battleResult.score;
        param.result.user.finish = (PlayInfo.matchUser.battleResult.finish == true) ? 1 : 0;
        param.result.user.score = PlayInfo.matchUser.battleResult.score;
        param.result.user.confirm = PlayInfo.matchUser.isBattleOnline;

        GameNet.Request<NetSaveMatch>("saveMatch", param, (error, data) =>
        {
            // Only a successful save clears bEnterGame and stores the reply. On error the display
            // still runs with null data, so Me is not updated.
            if (error == NetError.NONE)
            {
                PlayInfo.bEnterGame = false;
                m_saveData = data;
                // A win also reports the battle-win festival mission when it is enabled. The
                // display continues with the saved data even if that quest request fails.
                if (status == (int)WinnerType.WinnerUser)
                {
                    if (FestivalManager.IsMissionEnabled(QuestType.BattleWin) == true)
                    {
                        NetAddFestivalQuest.Param param2 = new NetAddFestivalQuest.Param();
                        param2.mission = (int)QuestType.BattleWin;

                        GameNet.Request<NetAddFestivalQuest>("addFestivalQuest", param2, (error2, data2) =>
                        {
                            if (error2 == NetError.NONE)
                            {
                                FestivalManager.SetMission(data2.quest.day, data2.quest.missions);
                            }

                            OnNetBattleResult(status, data);
                        }, false);
                    }
                    else
                    {
                        OnNetBattleResult(status, data);
                    }
                }
                else
                {
                    OnNetBattleResult(status, data);
                }
            }
            else
            {
                OnNetBattleResult(status, null);
            }
        }, true);
    }

    //==============================================
    void OnNetBattleResult(int status, NetSaveMatch data)
    //==============================================
    {
        // Assigning value gives the final numbers to the widgets that Open initialised to zero.
        user1P.accuracy.value = PlayInfo.playUser.battleResult.accuracy;
        user1P.maxCombo.value = PlayInfo.playUser.battleResult.combo;
        user1P.great.value = PlayInfo.playUser.battleResult.great;
        user1P.cool.value = PlayInfo.playUser.battleResult.cool;
        user1P.good.value = PlayInfo.playUser.battleResult.good;
        user1P.bad.value = PlayInfo.playUser.battleResult.bad;
        user1P.miss.value = PlayInfo.playUser.battleResult.miss;

        user2P.accuracy.value = PlayInfo.matchUser.battleResult.accuracy;
        user2P.maxCombo.value = PlayInfo.matchUser.battleResult.combo;
        user2P.great.value = PlayInfo.matchUser.battleResult.great;
        user2P.cool.value = PlayInfo.matchUser.battleResult.cool;
        user2P.good.value = PlayInfo.matchUser.battleResult.good;
        user2P.bad.value = PlayInfo.matchUser.battleResult.bad;
        user2P.miss.value = PlayInfo.matchUser.battleResult.miss;

        // Only the higher score, or 1P's on a tie, gets OnScoreComplete as its SetValue callback,
        // so the outcome reveal hangs on that one effect; the other score is assigned directly.
        if (PlayInfo.playUser.battleResult.score >= PlayInfo.matchUser.battleResult.score)
        {
            user1P.score.SetValue(PlayInfo.playUser.battleResult.score, null, OnScoreComplete);
            user2P.score.value = PlayInfo.matchUser.battleResult.score;
        }
        else
        {
            user1P.score.value = PlayInfo.playUser.battleResult.score;
            user2P.score.SetValue(PlayInfo.matchUser.battleResult.score, null, OnScoreComplete);
        }

        if (data != null)
        {
            // A rank of zero or below is treated as unranked and displayed with SetNone.
            int rank = data.GetRanking();
            if(rank > 0)
            {
                userStatus.userRanking.value = rank;
            }
            else
            {
                userStatus.userRanking.SetNone();
            }
            userStatus.userPoint.value = data.bp;

            // reward.gold is treated as the new gold total: the difference is kept for the win or
            // draw popup, and Me.gold is replaced.
            if (data.reward.gold != Me.gold)
            {
                m_gainGold = data.reward.gold - Me.gold;
                Me.gold = data.reward.gold;
            }
            else
            {
                m_gainGold = 0;
            }

            // Grade sprites change only when the grade differs, but the bar is recomputed for any
            // point change, e.g. 1,480 to 1,495 within one grade only moves the bar.
            if (data.bp != Me.battlePoint)
            {
                BattleGrade preGrade = new BattleGrade(Me.battlePoint);
                BattleGrade newGrade = new BattleGrade(data.bp);
                Me.battlePoint = data.bp;
                if (preGrade != newGrade)
                {
                    user1P.grade.spriteName = newGrade.ToGradeSprite();
                    user1P.gradeLevel.spriteName = newGrade.ToLevelSprite();
                    user1P.gradeText.text = newGrade.ToString();
                }
                user1P.gradeProgress.value = GameApp.gradeTable.NextGradeRate(data.bp);
                user1P.gradeRate.text = user1P.gradeProgress.value.ToString("P1");
            }
            // Receives the rank as returned, including values of zero or below that were displayed
            // as none.
            Me.battleRecord.UpdateInfo(rank, data.record.win, data.record.lose, data.record.draw, data.record.winning, data.remaingold);
        }
    }

    //==============================================
    void OnScoreComplete()
    //==============================================
    {
        // Reached from the score effect's callback; reveals both rank sprites, the next button and
        // the outcome object for each player chosen by m_resultStatus.
        user1P.rank.gameObject.SetActive(true);
        user2P.rank.gameObject.SetActive(true);

        nextButtonObject.SetActive(true);

        switch (m_resultStatus)
        {
            case (int)WinnerType.WinnerUser:
                user1P.winObject.SetActive(true);
                user2P.loseObject.SetActive(true);
                break;
            case (int)WinnerType.WinnerMatch:
                user1P.loseObject.SetActive(true);
                user2P.winObject.SetActive(true);
                break;
            case (int)WinnerType.Draw:
                user1P.drawObject.SetActive(true);
                user2P.drawObject.SetActive(true);
                break;
        }

        // The reward popup waits on its own coroutine, while the parent is notified immediately.
        StartCoroutine(OpenReward());
        battleResult.OnResultComplete();
    }

    //==============================================
    IEnumerator OpenReward()
    //==============================================
    {
        // Waits half a second after the reveal and opens nothing without save data. The lose popup
        // is given no gold amount.
        yield return new WaitForSeconds(0.5f);

        if (m_saveData == null)
        {
            yield break;
        }
        switch (m_resultStatus)
        {
            case (int)WinnerType.WinnerUser:
                battleResult.OpenWin(m_prePoint, m_gainGold, m_saveData);
                break;
            case (int)WinnerType.WinnerMatch:
                battleResult.OpenLose(m_prePoint, m_saveData);
                break;
            case (int)WinnerType.Draw:
                battleResult.OpenDraw(m_prePoint, m_gainGold, m_saveData);
                break;
        }
    }
}
