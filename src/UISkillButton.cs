/*
 * Drives one skill slot button in the play scene. SetStone binds the slot, stone and PlayScore.
 * Each frame, Update enables the collider only when items remain and there is enough mana. A press
 * asks PlayScore to use the stone. For item stones it lowers the local count and queues a server
 * consume request, which RequestUseItem sends one at a time. A successful use starts a cooldown
 * sweep and raises onCoolTimeOnce. Other code can force a lock or a one-second cooldown.
 */
using System.Collections;
using UnityEngine;
using PriveRen;

public class UISkillButton : MonoBehaviour
{
    /// <summary>
    /// Keeps a back and a front text mesh showing the same item count.
    /// </summary>
    [System.Serializable]
    public class ItemCount
    {
        public MeshRenderer textBack;
        public MeshRenderer textFront;
        public TextMesh     itemCountBack;
        public TextMesh     itemCountFront;
        public Color        transColor = new Color(1f, 1f, 1f, 0.5f);

        public bool enabled
        {
            // The getter reads only the front renderer. The setter keeps both renderers in step.
            get { return textFront.enabled; }
            set
            {
                textFront.enabled = textBack.enabled = value;
            }
        }

        public string text
        {
            set { itemCountBack.text = itemCountFront.text = value; }
        }

        public bool translucent
        {
            set
            {
                // The colour changes only while the count is visible, so a hidden count keeps its
                // last colour.
                if (enabled)
                {
                    var color = (value) ? transColor : Color.white;
                    itemCountFront.color = color;
                    itemCountBack.color = color;
                }
            }
        }
    }

    /// <summary>
    /// A static event, shared by all buttons, raised after any button starts a normal cooldown.
    /// </summary>
    public static event System.Action<UISkillButton> onCoolTimeOnce;

    public SpriteRenderer           stoneIcon;
    public SpriteRenderer           stoneType;
    public SpriteRenderer           stoneRank;
    public ItemCount                itemCount;
    public UITexture                stoneCoolTime;
    public SpriteRenderer           reactiveFx;
    public UITweener                reactiveTween;
    public UITweener                enableTween;
    public GameObject               needManaObject;
    public GameObject               lockObject;
    public SpriteRenderer           lockSprite;

    private int                     m_slotID;
    private Stone                   m_stone;
    private PlayScore               m_playScore;
    private bool                    m_bCoolTime;
    private bool                    m_bLockSkill;
    private Coroutine               m_lockRoutine;
    private bool                    m_bEmptyCount;
    /// <summary>
    /// m_usedCount counts local item uses not yet sent and confirmed. m_bRequest is true while a
    /// consume request is in flight.
    /// </summary>
    private int                     m_itemCount;
    private int                     m_usedCount;
    private bool                    m_bRequest;
    private Collider                m_collider;

    /// <summary>
    /// The setter calls SetButtonEnable only on a real change, so the reactive effect plays once
    /// for each switch to enabled.
    /// </summary>
    private bool buttonEnabled
    {
        get { return m_collider.enabled; }
        set
        {
            if (m_collider.enabled != value)
            {
                SetButtonEnable(value);
            }
        }
    }

    void Awake()
    {
        m_collider = GetComponent<Collider>();
        reactiveTween.enabled = false;
        lockObject.SetActive(false);
        stoneCoolTime.depth = 1;
    }

    void OnDisable()
    {
        m_bCoolTime = false;
        stoneCoolTime.enabled = false;
        reactiveFx.enabled = false;
        reactiveTween.enabled = false;
        lockObject.SetActive(false);
    }

    void Update ()
    {
        // Only one request is in flight at a time. For example, three quick presses give
        // m_usedCount 3, which is sent as three requests, one after another.
        if (m_usedCount > 0 && !m_bRequest)
        {
            RequestUseItem();
        }

        // While a cooldown runs, its coroutine owns the button state and Update leaves it alone.
        if (m_bCoolTime) return;
        buttonEnabled = !m_bEmptyCount && m_playScore.curMP >= m_stone.manaCost;
    }

