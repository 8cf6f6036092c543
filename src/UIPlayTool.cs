/*
 * Drives the play-test panel, which stays active only in tool mode. It starts and pauses the note
 * manager, lets the user scrub the play position while paused, and changes playback speed. It
 * edits the sound-sync offset one digit per slider and adjusts the background glow, blur,
 * brightness and visualizer. Slider callbacks write straight into the note manager, NoteSettings
 * or the back effect, and one coroutine refreshes the time label and slider while playing. Visual
 * settings are read from Me.gameOption on enable and written back on disable.
 */
using System.Collections;
using PriveRen;
using UnityEngine;

public class UIPlayTool : MonoBehaviour {
    public GameObject contents;
    public UIToggle uiToggleShow;
    public UILabel uiTimeLabel;
    public UILabel uiSpeedLabel;
    public UILabel uiSyncLabel;
    public UISlider uiTimeSlider;
    public UISlider uiSpeedSlider;
    public UISlider uiSyncSlider1;
    public UISlider uiSyncSlider2;
    public UISlider uiSyncSlider3;
    public UIButton uiPlayButton;
    public UIButton uiStopButton;
    public UISprite uiTimeThumb;

    // vis option
    public GameObject visObject;
    public GameObject syncObject;
    public UISlider visGlow;
    public UISlider visBrightness;
    public UISlider visBlur;
    public UIToggle visToggle;

    private UINoteManager m_noteMgr;
    private bool m_bStarted;
    private UIBackEffect m_backEffect;

    /// <summary>
    /// Glow slider 0..1 maps to intensity 1..4; e.g. intensity 2.5 sets the slider to 0.5, and 0.5
    /// reads back as 2.5.
    /// </summary>
    private float glowValue {
        set { visGlow.value = (value-1.0f)/3.0f; }
        get { return (visGlow.value * 3.0f + 1.0f); }
    }
    /// <summary>
    /// Blur slider 0..1 maps to 0..6 iterations, rounded to the nearest; e.g. slider 0.4 gives 2.4
    /// + 0.5, truncated to 2.
    /// </summary>
    private int blurValue {
        set { visBlur.value = value/6.0f; }
        get { return (int)(visBlur.value * 6.0f + 0.5f); }
    }
    /// <summary>
    /// Brightness slider 0..1 maps to 0.2..1.0; e.g. slider 0.5 reads as 0.6.
    /// </summary>
    private float brightnessValue {
        set { visBrightness.value = (value-0.2f)/0.8f; }
        get { return visBrightness.value * 0.8f + 0.2f; }
    }

    // Use this for initialization
    void Awake() {
        contents.SetActive(false);
        // Outside tool mode the whole panel is switched off, and likewise when no scene manager
        // exists, since the back effect and note manager come from it.
        if (PlayInfo.gameMode != GameMode.TOOL) {
            gameObject.SetActive(false);
        }

        if( UIPlaySceneManager.instance != null) {
            m_backEffect = UIPlaySceneManager.instance.backEffect;
        }
        else {
            gameObject.SetActive( false);
        }
    }

    void Start() {
        uiTimeLabel.text = "00:00";
        uiTimeSlider.value = 0.0f;
        uiTimeSlider.enabled = false;
        uiTimeThumb.enabled = false;
        uiSpeedLabel.text = "x1.0";
        uiSpeedSlider.value = 1.0f;
        // OnSliderSyncChange stores the offset negated, so negating it back gives a positive time
        // whose tenths, hundredths and thousandths digits each set one slider as digit/9; e.g.
        // -0.123 gives digits 1, 2, 3 and slider values 1/9, 2/9, 3/9.
        float time = NoteSettings.SoundSyncTime*-1f;
        uiSyncSlider1.value = Mathf.Lerp(0f, 1f, (int)(time*10f)%10/9f);
        uiSyncSlider2.value = Mathf.Lerp(0f, 1f, (int)(time*100)%10/9f);
        // The small addition lifts values such as 122.9999 that come from float error up to 123
        // before truncation.
        uiSyncSlider3.value = Mathf.Lerp(0f, 1f, (int)(time*1000f+0.0005f)%10/9f);
        uiSyncLabel.text = string.Format("{0:F3}", NoteSettings.SoundSyncTime);
        m_noteMgr = UIPlaySceneManager.instance.noteManager;

        // The panel opens in the playing layout: stop button shown, time slider locked.
        uiPlayButton.gameObject.SetActive(false);
        uiStopButton.gameObject.SetActive(true);
        // Set last, so any sync-slider callback raised before this point is ignored by
        // OnSliderSyncChange and does not overwrite SoundSyncTime.
        m_bStarted = true;
    }

