/*
 * Audio timing calibration screen in which a beat sound and a visual beat both repeat once per
 * second of scaled time. The player shifts the sound against the picture until they line up.
 * m_time drives the visuals and flips the fill colour at each whole beat. m_playTime runs ahead of
 * it by the sync offset and plays the clip when it reaches 1. The sync slider sets that offset
 * between 0 and -0.5, and a time-scale slider slows both clocks. Accept stores the offset in
 * NoteSettings, and closing restores the main screen and BGM and then fires the caller's callback.
 */
using UnityEngine;
using System;
using PriveRen;


public class UISettingSoundSync : MonoBehaviour
{
    /// <summary>
    /// A circular fill whose background and foreground colours swap on every beat.
    /// </summary>
    [Serializable]
    public class SyncFill
    {
        public UISprite background;
        public UISprite foreground;
        public Color color;

        public float fillAmount
        {
            set { foreground.fillAmount = value; }
        }

        /// <summary>
        /// Each FlipColor call switches which sprite gets the colour and which gets white.
        /// </summary>
        private bool m_bFlip = false;
        public void FlipColor()
        {
            m_bFlip = !m_bFlip;
            background.color = m_bFlip ? color : Color.white;
            foreground.color = m_bFlip ? Color.white : color;
        }
    }

    // Inspector Fields
    public SyncFill syncFill;
    public UISprite syncAlpha;
    public Transform ballTR;
    public AnimationCurve aniCurve;

    public Transform[] trackTR;
    /// <summary>
    /// Where the ball moves to over one beat, shaped by aniCurve.
    /// </summary>
    public Vector3 ballTarget = Vector3.zero;

    public UILabel labelSync;
    public UISlider sliderSync;

    public UILabel labelTimeScale;
    public UISlider sliderTimeScale;

    public UISprite[] colorTarget;

    // member fields
    private float m_timeScale = 1f;
    /// <summary>
    /// Phase of the visual beat, in [0, 1).
    /// </summary>
    private float m_time;
    /// <summary>
    /// Seconds left in the pause after Init before the beat starts and the sliders become usable.
    /// </summary>
    private float m_waitTime;
    /// <summary>
    /// Audio offset in beats, between 0 and -0.5; more negative values play the sound earlier.
    /// </summary>
    private float m_syncTime;
    /// <summary>
    /// Phase of the audio beat; the clip plays each time it reaches 1.
    /// </summary>
    private float m_playTime;

    private Vector3 m_vStart = new Vector3(0f, -60, 0f);
    private Vector3 m_vEnd = new Vector3(500f, -60, 0f);
    /// <summary>
    /// Each track's base x, so all tracks can be shifted together every frame.
    /// </summary>
    private float[] m_trackPos;

    private AudioSource m_audio;
    private Action m_onClose;

    //=========================================================================
    #region MonoBehaviour
    //=========================================================================
    void Awake()
    {
        m_audio = GetComponent<AudioSource>();
        // When OpenOption opened the screen it already ran Init before activation, so Init runs
        // here only for a screen that was activated some other way.
        if (m_onClose == null)
        {
            Init();
        }
    }

    void OnEnable()
    {
        UISceneManager.onBackButton += OnButtonCancel;

        if (UIMainSceneManager.instance != null)
        {
            // deActive main ui
            UIMainSceneManager.instance.mainBG.gameObject.SetActive(false);
            // The main background and mode UI are hidden and the BGM stopped so that only the
            // calibration beat is heard; OnDisable restores them.
            UIMainSceneManager.instance.mainMode.SetActive(false);

            // Stop BGM
            UIMainSceneManager.instance.mainSound.StopBGM();
        }
    }

    void OnDisable()
    {
        UISceneManager.onBackButton -= OnButtonCancel;

        if (UIMainSceneManager.instance != null)
        {
            // active main ui
            UIMainSceneManager.instance.mainBG.gameObject.SetActive(true);
            UIMainSceneManager.instance.mainMode.SetActive(true);

            // Play BGM
            UIMainSceneManager.instance.mainSound.PlayBGM();
        }

        // The callback runs once per opening and is cleared, so it does not fire again on a later
        // close.
        if (m_onClose != null)
        {
            m_onClose();
            m_onClose = null;
        }
    }

