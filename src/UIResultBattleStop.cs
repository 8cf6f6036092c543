/*
 * Fills the battle result screen for the local player and the matched opponent, decides the
 * outcome on the client from the die/leave flags and scores, and then reports it. Open copies the
 * music, profile, grade and stone data into the widgets, computes the result with
 * CheckResultStatus, and then takes one of two paths. Challenge plays send no saveMatch and only
 * record a festival mission. Normal battles send saveMatch and, after a win, also record a
 * BattleWin mission. Both paths end in OnNetBattleResult, which shows the win/lose/draw markers
 * and applies the returned gold and battle points. When there is save data and the result is not a
 * draw, it also schedules the reward popup, and in every case it tells battleResult it is done.
 * m_prePoint, m_gainGold, m_resultStatus and m_saveData carry values from Open and the network
 * callback into OpenReward.
 */
using UnityEngine;
using System;
using System.Collections;
using PriveRen.Network;

public class UIResultBattleStop : MonoBehaviour
{
    /// <summary>
    /// Widgets for the song just played; the toggle's value is compared with the stored like state
    /// in OnDisable.
    /// </summary>
    [Serializable]
    public class MusicInfo
    {
        public UITexture album;
        public UILabel title;
        public UILabel difficulty;
        public UIToggle toggleBookmark;
    }

    /// <summary>
    /// One instance per side; its win, lose and draw objects start hidden and are switched on only
    /// by OnNetBattleResult.
    /// </summary>
    [Serializable]
    public class UserInfo
    {
        public UIUserPhoto photo;
        public UILabel name;
        public UILabel userLevel;
        public UISprite nation;
        public UISprite grade;
        public UISprite gradeLevel;
        public UILabel gradeText;
        public UIProgressBar gradeProgress;
        public UILabel gradeRate;
        public UIStone[] stones;
        public GameObject winObject;
        public GameObject loseObject;
        public GameObject drawObject;
    }
    
    /// <summary>
    /// Ranking and point counters, shown only for non-challenge battles.
    /// </summary>
    [Serializable]
    public class UserStatus
    {
        public GameObject gameObject;
        public UIIntEffect userRanking;
        public UIIntEffect userPoint;
    }

    public UIResultBattle battleResult;
    public MusicInfo musicInfo;
    public UserInfo user1P;
    public UserInfo user2P;
    public UserStatus userStatus;
    public UILabel playDate;

    /// <summary>
    /// Set only when Open finds both a current music and note; OnDisable uses it to sync the
    /// bookmark.
    /// </summary>
    private int m_musicid;
    /// <summary>
    /// Battle point captured in Open before OnNetBattleResult overwrites Me.battlePoint, so reward
    /// popups can start from the old value.
    /// </summary>
    private int m_prePoint;
    /// <summary>
    /// Server gold minus the local gold; 0 when they match.
    /// </summary>
    private int m_gainGold;
    private int m_resultStatus;
    /// <summary>
    /// Set only after a successful saveMatch; OpenReward does nothing while it is null.
    /// </summary>
    private NetSaveMatch m_saveData;

    /// <summary>
    /// Hides every result marker so that only the ones OnNetBattleResult turns on are visible.
    /// </summary>
    void Awake()
    {
        user1P.winObject.SetActive(false);
        user1P.loseObject.SetActive(false);
        user1P.drawObject.SetActive(false);
        
        user2P.winObject.SetActive(false);
        user2P.loseObject.SetActive(false);
        user2P.drawObject.SetActive(false);
    }
    
    void OnDisable()
    {
        // Writes the bookmark only when the toggle differs from the stored state, so closing
        // without a change makes no SetLikeMusic call.
        if (PriveRen.Me.IsLikeMusic(m_musicid) != musicInfo.toggleBookmark.value)
        {
            PriveRen.Me.SetLikeMusic(m_musicid, musicInfo.toggleBookmark.value);
        }
    }
    
