/*
 * Options screen for the audio visualizer and glow effect, with three presets, a user preset,
 * three sliders and two on/off toggles. Start loads the player's saved values, turns on the preset
 * toggle that matches them, and creates the visualizer if it is enabled. Picking a preset copies
 * its values into m_curOption and moves the sliders, while moving a slider under an active preset
 * saves the values as the user preset and switches to it. Slider handlers apply each value to the
 * glow effect and visualizer at once, but the player's options change only in OnButtonAccept.
 * While enabled it hides the main menu background and music and plays its own audio, and OnDisable
 * restores them and runs the callback given to OpenOption once.
 */
using UnityEngine;
using PriveRen;

public class UISettingVisualizer : MonoBehaviour
{
    //------------------------------------------
    //
    // Visual Option Class
    //
    //------------------------------------------
    struct VisOption
    {
        /// <summary>
        /// Glow intensity, blur iterations and brightness, in the same units the slider accessors
        /// produce.
        /// </summary>
        public float    glow;
        public int      blur;
        public float    brightness;

        //------------------------------------------
        //
        // Constructor
        //
        //------------------------------------------
        public VisOption(float glow, int blur, float brightness)
        {
            this.glow = glow;
            this.blur = blur;
            this.brightness = brightness;
        }

        //------------------------------------------
        //
        // Is this equals other visual option?
        //
        //------------------------------------------
        public bool Equal(VisOption other)
        {
            // Floats are compared with a 0.001 tolerance because values pass through slider
            // fractions, and a glow of 1.49 read back from a slider need not equal the stored 1.49
            // exactly.
            return (Mathf.Abs(this.glow - other.glow) < 0.001f &&
                    this.blur == other.blur &&
                    Mathf.Abs(this.brightness - other.brightness) < 0.001f);
        }

        //-------------------------------------------
        //
        // Make to string.
        //
        //-------------------------------------------
        public override string ToString()
        {
            return string.Format("glow:{0} blur:{1} brightness:{2}", this.glow, this.blur, this.brightness);
        }

        //------------------------------------------
        //
        // Reserved options.
        //
        //------------------------------------------
        public static VisOption Default = new VisOption(1.49f, 2, 0.33f);
        /// <summary>
        /// Default and Set1 hold the same values; Start matches the saved option against Set1, Set2
        /// and Set3 in that order.
        /// </summary>
        public static VisOption Set1    = new VisOption(1.49f, 2, 0.33f);
        public static VisOption Set2    = new VisOption(1.28f, 2, 1.00f);
        public static VisOption Set3    = new VisOption(1.53f, 6, 0.364f);
    }

    //------------------------------------------
    //
    // Inspector Value.
    //
    //------------------------------------------
    public GameObject   visualizerPrefab;
    public UILabel      labelFPS;

    public GameObject   glowShaderObject;
    public GlowEffect   glowEffect;

    public UISlider     sliderGlow;
    public UISlider     sliderBlur;
    public UISlider     sliderBrightness;

    public UIToggle     toggleSet1;
    public UIToggle     toggleSet2;
    public UIToggle     toggleSet3;
    public UIToggle     toggleUser;
    public UIToggle     toggleVis;
    public UIToggle     toggleGlow;

    //------------------------------------------
    //
    // Member Variables.
    //
    //------------------------------------------
    private Visualizer	m_visualizer;
    /// <summary>
    /// Visualizer and glow shader switches as staged on this screen; OnButtonAccept stores them.
    /// </summary>
    private bool		m_bVisuailizer;
    private bool		m_bGlowShader;

    /// <summary>
    /// m_curOption is what the effect currently shows; m_userOption is the user preset, loaded
    /// again when the user toggle turns on.
    /// </summary>
    private VisOption	m_curOption;
    private VisOption	m_userOption;

    /// <summary>
    /// True while SetOption moves the sliders, so the slider handlers apply the values without
    /// switching to the user preset.
    /// </summary>
    private bool		m_bSetMode;
    /// <summary>
    /// Run once from OnDisable and then cleared, whether the screen was accepted or closed.
    /// </summary>
    private System.Action	m_onCallback;

