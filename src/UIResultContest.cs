/*
 * Shows the result of one contest stage and lets the player go on to the next stage while the
 * festival is still running. Open fills the music, player and rank views and queues the score; the
 * next Update sends it to the server, and every reply, success or not, starts the count-up effects
 * through OnNetResult. When the score count finishes the rank tween plays, and its end sets
 * m_rankComplete, which unlocks Next and Exit and shows the first queued popup. Next either opens
 * a survival or concours stage picker or goes straight to PlayNext, which starts the stage with
 * the server and loads the play scene.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using PriveRen;
using PriveRen.Network;
using PriveRen.Tween;

public class UIResultContest : MonoBehaviour
{
    [Serializable]
    public class MusicInfo
    {
        public UITexture album;
        public UILabel title;
        public UILabel difficulty;
        public UIToggle toggleBookmark;
    }

    [Serializable]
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

    [Serializable]
    public class ScoreInfo
    {
        public UIFloatEffect  accuracy;
        public UIIntEffect    great;
        public UIIntEffect    cool;
        public UIIntEffect    good;
        public UIIntEffect    bad;
        public UIIntEffect    miss;
        public UIIntEffect    maxCombo;
        public UIIntEffect    score;
    }

    [Serializable]
    public class ResultRank
    {
        public GameObject gameObject;
        public UISprite   rank;
        public UITween    tween;
    }

    public MusicInfo musicInfo;
    public UserInfo userInfo;
    public ScoreInfo scoreInfo;
    public ResultRank resultRank;
    public GameObject allComboObject;
    public GameObject perfectObject;
    public UIGrid buttonGrid;
    public GameObject nextButton;
    public UILabel playDate;
    public GameObject concoursPrefab;
    public GameObject survivalPrefab;
    public UIMessageBox msgboxSaveError;

    /// <summary>
    /// Music id whose bookmark state is written back on disable; Open sets it only when the current
    /// music and note are both present.
    /// </summary>
    private int m_musicid;
    /// <summary>
    /// Score waiting to be sent; Update sends it once and then clears it.
    /// </summary>
    private PlayScore m_playScore;
    /// <summary>
    /// Stays false until the rank tween ends, and the Next and Exit handlers ignore presses until
    /// then.
    /// </summary>
    private bool m_rankComplete;
    /// <summary>
    /// Popups waiting to be shown. Only the head of the list is activated, and the next one is
    /// shown when the head closes.
    /// </summary>
    private List<GameObject> m_popupList = new List<GameObject>();
    /// <summary>
    /// Stage picker popups are created from their prefabs on first use and reused after that.
    /// </summary>
    private UISurvivalPlay m_survival;
    private UIConcoursPlay m_concours;
    private AudioSource m_audio;

    /// <summary>
    /// True while the festival is in its playing state and server time has not passed the current
    /// contest's ending; the ending moment itself still counts as playable.
    /// </summary>
    private bool CanFestivalPlay
    {
        get { return FestivalManager.status == FestivalManager.Status.Playing && ServerTime.Now <= FestivalManager.curContest.ending; }
    }

    void Awake()
    {
        m_audio = GetComponent<AudioSource>();
        resultRank.gameObject.SetActive(false);
    }

    void OnDisable()
    {
        // Writes the bookmark only when the toggle differs from the stored state, so an unchanged
        // toggle causes no write.
        if (Me.IsLikeMusic(m_musicid) != musicInfo.toggleBookmark.value)
            Me.SetLikeMusic(m_musicid, musicInfo.toggleBookmark.value);
    }

    /// <summary>
    /// The send happens here on the first frame after Open in which this component runs. Clearing
    /// the field limits it to one request per Open.
    /// </summary>
    void Update()
    {
        if (m_playScore != null)
        {
            RequestContestComplete(m_playScore);
            m_playScore = null;
        }
    }

    public void Open(PlayScore score)
    {
        gameObject.SetActive(true);

        m_playScore = score;

        // If the current music or note is missing, the music labels and m_musicid keep their
        // previous values.
        if (PlayInfo.curMusic.music != null && PlayInfo.curMusic.note != null)
        {
            m_musicid = PlayInfo.curMusic.musicid;
            musicInfo.album.mainTexture = PlayInfo.curMusic.music.texture;
            musicInfo.title.text = PlayInfo.curMusic.music.titleOnly;
            musicInfo.difficulty.text = string.Format("{0} Lv.{1}", PlayInfo.curMusic.note.ToString(), PlayInfo.curMusic.note.level);
            musicInfo.toggleBookmark.value = PlayInfo.curMusic.music.isLike;
        }

        // 얼굴 설정
        BattleGrade grade = new BattleGrade(Me.battlePoint);

        userInfo.photo.SetImage(Me.image, Me.name);
        userInfo.name.text = Me.name;
        userInfo.userLevel.text = Me.level.ToString();
        userInfo.nation.spriteName = Me.nation;
        userInfo.nation.MakePixelPerfect();
        userInfo.gradeName.text = grade.ToString();
        userInfo.grade.spriteName = grade.ToGradeSprite();
        userInfo.gradeLevel.spriteName = grade.ToLevelSprite();

        // Each effect's start value is reset to zero before OnNetResult gives it the final value.
        scoreInfo.accuracy.initValue = 0;
        scoreInfo.great.initValue = 0;
        scoreInfo.cool.initValue = 0;
        scoreInfo.good.initValue = 0;
        scoreInfo.bad.initValue = 0;
        scoreInfo.miss.initValue = 0;
        scoreInfo.maxCombo.initValue = 0;
        scoreInfo.score.initValue = 0;

        // The rank sprite is set now, but Awake hid its object, and it stays hidden until
        // OnScoreComplete runs after the score count ends.
        resultRank.rank.spriteName = score.Rank.ToSprite();
        allComboObject.SetActive(false);
        perfectObject.SetActive(false);

        // The date comes from the device clock in its local short format, not from ServerTime.
        playDate.text = System.DateTime.Now.ToShortDateString();

        // Next is shown only while the festival is playable and the contest lists at least one
        // more stage. Otherwise it is hidden and an error is logged.
        if (PlayInfo.contest != null && CanFestivalPlay)
        {
            nextButton.SetActive((PlayInfo.contest.nextStage.Count > 0));
        }
        else
        {
            Debug.LogError("Invalid contestInfo");
            nextButton.SetActive(false);
        }

        // The grid is laid out again after Next's visibility changes, so the remaining buttons are
        // arranged for the current set.
        buttonGrid.Reposition();
    }

    void OnNetResult(PlayScore score)
    {
        // These calls set the final values. The score effect's completion callback drives the rest
        // of the reveal.
        scoreInfo.accuracy.value = score.accuracy;
        scoreInfo.great.value = score.nGreat;
        scoreInfo.cool.value = score.nCool;
        scoreInfo.good.value = score.nGood;
        scoreInfo.bad.value = score.nBad;
        scoreInfo.miss.value = score.nMiss;
        scoreInfo.maxCombo.value = score.nMaxCombo;
        scoreInfo.score.SetValue(score.nScore, null, OnScoreComplete);

        // The sound plays while the numbers count and is stopped in OnScoreComplete.
        if (m_audio != null)
            m_audio.Play();

        // Neither mark shows on a failed play, and perfect takes precedence. A successful rank P
        // run shows only the perfect mark, and a successful non-P run with zero misses shows the
        // all-combo mark.
        if (score.success)
        {
            if (score.Rank == MusicRank.RANK_P)
            {
                perfectObject.SetActive(true);
            }
            else if (score.nMiss == 0)
            {
                allComboObject.SetActive(true);
            }
        }
    }

    void RequestContestComplete(PlayScore score)
    {
        NetSaveContest.Param param = new NetSaveContest.Param();
        param.playkey = PlayInfo.playkey;
        // finish is always 1 on this screen, and the score sent is the play's final score.
        param.result.finish = 1;
        param.result.score = score.nScore;

        GameNet.Request<NetSaveContest>("saveContest", param, (error, data) =>
        {
            // The entry flag is cleared on every reply, whatever the error code.
            PlayInfo.bEnterGame = false;

            // Every outcome still shows the local result. Error 1 also opens the save-error box,
            // and any other nonzero code is only logged.
            switch (error)
            {
                case 0:
                    OnNetResult(score);
                    break;

                case 1:
                    msgboxSaveError.OpenBox();
                    OnNetResult(score);
                    break;

                default:
                    Debug.LogError("setplay error : " + error);
                    OnNetResult(score);
                    break;
            }
        }, true);
    }

    public void OnButtonNext()
    {
        // Presses are ignored until the rank tween has finished.
        if (!m_rankComplete)
            return;

        //다음 스테이지가 없거나 페스티벌 기간이 아닐때
        if (PlayInfo.contest == null || PlayInfo.contest.nextStage.Count == 0 || !CanFestivalPlay)
        {
            // With no contest, no remaining stage or the festival over, the press hides the button
            // instead of doing anything else.
            nextButton.SetActive(false);
            buttonGrid.Reposition();
            return;
        }

        // Survival and concours go through a picker popup that calls back into PlayNext. Any other
        // contest type starts the first remaining stage directly with the current play user's
        // stones.
        if (PlayInfo.contest.type == ContestType.Survival)
        {
            RequestSurvival();
        }
        else if (PlayInfo.contest.type == ContestType.Concours)
        {
            RequestConcours();
        }
        else if (PlayInfo.contest.nextStage.Count > 0)
        {
            int stageid = PlayInfo.contest.nextStage[0];

            PlayNext(stageid, PlayInfo.playUser.stones);
        }
    }

    void RequestConcours()
    {
        // CanFestivalPlay reads the server time on each call, so this check reflects the moment of
        // the press and not the moment the result appeared.
        if (CanFestivalPlay)
        {
            // The popup is created as a child of this object on first use. onPlay is set before
            // each Open so the chosen stage comes back to PlayNext.
            if (m_concours == null)
            {
                GameObject obj = NGUITools.AddChild(gameObject, concoursPrefab);
                m_concours = obj.GetComponent<UIConcoursPlay>();
            }

            if (m_concours != null)
            {
                int stageid = PlayInfo.contest.nextStage[0];
                m_concours.onPlay = PlayNext;
                m_concours.Open(stageid);
            }
        }
        else
        {
            nextButton.SetActive(false);
            buttonGrid.Reposition();
            return;
        }
    }

    void RequestSurvival()
    {
        // Survival refreshes the stage data from the server before opening its picker, and the
        // festival check runs only after that refresh.
        GameNet.Request<NetGetContestUpdate>("getContestUpdate", null, (error, data) =>
        {
            if (error == 0)
            {
                FestivalManager.stage.Update(data.stages);
                if (CanFestivalPlay)
                {
                    if (m_survival == null)
                    {
                        GameObject obj = NGUITools.AddChild(gameObject, survivalPrefab);
                        m_survival = obj.GetComponent<UISurvivalPlay>();
                    }

                    if (m_survival != null)
                    {
                        int stageid = PlayInfo.contest.nextStage[0];
                        m_survival.onPlay = PlayNext;
                        m_survival.Open(stageid);
                    }
                }
                else
                {
                    nextButton.SetActive(false);
                    buttonGrid.Reposition();
                    return;
                }

            }
            else
            {
                // A failed refresh hides the Next button instead of retrying.
                Debug.LogError("NetGetContest error : " + error);
                nextButton.SetActive(false);
                buttonGrid.Reposition();
                return;
            }
        }, true);
    }

    /// <summary>
    /// Plays stageid with stoneList. It checks the festival period again, resolves the stage, music
    /// and note locally, and only then asks the server to start the stage. Any failed lookup
    /// returns without a request.
    /// </summary>
    void PlayNext(int stageid, List<Stone> stoneList)
    {
        //페스티발 기간이 끝나면 중단.
        if (!CanFestivalPlay)
        {
            nextButton.SetActive(false);
            buttonGrid.Reposition();
            return;
        }

        // 컨테스트 정보 설정
        PriveRen.Festival.Stage stageData = FestivalManager.stage.Find(stageid);

        // A stage with id 0 counts as not found.
        if (stageData.id == 0)
        {
            Debug.LogError("Invalid stage id");
            return;
        }

        Music musicData = Music.Find(stageData.musicid);
        if (musicData == null) return;

        Note noteData = musicData.GetNote(stageData.noteid);
        if (noteData == null) return;

        // 입력 방지
        UIInputWait.Add("StartGame");

        // Input was just blocked under the StartGame key. Only a failed reply releases it; on
        // success the key stays set while PlayScene loads.
        NetPlayContest.Param param = new NetPlayContest.Param();
        param.stage = stageid;
        GameNet.Request<NetPlayContest>("playContest", param, (error, data) =>
        {
            if (error == 0)
            {
                // The played stage is removed from the remaining list, and InitContest receives a
                // new list of what is left. With remaining stages 12 and 15 and stageid 12, the
                // new contest holds only 15.
                PlayInfo.contest.nextStage.Remove(stageid);
                List<int> nextStage = new List<int>(PlayInfo.contest.nextStage);
                PlayInfo.InitContest(data.playkey, PlayInfo.contest.type, stageData, nextStage, musicData, noteData, stoneList);
                UISceneManager.LoadLevel("PlayScene");
            }
            else
            {
                UIInputWait.Remove("StartGame");
            }
        }, true);
    }

    /// <summary>
    /// Exit is also locked until the rank tween ends, and it defers to the play scene manager only
    /// when one exists.
    /// </summary>
    public void OnButtonExit()
    {
        if (!m_rankComplete)
            return;

        if (UIPlaySceneManager.instance != null)
            UIPlaySceneManager.instance.OnButtonExit();
    }

    #region 내부 처리 
    /// <summary>
    /// Runs when the score count finishes. It stops the count sound and starts the rank tween,
    /// whose end calls OnRankComplete.
    /// </summary>
    void OnScoreComplete()
    {
        if (m_audio != null)
            m_audio.Stop();

        resultRank.gameObject.SetActive(true);
        resultRank.tween.Play(OnRankComplete);
    }

    void OnRankComplete()
    {
        // Unlocks the buttons, then shows the head of the popup queue if anything was queued while
        // the effects ran.
        m_rankComplete = true;

        if (m_popupList.Count > 0)
            m_popupList[0].SetActive(true);
    }
    #endregion
    #region 팝업 처리

    /// <summary>
    /// Queues a popup. It is shown right away only when the effects are done and the queue was
    /// empty; otherwise it waits for OnRankComplete or for the popups ahead of it to close.
    /// </summary>
    void OpenPopup(GameObject popupObject)
    {
        m_popupList.Add(popupObject);

        if (m_rankComplete && m_popupList.Count == 1)
        {
            popupObject.SetActive(true);
        }
    }

    /// <summary>
    /// Removing the closed popup makes the next entry the head, which is then shown. The signature
    /// matches the Action&lt;GameObject&gt; close callback that UIResultMedalReward passes its own
    /// object to.
    /// </summary>
    void OnClosePopup(GameObject popupObject)
    {
        m_popupList.Remove(popupObject);

        if (m_popupList.Count > 0)
        {
            m_popupList[0].SetActive(true);
        }
    }

    #endregion
}
