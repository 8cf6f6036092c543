/*
 * Shows the draw popup after a battle. OpenResult caches the old and new battle points, fills the
 * win, loss, point and gold rows and the grade for the old points, then activates the panel.
 * Activation runs the open tween, after which the rows appear one by one with a tick sound. The
 * grade bar then animates from the old points to the new over about one second, promoting the
 * grade display when a higher grade is reached. The confirm button appears at the end and gates
 * closing, and disabling the panel destroys it.
 */
using PriveRen;
using PriveRen.Network;
using System;
using System.Collections;
using UnityEngine;

//============================================================
/// <summary>
/// 배틀 결과 무승부 화면.
/// </summary>
//============================================================
public class UIResultBattleDraw : UIPopupPanel
{
    #region auto

    /// <summary>
    /// Grade widgets that first show the grade for the old points and are then updated by
    /// UpdateGrade; gradeUp marks a promotion.
    /// </summary>
    [Serializable]
    public class UserGrade
    {
        public UISprite grade;      //! 유저 등급.
        public UISprite gradeLevel; //! 유저 등급 티어(단계)
        public UILabel  gradeName;  //! 유저 등급 이름.

        public UIProgressBar gradeProgress; //! 등급 레벨
        public UILabel gradeRate;           //! 등급 레벨

        public GameObject gradeUp;  //! 등급 상승 결과
    }

    /// <summary>
    /// Separate promotion display, filled and shown only when UpdateGrade detects a higher grade.
    /// </summary>
    [Serializable]
    public class GradeEffect
    {
        public GameObject gameObject;
        public UISprite grade;      //! 유저 등급.
        public UISprite gradeLevel; //! 유저 등급 티어(단계)
        public UILabel  gradeName;  //! 유저 등급 이름.
    }

    /// <summary>
    /// Wraps one row's object and label with write-only setters, so rows can be hidden in Awake and
    /// revealed by ShowEffect.
    /// </summary>
    [Serializable]
    public class Record
    {
        public GameObject gameObject;   //! 게임 오브젝트.
        public UILabel label;           //! 라벨.
        public bool enabled
        {
            set { gameObject.SetActive(value); }
        }
        public string text
        {
            set { label.text = value; }
        }
    }
    /// <summary>
    /// Gold row with a table that is repositioned after its labels change, plus the label for
    /// remaining rewards.
    /// </summary>
    [Serializable]
    public class RewardGold : Record
    {
        public UITable table;           //! 얻은 골드 테이블.
        public UILabel labelRemain;     //! 남은 횟수.
    }

    #endregion

    public Record   recordWins;         //! 기록: 승.
    public Record   recordLosse;        //! 기록: 패.
    public Record   recordPoint;        //! 기록: 포인트.
    public RewardGold rewardGold;       //! 얻은 골드.
    public UserGrade userGrade;         //! 유저 등급.
    public GradeEffect gradeEffect;     //! 등급 효과.

    public GameObject buttonObject;     //! 확인 버튼.

    public AudioClip  openSound;        //! 열릴 때 사운드.
    public AudioClip  tickSound;        //! 증가시 Tick 사운드.

    #region method

    /// <summary>
    /// Set by OpenResult before activation; UpdateGrade interpolates from the first value to the
    /// second.
    /// </summary>
    private int m_prePoint;             //! 이전 포인트.
    private int m_newPoint;             //! 갱신 포인트.

    //============================================================
    void Awake()
    //============================================================
    {
        // Every row and the confirm button start hidden, and the coroutines started after the open
        // tween reveal them.
        recordWins.enabled = false;
        recordLosse.enabled = false;
        recordPoint.enabled = false;
        rewardGold.enabled = false;
        buttonObject.SetActive(false);
    }

    //============================================================
    void OnEnable()
    //============================================================
    {
        // The back button is routed to OnButtonClose while the panel is active, and OnDisable
        // removes it.
        UISceneManager.onBackButton += OnButtonClose;

        OpenTween(() =>
        {
            NGUITools.PlaySound(openSound);

            // Staggered reveal times: wins at 0.1 s, losses at 0.25 s, points at 0.4 s and gold at
            // 0.6 s. The grade animation starts together with the gold row.
            float waitTime = 0.1f;
            StartCoroutine(ShowEffect(recordWins, waitTime));

            waitTime += 0.15f;
            StartCoroutine(ShowEffect(recordLosse, waitTime));

            waitTime += 0.15f;
            StartCoroutine(ShowEffect(recordPoint, waitTime));

            waitTime += 0.2f;
            StartCoroutine(ShowEffect(rewardGold, waitTime));

            StartCoroutine(UpdateGrade(waitTime));
        });
    }

