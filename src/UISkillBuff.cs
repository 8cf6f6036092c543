/*
 * Shows one timed buff icon. A primary buff shows the stone icon and type, and a secondary buff
 * shows the buff icon. A fill bar grows over the stone's duration. When the time runs out,
 * StopBuff hides the object and reports to onCooldownComplete. The timer stops while UINoteManager
 * is paused, and the flags are cleared when the object is disabled.
 */
using UnityEngine;

public class UISkillBuff : MonoBehaviour
{
    /// <summary>
    /// Used as the duration when a stone's duration is zero or negative.
    /// </summary>
    private const float DefaultCooldownTime = 2f;

    public GameObject               stoneObject;
    public GameObject               buffObject;
    public SpriteRenderer           stoneIcon;
    public SpriteRenderer           stoneType;
    public SpriteRenderer           buffIcon;
    public SpriteFilled             stoneTimeout;
    /// <summary>
    /// Called from StopBuff with this instance, whether StopBuff was reached by the timer or called
    /// directly.
    /// </summary>
    public System.Action<UISkillBuff> onCooldownComplete;

    public bool                     isActive { get; private set; }
    public bool                     isReceive { get; private set; }
    /// <summary>
    /// After either Set method, exactly one of isPrimary and isSecondary is true, because each
    /// setter clears the other attribute.
    /// </summary>
    public bool                     isPrimary { get { return primaryAttr != PriveRen.PrimaryAttribute.None; } }
    public bool                     isSecondary { get { return secondaryAttr != PriveRen.SecondaryAttribute.None; } }
    public PriveRen.PrimaryAttribute    primaryAttr { get; private set; }
    public PriveRen.SecondaryAttribute  secondaryAttr { get; private set; }

    private float                   m_time;
    private float                   m_duration;

    private bool                    m_isPause;

    void Awake()
    {
        isActive = false;
        isReceive = false;
        primaryAttr = PriveRen.PrimaryAttribute.None;
        secondaryAttr = PriveRen.SecondaryAttribute.None;
    }

    void OnEnable()
    {
        UINoteManager.onPause += OnPause;
        UINoteManager.onResume += OnResume;
    }

    void OnDisable()
    {
        UINoteManager.onPause -= OnPause;
        UINoteManager.onResume -= OnResume;
        // Deactivation is the only path that clears isActive, so StopBuff leaves the buff inactive
        // through this handler.
        m_isPause = false;
        isActive = false;
        isReceive = false;
    }

    void Update()
    {
        if (m_isPause) return;

        m_time += Time.deltaTime;
        // The fill rises from 0 to 1. For example, with a duration of 2 the fill is 0.25 after 0.5
        // seconds.
        if (m_time <= m_duration)
        {
            stoneTimeout.fillAmount = Mathf.Lerp(0f, 1f, m_time / m_duration);
        }
        else
        {
            // StopBuff deactivates the GameObject, so Update stops running after this frame.
            StopBuff();
        }
    }

    private void OnPause()
    {
        m_isPause = true;
    }

    private void OnResume()
    {
        m_isPause = false;
    }

    public void SetPrimaryBuff(PriveRen.Stone stone, bool receive)
    {
        // Activating first runs OnEnable, which subscribes to the pause events before the timer
        // restarts.
        this.gameObject.SetActive(true);
        isActive = true;
        isReceive = receive;
        primaryAttr = stone.attribute;
        secondaryAttr = PriveRen.SecondaryAttribute.None;
        stoneIcon.sprite = UIPlaySceneManager.instance.stoneSprites.GetPrimary(primaryAttr);
        stoneType.sprite = UIPlaySceneManager.instance.stoneSprites.GetType(stone.type);
        stoneObject.SetActive(true);
        buffObject.SetActive(false);
        stoneTimeout.fillAmount = 0f;
        m_time = 0f;
        m_duration = (stone.duration > 0f) ? stone.duration : DefaultCooldownTime;
    }

    public void SetSecondaryBuff(PriveRen.Stone stone, PriveRen.SecondaryAttribute attr, bool receive)
    {
        this.gameObject.SetActive(true);
        isActive = true;
        isReceive = receive;
        secondaryAttr = attr;
        // Clearing the primary attribute keeps isPrimary false for a secondary buff.
        primaryAttr = PriveRen.PrimaryAttribute.None;
        buffIcon.sprite = UIPlaySceneManager.instance.stoneSprites.GetSecondary(attr);
        stoneObject.SetActive(false);
        buffObject.SetActive(true);
        stoneTimeout.fillAmount = 0f;
        m_time = 0f;
        m_duration = (stone.duration > 0f) ? stone.duration : DefaultCooldownTime;
    }

    public void StopBuff()
    {
        this.gameObject.SetActive(false);
        if (onCooldownComplete != null)
        {
            onCooldownComplete(this);
        }
    }
}
