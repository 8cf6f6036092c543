/*
 * Runs the win reward popup. OpenResult fills the record, bonus, point and gold labels, sets the
 * grade widgets to the pre-battle point, and then activates the object. OnEnable plays the open
 * tween and reveals each row on a staggered delay with ShowEffect. Alongside the gold row,
 * UpdateGrade animates the grade from the old point to the new one over about one second and plays
 * a grade-up effect whenever a higher grade is crossed. The close button appears only after that
 * animation ends, and disabling the popup destroys it, so each instance is used once.
 */
using UnityEngine;
using System.Collections;
using PriveRen;
using PriveRen.Network;

public class UIResultBattleWin : UIPopupPanel
{
    [System.Serializable]
    public class UserGrade
    {
        public UISprite grade;
        public UISprite gradeLevel;
        public UILabel gradeName;
        public UIProgressBar gradeProgress;
        public UILabel gradeRate;
        public GameObject gradeUp;
    }

    [System.Serializable]
	public class GradeEffect
	{
		public GameObject gameObject;
		public UISprite grade;
		public UISprite gradeLevel;
		public UILabel gradeName;
	}
	
	[System.Serializable]
	public class Record
	{
		public GameObject gameObject;
		public UILabel label;
		
		/// <summary>
		/// Write-only helpers: enabled toggles the row's GameObject and text sets its label.
		/// </summary>
		public bool enabled { set { gameObject.SetActive(value); } }
		public string text { set { label.text = value; } }
	}
	
	/// <summary>
	/// Adds a table to relayout and a label showing how many arena gold rewards were claimed.
	/// </summary>
	[System.Serializable]
	public class RewardGold : Record
	{
		public UITable table;
		public UILabel labelRemain;
	}

	public Record recordWins;
	public Record recordLosse;
	public Record recordWinStreak;
	public Record recordBonus;
	public Record recordPoint;
	public RewardGold rewardGold;
	public UserGrade userGrade;
	public GradeEffect gradeEffect;
	public GameObject buttonObject;

	public AudioClip openSound;
	public AudioClip gradeupSound;
    public AudioClip tickSound;

	/// <summary>
	/// Start and end points that UpdateGrade interpolates between.
	/// </summary>
	private int m_prePoint;
	private int m_newPoint;

	/// <summary>
	/// Hides all rows and the button so the ShowEffect and UpdateGrade coroutines can reveal them.
	/// </summary>
	void Awake()
	{
		recordWins.enabled = false;
		recordLosse.enabled = false;
		recordWinStreak.enabled = false;
		recordBonus.enabled = false;
		recordPoint.enabled = false;
		rewardGold.enabled = false;
		buttonObject.SetActive(false);
    }

    void OnEnable()
    {
        // Subscribed only while enabled; OnDisable removes it.
        UISceneManager.onBackButton += OnButtonClose;
    
        OpenTween(() =>
        {
            NGUITools.PlaySound(openSound);
        
            // Delays measured from the tween callback are 0.1, 0.25, 0.4, 0.55 and 0.7 s for the
            // rows, and 0.9 s for the gold row and the grade animation.
            float time = 0.1f;
            StartCoroutine(ShowEffect(recordWins, time));
            time += 0.15f;
            StartCoroutine(ShowEffect(recordLosse, time));
            time += 0.15f;
            StartCoroutine(ShowEffect(recordWinStreak, time));
            time += 0.15f;
            StartCoroutine(ShowEffect(recordBonus, time));
            time += 0.15f;
            StartCoroutine(ShowEffect(recordPoint, time));
            time += 0.2f;
            StartCoroutine(ShowEffect(rewardGold, time));
            StartCoroutine(UpdateGrade(time));
        });
    }

    void OnDisable()
    {
        UISceneManager.onBackButton -= OnButtonClose;
        // Closing destroys the popup instead of hiding it.
        Destroy(gameObject);
    }

