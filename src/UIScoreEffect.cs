/*
 * Animates a UILabel that counts toward a target score. OnChangeScore sets the target and enables
 * the component. Update then steps the current value toward the target, rewrites the text only
 * every third step, and disables itself once the target is reached. Init resets both values to
 * zero and leaves the component off.
 */
using UnityEngine;

public class UIScoreEffect : MonoBehaviour
{
    private UILabel         m_score;
    private int             m_curScore;
    private int             m_tarScore;

    /// <summary>
    /// The text is written when m_updateCount exceeds m_checkCount, which is every third step.
    /// Setting the counter equal to m_checkCount makes the next step write the text.
    /// </summary>
    private int             m_updateCount = 2;
    private int             m_checkCount = 2;

    public int score
    {
        get { return m_tarScore; }
    }

    void Start()
    {
        if (m_score == null)
        {
            m_score = GetComponent<UILabel>();
        }
        if (m_curScore == m_tarScore)
        {
            m_score.text = m_curScore.ToString("N0");
        }
    }

    protected void Update()
    {
        if (m_curScore != m_tarScore)
        {
            int diff = m_tarScore - m_curScore;
            int absDiff = Mathf.Abs(diff);
            // Large gaps close by a fraction of the difference, and gaps of 10 or less close by at
            // most 3. Example from 0 to 1000: add 415, then (int)(585*0.415)=242 giving 657, and
            // so on. A gap of 100 adds 17. The last step snaps exactly once the gap is under 3.
            if (absDiff > 150) m_curScore += (int)(diff * 0.415f);
            else if (absDiff > 10) m_curScore += (int)(diff * 0.175f);
            else if (diff > 0) m_curScore += absDiff < 3 ? diff : 3;
            else m_curScore += absDiff < 3 ? diff : -3;
            ++m_updateCount;
            if (m_updateCount > m_checkCount)
            {
                m_score.text = m_curScore.ToString("N0");
                m_updateCount = 0;
            }
        }
        else
        {
            // Writes the final value only if the last step skipped its refresh.
            if (m_updateCount != 0)
            {
                m_score.text = m_curScore.ToString("N0");
                m_updateCount = 0;
            }
            this.enabled = false;
        }
    }

    public void Init()
    {
        if (m_score == null)
        {
            m_score = GetComponent<UILabel>();
            m_score.text = "0";
        }
        if (m_curScore != 0 || m_tarScore != 0)
        {
            m_curScore = m_tarScore = 0;
            m_score.text = "0";
        }
        this.enabled = false;
        m_updateCount = m_checkCount;
    }

    public void OnChangeScore(int score)
    {
        if (m_tarScore != score)
        {
            // Changes of less than 10 from the shown value are applied at once, with no animation.
            if (Mathf.Abs(score - m_curScore) < 10)
            {
                m_curScore = m_tarScore = score;
                m_score.text = m_curScore.ToString("N0");
                this.enabled = false;
            }
            else
            {
                m_tarScore = score;
                // Lets the first animated step refresh the label right away.
                m_updateCount = m_checkCount;
                this.enabled = true;
            }
        }
    }
}
