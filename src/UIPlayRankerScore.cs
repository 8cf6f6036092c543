/*
 * Rolls a displayed number toward a target set by OnChangeScore, updating only every second frame.
 * Large gaps close by a fixed fraction of the remainder per step and gaps of ten or less by up to
 * six. The component disables itself once the target is reached.
 */
using UnityEngine;

/// <summary>
/// 점수 및 리플레이 진행 퍼센트 RollUp
/// </summary>
public class UIPlayRankerScore : MonoBehaviour {
    public TextMesh textMesh;

    int m_curScore;
    int m_tarScore;
    /// <summary>
    /// Toggled each Update so the roll advances every other frame.
    /// </summary>
    bool m_skip = true;

    /// <summary>
    /// 현재 목표 점수
    /// </summary>
    public int score
    {
        get
        {
            return m_tarScore;
        }
    }

    void Start()
    {
        // Fills in the initial text only when no roll is pending.
        if(m_curScore == m_tarScore)
        {
            textMesh.text = m_curScore.ToString("N0");
        }
    }

    void Update()
    {
        m_skip = !m_skip;
        if (m_skip)
        {
            return;
        }

        if (m_curScore!= m_tarScore)
        {
            int gap = m_tarScore - m_curScore;
            int agap = Mathf.Abs(gap);

            // Example, 0 toward 1000: +795 gives 795, +162 gives 957, then 0.315 steps give 970,
            // 979, 985, 989 and 992, then +6 gives 998 and +2 gives 1000.
            if (agap > 150)
            {
                m_curScore += (int)(gap * 0.795f);
            }
            else if (agap > 10)
            {
                m_curScore += (int)(gap * 0.315f);
            }
            else if (gap > 0)
            {
                // Small gaps close by at most 6 per step, or exactly when under 6, so the value
                // lands on the target.
                m_curScore += ((agap < 6) ? gap : 6);
            }
            else
            {
                // Same rule going down: the gap when it is under 6, otherwise −6.
                m_curScore += ((agap < 6) ? gap : -6);
            }
            textMesh.text = m_curScore.ToString("N0");
        }
        else
        {
            enabled = false;
        }
    }

    /// <summary>
    /// 초기화
    /// </summary>
    public void Init()
    {
        m_curScore = m_tarScore = 0;
        textMesh.text = "0";
        enabled = false;
    }

    /// <summary>
    /// 점수 변경
    /// </summary>
    /// <param name="score">목표 점수</param>
    public void OnChangeScore(int score)
    {
        if (m_tarScore != score)
        {
            // Changes under 10 from the shown value snap at once instead of rolling.
            if (Mathf.Abs(score - m_curScore) < 10)
            {
                m_curScore = m_tarScore = score;
                textMesh.text = m_curScore.ToString("N0");
                enabled = false;
            }
            else
            {
                m_tarScore = score;
                enabled = true;
                // The first Update after this toggles m_skip to false, so the roll starts
                // immediately.
                m_skip = true;
            }
        }
    }
}