    void OnPress(bool pressed)
    {
        if (enabled && pressed)
        {
            if (m_bLockSkill) return;
            if (m_bEmptyCount) return;

            // If UseStone returns false, the press changes nothing.
            if (m_playScore.UseStone(m_slotID, m_stone))
            {
                if (m_stone.type == StoneType.Item)
                {
                    m_usedCount++;
                    m_itemCount--;
                    itemCount.text = m_itemCount.ToString();
                    // Using the last item returns before any cooldown, so onCoolTimeOnce is not
                    // raised. Update then keeps the button disabled because the count is empty.
                    if (m_itemCount <= 0)
                    {
                        m_bEmptyCount = true;
                        return;
                    }
                }

                StartCoroutine(UpdateCoolTime());
                if (onCoolTimeOnce != null)
                {
                    onCoolTimeOnce.Invoke(this);
                }
            }
        }
    }

    private void RequestUseItem()
    {
        m_bRequest = true;
		PriveRen.Network.NetConsumeStone.Param param = new PriveRen.Network.NetConsumeStone.Param();
        param.stoneid = m_stone.uid;
		PriveRen.Network.GameNet.Request<PriveRen.Network.NetConsumeStone>("consumeStone", param, (error, data) =>
		{
            // Cleared first so that the next Update can send any remaining queued uses.
            m_bRequest = false;

			if(error == 0)
			{
                m_usedCount--;

                // 돌 갯수 업데이트
                Me.SetUserStoneCount(m_stone.uid, data.count);

                // When the server reports no stones left, all local uses still pending are
                // dropped.
                if (data.count <= 0)
                {
                    m_itemCount = 0;
                    m_usedCount = 0;
                    m_bEmptyCount = true;
                }
			}
			else
			{
                // A failed request still counts as processed and is not sent again.
                m_usedCount--;
			}
		}, false);
    }

    public void SetStone(int slot_id, Stone stone, PlayScore playScore)
    {
        this.gameObject.SetActive(true);
        m_slotID = slot_id;
        m_stone = stone;
        m_playScore = playScore;
        m_bCoolTime = false;
        m_bLockSkill = false;
        m_bEmptyCount = false;
        m_bRequest = false;
        m_usedCount = 0;

        stoneIcon.sprite = UIPlaySceneManager.instance.stoneSprites.GetPrimary(stone.attribute);
        stoneRank.sprite = UIPlaySceneManager.instance.stoneSprites.GetRank(stone.grade);
        stoneCoolTime.enabled = false;

        stoneType.sprite = UIPlaySceneManager.instance.stoneSprites.GetType(stone.type);
        stoneType.enabled = true;
        if (stone.type != StoneType.Item)
        {
            m_itemCount = 0;
            itemCount.enabled = false;
        }
        else
        {
            m_itemCount = stone.amount;
            itemCount.text = stone.amount.ToString();
            itemCount.enabled = true;
        }
        // Called directly, not through buttonEnabled, so the visuals are applied even when the
        // collider is already enabled.
        SetButtonEnable(true);
    }

    public void SetCoolTimeForce(float waitTime)
    {
        // A new lock replaces any running lock and starts its timing again.
        if (m_lockRoutine != null)
        {
            StopCoroutine(m_lockRoutine);
        }
        m_lockRoutine = StartCoroutine(UpdateLockSkill(waitTime));
    }

    public void SetCoolTimeOnce()
    {
        // Skipped while a cooldown is already running or the button is disabled.
        if (!m_bCoolTime && buttonEnabled)
        {
            StartCoroutine(UpdateCoolTimeOnce());
        }
    }

