/*
 * Shows when the server reopens, in UTC, with a live countdown. OpenPanel stores the time and the
 * close callback and then activates the panel. Update redraws the countdown when the seconds value
 * changes and hides the panel once the time has passed. OnDisable calls the close callback once
 * and then clears it.
 */
using UnityEngine;
using System;

public class UIServerMaintenance : UIPopupPanel
{
    public UILabel labelOpenTime;
    public UITable labelTable;
    public UILabel labelCountDown;

    private DateTime m_openTime = default(DateTime);
    /// <summary>
    /// Starts at -1 so the first Update always draws the countdown.
    /// </summary>
    private int m_second = -1;

    private Action m_onClose = null;



    void OnEnable()
    {
        UISceneManager.onBackButton += OnButtonClose;
        OpenTween();
    }

    void OnDisable()
    {
        UISceneManager.onBackButton -= OnButtonClose;
        // The callback runs on any deactivation, whether from the close tween or from the time
        // passing, and is cleared so it fires only once.
        if (m_onClose != null)
        {
            m_onClose();
            m_onClose = null;
        }
    }

    private void Update()
    {
        if (m_openTime >= DateTime.UtcNow)
        {
            TimeSpan ts = m_openTime - DateTime.UtcNow;

            // Redraws only when the seconds part changes. For example, 1d 2h 3m 4s shows
            // "01d02h03m04s", and 45s shows "45s".
            if (ts.Seconds != m_second)
            {
                if (ts.Days > 0)
                {
                    labelCountDown.text = string.Format("{0:D2}d{1:D2}h{2:D2}m{3:D2}s", ts.Days, ts.Hours, ts.Minutes, ts.Seconds);
                }
                else if (ts.Hours > 0)
                {
                    labelCountDown.text = string.Format("{0:D2}h{1:D2}m{2:D2}s", ts.Hours, ts.Minutes, ts.Seconds);
                }
                else if (ts.Minutes > 0)
                {
                    labelCountDown.text = string.Format("{0:D2}m{1:D2}s", ts.Minutes, ts.Seconds);
                }
                else
                {
                    labelCountDown.text = string.Format("{0:D2}s", ts.Seconds);
                }

                m_second = ts.Seconds;
            }
        }
        else
        {
            // 시간이 지났으면 닫아라
            this.gameObject.SetActive(false);
        }
    }

    public void OpenPanel(DateTime openTime, Action onClose)
    {
        m_openTime = openTime;
        m_onClose = onClose;

        // UTC : Coordinated Universal Time
        labelOpenTime.text = string.Format("{0} {1} (UTC)", m_openTime.ToShortDateString(), m_openTime.ToShortTimeString());
        labelTable.repositionNow = true;

        labelCountDown.text = string.Empty;

        this.gameObject.SetActive(true);
    }

    public void OnButtonClose()
    {
        CloseTween();
    }

}