    void OnEnable() {
        PlayScore.onPlayComplete += OnPlayStop;
        // On the first enable Start has not run yet and m_noteMgr is still null; on later enables
        // the updater restarts if playback is still running.
        if(m_noteMgr != null && m_noteMgr.isPlaying) {
            EnableUpdate(true);
        }
        glowValue = Me.gameOption.glow;
        blurValue = Me.gameOption.blur;
        brightnessValue = Me.gameOption.brightness;
        visToggle.value = m_bShowVisualizer = Me.gameOption.visuailizer;
    }

    void OnDisable() {
        PlayScore.onPlayComplete -= OnPlayStop;

        // Settings are saved only while connected and only when a value differs; the changed
        // option is assigned back to Me.gameOption.
        if (PriveRen.Network.GameNet.isConnected) {
            GameOption option = Me.gameOption;
            if (option.glow != glowValue || option.blur != blurValue || option.brightness != brightnessValue ||
                    option.visuailizer != m_bShowVisualizer) {
                option.glow = glowValue;
                option.blur = blurValue;
                option.brightness = brightnessValue;
                option.visuailizer = m_bShowVisualizer;
                Me.gameOption = option;
            }
        }
    }

    public void OnButtonExit() {
        UIPlaySceneManager.instance.OnButtonExit();
    }

    /// <summary>
    /// Runs when the score reports completion: it pauses, reopens the panel through the toggle and
    /// rewinds the time slider to the start.
    /// </summary>
    void OnPlayStop( PlayScore playScore) {
        OnStopButton();
        uiToggleShow.value = true;
        uiTimeSlider.value = 0f;
    }

    //------------------------------------------------------------------------

    public void OnPlayButton() {
        if (!m_noteMgr.isPlaying) {
            uiTimeSlider.enabled = false;
            uiTimeSlider.GetComponent<Collider>().enabled = false;
            uiTimeThumb.enabled = false;
            // Resumes from the slider position, which the user may have moved while paused.
            m_noteMgr.Play(uiTimeSlider.value, true);

            uiPlayButton.gameObject.SetActive(false);
            uiStopButton.gameObject.SetActive(true);

            EnableUpdate( true);
        }
    }

    public void OnStopButton() {
        // Unlocking the slider lets the user scrub while paused; the updater is stopped below so
        // it does not move the slider back.
        uiTimeSlider.enabled = true;
        uiTimeSlider.GetComponent<Collider>().enabled = true;
        uiTimeThumb.enabled = true;
        m_noteMgr.Pause();

        uiPlayButton.gameObject.SetActive(true);
        uiStopButton.gameObject.SetActive(false);
        EnableUpdate(false);
    }

    public void OnResetButton() {
        // Read before OnStopButton pauses playback, so it records whether to resume.
        bool bPlaying = m_noteMgr.isPlaying;

        OnStopButton();
        uiTimeSlider.value = 0.0f;

        if( bPlaying) {
            // Restarts from zero after 0.2 seconds of scaled time, called by method name.
            Invoke("OnPlayButton", 0.2f);
        }
    }

    public void OnToggleAuto() {
        m_noteMgr.SetToolAuto(UIToggle.current.value);
    }

    public void OnSliderTimeChange() {
        if (!m_noteMgr.isInit) {
            return;
        }

        // The slider seeks only while paused, because during play UpdatePlayTime drives it. For
        // the label, e.g. value 0.5 of a 200-second track gives sec 100, shown as "01:40".
        if( m_noteMgr.isPlaying == false) {
            float value = UIProgressBar.current.value;
            m_noteMgr.Play(uiTimeSlider.value, false);

            int sec = (int)(value * PlayInfo.curMusic.noteTrack.playTime);
            uiTimeLabel.text = string.Format("{0:D2}:{1:D2}", sec / 60, sec % 60);
        }
    }