    private void SetButtonEnable(bool bEnable)
    {
        m_collider.enabled = bEnable;
        enableTween.enabled = bEnable;
        itemCount.translucent = !bEnable;
        needManaObject.SetActive(!bEnable);

        // While the skill is locked, enabling the button does not play the reactive effect.
        if (bEnable && !m_bLockSkill)
        {
            StartCoroutine(ReactiveSkill());
        }
        else
        {
            stoneType.color = Color.white;
        }
    }

    private IEnumerator UpdateCoolTime()
    {
        m_bCoolTime = true;
        float t = 0f;
        // The fill sweeps from 1 to 0 over coolDown seconds. For example, with coolDown 4 the
        // ratio is 0.25 and the fill is 0.75 after 1 second.
        float ratio = 1f / m_stone.coolDown;
        buttonEnabled = false;
        stoneCoolTime.enabled = true;
        while (t < m_stone.coolDown)
        {
            stoneCoolTime.fillAmount = Mathf.Lerp(1f, 0f, t * ratio);
            t += Time.deltaTime;
            yield return null;
        }
        stoneCoolTime.enabled = false;
        // Only mana is checked here. The next Update applies the empty-count rule as well.
        buttonEnabled = m_playScore.curMP >= m_stone.manaCost;
        m_bCoolTime = false;
    }

    private IEnumerator UpdateCoolTimeOnce()
    {
        m_bCoolTime = true;
        float t = 0f;
        buttonEnabled = false;
        stoneCoolTime.enabled = true;
        while (t < 1f)
        {
            // A fixed sweep of one second, used by SetCoolTimeOnce and at the end of a lock.
            stoneCoolTime.fillAmount = Mathf.Lerp(1f, 0f, t);
            t += Time.deltaTime;
            yield return null;
        }
        stoneCoolTime.enabled = false;
        buttonEnabled = m_playScore.curMP >= m_stone.manaCost;
        m_bCoolTime = false;
    }

    private IEnumerator ReactiveSkill()
    {
        reactiveTween.ResetToBeginning();
        reactiveTween.PlayForward();

        float t = 0f;
        // A ratio of 5 fades the alpha from 1 to 0 over 0.2 seconds. At 0.1 seconds the alpha is
        // 0.5.
        float ratio = 5f;
        reactiveFx.enabled = true;
        Color c = Color.white;

        while (t < 0.2f)
        {
            c.a = Mathf.Lerp(1f, 0f, t * ratio);
            reactiveFx.color = c;
            t += Time.deltaTime;

            yield return null;
        }
        reactiveFx.enabled = false;
    }

    private IEnumerator UpdateLockSkill(float waitTime)
    {
        m_bLockSkill = true;
        lockObject.SetActive(true);
        lockSprite.color = Color.white;
        UITweener lockBeginTween = lockSprite.GetComponent<TweenScale>();
        UITweener lockStopTween = lockSprite.GetComponent<TweenAlpha>();
        lockBeginTween.ResetToBeginning();
        lockBeginTween.PlayForward();
        lockStopTween.enabled = false;

        // The lock lasts waitTime when that is over 2.5 seconds, and 2.5 seconds otherwise. For
        // example, a waitTime of 4 waits 1.5 seconds and then plays the 2.5-second stop tween.
        if (waitTime > 2.5f)
        {
            yield return new WaitForSeconds(waitTime - 2.5f);
        }

        lockStopTween.ResetToBeginning();
        lockStopTween.PlayForward();
        yield return new WaitForSeconds(2.5f);
        lockStopTween.enabled = false;
        lockObject.SetActive(false);
        // After unlocking, a one-second cooldown runs only if no cooldown is active and the button
        // is enabled.
        if (!m_bCoolTime && buttonEnabled)
        {
            StartCoroutine(UpdateCoolTimeOnce());
        }
        // Cleared after starting that cooldown, so SetButtonEnable calls made while the cooldown
        // starts still skip the reactive effect.
        m_bLockSkill = false;
    }
}