    public void OpenResult(int prePoint, int gainGold, NetSaveMatch data)
    {
        m_prePoint = prePoint;
        m_newPoint = data.bp;
        recordWins.text = data.record.win.ToString("N0");
        recordLosse.text = data.record.lose.ToString("N0");
        recordWinStreak.text = data.record.winning.ToString("N0");
        recordBonus.text = data.reward.winningbonus.ToString("N0");
        // Colour-tagged text showing the new point and the gain. For example, 1200 to 1230 shows
        // "1,230 (30)".
        recordPoint.text = string.Format("[D1FF00]{0:N0} [A3FF27]({1})[-]", data.bp, m_newPoint - prePoint);
        rewardGold.text = gainGold.ToString("N0");
        // Shows claimed over maximum. For example, a maximum of 10 and remaingold of 3 shows
        // "(7/10)".
        rewardGold.labelRemain.text = string.Format("({0}/{1})", PriveRen.GameApp.commonTable.ArenaRewardMaxCount - data.remaingold, PriveRen.GameApp.commonTable.ArenaRewardMaxCount);
        // Forces a relayout because the gold text width changes.
        rewardGold.table.repositionNow = true;

        // Highlights the streak and bonus only when they are nonzero.
        if (data.record.winning > 0)
        {
            recordWinStreak.label.color = new Color32(0xD1, 0xFF, 0x00, 0xff);
        }

        if (data.reward.winningbonus > 0)
        {
            recordBonus.label.color = new Color32(0xD1, 0xFF, 0x00, 0xff);
        }
        
        // The grade widgets start at the pre-battle point, and UpdateGrade moves them forward.
        PriveRen.BattleGrade battleGrade = new PriveRen.BattleGrade(prePoint);
        userGrade.grade.spriteName = battleGrade.ToGradeSprite();
        userGrade.gradeLevel.spriteName = battleGrade.ToLevelSprite();
        userGrade.gradeName.text = battleGrade.ToString();
        userGrade.gradeProgress.value = PriveRen.GameApp.gradeTable.NextGradeRate(prePoint);
        userGrade.gradeRate.text = userGrade.gradeProgress.value.ToString("P1");
        userGrade.gradeUp.SetActive(false);

        // Activation comes last so OnEnable's animations use the filled-in values.
        gameObject.SetActive(true);
    }

	public void OnButtonClose()
	{
		// Closing works only after UpdateGrade has shown the button.
		if (buttonObject.activeSelf)
		{
			CloseTween();
		}
	}
	
	IEnumerator ShowEffect(Record target, float waitTime)
	{
		// A delay of zero or less skips waiting.
		if (waitTime > 0.0f)
		{
			yield return new WaitForSeconds(waitTime);
		}

        NGUITools.PlaySound(tickSound);
        target.enabled = true;
	}

	IEnumerator UpdateGrade(float waitTime)
	{
		if (waitTime > 0.0f)
		{
			yield return new WaitForSeconds(waitTime);
		}

		// When not logged in, the grade animation is skipped and the button appears at once.
		if (!PriveRen.Me.IsLoggedIn)
		{
			buttonObject.SetActive(true);
			yield break;
		}

        float t = 0.0f;
		int cur = m_prePoint;
        PriveRen.BattleGrade preGrade = new PriveRen.BattleGrade(m_prePoint);

        // t advances by frame time, so the animation takes about one second. For example, going
        // from 1200 to 1230 shows 1215 at t = 0.5. The last frame snaps to m_newPoint because the
        // cast truncates.
        while (t < 1.0f)
        {
            t += Time.deltaTime;
            if (t >= 1.0f)
            {
                cur = m_newPoint;
            }
            else
            {
				cur = (int)Mathf.Lerp(m_prePoint, m_newPoint, t);
            }

            PriveRen.BattleGrade newGrade = new PriveRen.BattleGrade(cur);

            userGrade.gradeProgress.value = PriveRen.GameApp.gradeTable.NextGradeRate(cur);
            userGrade.gradeRate.text = userGrade.gradeProgress.value.ToString("P1");

            // Only a rise triggers the effect. Updating preGrade makes each crossed grade fire
            // once, and the progress reset to 0 is overwritten on the next frame.
            if (preGrade < newGrade)
            {
                userGrade.grade.spriteName = newGrade.ToGradeSprite();
                userGrade.gradeLevel.spriteName = newGrade.ToLevelSprite();
                userGrade.gradeName.text = newGrade.ToString();
                userGrade.gradeProgress.value = 0.0f;
                userGrade.gradeRate.text = 0.ToString("P1");
                userGrade.gradeUp.SetActive(true);
            
                gradeEffect.grade.spriteName = newGrade.ToGradeSprite();
                gradeEffect.gradeLevel.spriteName = newGrade.ToLevelSprite();
                gradeEffect.gradeName.text = newGrade.ToString();
                gradeEffect.gameObject.SetActive(true);
                NGUITools.PlaySound(gradeupSound);

                preGrade = newGrade;
            }

            yield return null;
        }

        buttonObject.SetActive(true);
	}
}