    public void Open()
    {
        gameObject.SetActive(true);

        // The music widgets are filled only when both music and note exist; otherwise they keep
        // whatever they showed before.
        if (PriveRen.PlayInfo.curMusic.music != null && PriveRen.PlayInfo.curMusic.note != null)
        {
            m_musicid = PriveRen.PlayInfo.curMusic.musicid;
            musicInfo.album.mainTexture = PriveRen.PlayInfo.curMusic.music.texture;
            musicInfo.title.text = PriveRen.PlayInfo.curMusic.music.titleOnly;
            musicInfo.difficulty.text = string.Format("{0} Lv.{1}", PriveRen.PlayInfo.curMusic.note.ToString(), PriveRen.PlayInfo.curMusic.note.level);
            musicInfo.toggleBookmark.value = PriveRen.PlayInfo.curMusic.music.isLike;
        }

        // Must be read before the server reply updates Me.battlePoint.
        m_prePoint = PriveRen.Me.battlePoint;
        PriveRen.BattleGrade battleGrade = new PriveRen.BattleGrade(PriveRen.Me.battlePoint);
        user1P.photo.SetImage(PriveRen.Me.image, PriveRen.Me.name);
        user1P.name.text = PriveRen.Me.name;
        user1P.userLevel.text = PriveRen.Me.level.ToString();
        user1P.nation.spriteName = PriveRen.Me.nation;
        user1P.nation.MakePixelPerfect();
        user1P.grade.spriteName = battleGrade.ToGradeSprite(); 
        user1P.gradeLevel.spriteName = battleGrade.ToLevelSprite();
        user1P.gradeText.text = battleGrade.ToString();
        // NextGradeRate gives the fraction toward the next grade; "P1" shows, for example, 0.4567
        // as about 45.7%.
        user1P.gradeProgress.value = PriveRen.GameApp.gradeTable.NextGradeRate(PriveRen.Me.battlePoint);
        user1P.gradeRate.text = user1P.gradeProgress.value.ToString("P1");
        
        // Slots past the player's stone count are cleared. For example, 5 slots and 3 stones fill
        // slots 0 to 2 and set slots 3 and 4 to null. Filled slots open stone info through
        // battleResult.
        for (int i = 0; i < user1P.stones.Length; i++)
        {
            if (i < PriveRen.PlayInfo.playUser.stones.Count)
            {
                user1P.stones[i].stone = PriveRen.PlayInfo.playUser.stones[i];
                user1P.stones[i].onStoneClick = battleResult.OpenStoneInfo;
            }
            else
            {
                user1P.stones[i].stone = null;
            }
        }
        
        PriveRen.BattleGrade matchGrade = new PriveRen.BattleGrade(PriveRen.PlayInfo.matchUser.battlePoint);
        user2P.photo.SetImage(PriveRen.PlayInfo.matchUser.image, PriveRen.PlayInfo.matchUser.name);
        user2P.name.text = PriveRen.PlayInfo.matchUser.name;
        // The opponent's level comes from singlePoint through levelTable, while the player uses
        // Me.level directly.
        user2P.userLevel.text = PriveRen.GameApp.levelTable.GetLevel(PriveRen.PlayInfo.matchUser.singlePoint).ToString();
        user2P.nation.spriteName = PriveRen.PlayInfo.matchUser.nation;
        user2P.nation.MakePixelPerfect();
        user2P.grade.spriteName = matchGrade.ToGradeSprite();
        user2P.gradeLevel.spriteName = matchGrade.ToLevelSprite();
        user2P.gradeText.text = matchGrade.ToString();
        user2P.gradeProgress.value = PriveRen.GameApp.gradeTable.NextGradeRate(PriveRen.PlayInfo.matchUser.battlePoint);
        user2P.gradeRate.text = user2P.gradeProgress.value.ToString("P1");
        
        for (int i = 0; i < user2P.stones.Length; i++)
        {
            if (i < PriveRen.PlayInfo.matchUser.stones.Count)
            {
                user2P.stones[i].stone = PriveRen.PlayInfo.matchUser.stones[i];
                user2P.stones[i].onStoneClick = battleResult.OpenStoneInfo;
            }
            else
            {
                user2P.stones[i].stone = null;
            }
        }
        
        // Shows the device's local date.
        playDate.text = DateTime.Now.ToShortDateString();
        // The result is decided here, before any request, and the same value is sent to the server
        // as winpoint.
        m_resultStatus = CheckResultStatus();

        // Challenge plays hide the ranking and point panel and skip saveMatch.
        if (PriveRen.PlayInfo.isChallenge)
        {
            userStatus.gameObject.SetActive(false);
            StartCoroutine(ChallengeComplete(m_resultStatus));
        }
        else
        {
            userStatus.gameObject.SetActive(true);
            // Counters start from 0 so the effect counts up once OnNetBattleResult assigns the
            // values.
            userStatus.userRanking.initValue = 0;
            userStatus.userPoint.initValue = 0;
            RequestBattleComplete(m_resultStatus);
        }
    }
    