    //------------------------------------------
    //
    // Awake! HahaHa
    //
    //------------------------------------------
    void Awake()
    {
        // The glow shader object starts hidden; OnToggleGlowShader is the only code here that
        // shows it.
        glowShaderObject.SetActive(false);
    }

    //------------------------------------------
    //
    // Use this for initialization
    //
    //------------------------------------------
    void Start()
    {
        GameOption  option = PriveRen.Me.gameOption;

        m_userOption = new VisOption(option.glow, option.blur, option.brightness);

        m_bVisuailizer = option.visuailizer;
        m_bGlowShader = option.glowShader;

        // A saved option that matches no preset within the tolerance selects the user toggle,
        // whose handler OnToggleSet4 loads m_userOption.
        if(m_userOption.Equal(VisOption.Set1))
            toggleSet1.value = true;
        else if(m_userOption.Equal(VisOption.Set2))
            toggleSet2.value = true;
        else if(m_userOption.Equal(VisOption.Set3))
            toggleSet3.value = true;
        else
            toggleUser.value = true;

        toggleVis.value = m_bVisuailizer;
        toggleGlow.value = m_bGlowShader;

        SetVisualizer(m_bVisuailizer);
    }

    //------------------------------------------
    //
    // OnEnable, OnDisable
    //
    //------------------------------------------
    void OnEnable()
    {
        UISceneManager.onBackButton += OnButtonClose;

        if(UIMainSceneManager.instance != null)
        {
            UIMainSceneManager.instance.mainBG.gameObject.SetActive(false);
            UIMainSceneManager.instance.mainMode.SetActive(false);
            UIMainSceneManager.instance.mainSound.StopBGM();
        }

        // Clearing only depth leaves whatever was drawn before this camera showing, instead of a
        // solid background color.
        if(UICamera.currentCamera != null)
            UICamera.currentCamera.clearFlags = CameraClearFlags.Depth;

        // This screen's AudioSource plays while it is open, and the visualizer reads from the same
        // source.
        GetComponent<AudioSource>().Play();
    }

    void OnDisable()
    {
        UISceneManager.onBackButton -= OnButtonClose;

        GetComponent<AudioSource>().Stop();

        if(UIMainSceneManager.instance != null)
        {
            UIMainSceneManager.instance.mainBG.gameObject.SetActive(true);
            UIMainSceneManager.instance.mainMode.SetActive(true);
            UIMainSceneManager.instance.mainSound.PlayBGM();
        }

        if(UICamera.currentCamera != null)
            UICamera.currentCamera.clearFlags = CameraClearFlags.SolidColor;

        // The callback runs after the main menu is restored, and is cleared so a later disable
        // does not call it again.
        if(m_onCallback != null)
        {
            m_onCallback();

            m_onCallback = null;
        }
    }

    void Update()
    {
        UpdateFPS();
    }

    //-------------------------------------------
    //
    // Update FPS
    //
    //-------------------------------------------
    private int		qty = 0;
    private float 	avgFPS = 0.0f;
    private float	interval = 0.0f;

    void UpdateFPS()
    {
        qty++;
        // Running mean of per-frame rates: frames of 0.02 s and 0.04 s give 50, then 50 + (25 -
        // 50) / 2 = 37.5.
        avgFPS += (1.0f / Time.deltaTime - avgFPS) / qty;
        interval += Time.deltaTime;
        // Every half second the average is shown, colored green above 50, yellow above 30 and red
        // otherwise, and the sums restart.
        if(interval >= 0.5f)
        {
            labelFPS.text = string.Format("{0} FPS", (int)avgFPS);
            if(avgFPS > 50.0f)
                labelFPS.color = Color.green;
            else if(avgFPS > 30.0f)
                labelFPS.color = Color.yellow;
            else
                labelFPS.color = Color.red;

            qty = 0;
            avgFPS = 0.0f;
            interval = 0.0f;
        }
    }

