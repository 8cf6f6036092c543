/*
 * Shows one player's status panel during play: photo, name, score, HP and, in stone-based modes,
 * MP, stone use and buff effects, plus a network connection light. OnEnable subscribes to scene,
 * network and score events and picks one of two inspector layouts, HPMode or MPMode. It then
 * caches that layout's sliders and HP label so the score handlers write to whichever layout is
 * visible. OnDisable removes the same set of handlers, using the m_bSkillMode value chosen at
 * enable time. OnInit fills in the player's identity and resets the score when the note manager
 * initialises.
 */
using UnityEngine;
using PriveRen.Network;

public class UIPlaySingleUser : MonoBehaviour
{
    public UIPlayUserPhoto userPhoto;
    public TextMesh userName;
    public HPMode hpMode;
    public MPMode mpMode;
    public UISpriteScore spriteScore;
    public UIScoreAddEffect addEffect;
    public UIPlayUseSkill useSkillEffect;
    public UIPlayUserBuff userBuff;
    public SpriteRenderer onlineStatus;

    /// <summary>
    /// Set in OnEnable from the game mode and read again in OnDisable, so the stone and MP handlers
    /// removed are exactly those that were added, even if the game mode changes while this is
    /// enabled.
    /// </summary>
    private bool m_bSkillMode;

    /// <summary>
    /// Points at the HP slider of whichever layout OnEnable activated; OnChangeHP writes through
    /// this rather than through hpMode or mpMode directly.
    /// </summary>
    private UISliderEffect m_sliderHP;
    /// <summary>
    /// Stays null in the HP-only layout, which has no MP slider.
    /// </summary>
    private UISliderEffect m_sliderMP;
    private UIPlayHPLabel m_labelHP;

    private void Awake()
    {
    }

    private void Start()
    {
        // Only the initial colour comes from the current connection state; afterwards only the
        // connect and disconnect events change it.
        onlineStatus.color = GameNet.isConnected ? Color.green : Color.red;
    }

    private void OnEnable()
    {
        UINoteManager.onInit += OnInit;
        PriveRen.Network.GameNet.onConnect += OnNetConnect;
        PriveRen.Network.GameNet.onDisconnect += OnNetDisconnect;

        // These are bound straight to the child components' methods, so score numbers and
        // add-score effects reach them without passing through this class.
        PriveRen.PlayScore.onScoreEvent += spriteScore.SetValue;
        PriveRen.PlayScore.onAddScoreEvent += addEffect.OnAddScore;
        PriveRen.PlayScore.onHPEvent += OnChangeHP;
        PriveRen.PlayScore.onReceiveStoneEvent += OnReceiveStone;

        // Campaign, mission, tool and festival modes use stones and MP; every other mode gets the
        // HP-only layout.
        if (PriveRen.PlayInfo.gameMode == PriveRen.GameMode.CAMPAIGN ||
            PriveRen.PlayInfo.gameMode == PriveRen.GameMode.MISSION ||
            PriveRen.PlayInfo.gameMode == PriveRen.GameMode.TOOL ||
            PriveRen.PlayInfo.gameMode == PriveRen.GameMode.FESTIVAL)
        {
            m_bSkillMode = true;
        }
        else
        {
            m_bSkillMode = false;
        }

        if (m_bSkillMode)
        {
            // These handlers are added only in stone-based modes, and OnDisable removes them under
            // the same condition.
            PriveRen.PlayScore.onResetBuff += OnResetBuff;
            PriveRen.PlayScore.onMPEvent += OnChangeMP;
            PriveRen.PlayScore.onUseStoneEvent += OnUseStone;
            PriveRen.PlayScore.onAddPassiveBuffEvent += userBuff.OnAddPassive;
            PriveRen.PlayScore.onActivePassiveBuffEvent += userBuff.OnActivePassive;
            PriveRen.PlayScore.onRemovePassiveBuffEvent += userBuff.OnRemovePassive;

            hpMode.gameObject.SetActive(false);
            mpMode.gameObject.SetActive(true);
            m_sliderHP = mpMode.sliderHP;
            m_sliderMP = mpMode.sliderMP;
            m_labelHP = mpMode.labelHP;
        }
        else
        {
            hpMode.gameObject.SetActive(true);
            mpMode.gameObject.SetActive(false);
            m_sliderHP = hpMode.sliderHP;
            // OnChangeMP checks for this null, so an MP event in the HP-only layout is ignored.
            m_sliderMP = null;
            m_labelHP = hpMode.labelHP;
        }
    }