    /// <summary>
    /// After a 0.2 s delay it records a Challenge mission if that mission is enabled. It then
    /// continues with null data whether or not the request failed, so OnNetBattleResult only shows
    /// the markers and calls OnResultComplete.
    /// </summary>
    private IEnumerator ChallengeComplete(int status)
    {
        yield return new WaitForSeconds(0.2f);
        
        if (PriveRen.FestivalManager.IsMissionEnabled(PriveRen.QuestType.Challenge))
        {
            NetAddFestivalQuest.Param param = new NetAddFestivalQuest.Param();
            param.mission = (int)PriveRen.QuestType.Challenge;
            GameNet.Request<NetAddFestivalQuest>("addFestivalQuest", param, (error, data) =>
            {
                if (error == 0)
                {
                    PriveRen.FestivalManager.SetMission(data.quest.day, data.quest.missions);
                }
                
                OnNetBattleResult(status, null);
            }, true);
        }
        else
        {
            OnNetBattleResult(status, null);
        }
    }
    
	/// <summary>
	/// Sends both players' finish flags as 1 or 0, their scores, and the locally computed status as
	/// winpoint. confirm carries whether the opponent was online.
	/// </summary>
	private void RequestBattleComplete(int status)
	{
        NetSaveMatch.Param param = new NetSaveMatch.Param();
        param.playkey = PriveRen.PlayInfo.playkey;
        param.result.finish = PriveRen.PlayInfo.playUser.battleResult.finish ? 1 : 0;
        param.result.winpoint = status;
        param.result.score = PriveRen.PlayInfo.playUser.battleResult.score;
        param.result.user.finish = PriveRen.PlayInfo.matchUser.battleResult.finish ? 1 : 0;
        param.result.user.score = PriveRen.PlayInfo.matchUser.battleResult.score;
        param.result.user.confirm = PriveRen.PlayInfo.matchUser.isBattleOnline;

        GameNet.Request<NetSaveMatch>("saveMatch", param, (error, data) =>
        {
            if (error == 0)
            {
                // bEnterGame is cleared only when the save succeeds.
                PriveRen.PlayInfo.bEnterGame = false;
                
                m_saveData = data;

                // Only a win records BattleWin. OnNetBattleResult waits for that second request
                // and still receives the saved data even if the request fails.
                if (status == (int)PriveRen.WinnerType.WinnerUser && PriveRen.FestivalManager.IsMissionEnabled(PriveRen.QuestType.BattleWin))
                {
                    NetAddFestivalQuest.Param param2 = new NetAddFestivalQuest.Param();
                    param2.mission = (int)PriveRen.QuestType.BattleWin;
                    GameNet.Request<NetAddFestivalQuest>("addFestivalQuest", param2, (error2, data2) =>
                    {
                        if (error2 == 0)
                        {
                            PriveRen.FestivalManager.SetMission(data2.quest.day, data2.quest.missions);
                        }
                        
                        OnNetBattleResult(status, data);
                    }, true);
                }
                else
                {
                    OnNetBattleResult(status, data);
                }
            }
            else
            {
                // A failed save passes null, so the markers appear but gold, points, rewards and
                // the record stay unchanged.
                OnNetBattleResult(status, null);
            }
        }, true);
    }
    
