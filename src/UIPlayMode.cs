/*
 * Popup for mirror mode, speed mode, speed lock and the single-play ranker display. OpenPanel
 * copies these settings from the player's game options into member fields and widgets. The prev
 * and next buttons and the toggles change only those copies, and OnButtonClose writes them back
 * when any of them differs, then closes. The back button is routed to OnButtonClose, so it saves
 * changes too.
 */
using UnityEngine;
using PriveRen;

//-------------------------------------------------
//
// Play Mode Panel.
//
//-------------------------------------------------
public class UIPlayMode : UIPopupPanel
{
    //-------------------------------------------------
    //
    // Inspector
    //
    //-------------------------------------------------
    public UILabel  mirrorMode;
    public UILabel  speedMode;
    public UIToggle toggleSpeedLock;
    public UIToggle toggleShowRanker;

    //-------------------------------------------------
    //
    // Member Variables
    //
    //-------------------------------------------------
    MirrorMode      m_mirrorMode;
    /// <summary>
    /// Staged values: nothing reaches Me.gameOption until the panel closes.
    /// </summary>
    SpeedMode       m_speedMode;
    bool            m_showRanker;
    bool            m_speedLock;

    //-------------------------------------------------
    //
    // OnEnable, OnDisable
    //
    //-------------------------------------------------
    void OnEnable()
    {
        UISceneManager.onBackButton += OnButtonClose;

        OpenTween(null);
    }

    void OnDisable()
    {
        UISceneManager.onBackButton -= OnButtonClose;
    }

    //-------------------------------------------------
    //
    // Open Panel.
    //
    //-------------------------------------------------
    public void OpenPanel()
    {
        gameObject.SetActive(true);

        ChangeMirror(PriveRen.Me.gameOption.mirror);
        ChangeSpeed(PriveRen.Me.gameOption.speed);

        m_speedLock = PriveRen.Me.gameOption.speedLock;
        m_showRanker = PriveRen.Me.gameOption.singleRanker;

        // Set without notification so loading the stored values does not run the toggle handlers.
        toggleSpeedLock.Set(m_speedLock, false);
        toggleShowRanker.Set(m_showRanker, false);
    }

    //-------------------------------------------------
    //
    // Change Mirror Mode.
    //
    //-------------------------------------------------
    private void ChangeMirror(MirrorMode mode)
    {
        mirrorMode.text = mode.ToText();
        m_mirrorMode = mode;
    }

    //-------------------------------------------------
    //
    // Change Speed Mode.
    //
    //-------------------------------------------------
    private void ChangeSpeed(SpeedMode mode)
    {
        // The speed label puts an "x" before the mode's text.
        speedMode.text = string.Format("x{0}", mode.ToText());
        m_speedMode = mode;
    }

    //-------------------------------------------------
    //
    // Mirror Prev Button Click.
    //
    //-------------------------------------------------
    public void OnButtonMirroPrev()
    {
        // Steps the mirror mode back one enum value and wraps from None to All.
        if(m_mirrorMode > MirrorMode.None)
            ChangeMirror(m_mirrorMode - 1);
        else
            ChangeMirror(MirrorMode.All);
    }

    //-------------------------------------------------
    //
    // Mirror Next Button Click.
    //
    //-------------------------------------------------
    public void OnButtonMirrorNext()
    {
        // Steps the mirror mode forward one enum value and wraps from All back to None.
        if(m_mirrorMode < MirrorMode.All)
            ChangeMirror(m_mirrorMode + 1);
        else
            ChangeMirror(MirrorMode.None);
    }

    //-------------------------------------------------
    //
    // Speed Prev Button Click.
    //
    //-------------------------------------------------
    public void OnButtonSpeedPrev()
    {
        // Steps back one enum value while above SPEED_115; at or below it, jumps to SPEED_85.
        if(m_speedMode > SpeedMode.SPEED_115)
            ChangeSpeed(m_speedMode - 1);
        else
            ChangeSpeed(SpeedMode.SPEED_85);
    }

    //-------------------------------------------------
    //
    // Speed Next Button Click.
    //
    //-------------------------------------------------
    public void OnButtonSpeedNext()
    {
        // Steps forward one enum value until SPEED_85, after which it wraps to SPEED_05.
        if(m_speedMode < SpeedMode.SPEED_85)
            ChangeSpeed(m_speedMode + 1);
        else
            ChangeSpeed(SpeedMode.SPEED_05);
    }

    //-------------------------------------------------
    //
    // Show Ranker Toggle change.
    //
    //-------------------------------------------------
    public void OnToggleShowRanker()
    {
        m_showRanker = UIToggle.current.value;
    }

    //-------------------------------------------------
    //
    // Speeding Lock Toggle change.
    //
    //-------------------------------------------------
    public void OnToggleSpeedLock()
    {
        m_speedLock = UIToggle.current.value;
    }

    //-------------------------------------------------
    //
    // Close Panel.
    //
    //-------------------------------------------------
    public void OnButtonClose()
    {
        // 변경된 내용이 있으면 Option 변경.
        if(PriveRen.Me.gameOption.speed != m_speedMode ||
           PriveRen.Me.gameOption.mirror != m_mirrorMode ||
           PriveRen.Me.gameOption.singleRanker != m_showRanker ||
           PriveRen.Me.gameOption.speedLock != m_speedLock)
        {
            // The options are read into a local, changed, and assigned back through the
            // Me.gameOption property, so its setter receives all four new values together.
            GameOption  option = PriveRen.Me.gameOption;

            option.speed = m_speedMode;
            option.mirror = m_mirrorMode;
            option.singleRanker = m_showRanker;
            option.speedLock = m_speedLock;

            PriveRen.Me.gameOption = option;
        }

        CloseTween();
    }
}
