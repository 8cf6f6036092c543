/*
 * Shows the loss popup after a battle. OpenResult caches the old and new battle points, fills the
 * win, loss and point rows and the grade for the old points, then activates the panel. After the
 * open tween the rows appear one by one with a tick sound. The grade bar then animates from the
 * old points to the new over about one second, switching to a lower grade display when one is
 * reached. The confirm button appears at the end and gates closing, and disabling the panel
 * destroys it.
 */
using PriveRen;
using PriveRen.Network;
using System;
using System.Collections;
using UnityEngine;

//============================================================
/// <summary>
/// 배틀 결과 패배 화면.
/// </summary>
//============================================================
public class UIResultBattleLose : UIPopupPanel
{
    #region auto

    [Serializable]
    public class UserGrade
    {
        public UISprite grade;      //! 유저 등급.
        public UISprite gradeLevel; //! 유저 등급 티어(단계)
        public UILabel gradeName;  //! 유저 등급 이름.

        public UIProgressBar gradeProgress; //! 등급 레벨
        public UILabel gradeRate;           //! 등급 레벨

        /// <summary>
        /// Demotion marker, hidden in OpenResult and shown by UpdateGrade when the grade drops.
        /// </summary>
        public GameObject gradeDown;  //! 등급 하락 결과
    }

    /// <summary>
    /// Write-only wrapper around one row's object and label, hidden in Awake and revealed by
    /// ShowEffect.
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

    #endregion

    public Record    recordWins;        //! 기록: 승.
    public Record    recordLosse;       //! 기록: 패.
    public Record    recordPoint;       //! 기록: 포인트.
    public UserGrade userGrade;        //! 유저 등급.

    public GameObject buttonObject;     //! 확인 버튼.

    public AudioClip openSound;         //! 열릴 때 사운드.
    public AudioClip tickSound;         //! 증가시 Tick 사운드.

	#region method

	/// <summary>
	/// Set by OpenResult before activation; UpdateGrade interpolates from the first value to the
	/// second.
	/// </summary>
	private int m_prePoint;				//! 이전 포인트.
    private int m_newPoint;             //! 갱신 포인트.

	//============================================================
	void Awake()
	//============================================================
	{
        recordWins.enabled = false;
		recordLosse.enabled = false;
		recordPoint.enabled = false;
		buttonObject.SetActive(false);
    }

	//============================================================
	void OnEnable()
	//============================================================
	{
        // The back button routes to OnButtonClose only while the panel is enabled, and OnDisable
        // removes it.
        UISceneManager.onBackButton += OnButtonClose;

        OpenTween(() =>
        {
            NGUITools.PlaySound(openSound);

            // Reveal times: wins at 0.1 s, losses at 0.25 s and points at 0.4 s, then the grade
            // animation at 0.55 s.
            float waitTime = 0.1f;
            StartCoroutine(ShowEffect(recordWins, waitTime));
            
            waitTime += 0.15f;
            StartCoroutine(ShowEffect(recordLosse, waitTime));
            
            waitTime += 0.15f;
            StartCoroutine(ShowEffect(recordPoint, waitTime));

            waitTime += 0.15f;
            StartCoroutine(UpdateGrade(waitTime));
        });
    }

	//============================================================
	void OnDisable()
	//============================================================
	{
        UISceneManager.onBackButton -= OnButtonClose;
        // Destroying on disable makes each popup single-use, and the static handler is removed
        // first.
        Destroy(gameObject);
    }

	//============================================================
	public void OpenResult(int prePoint, NetSaveMatch data)
	//============================================================
	{
        m_prePoint = prePoint;
        m_newPoint = data.bp;

        recordWins.text = data.record.win.ToString("N0");
        recordLosse.text = data.record.lose.ToString("N0");
        // The change is shown only when points fell, e.g. 1,000 to 985 gives "985 (-15)" in NGUI
        // colour markup. An equal or higher total shows just the number.
        if (m_newPoint - prePoint < 0)
        {
			recordPoint.text = string.Format("[FF9900]{0:N0} [FF631C]({1})[-]", data.bp, m_newPoint - prePoint);
        }
        else
        {
			recordPoint.text = string.Format("{0:N0}", data.bp);
        }

        BattleGrade prevGrade = new BattleGrade(prePoint);
        userGrade.grade.spriteName = prevGrade.ToGradeSprite();
        userGrade.gradeLevel.spriteName = prevGrade.ToLevelSprite();
        userGrade.gradeName.text = prevGrade.ToString();

        userGrade.gradeProgress.value = GameApp.gradeTable.NextGradeRate(prePoint);
        userGrade.gradeRate.text = userGrade.gradeProgress.value.ToString("P1");
        userGrade.gradeDown.SetActive(false);

        // Activation comes last so that OnEnable's coroutines see the fields set above.
        gameObject.SetActive(true);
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
	public void OnButtonClose()
	//============================================================
	{
		// The back button and confirm are ignored until the grade animation has finished.
		if (buttonObject.activeSelf == true)
		{
            CloseTween();
		}
    }

	//============================================================
	IEnumerator UpdateGrade(float waitTime)
	//============================================================
	{
        if (waitTime > 0)
        {
            yield return new WaitForSeconds(waitTime);
        }

        // Logged-out players skip the animation and get the button at once.
        if (!Me.IsLoggedIn)
        {
            buttonObject.SetActive(true);
            yield break;
        }

        float t = 0;
        int cur = m_prePoint;
        BattleGrade preGrade = new BattleGrade(m_prePoint);

        // Runs for about one second of frame time. For example, 1,000 to 970 at t = 0.5 gives 985.
        // The final step sets m_newPoint exactly, because the int cast truncates.
        while (t < 1)
        {
            t += Time.deltaTime;
            if (t >= 1) cur = m_newPoint;
            else cur = (int)Mathf.Lerp((float)m_prePoint, (float)m_newPoint, t);

            BattleGrade newGrade = new BattleGrade(cur);
            userGrade.gradeProgress.value = GameApp.gradeTable.NextGradeRate(cur);
            userGrade.gradeRate.text = userGrade.gradeProgress.value.ToString("P1");

            // Only a lower grade updates the display and shows gradeDown. preGrade follows the
            // drop, so only a further fall triggers it again, and the zeroed bar is recomputed on
            // the next frame.
            if (preGrade > newGrade)
            {
                userGrade.grade.spriteName = newGrade.ToGradeSprite();
                userGrade.gradeLevel.spriteName = newGrade.ToLevelSprite();
                userGrade.gradeName.text = newGrade.ToString();

                userGrade.gradeProgress.value = 0;
                userGrade.gradeRate.text = 0.ToString("P1");
                userGrade.gradeDown.SetActive(true);

                preGrade = newGrade;
            }
            yield return null;
        }

        buttonObject.SetActive(true);
    }

	#endregion
}
