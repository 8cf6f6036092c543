/*
 * Settings popup for vibration and push alerts, with a cached-music counter and buttons that open
 * the other setting popups. Each option is a pair of on/off toggles that OnEnable loads from
 * Me.gameOption. OnDisable writes them back, and it clears pending notifications when push alerts
 * are turned off. The music count is taken once in Start and refreshed only by the download
 * popup's close callback.
 */
using UnityEngine;

using PriveRen;
using PriveRen.Notification;

public class UISettingGameOption : UIPopupPanel
{
    /// <summary>
    /// Two toggles for one option; only toggleOn's value is read when saving.
    /// </summary>
    [System.Serializable]
    public class ToggleOption
    {
        public UIToggle toggleOn;
        public UIToggle toggleOff;
    }

    public ToggleOption Vibration;
    public ToggleOption PushAlram;
    public UISettingDownload musicDownload;
    public UILabel labelMusicCount;

    private int m_musicCount;
    private int m_musicTotal;

    //=========================================================================
    #region MonoBehaviour
    //=========================================================================
    void Awake()
    { }

    void Start()
    {
        m_musicCount = 0;
        m_musicTotal = Music.TotalCount;
        var enumer = Music.GetEnumerator();
        while (enumer.MoveNext())
        {
            // Uses the same cache version, 1, as the download popup, so both count the same songs.
            if (UnityEngine.Caching.IsVersionCached(enumer.Current.Value.assetURL, 1))
                ++m_musicCount;
        }
        labelMusicCount.text = string.Format("MUSIC {0}/{1}", m_musicCount, m_musicTotal);
    }

    void OnEnable()
    {
        UISceneManager.onBackButton += OnButtonClose;

        // Toggles are set without notification, so loading the stored options fires no change
        // callbacks.
        Vibration.toggleOn.Set(Me.gameOption.vibration, false);
        Vibration.toggleOff.Set(!Me.gameOption.vibration, false);

        PushAlram.toggleOn.Set(Me.gameOption.pushAlram, false);
        PushAlram.toggleOff.Set(!Me.gameOption.pushAlram, false);

        OpenTween();
    }

    void OnDisable()
    {
        UISceneManager.onBackButton -= OnButtonClose;

        // Save GameOption
        var option = Me.gameOption;
        option.vibration = Vibration.toggleOn.value;
        option.pushAlram = PushAlram.toggleOn.value;
        Me.gameOption = option;

        if (!option.pushAlram)
        {
            // With alerts off, notifications already scheduled are cleared too.
            NotificationManager.Clear();
        }
    }
    #endregion

    //=========================================================================
    #region Others
    //=========================================================================
    public void OnButtonClose()
    {
        CloseTween();
    }

    public void OnButtonVisualization()
    {
        if (UISceneManager.popMgr != null)
        {
            UISceneManager.popMgr.OpenVisualizerOption();
        }
    }

    public void OnButtonSoundSync()
    {
        if (UISceneManager.popMgr != null)
        {
            UISceneManager.popMgr.OpenSoundSync();
        }
    }

    public void OnButtonDownload()
    {
        // The download popup opens only while some songs are missing; with all cached the button
        // does nothing.
        if (m_musicCount < m_musicTotal)
        {
            // The callback runs from the download popup's OnDisable and carries the counts as they
            // stood when it closed.
            musicDownload.OpenMusicDown(delegate(int musicCount, int musicTotal)
            {
                m_musicCount = musicCount;
                m_musicTotal = musicTotal;
                labelMusicCount.text = string.Format("MUSIC {0}/{1}", musicCount, musicTotal);
            });
        }
    }
    #endregion
}