    //============================================================
    void OnDisable()
    //============================================================
    {
        // Removes the static back-button handler before destroying the object, so each popup
        // instance is used once and the event holds no destroyed panel.
        UISceneManager.onBackButton -= OnButtonClose;
        Destroy(gameObject);
    }

    //============================================================
    public void OpenResult(int prePoint, int gainGold, NetSaveMatch data)
    //============================================================
    {
        m_prePoint = prePoint;
        // These fields are set before the SetActive call below, which triggers OnEnable and the
        // coroutines that read them.
        m_newPoint = data.bp;

        recordWins.text = data.record.win.ToString("N0");
        recordLosse.text = data.record.lose.ToString("N0");
        // Shows the new total and the change in NGUI colour markup, e.g. 1,000 before and 1,010
        // after gives "1,010 (10)", with no plus sign.
        recordPoint.text = string.Format("[D1FF00]{0:N0} [A3FF27]({1})[-]", data.bp, m_newPoint - prePoint);

        rewardGold.text = gainGold.ToString("N0");
        // Shows the maximum minus remaining over the maximum, e.g. a maximum of 5 with 3 remaining
        // gives (2/5).
        rewardGold.labelRemain.text = string.Format("({0}/{1})", GameApp.commonTable.ArenaRewardMaxCount - data.remaingold, GameApp.commonTable.ArenaRewardMaxCount);
        rewardGold.table.repositionNow = true;
        
        BattleGrade prevGrade = new BattleGrade(prePoint);
        userGrade.grade.spriteName = prevGrade.ToGradeSprite();
        userGrade.gradeLevel.spriteName = prevGrade.ToLevelSprite();
        userGrade.gradeName.text = prevGrade.ToString();

        userGrade.gradeProgress.value = GameApp.gradeTable.NextGradeRate(prePoint);
        userGrade.gradeRate.text = userGrade.gradeProgress.value.ToString("P1");
        userGrade.gradeUp.SetActive(false);

        gameObject.SetActive(true);
    }

    //============================================================
    public void OnButtonClose()
    //============================================================
    {
        // Closing is ignored until the confirm button appears, which happens when the grade
        // animation ends or is skipped.
        if (buttonObject.activeSelf == true)
        {
            CloseTween();
        }
    }

    //============================================================
    IEnumerator ShowEffect(Record target, float waitTime)
    //============================================================
    {
        // After the delay, plays the tick and reveals the row; a non-positive delay reveals it at
        // once.
        if (waitTime > 0)
        {
            yield return new WaitForSeconds(waitTime);
        }

        NGUITools.PlaySound(tickSound);
        target.enabled = true;
    }

    //============================================================
    IEnumerator UpdateGrade(float waitTime)
    //============================================================
    {
        if (waitTime > 0)
        {
            yield return new WaitForSeconds(waitTime);
        }

        // Logged-out players skip the grade animation and get the button immediately.
        if (!Me.IsLoggedIn)
        {
            buttonObject.SetActive(true);
            yield break;
        }

        float t = 0;
        int cur = m_prePoint;
        BattleGrade preGrade = new BattleGrade(m_prePoint);

        // t grows by frame time, so this runs for about one second. For example, from 1,000 to
        // 1,030 at t = 0.5, cur is 1,015. The last step sets m_newPoint exactly, because the int
        // cast truncates intermediate values.
        while (t < 1)
        {
            t += Time.deltaTime;
            if (t >= 1) cur = m_newPoint;
            else cur = (int)Mathf.Lerp((float)m_prePoint, (float)m_newPoint, t);

            BattleGrade newGrade = new BattleGrade(cur);
            userGrade.gradeProgress.value = GameApp.gradeTable.NextGradeRate(cur);
            userGrade.gradeRate.text = userGrade.gradeProgress.value.ToString("P1");

            // Only a higher grade triggers this branch. It zeroes the bar until the next frame
            // recomputes it, shows gradeUp and the effect, and advances preGrade so that only a
            // further rise triggers it again.
            if (preGrade < newGrade)
            {
                userGrade.grade.spriteName = newGrade.ToGradeSprite();
                userGrade.gradeLevel.spriteName = newGrade.ToLevelSprite();
                userGrade.gradeName.text = newGrade.ToString();

                userGrade.gradeProgress.value = 0;
                userGrade.gradeRate.text = 0.ToString("P1");
                userGrade.gradeUp.SetActive(true);

                gradeEffect.grade.spriteName = newGrade.ToGradeSprite();
                gradeEffect.gradeLevel.spriteName = newGrade.ToLevelSprite();
                gradeEffect.gradeName.text = newGrade.ToString();
                gradeEffect.gameObject.SetActive(true);

                preGrade = newGrade;
            }
            yield return null;
        }

        buttonObject.SetActive(true);
    }

    #endregion
}
