/*
 * Shows a mission result: the songs played, the player, the score counts, and which mission
 * conditions were met. Open fills the views, judges the conditions through Objective.SetData (a
 * death always fails the mission) and sends the outcome to the server. The reply, or its absence,
 * starts the count-up effects and applies any returned rewards to the player. When the score count
 * ends, OnScoreComplete shows the death or objective panel and the complete or failed mark, and on
 * the first clear it opens the reward popup. Retry and Exit stay locked until m_effectComplete is
 * set during that sequence.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using PriveRen;
using PriveRen.Network;
using PriveRen.Tween;

public class UIResultMission : MonoBehaviour
{
    [Serializable]
    public class MusicInfo
    {
        public GameObject gameObject;
        public UITexture texture;
        public UILabel level;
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
    public class ResultInfo
    {
        public UIFloatEffect accuracy;
        public UIIntEffect great;
        public UIIntEffect cool;
        public UIIntEffect good;
        public UIIntEffect bad;
        public UIIntEffect miss;
        public UIIntEffect maxCombo;
        public UIIntEffect score;
    }

    [Serializable]
    public class Condition
    {
        /// <summary>
        /// One objective row. passed and failed are its two marks, and the row may show neither.
        /// </summary>
        public GameObject gameObject;
        public GameObject passed;
        public GameObject failed;
    }

    [Serializable]
    public class Objective
    {
        public GameObject gameObject;
        public UIGrid grid;
        public Condition scoreObject;
        public Condition maxComboObject;
        public Condition allComboObject;
        public Condition missObject;
        public Condition speedObject;
        public Condition healthObject;
        public Condition justGreatObject;
        public Condition npcObject;

        public UILabel score;
        public UILabel maxCombo;
        public UILabel missCount;
        public UILabel speed;
        public UILabel health;
        public UISprite[] npcSkill;

        /// <summary>
        /// Shows a row for each condition of the current mission and returns whether the mission is
        /// complete. It starts from the play's success flag, and any condition that misses its
        /// target turns it false. A met condition shows the passed mark only on a successful play;
        /// on a failed play it shows neither mark. Speed, JustGreat and Npc are not measured here,
        /// so their marks follow the success flag alone.
        /// </summary>
        public bool SetData(PlayScore playScore)
        {
            bool bMissionComplete = playScore.success;

            // All rows are hidden first so that only the current mission's conditions appear.
            scoreObject.gameObject.SetActive(false);
            maxComboObject.gameObject.SetActive(false);
            allComboObject.gameObject.SetActive(false);
            missObject.gameObject.SetActive(false);
            speedObject.gameObject.SetActive(false);
            healthObject.gameObject.SetActive(false);
            justGreatObject.gameObject.SetActive(false);
            npcObject.gameObject.SetActive(false);

            for (var conditions = PlayInfo.mission.Conditions; conditions.MoveNext(); )
            {
                KeyValuePair<Mission.Condition, int> data = conditions.Current;
                switch (data.Key)
                {
                    case Mission.Condition.Score:
                        // A score below the target fails: with a target of 500000, a score of
                        // 499999 fails and 500000 passes. N0 adds group separators in the current
                        // culture, and [i] is NGUI italic markup.
                        if (playScore.nScore < data.Value)
                        {
                            scoreObject.passed.SetActive(false);
                            scoreObject.failed.SetActive(true);
                            bMissionComplete = false;
                        }
                        else
                        {
                            if (playScore.success)
                            {
                                scoreObject.passed.SetActive(true);
                                scoreObject.failed.SetActive(false);
                            }
                            else
                            {
                                scoreObject.passed.SetActive(false);
                                scoreObject.failed.SetActive(false);
                            }
                        }

                        score.text = string.Format("[i]{0:N0}", data.Value);
                        scoreObject.gameObject.SetActive(true);
                        // Each row's table is laid out after its contents change, and the grid of
                        // rows is laid out once after the loop.
                        scoreObject.gameObject.GetComponent<UITable>().Reposition();
                        break;
                    case Mission.Condition.MaxCombo:
                        // Max combo follows the same rule: strictly below the target fails.
                        if (playScore.nMaxCombo < data.Value)
                        {
                            maxComboObject.passed.SetActive(false);
                            maxComboObject.failed.SetActive(true);
                            bMissionComplete = false;
                        }
                        else
                        {
                            if (playScore.success)
                            {
                                maxComboObject.passed.SetActive(true);
                                maxComboObject.failed.SetActive(false);
                            }
                            else
                            {
                                maxComboObject.passed.SetActive(false);
                                maxComboObject.failed.SetActive(false);
                            }
                        }

                        maxCombo.text = string.Format("[i]{0:N0}", data.Value);
                        maxComboObject.gameObject.SetActive(true);
                        maxComboObject.gameObject.GetComponent<UITable>().Reposition();
                        break;
                    case Mission.Condition.AllCombo:
                        // Any miss at all fails all combo. This row has no number to show.
                        if (playScore.nMiss > 0)
                        {
                            allComboObject.passed.SetActive(false);
                            allComboObject.failed.SetActive(true);
                            bMissionComplete = false;
                        }
                        else
                        {
                            if (playScore.success)
                            {
                                allComboObject.passed.SetActive(true);
                                allComboObject.failed.SetActive(false);
                            }
                            else
                            {
                                allComboObject.passed.SetActive(false);
                                allComboObject.failed.SetActive(false);
                            }
                        }

                        allComboObject.gameObject.SetActive(true);
                        allComboObject.gameObject.GetComponent<UITable>().Reposition();
                        break;
                    case Mission.Condition.MissCount:
                        // The miss limit is inclusive: with a limit of 3, three misses pass and
                        // four fail.
                        if (playScore.nMiss > data.Value)
                        {
                            missObject.passed.SetActive(false);
                            missObject.failed.SetActive(true);
                            bMissionComplete = false;
                        }
                        else
                        {
                            if (playScore.success)
                            {
                                missObject.passed.SetActive(true);
                                missObject.failed.SetActive(false);
                            }
                            else
                            {
                                missObject.passed.SetActive(false);
                                missObject.failed.SetActive(false);
                            }
                        }

                        missCount.text = string.Format("[i]{0}", data.Value);
                        missObject.gameObject.SetActive(true);
                        missObject.gameObject.GetComponent<UITable>().Reposition();
                        break;
                    case Mission.Condition.Speed:
                        // Speed is not compared with the play, so a successful play marks it
                        // passed.
                        if (playScore.success)
                        {
                            speedObject.passed.SetActive(true);
                            speedObject.failed.SetActive(false);
                        }
                        else
                        {
                            speedObject.passed.SetActive(false);
                            speedObject.failed.SetActive(false);
                        }

                        // The condition value is cast to SpeedMode and shown through its ToText
                        // with an x prefix.
                        speed.text = string.Format("[i]x{0}", ((SpeedMode)data.Value).ToText());
                        speedObject.gameObject.SetActive(true);
                        speedObject.gameObject.GetComponent<UITable>().Reposition();
                        break;
                    case Mission.Condition.Health:
                        // The target is a percentage of maximum HP, truncated toward zero. With
                        // maxHP 1000 and a value of 30, nHP is 300, so a lowest HP of 299 fails
                        // and 300 passes. With maxHP 999, 299.7 becomes 299.
                        int nHP = (int)(playScore.maxHP * (data.Value * 0.01f));

                        if (playScore.nMinHP < nHP)
                        {
                            healthObject.passed.SetActive(false);
                            healthObject.failed.SetActive(true);
                            bMissionComplete = false;
                        }
                        else
                        {
                            if (playScore.success)
                            {
                                healthObject.passed.SetActive(true);
                                healthObject.failed.SetActive(false);
                            }
                            else
                            {
                                healthObject.passed.SetActive(false);
                                healthObject.failed.SetActive(false);
                            }
                        }

                        health.text = string.Format("[i]{0} %", data.Value);
                        healthObject.gameObject.SetActive(true);
                        healthObject.gameObject.GetComponent<UITable>().Reposition();
                        break;
                    case Mission.Condition.JustGreat:
                        if (playScore.success)
                        {
                            justGreatObject.passed.SetActive(true);
                            justGreatObject.failed.SetActive(false);
                        }
                        else
                        {
                            justGreatObject.passed.SetActive(false);
                            justGreatObject.failed.SetActive(false);
                        }

                        justGreatObject.gameObject.SetActive(true);
                        justGreatObject.gameObject.GetComponent<UITable>().Reposition();
                        break;
                    case Mission.Condition.Npc:
                        if (playScore.success)
                        {
                            npcObject.passed.SetActive(true);
                            npcObject.failed.SetActive(false);
                        }
                        else
                        {
                            npcObject.passed.SetActive(false);
                            npcObject.failed.SetActive(false);
                        }

                        // Skill slots are filled from the NPC stones in order, and slots past the
                        // stone count are hidden. Stones beyond the slot count are not shown.
                        List<Stone> npcStones = PlayInfo.mission.GetNpcStones();

                        for (int i = 0; i < npcSkill.Length; ++i)
                        {
                            if (i < npcStones.Count)
                            {
                                npcSkill[i].spriteName = npcStones[i].spriteName;
                                npcSkill[i].gameObject.SetActive(true);
                            }
                            else
                            {
                                npcSkill[i].gameObject.SetActive(false);
                            }
                        }

                        npcObject.gameObject.SetActive(true);
                        npcObject.gameObject.GetComponent<UITable>().Reposition();
                        break;
                }
            }

            grid.Reposition();
            return bMissionComplete;
        }
    }

    public MusicInfo[] musicInfo;
    public UIGrid musicGrid;
    public UserInfo userInfo;
    public ResultInfo resultInfo;
    public Objective objective;
    public GameObject completeObject;
    public GameObject failedObject;
    public GameObject diedObject;
    public UIResultMissionReward missionReward;
    public UILabel playDate;

    /// <summary>
    /// Result of the mission judgement. It also decides the finish flag sent to the server, so Open
    /// sets it before RequestComplete.
    /// </summary>
    private bool m_missionComplete;
    /// <summary>
    /// Copy of the play's death flag. After the count it chooses between the death panel and the
    /// objective rows.
    /// </summary>
    private bool m_died;
    /// <summary>
    /// Set when the reveal ends, or when the reward popup opens. Retry and Exit ignore presses
    /// until then.
    /// </summary>
    private bool m_effectComplete;
    private AudioSource m_audio;

    void Awake()
    {
        m_audio = GetComponent<AudioSource>();

        // Result marks and panels stay hidden until OnScoreComplete reveals the right ones.
        completeObject.SetActive(false);
        failedObject.SetActive(false);
        objective.gameObject.SetActive(false);
        diedObject.SetActive(false);
    }

    void OnDisable()
    {
        // Drops the song textures from the slots when the screen is disabled.
        for (int i = 0; i < musicInfo.Length; ++i)
        {
            musicInfo[i].texture.mainTexture = null;
        }
    }

    public void Open(PlayScore score)
    {
        gameObject.SetActive(true);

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
        resultInfo.accuracy.initValue = 0;
        resultInfo.great.initValue = 0;
        resultInfo.cool.initValue = 0;
        resultInfo.good.initValue = 0;
        resultInfo.bad.initValue = 0;
        resultInfo.miss.initValue = 0;
        resultInfo.maxCombo.initValue = 0;
        resultInfo.score.initValue = 0;

        List<Mission.MusicNote> musicNoteList = PlayInfo.mission.GetMusicNote();

        // Song slots beyond the mission's song list are hidden, and songs beyond the slot count
        // are not shown.
        for (int i = 0; i < musicInfo.Length; ++i)
        {
            if (i < musicNoteList.Count)
            {
                musicInfo[i].gameObject.SetActive(true);
                musicInfo[i].texture.mainTexture = musicNoteList[i].music.texture;
                musicInfo[i].level.text = string.Format("Lv.{0}", musicNoteList[i].note.level);
            }
            else
            {
                musicInfo[i].gameObject.SetActive(false);
            }
        }

        musicGrid.Reposition();

        // A death fails the mission without judging conditions, so the objective rows are not
        // updated. OnScoreComplete shows the death panel in their place.
        if (score.died)
        {
            m_missionComplete = false;
        }
        else
        {
            m_missionComplete = objective.SetData(score);
        }

        // The date comes from the device clock in its local short format.
        playDate.text = System.DateTime.Now.ToShortDateString();
        // m_died and m_missionComplete must be set before the request below. With no play key,
        // OnNetResult runs at once and starts the count that later reads them.
        m_died = score.died;

        // 스코어를 서버로 보냄
        RequestComplete(score);
    }

    /// <summary>
    /// Starts the count-up effects and applies any server rewards. data is null when nothing was
    /// saved or the request failed, and then only the display runs.
    /// </summary>
    void OnNetResult(PlayScore score, NetSaveMission data)
    {
        resultInfo.accuracy.value = score.accuracy;
        resultInfo.great.value = score.nGreat;
        resultInfo.cool.value = score.nCool;
        resultInfo.good.value = score.nGood;
        resultInfo.bad.value = score.nBad;
        resultInfo.miss.value = score.nMiss;
        resultInfo.maxCombo.value = score.nMaxCombo;
        resultInfo.score.SetValue(score.nScore, null, OnScoreComplete);

        if (m_audio != null)
            m_audio.Play();

        if (data != null)
        {
            // Gold and refine are applied only when zero or more, stones only when present, and a
            // music id only when positive. That music id is unlocked in mission mode.
            if (data.gold >= 0)
                Me.gold = data.gold;

            if (data.stone != null)
                Me.AddUserStone(data.stone);

            if (data.refine >= 0)
                Me.refine = data.refine;

            if (data.musicid > 0)
                Me.musicRecord.SetUnlock(data.musicid, (int)MusicMode.ANOTHER);
        }
    }

    void RequestComplete(PlayScore score)
    {
        // With no play key nothing is sent. The entry flag is cleared and the result shows locally
        // with no rewards.
        if (string.IsNullOrEmpty(PlayInfo.playkey))
        {
            PlayInfo.bEnterGame = false;
            OnNetResult(score, null);
            return;
        }

        NetSaveMission.Param param = new NetSaveMission.Param();
        param.playkey = PlayInfo.playkey;
        // Only the completion flag is sent, 1 for complete and 0 otherwise. The score is not part
        // of this request.
        param.result.finish = m_missionComplete ? 1 : 0;

        GameNet.Request<NetSaveMission>("saveMission", param, (error, data) =>
        {
            // Within this request, only a successful save clears bEnterGame and applies rewards.
            // On error the result is still shown, without rewards.
            if (error == 0)
            {
                PlayInfo.bEnterGame = false;
                OnNetResult(score, data);
            }
            else
            {
                Debug.LogError("setplay error : " + error);
                OnNetResult(score, null);
            }
        }, true);
    }

    #region 내부 처리 
    /// <summary>
    /// Runs when the score count ends. It stops the count sound, shows the death panel or the
    /// objective rows, then shows the complete or failed mark.
    /// </summary>
    void OnScoreComplete()
    {
        if (m_audio != null)
            m_audio.Stop();

        if (m_died)
        {
            diedObject.SetActive(true);
        }
        else
        {
            objective.gameObject.SetActive(true);
        }

        if (m_missionComplete)
        {
            completeObject.SetActive(true);

            // 결과 팝업 표시
            if (!PlayInfo.bMissionCleared)
            {
                // The reward popup opens only on the first clear, tracked by
                // PlayInfo.bMissionCleared. A repeat clear unlocks the buttons at once.
                PlayInfo.bMissionCleared = true;
                StartCoroutine(OpenMissionReward());
            }
            else
            {
                m_effectComplete = true;
            }
        }
        else
        {
            m_effectComplete = true;
            failedObject.SetActive(true);
        }
    }

    /// <summary>
    /// The 1.2 second wait lets the complete mark show before the reward popup. The buttons unlock
    /// as the popup opens.
    /// </summary>
    IEnumerator OpenMissionReward()
    {
        yield return new WaitForSeconds(1.2f);

        m_effectComplete = true;
        missionReward.Open(PlayInfo.mission);
    }
    #endregion

    /// <summary>
    /// Retry and Exit do nothing until the reveal has finished, and they act only when a play scene
    /// manager exists.
    /// </summary>
    public void OnButtonRetry()
    {
        if (!m_effectComplete)
            return;

        if (UIPlaySceneManager.instance != null)
            UIPlaySceneManager.instance.OnButtonRestart();
    }

    public void OnButtonExit()
    {
        if (!m_effectComplete)
            return;

        if (UIPlaySceneManager.instance != null)
            UIPlaySceneManager.instance.OnButtonExit();
    }
}