    private void OnDisable()
    {
        UINoteManager.onInit -= OnInit;
        PriveRen.Network.GameNet.onConnect -= OnNetConnect;
        PriveRen.Network.GameNet.onDisconnect -= OnNetDisconnect;

        PriveRen.PlayScore.onScoreEvent -= spriteScore.SetValue;
        PriveRen.PlayScore.onAddScoreEvent -= addEffect.OnAddScore;
        PriveRen.PlayScore.onHPEvent -= OnChangeHP;
        PriveRen.PlayScore.onReceiveStoneEvent -= OnReceiveStone;

        if (m_bSkillMode)
        {
            PriveRen.PlayScore.onResetBuff -= OnResetBuff;
            PriveRen.PlayScore.onMPEvent -= OnChangeMP;
            PriveRen.PlayScore.onUseStoneEvent -= OnUseStone;
            PriveRen.PlayScore.onAddPassiveBuffEvent -= userBuff.OnAddPassive;
            PriveRen.PlayScore.onActivePassiveBuffEvent -= userBuff.OnActivePassive;
            PriveRen.PlayScore.onRemovePassiveBuffEvent -= userBuff.OnRemovePassive;
        }
    }

    private void OnInit()
    {
        userPhoto.SetImage(PriveRen.PlayInfo.playUser.image, PriveRen.PlayInfo.playUser.name);
        userName.text = PriveRen.PlayInfo.playUser.name;
        spriteScore.value = 0;
        addEffect.Init();
    }

    private void OnNetConnect()
    {
        onlineStatus.color = Color.green;
    }

    private void OnNetDisconnect()
    {
        onlineStatus.color = Color.red;
    }

    private void OnResetBuff()
    {
        userBuff.Reset();
        useSkillEffect.Reset();
    }

    /// <summary>
    /// Works for either layout because OnEnable cached the visible layout's controls: value drives
    /// the slider, and the label receives value together with cur and max.
    /// </summary>
    private void OnChangeHP(float value, float cur, float max)
    {
        m_sliderHP.value = value;
        m_labelHP.SetHP(value, cur, max);
    }

    private void OnChangeMP(float value)
    {
        if (m_sliderMP != null)
        {
            m_sliderMP.value = value;
        }
    }

    private void OnUseStone(int slot_id, PriveRen.Stone stone)
    {
        // The activation effect and the buff display both receive the same stone; the slot number
        // is not used here.
        useSkillEffect.ActiveStone(stone);
        userBuff.UseStone(stone);
    }

    /// <summary>
    /// Subscribed in every game mode, unlike the other stone handlers.
    /// </summary>
    public void OnReceiveStone(PriveRen.Stone stone)
    {
        userBuff.ReceiveStone(stone);
    }

    /// <summary>
    /// Inspector-filled group for the layout without MP: a root object to show or hide, an HP
    /// slider and an HP label.
    /// </summary>
    [System.Serializable]
    public class HPMode
    {
        public GameObject gameObject;
        public UISliderEffect sliderHP;
        public UIPlayHPLabel labelHP;
    }

    /// <summary>
    /// Inspector-filled group for the stone-based layout; it adds an MP slider to the HP controls.
    /// </summary>
    [System.Serializable]
    public class MPMode
    {
        public GameObject gameObject;
        public UISliderEffect sliderHP;
        public UISliderEffect sliderMP;
        public UIPlayHPLabel labelHP;
    }
}