    //------------------------------------------
    //
    // Glow value accessor.
    //
    //------------------------------------------
    private float glowValue
    {
        // Maps slider 0 to 1 onto glow 1 to 4; the setter inverts it, so a glow of 1.49 puts the
        // slider at about 0.163.
        get { return sliderGlow.value * 3.0f + 1.0f; }
        set { sliderGlow.value = (value - 1.0f) / 3.0f; }
    }

    //------------------------------------------
    //
    // Blur value accessor
    //
    //------------------------------------------
    private int blurValue
    {
        // Maps the slider onto 0 to 6 blur iterations, rounding to the nearest whole number:
        // slider 0.45 gives 2.7 + 0.5 = 3.2, which is 3.
        get { return (int)(sliderBlur.value * 6.0f + 0.5f); }
        set { sliderBlur.value = value / 6.0f; }
    }

    //------------------------------------------
    //
    // Brightness value accessor.
    //
    //------------------------------------------
    private float brightnessValue
    {
        // Maps slider 0 to 1 onto brightness 0.2 to 1.0; a brightness of 0.33 puts the slider at
        // 0.1625.
        get { return sliderBrightness.value * 0.8f + 0.2f; }
        set { sliderBrightness.value = (value - 0.2f) / 0.8f; }
    }

    //------------------------------------------
    //
    // Open Option Panel.
    //
    //------------------------------------------
    public void OpenOption(System.Action callback)
    {
        // The callback is stored before activation, so it is in place when OnDisable later runs
        // it.
        m_onCallback = callback;

        gameObject.SetActive(true);
    }

    //------------------------------------------
    //
    // Accept Option.
    //
    //------------------------------------------
    public void OnButtonAccept()
    {
        // Only this path writes to the player's options, taking the slider values from
        // m_curOption; deactivating afterwards runs OnDisable and the stored callback.
        GameOption  option = PriveRen.Me.gameOption;

        option.glow = m_curOption.glow;
        option.blur = m_curOption.blur;
        option.brightness = m_curOption.brightness;
        option.visuailizer = m_bVisuailizer;
        option.glowShader = m_bGlowShader;

        PriveRen.Me.gameOption = option;

        gameObject.SetActive(false);
    }

    //------------------------------------------
    //
    // Close Option.
    //
    //------------------------------------------
    public void OnButtonClose()
    {
        // Closes without writing the staged values to the player's options; OnDisable still runs
        // the callback.
        gameObject.SetActive(false);
    }

    //------------------------------------------
    //
    // Set 1 Turn on Event
    //
    //------------------------------------------
    public void OnToggleSet1()
    {
        if(UIToggle.current.value)
            SetOption(VisOption.Set1);
    }

    //------------------------------------------
    //
    // Set 2 Turn on Event
    //
    //------------------------------------------
    public void OnToggleSet2()
    {
        if(UIToggle.current.value)
            SetOption(VisOption.Set2);
    }

    //------------------------------------------
    //
    // Set 3 Turn on Event.
    //
    //------------------------------------------
    public void OnToggleSet3()
    {
        if(UIToggle.current.value)
            SetOption(VisOption.Set3);
    }

    //------------------------------------------
    //
    // User Set Turn on.
    //
    //------------------------------------------
    public void OnToggleSet4()
    {
        // Turning on loads the saved user values; turning off first keeps the current values as
        // the user preset.
        if(UIToggle.current.value)
            SetOption(m_userOption);
        else
            m_userOption = m_curOption;
    }

    //------------------------------------------
    //
    // Visualize Turn On.
    //
    //------------------------------------------
    public void OnToggleVisualization()
    {
        m_bVisuailizer = UIToggle.current.value;

        SetVisualizer(UIToggle.current.value);
    }

