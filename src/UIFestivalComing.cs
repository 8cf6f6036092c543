/*
 * Festival lobby screen that, while enabled, follows the back button, diamond changes, and
 * festival status and countdown events. When the status is Coming, it shows the next contest's
 * poster and a days, hours, minutes and seconds countdown that later tick events update. Open
 * stores the UIFestivalMode that the ranking, shop and reward buttons forward to. It also stores a
 * callback that runs once the back tween finishes.
 */
using UnityEngine;
using System;
using PriveRen;

public class UIFestivalComing : MonoBehaviour {
    [Serializable]
    public class TimeComp
    {
        public UILabel days;
        public UILabel hours;
        public UILabel minutes;
        public UILabel seconds;

        TimeSpan m_lastTime = new TimeSpan();

        /// <summary>
        /// Rewrites only the labels whose field changed since the last call, unless reset forces
        /// all four; for 1 day 2:03:04, the labels read 01, 02, 03 and 04.
        /// </summary>
        public void Set(TimeSpan ts, bool reset)
        {
            if(reset || m_lastTime.Days != ts.Days)
            {
                days.text = ts.Days.ToString("D2");
            }

            if (reset || m_lastTime.Hours != ts.Hours)
            {
                hours.text = ts.Hours.ToString("D2");
            }

            if (reset || m_lastTime.Minutes != ts.Minutes)
            {
                minutes.text = ts.Minutes.ToString("D2");
            }

            if (reset || m_lastTime.Seconds != ts.Seconds)
            {
                seconds.text = ts.Seconds.ToString("D2");
            }

            m_lastTime = ts;
        }

    }

    [Serializable]
    public class NextFestival
    {
        public GameObject gameObject;
        public UITexture texture;
        public TimeComp timeComp;
    }

    public Color backColor = (Color.white);
    public NextFestival nextFestival;

    
    public UIIntEffect labelDiamond;

    public STweenPlayer tweenPlayer;


    UIFestivalMode m_festivalMode;
    System.Action m_onBack;
    void OnEnable()
    {
        UISceneManager.onBackButton += OnButtonBack;

        Me.onChangeDiamond += OnChangeDiamond;


        FestivalManager.onChangeStatus += OnFestivalChangeStatus;
        FestivalManager.onContestNextTimeLeft += OnContestNextLeftTime;
        // Called once directly, so the panel reflects the current status right after subscribing
        // and not only on the next change.
        OnFestivalChangeStatus(FestivalManager.status);
        
        // initValue sets the starting diamond count; later changes arrive through changeValue in
        // OnChangeDiamond.
        labelDiamond.initValue = Me.diamond;
        UIMainBG.SetColor(backColor);

        tweenPlayer.PlayForward();
    }

    void OnDisable()
    {
        UISceneManager.onBackButton -= OnButtonBack;

        Me.onChangeDiamond -= OnChangeDiamond;

        FestivalManager.onChangeStatus -= OnFestivalChangeStatus;
        FestivalManager.onContestNextTimeLeft -= OnContestNextLeftTime;
    }

    public void Open(UIFestivalMode festivalMode, System.Action onBack)
    {
        m_festivalMode = festivalMode;
        m_onBack = onBack;
        gameObject.SetActive(true);
    }

    public void OnButtonRanking()
    {
        m_festivalMode.OnRanking();
    }

    public void OnButtonShop()
    {
        m_festivalMode.OnShop();
    }

    public void OnButtonContestReward()
    {
        m_festivalMode.OnContestReward();
    }

    /// <summary>
    /// The panel deactivates itself after the reverse tween, then runs the back callback and clears
    /// it, so it fires at most once per Open.
    /// </summary>
    public void OnButtonBack()
    {
        tweenPlayer.PlayReverse(() =>
        {
            gameObject.SetActive(false);
            if(m_onBack != null)
            {
                m_onBack();
                m_onBack = null;
            }
        });
        
    }

    void OnChangeDiamond(int point)
    {
        labelDiamond.changeValue = point;
    }

    void OnContestNextLeftTime(TimeSpan ts)
    {
        // Ticks are ignored while the countdown is hidden.
        if(nextFestival.gameObject.activeSelf)
        {
            nextFestival.timeComp.Set(ts, false);
        }
    }

    void OnFestivalChangeStatus(FestivalManager.Status status)
    {
        // Hidden first, so any status other than Coming leaves it off. For Coming, the countdown
        // is redrawn with reset, so all four labels are written.
        nextFestival.gameObject.SetActive(false);
        if(status == FestivalManager.Status.Coming)
        {
            nextFestival.texture.mainTexture = FestivalManager.GetPoster(FestivalManager.nextContest.contestType);
            nextFestival.gameObject.SetActive(true);
            nextFestival.timeComp.Set(FestivalManager.nextLeftTime, true);
        }
    }
}