    private void Init()
    {
        syncFill.FlipColor();
        syncFill.fillAmount = 0f;

        // Tracks are placed 500 apart starting at -1000, so three tracks start at -1000, -500 and
        // 0.
        Vector3 basePos = new Vector3(-1000, -60, 0);
        m_trackPos = new float[trackTR.Length];
        for (int i = 0; i < trackTR.Length; ++i)
        {
            m_trackPos[i] = basePos.x;
            trackTR[i].localPosition = basePos;
            basePos.x += 500f;
        }

        for (int i = 0; i < colorTarget.Length; ++i)
        {
            colorTarget[i].color = Color.gray;
        }

        m_syncTime = NoteSettings.SoundSyncTime;
        // This is the inverse of OnSlider's mapping, so an offset of -0.1 puts the slider at 0.2.
        sliderSync.value = m_syncTime * -2f;
        sliderTimeScale.value = 1f;

        m_time = 0f;
        m_waitTime = 2f;
        m_timeScale = 1f;
        // The audio phase starts ahead of the visual one by the offset; with -0.1 it starts at
        // 0.1, so the sound plays at visual phase 0.9, a tenth of a beat before the flip.
        m_playTime = m_time - m_syncTime;
    }

    void Update()
    {
        // During the pause after Init the sliders stay disabled and nothing moves; they are
        // enabled on the frame the pause runs out.
        if (m_waitTime > 0)
        {
            m_waitTime -= Time.deltaTime;
            if (m_waitTime <= 0f)
            {
                sliderSync.enabled = true;
                sliderTimeScale.enabled = true;
            }
            else
            {
                sliderSync.enabled = false;
                sliderTimeScale.enabled = false;
            }
        }
        else
        {
            // Both clocks advance by the same scaled time, so the gap between them stays constant
            // while the scale is unchanged.
            m_time += Time.deltaTime * m_timeScale;
            m_playTime += Time.deltaTime * m_timeScale;

            if (m_playTime >= 1f)
            {
                m_audio.Play();
                // A single subtraction is enough because the phase gains far less than a whole
                // beat per frame.
                m_playTime -= 1f;
            }

            if (m_time >= 1f)
            {
                syncFill.FlipColor();
                m_time -= 1f;
            }

            // Ball, fill, fade and tracks all take their position from the visual phase alone.
            ballTR.localPosition = Vector3.Lerp(Vector3.zero, ballTarget, aniCurve.Evaluate(m_time));
            syncFill.fillAmount = m_time;
            // The flash fades out over the first half beat, since the lerp factor reaches 1 at
            // phase 0.5.
            syncAlpha.alpha = Mathf.Lerp(1f, 0f, m_time * 2f);
            // The targets flash white at the beat and fade back to gray by phase 0.1; running
            // until 0.15 makes sure gray is reached.
            if (m_time < 0.15f)
            {
                var color = Color.Lerp(Color.white, Color.gray, m_time * 10f);
                for (int i = 0; i < colorTarget.Length; ++i)
                {
                    colorTarget[i].color = color;
                }
            }

            // Every track slides 500 to the right each beat and then jumps back, and since the
            // tracks are 500 apart the scrolling looks continuous.
            Vector3 trackPos = Vector3.Lerp(m_vStart, m_vEnd, m_time);
            for (int i = 0; i < trackTR.Length; ++i)
            {
                var pos = trackPos;
                pos.x += m_trackPos[i];
                trackTR[i].localPosition = pos;
            }
        }
    }
    #endregion

    public void OpenOption(Action onClose)
    {
        // The callback is stored before Init and activation so that Awake sees it and skips a
        // second Init.
        m_onClose = onClose;
        Init();
        this.gameObject.SetActive(true);
    }

    public void OnButtonAccept()
    {
        // Only Accept saves the offset; Cancel and the back button close the screen without
        // saving.
        NoteSettings.SoundSyncTime = m_syncTime;
        this.gameObject.SetActive(false);
    }

    public void OnButtonCancel()
    {
        this.gameObject.SetActive(false);
    }

    public void OnSlider()
    {
        // A slider value of 1 gives -0.5 and 0.4 gives -0.2; the label shows three decimals.
        m_syncTime = Mathf.Lerp(0, -0.5f, UIProgressBar.current.value);
        labelSync.text = m_syncTime.ToString("F3");

        // The audio phase is rebuilt from the visual phase and the new offset multiplied by the
        // time scale. With an offset of at most -0.5 and a scale of at most 1 it stays below 1.5,
        // so one wrap is enough.
        m_playTime = m_time - m_syncTime * m_timeScale;
        if (m_playTime >= 1f)
        {
            m_playTime -= 1f;
        }
    }

    public void OnSliderTimeScale()
    {
        // The slider maps to a speed between 0.1 and 1, so the beat can be slowed to a tenth but
        // never stopped.
        m_timeScale = Mathf.Lerp(0.1f, 1f, UIProgressBar.current.value);
        m_playTime = m_time - m_syncTime * m_timeScale;
        if (m_playTime >= 1f)
        {
            m_playTime -= 1f;
        }
    }
}