    public void OnSliderSpeedChange() {
        if (!m_noteMgr.isInit) {
            return;
        }

        // The slider value is used directly as time scale and pitch; e.g. 0.5 shows "x0.50" and
        // halves game time, which also stretches the one-second wait in UpdatePlayTime.
        float speed = UIProgressBar.current.value;
        uiSpeedLabel.text = string.Format("x{0:F2}", speed);
        Time.timeScale = speed;
        m_noteMgr.OnChangePitch(speed);
    }

    public void OnSliderSyncChange() {
        if (m_bStarted) {
            // Each slider encodes one digit as digit/9: Lerp to 0..0.9, times 10, plus 0.5, rounds
            // to 0..9. E.g. sliders 1/9, 2/9, 3/9 give 1, 2, 3, so 0.123 is stored as -0.123.
            int val1 = (int)(Mathf.Lerp(0f, 0.9f, uiSyncSlider1.value) * 10f + 0.5f);
            int val2 = (int)(Mathf.Lerp(0f, 0.9f, uiSyncSlider2.value) * 10f + 0.5f);
            int val3 = (int)(Mathf.Lerp(0f, 0.9f, uiSyncSlider3.value) * 10f + 0.5f);
            float time = val1 * 0.1f + val2 * 0.01f + val3 * 0.001f;
            time *= -1f;        // adjust for delta is negative
            NoteSettings.SoundSyncTime = time;
            uiSyncLabel.text = string.Format("{0:F3}", NoteSettings.SoundSyncTime);
            m_noteMgr.OnChangeSoundSync(time);
        }
    }

    //--------------------------------------------------------------

    public void OnEnableToggle() {
        // activeSelf is read before the SetActive below, so only real show or hide changes start
        // or stop the updater.
        if( !contents.activeSelf && UIToggle.current.value) {
            if (m_noteMgr.isPlaying) {
                uiTimeSlider.enabled = false;
                uiTimeSlider.GetComponent<Collider>().enabled = false;
                uiTimeThumb.enabled = false;
                EnableUpdate(true);
            }
        }
        else if( contents.activeSelf && !UIToggle.current.value) {
            EnableUpdate(false);
        }
        contents.SetActive(UIToggle.current.value);
    }

    void EnableUpdate(bool bEnable) {
        // Stopping by name first keeps at most one updater running, since a coroutine started by
        // name can only be stopped by name.
        StopCoroutine("UpdatePlayTime");
        if (bEnable) {
            StartCoroutine("UpdatePlayTime");
        }
    }

    IEnumerator UpdatePlayTime() {
        // The loop ends by itself once playback stops; the label shows whole seconds as mm:ss.
        while (m_noteMgr.isPlaying) {
            int sec = (int)m_noteMgr.currentTime;
            uiTimeLabel.text = string.Format("{0:D2}:{1:D2}", sec / 60, sec % 60);
            uiTimeSlider.value = m_noteMgr.currentPos;

            yield return new WaitForSeconds(1.0f);
        }
    }

    //--------------------------------------

    public void OnSliderGlow() {
        m_backEffect.glowEffect.glowIntensity = glowValue;
    }

    public void OnSliderBlur() {
        m_backEffect.glowEffect.blurIterations = blurValue;
    }

    public void OnSliderBrightness() {
        m_backEffect.SetBrightness(brightnessValue);
    }

    /// <summary>
    /// Mirrors the visualizer toggle so OnDisable can compare it and save it.
    /// </summary>
    bool m_bShowVisualizer;
    public void OnToggleVisualizer() {
        m_bShowVisualizer = UIToggle.current.value;
        m_backEffect.SetVisualizer(m_bShowVisualizer);
    }

    public void OnToggleVis() {
        visObject.SetActive(UIToggle.current.value);
    }

    public void OnToggleSync() {
        syncObject.SetActive(UIToggle.current.value);
    }
}