    /// <summary>
    /// A status outside the three known values shows no marker.
    /// </summary>
    private void OnNetBattleResult(int status, NetSaveMatch data)
    {
        if (status == (int)PriveRen.WinnerType.WinnerUser)
        {
            user1P.winObject.SetActive(true);
            user2P.loseObject.SetActive(true);
        }
        else if (status == (int)PriveRen.WinnerType.WinnerMatch)
        {
            user1P.loseObject.SetActive(true);
            user2P.winObject.SetActive(true);
        }
        else if (status == (int)PriveRen.WinnerType.Draw)
        {
            user1P.drawObject.SetActive(true);
            user2P.drawObject.SetActive(true);
        }
        
        if (data != null)
        {
            int ranking = data.GetRanking();
            // A ranking of 0 or below shows an empty rank instead of a number.
            if (ranking > 0)
            {
                userStatus.userRanking.value = ranking;
            }
            else
            {
                userStatus.userRanking.SetNone();
            }

            userStatus.userPoint.value = data.bp;

            // For example, local gold 1000 and server gold 1250 give m_gainGold 250 and set
            // Me.gold to 1250.
            if (data.reward.gold != PriveRen.Me.gold)
            {
                m_gainGold = data.reward.gold - PriveRen.Me.gold;
                PriveRen.Me.gold = data.reward.gold;
            }
            else
            {
                m_gainGold = 0;
            }

            // Both grades are built before battlePoint is overwritten. The sprites change only
            // when the grade differs, but the progress bar is always refreshed.
            if (data.bp != PriveRen.Me.battlePoint)
            {
                PriveRen.BattleGrade oldGrade = new PriveRen.BattleGrade(PriveRen.Me.battlePoint);
                PriveRen.BattleGrade newGrade = new PriveRen.BattleGrade(data.bp);
                PriveRen.Me.battlePoint = data.bp;

                if (oldGrade != newGrade)
                {
                    user1P.grade.spriteName = newGrade.ToGradeSprite();
                    user1P.gradeLevel.spriteName = newGrade.ToLevelSprite();
                    user1P.gradeText.text = newGrade.ToString();
                }

                user1P.gradeProgress.value = PriveRen.GameApp.gradeTable.NextGradeRate(data.bp);
                user1P.gradeRate.text = user1P.gradeProgress.value.ToString("P1");
            }
            
            // Draws open no reward popup from here.
            if (status != (int)PriveRen.WinnerType.Draw)
            {
                StartCoroutine(OpenReward());
            }
            
            // The ranking is stored as received, including values of 0 or below.
            PriveRen.Me.battleRecord.UpdateInfo(ranking, data.record.win, data.record.lose, data.record.draw, data.record.winning, data.remaingold);
        }

        // Runs on every path, including when data is null.
        battleResult.OnResultComplete();
    }
    
    /// <summary>
    /// After 0.5 s it picks the popup from m_resultStatus. The win and draw popups receive the gold
    /// gain; the lose popup does not.
    /// </summary>
    private IEnumerator OpenReward()
    {
        yield return new WaitForSeconds(0.5f);

        if (m_saveData != null)
        {
            switch (m_resultStatus)
            {
                case (int)PriveRen.WinnerType.WinnerUser:
                    battleResult.OpenWin(m_prePoint, m_gainGold, m_saveData);
                    break;
                case (int)PriveRen.WinnerType.WinnerMatch:
                    battleResult.OpenLose(m_prePoint, m_saveData);
                    break;
                case (int)PriveRen.WinnerType.Draw:
                    battleResult.OpenDraw(m_prePoint, m_gainGold, m_saveData);
                    break;
            }
        }
    }
    
    /// <summary>
    /// The checks run in order: both sides died or left gives Draw, only the opponent gives
    /// WinnerUser, only the player gives WinnerMatch, and otherwise finished scores are compared.
    /// For example, a player who died against an opponent who left is a Draw, and finished scores
    /// of 9000 and 8500 give WinnerUser.
    /// </summary>
    private int CheckResultStatus()
    {
        if ((PriveRen.PlayInfo.playUser.isBattleDie || PriveRen.PlayInfo.playUser.isBattleLeave)
            && (PriveRen.PlayInfo.matchUser.isBattleDie || PriveRen.PlayInfo.matchUser.isBattleLeave))
        {
            return (int)PriveRen.WinnerType.Draw;
        }
        else if (PriveRen.PlayInfo.matchUser.isBattleDie || PriveRen.PlayInfo.matchUser.isBattleLeave)
        {
            return (int)PriveRen.WinnerType.WinnerUser;
        }
        else if (PriveRen.PlayInfo.playUser.isBattleDie || PriveRen.PlayInfo.playUser.isBattleLeave)
        {
            return (int)PriveRen.WinnerType.WinnerMatch;
        }
        else if (PriveRen.PlayInfo.playUser.battleResult.finish && PriveRen.PlayInfo.matchUser.battleResult.finish)
        {
            if (PriveRen.PlayInfo.playUser.battleResult.score == PriveRen.PlayInfo.matchUser.battleResult.score)
            {
                return (int)PriveRen.WinnerType.Draw;
            }
            else if (PriveRen.PlayInfo.playUser.battleResult.score > PriveRen.PlayInfo.matchUser.battleResult.score)
            {
                return (int)PriveRen.WinnerType.WinnerUser;
            }
            else
            {
                return (int)PriveRen.WinnerType.WinnerMatch;
            }
        }

        // When one or both sides did not finish and neither died nor left, the result is a Draw.
        return (int)PriveRen.WinnerType.Draw;
    }
}