    public void OnToggleGlowShader()
    {
        m_bGlowShader = UIToggle.current.value;

        glowEffect.enabled = m_bGlowShader;
        // The glow component and its object follow the toggle together.
        glowShaderObject.SetActive(m_bGlowShader);

        if(m_visualizer != null)
        {
            // With the glow shader on, the visualizer follows the brightness value; with it off,
            // it uses a fixed 0.45.
            if(m_bGlowShader) m_visualizer.SetBrightness(m_curOption.brightness);
            else              m_visualizer.SetBrightness(0.45f);
        }
    }

    //------------------------------------------
    //
    // Change Glow Event
    //
    //------------------------------------------
    public void OnSliderGlow()
    {
        // When a slider moves under an active preset, the edited values become the user preset
        // before toggleUser turns on, because turning it on loads m_userOption through
        // OnToggleSet4 and would otherwise undo the drag.
        if(!m_bSetMode && !toggleUser.value)
        {
            m_curOption.glow = glowValue;
            m_userOption = m_curOption;

            toggleUser.value = true;
        }

        // The value is applied in every case, including while SetOption is moving the slider.
        glowEffect.glowIntensity = m_curOption.glow = glowValue;
    }

    //------------------------------------------
    //
    // Change Blur Event.
    //
    //------------------------------------------
    public void OnSliderBlur()
    {
        if(!m_bSetMode && !toggleUser.value)
        {
            m_curOption.blur = blurValue;
            m_userOption = m_curOption;

            toggleUser.value = true;
        }

        glowEffect.blurIterations = m_curOption.blur = blurValue;
    }

    //------------------------------------------
    //
    // Change Brightness Event.
    //
    //------------------------------------------
    public void OnSliderBrightness()
    {
        if(!m_bSetMode && !toggleUser.value)
        {
            m_curOption.brightness = brightnessValue;
            m_userOption = m_curOption;

            toggleUser.value = true;
        }

        m_curOption.brightness = brightnessValue;

        // Brightness also tints the glow grey: 0.33 gives red, green and blue of 0.33 each.
        glowEffect.glowTint = Color.Lerp(Color.black, Color.white, m_curOption.brightness);

        if(m_visualizer != null)
        {
            m_visualizer.SetBrightness(m_curOption.brightness);
        }
    }

    //------------------------------------------
    //
    // Set Option
    //
    //------------------------------------------
    private void SetOption(VisOption option)
    {
        m_curOption = option;

        // The flag is raised around the three slider assignments, so handlers that run from those
        // changes see it set.
        m_bSetMode = true;

        glowValue = m_curOption.glow;
        blurValue = m_curOption.blur;
        brightnessValue = m_curOption.brightness;

        m_bSetMode = false;
    }

    //------------------------------------------
    //
    // Set Visualize.
    //
    //------------------------------------------
    private void SetVisualizer(bool bActive)
    {
        // The visualizer is created once, on its first activation, and after that is only shown or
        // hidden.
        if(bActive && m_visualizer == null)
        {
            GameObject  visObject;
            Transform   tr;

            visObject = Instantiate(visualizerPrefab) as GameObject;
            tr = visObject.transform;
            // Parented under the glow effect and put on its layer, far along the local z axis,
            // scaled 800 by 400 and facing the same way.
            tr.parent = glowEffect.transform;
            tr.localPosition = new Vector3(0, 0, 32000.0f);
            tr.localRotation = Quaternion.identity;
            tr.localScale = new Vector3(800, 400, 0);
            visObject.layer = glowEffect.gameObject.layer;

            m_visualizer = visObject.GetComponent<Visualizer>();
            // It is fed this screen's AudioSource, which OnEnable plays.
            m_visualizer.SetAudio(GetComponent<AudioSource>());
        }

        if(m_visualizer != null)
        {
            m_visualizer.gameObject.SetActive(bActive);

            // Same brightness rule as OnToggleGlowShader.
            if(m_bGlowShader) m_visualizer.SetBrightness(m_curOption.brightness);
            else              m_visualizer.SetBrightness(0.45f);
        }
    }
}
