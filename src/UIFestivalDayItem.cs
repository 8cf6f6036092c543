/*
 * Draws one day cell of the festival calendar: its day number or THE END, its month.day date, and
 * a colour and tween state chosen by comparing its day with today. SetDay fills the labels and
 * then calls UpdateDateTime, which can be called again as the day advances.
 */
using UnityEngine;
using PriveRen;

public class UIFestivalDayItem : MonoBehaviour {
    enum State
    {
        None,
        Pass,
        Today,
        End,
        Next
    }

    public UISprite sprite;
    public UILabel labelDate;
    public UILabel labelEvent;
    public GameObject todayEffect;

    public Color labelTodayColor = Color.white;
    public Color labelPassColor = Color.white;
    public Color labelNextColor = Color.white;
    public Color labelEndColor = Color.white;

    public Color passColor = Color.white;
    public Color nextColor = Color.white;
    public Color todayColor = Color.white;
    public Color endColor = Color.white;

    int m_day;
    /// <summary>
    /// Starts as None, so the first UpdateDateTime call always applies colours.
    /// </summary>
    State m_state;

    public void SetDay(PriveRen.Festival.DayInfo iday, int today)
    {
        m_day = iday.day;

        if(iday.isEnd)
        {
            labelDate.text = "THE END";
        }
        else
        {
            labelDate.text = string.Format("DAY {0}", iday.day);
        }
        

        // The day is zero-padded to two digits, so 3 March gives 3.03.
        labelEvent.text = string.Format("{0}.{1:d2}", iday.date.Month, iday.date.Day);

        UpdateDateTime(today);
    }

    /// <summary>
    /// Picks End when this cell is today and at or past FestivalManager.endDay, Today when it is
    /// today and before endDay, Pass for earlier days and Next for later ones. Colours and the
    /// tween change only when the state changes, so repeated calls on the same day leave a running
    /// tween alone. With endDay 7 and today 5, day 5 is Today, day 3 is Pass and day 6 is Next.
    /// </summary>
    public void UpdateDateTime(int today)
    {
        // The today effect is set on every call, outside the state check.
        todayEffect.SetActive(m_day == today);
        Color lbcolor;
        if (m_day == today)
        {
            if(m_day >= FestivalManager.endDay)
            {
                if(m_state != State.End)
                {
                    m_state = State.End;
                    sprite.GetComponent<PriveRen.Tween.UITween>().Stop();
                    labelEvent.color = labelDate.color = lbcolor = labelEndColor;
                    
                    sprite.color = endColor;
                }
            }
            else
            {
                if (m_state != State.Today)
                {
                    m_state = State.Today;
                    sprite.GetComponent<PriveRen.Tween.UITween>().Play();
                    labelEvent.color = labelDate.color = lbcolor = labelTodayColor;

                    sprite.color = todayColor;
                }
            }

        }
        else if (m_day < today)
        {
            if (m_state != State.Pass)
            {
                m_state = State.Pass;
                sprite.GetComponent<PriveRen.Tween.UITween>().Stop();
                labelEvent.color = labelDate.color = lbcolor = labelPassColor;

                sprite.color = passColor;
            }
        }
        else
        {
            if (m_state != State.Next)
            {
                m_state = State.Next;
                sprite.GetComponent<PriveRen.Tween.UITween>().Stop();
                labelEvent.color = labelDate.color = lbcolor = labelNextColor;

                sprite.color = nextColor;
            }
        }
    }


}
