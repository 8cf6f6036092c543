/*
 * One stone's skill button: it shows the icon, rank, type and item count, and when pressed during
 * play asks PlayScore to use the stone, then runs a cooldown. Four flags (cooldown, silence lock,
 * empty item, not enough mana) each mark m_bNeedUpdate when they change. Update then recomputes
 * the collider and overlays once. Item uses are counted locally first and sent to the server one
 * consumeStone request at a time from Update. Passive secondary attributes each get an effect
 * object that flies toward the matching buff icon when play starts, and coroutines drive the
 * cooldown fill, the re-enable flash and the silence lock timing.
 */
using UnityEngine;

public class UIPlayStoneButton : MonoBehaviour
{
    public SpriteRenderer stoneIcon;
    public SpriteRenderer stoneType;
    public SpriteRenderer stoneRank;
    public UISpriteNumber itemCount;
    public SpriteRenderer reactiveRenderer;
    public GameObject coolTimeObject;
    public UITexture stoneCoolTime;
    public UITweener reactiveTween;
    public UITweener enableTween;
    public GameObject emptyObject;
    public GameObject needManaObject;
    public SilenceLock silenceLock;
    public GameObject passiveFxPrefab;
    public AudioClip castSound;
    public AudioClip cantSound;

    private int m_slotID;
    private PriveRen.Stone m_stone;
    private PriveRen.PlayScore m_playScore;

    /// <summary>
    /// True from OnPlay or OnResume until OnStop or a pause; presses outside that span are refused.
    /// </summary>
    private bool m_bPlaying;
    /// <summary>
    /// Dirty flag set by the four state properties and cleared at the start of UpdateButtonEnable.
    /// </summary>
    private bool m_bNeedUpdate;

    private bool m_bCoolTime;
    /// <summary>
    /// The setter marks the button dirty only when the value actually changes, so writing the same
    /// value every frame causes no redraw.
    /// </summary>
    private bool isCoolTime
    {
        get
        {
            return m_bCoolTime;
        }
        set
        {
            if (m_bCoolTime != value)
            {
                m_bCoolTime = value;
                m_bNeedUpdate = true;
            }
        }
    }

    private bool m_bLockSkill;
    private bool isSilenceLock
    {
        get
        {
            return m_bLockSkill;
        }
        set
        {
            if (m_bLockSkill != value)
            {
                m_bLockSkill = value;
                m_bNeedUpdate = true;
            }
        }
    }

    private bool m_bEmptyItem;
    private bool isEmptyItem
    {
        get
        {
            return m_bEmptyItem;
        }
        set
        {
            if (m_bEmptyItem != value)
            {
                m_bEmptyItem = value;
                m_bNeedUpdate = true;
            }
        }
    }

    private bool m_bNeedMana;
    private bool isNeedMana
    {
        get
        {
            return m_bNeedMana;
        }
        set
        {
            if (m_bNeedMana != value)
            {
                m_bNeedMana = value;
                m_bNeedUpdate = true;
            }
        }
    }

    /// <summary>
    /// The collider's enabled state is the button's enabled state, and only UpdateButtonEnable sets
    /// it.
    /// </summary>
    private bool buttonEnabled
    {
        get
        {
            return m_collider.enabled;
        }
    }

    /// <summary>
    /// m_itemCount is the remaining count shown, m_usedCount counts uses not yet confirmed by the
    /// server, and m_bRequest is true while a request is outstanding.
    /// </summary>
    private int m_itemCount;
    private int m_usedCount;
    private bool m_bRequest;

    private Collider m_collider;
    private Coroutine m_lockRoutine;

    /// <summary>
    /// One effect object per passive attribute; entries persist across SetStone calls, and the
    /// ContainsKey check prevents duplicates.
    /// </summary>
    private System.Collections.Generic.Dictionary<PriveRen.SecondaryAttribute, UIPassiveFX>
        m_passiveFX = new System.Collections.Generic.Dictionary<PriveRen.SecondaryAttribute, UIPassiveFX>();

    /// <summary>
    /// Raised after a successful press; UIPlayStone uses it to give the other buttons a short
    /// cooldown.
    /// </summary>
    public static event System.Action<UIPlayStoneButton> onCoolTimeOnce;

    private void Awake()
    {
        m_collider = GetComponent<Collider>();
        reactiveTween.enabled = false;
        coolTimeObject.SetActive(false);
        emptyObject.SetActive(false);
        silenceLock.SetActive(false);
        needManaObject.SetActive(false);
    }

    private void OnEnable()
    {
        UINoteManager.onPlay += OnPlay;
        UINoteManager.onResume += OnResume;
        UINoteManager.onStop += OnStop;
        // A pause is treated like a stop, so presses are refused until OnResume.
        UINoteManager.onPause += OnStop;
    }

    private void OnDisable()
    {
        UINoteManager.onPlay -= OnPlay;
        UINoteManager.onResume -= OnResume;
        UINoteManager.onStop -= OnStop;
        UINoteManager.onPause -= OnStop;

        coolTimeObject.SetActive(false);
        reactiveRenderer.enabled = false;
        reactiveTween.enabled = false;
        emptyObject.SetActive(false);
        silenceLock.SetActive(false);
        needManaObject.SetActive(false);
    }

    private void Update()
    {
        // Needs SetStone to have run, since it reads m_playScore and m_stone. Example: curMP 20
        // and manaCost 30 set isNeedMana to true.
        isNeedMana = m_playScore.curMP < m_stone.manaCost;

        // Only one request is in flight at a time. Its callback lowers m_usedCount, and a later
        // Update sends the next request, so three quick uses become three requests in sequence.
        if (m_usedCount > 0 && !m_bRequest)
        {
            RequestUseItem();
        }

        if (m_bNeedUpdate)
        {
            UpdateButtonEnable();
        }
    }

    private void OnPlay()
    {
        m_bPlaying = true;

        // Only stones with passive effects act at play start: each effect is launched from this
        // button toward its matching buff icon, and an item stone spends one unit immediately.
        if (m_passiveFX.Count > 0)
        {
            NGUITools.PlaySound(castSound);

            UIPlayUserBuff userBuff = UIPlaySceneManager.instance.noteManager.playStatus.GetUserBuff();
            if (userBuff != null)
            {
                var iter = m_passiveFX.GetEnumerator();
                while (iter.MoveNext())
                {
                    switch (iter.Current.Key)
                    {
                        case PriveRen.SecondaryAttribute.PassiveBarrier:
                            iter.Current.Value.Play(transform.position, userBuff.passiveBarrier.transform.position, 2.0f);
                            break;
                        case PriveRen.SecondaryAttribute.PassiveCapsule:
                            iter.Current.Value.Play(transform.position, userBuff.passiveCapsule.transform.position, 2.0f);
                            break;
                        case PriveRen.SecondaryAttribute.PassiveMaxHP:
                            iter.Current.Value.Play(transform.position, userBuff.passiveMaxHP.transform.position, 2.0f);
                            break;
                        case PriveRen.SecondaryAttribute.PassiveMaxMP:
                            iter.Current.Value.Play(transform.position, userBuff.passiveMaxMP.transform.position, 2.0f);
                            break;
                    }
                }
            }

            if (m_stone.type == PriveRen.StoneType.Item)
            {
                m_usedCount += 1;
                m_itemCount -= 1;
                // The displayed count is capped at 999, while m_itemCount keeps the real value.
                itemCount.value = (m_itemCount > 999) ? 999 : m_itemCount;
                // Example: an amount of 1 drops to 0, so the button becomes empty instead of
                // starting a cooldown.
                if (m_itemCount > 0)
                {
                    SetCoolTimeOnce();
                }
                else
                {
                    isEmptyItem = true;
                }
            }
            else
            {
                SetCoolTimeOnce();
            }
        }
    }

    private void OnResume()
    {
        m_bPlaying = true;
    }

    private void OnStop()
    {
        m_bPlaying = false;
    }

    private void OnPress(bool pressed)
    {
        if (pressed)
        {
            // Cooldown and lack of mana disable the collider, so presses don't arrive then; this
            // check refuses the remaining cases with the refusal sound.
            if (enabled && m_bPlaying && !isSilenceLock && !isEmptyItem)
            {
                // PlayScore decides whether the use succeeds; on false only the refusal sound
                // plays and nothing is counted.
                if (m_playScore.UseStone(m_slotID, m_stone))
                {
                    NGUITools.PlaySound(castSound);
                    if (m_stone.type == PriveRen.StoneType.Item)
                    {
                        m_usedCount += 1;
                        m_itemCount -= 1;
                        itemCount.value = (m_itemCount > 999) ? 999 : m_itemCount;
                        // After the last item the button is marked empty and returns before the
                        // cooldown and the event, so it stays disabled afterwards.
                        if (m_itemCount <= 0)
                        {
                            isEmptyItem = true;
                            return;
                        }
                    }
                    // Runs the full cooldown for this stone and then lets the other buttons start
                    // their short cooldown.
                    StartCoroutine(UpdateCoolTime(m_stone.coolDown));

                    if (onCoolTimeOnce != null)
                    {
                        onCoolTimeOnce(this);
                    }
                }
                else
                {
                    NGUITools.PlaySound(cantSound);
                }
            }
            else
            {
                NGUITools.PlaySound(cantSound);
            }
        }
    }

    /// <summary>
    /// The callback always clears the request flag and one pending use. On success it stores the
    /// server's count, and a count of zero or less empties the button; on an error that use is
    /// dropped and not sent again.
    /// </summary>
    private void RequestUseItem()
    {
        m_bRequest = true;
        PriveRen.Network.NetConsumeStone.Param param = new PriveRen.Network.NetConsumeStone.Param();
        param.stoneid = m_stone.uid;
        PriveRen.Network.GameNet.Request<PriveRen.Network.NetConsumeStone>("consumeStone", param, (error, data) =>
        {
            m_bRequest = false;
            m_usedCount -= 1;
            if (error == 0)
            {
                PriveRen.Me.SetUserStoneCount(m_stone.uid, data.count);
                if (data.count <= 0)
                {
                    m_itemCount = 0;
                    m_usedCount = 0;
                    isEmptyItem = true;
                }
            }
        }, false);
    }

    public void SetStone(int slot_id, PriveRen.Stone stone, PriveRen.PlayScore playScore)
    {
        // Activating the object also lets this button's Update and press handling run.
        this.gameObject.SetActive(true);
        m_slotID = slot_id;
        m_stone = stone;
        m_playScore = playScore;
        m_bRequest = false;
        m_usedCount = 0;
        // These setters only mark the button dirty; the UpdateButtonEnable call at the end applies
        // the state at once.
        isCoolTime = false;
        isEmptyItem = false;
        isSilenceLock = false;
        isNeedMana = false;

        stoneIcon.sprite = UIPlaySceneManager.instance.stoneSprites.GetPrimary(stone.attribute);
        stoneRank.sprite = UIPlaySceneManager.instance.stoneSprites.GetRank(stone.grade);
        coolTimeObject.SetActive(false);

        stoneType.sprite = UIPlaySceneManager.instance.stoneSprites.GetType(stone.type);
        stoneType.enabled = true;
        // Non-item stones have no count, so the counter is hidden and m_itemCount stays zero.
        if (stone.type != PriveRen.StoneType.Item)
        {
            m_itemCount = 0;
            itemCount.gameObject.SetActive(false);
        }
        else
        {
            m_itemCount = stone.amount;
            itemCount.value = (stone.amount > 999) ? 999 : stone.amount;
            itemCount.gameObject.SetActive(true);
        }

        if (m_stone.secondary != null)
        {
            var iter = m_stone.secondary.GetEnumerator();
            while (iter.MoveNext())
            {
                PriveRen.SecondaryAttribute att = iter.Current.Key;
                // Only passive attributes get an effect, created as an inactive child of this
                // button.
                if (PriveRen.SecondaryAttributeExtensions.IsPassive(att) && !m_passiveFX.ContainsKey(att))
                {
                    GameObject go = NGUITools.AddChild(gameObject, passiveFxPrefab);
                    go.SetActive(false);
                    m_passiveFX.Add(att, go.GetComponent<UIPassiveFX>());
                }
            }
        }

        UpdateButtonEnable();
    }

    /// <summary>
    /// Restarting the lock coroutine means a new silence replaces whatever time was left on the
    /// previous one.
    /// </summary>
    public void SetCoolTimeForce(float waitTime)
    {
        if (m_lockRoutine != null)
        {
            StopCoroutine(m_lockRoutine);
        }
        m_lockRoutine = StartCoroutine(UpdateLockSkill(waitTime));
    }

    /// <summary>
    /// A one-second shared cooldown, skipped when already cooling down or when the button is
    /// disabled (for example silenced, empty or short of mana).
    /// </summary>
    public void SetCoolTimeOnce()
    {
        if (!isCoolTime && buttonEnabled)
        {
            StartCoroutine(UpdateCoolTime(1f));
        }
    }

    /// <summary>
    /// The button is enabled only when none of the four flags is set, and a change from disabled to
    /// enabled plays the ReactiveSkill flash. The mana overlay appears only when lack of mana is
    /// the sole blocking reason.
    /// </summary>
    private void UpdateButtonEnable()
    {
        m_bNeedUpdate = false;
        bool enable = (!isCoolTime && !isEmptyItem && !isSilenceLock && !isNeedMana);
        if (enable && !m_collider.enabled)
        {
            StartCoroutine(ReactiveSkill());
        }
        else
        {
            stoneType.color = Color.white;
        }
        m_collider.enabled = enable;
        enableTween.enabled = enable;
        emptyObject.SetActive(isEmptyItem);
        needManaObject.SetActive(isNeedMana && !isEmptyItem && !isCoolTime  && !isSilenceLock);
        silenceLock.SetActive(isSilenceLock);
    }

    /// <summary>
    /// The fill runs from 1 to 0 over duration seconds; for example, with duration 1 the fill is
    /// 0.75 after 0.25 s.
    /// </summary>
    private System.Collections.IEnumerator UpdateCoolTime(float duration)
    {
        this.isCoolTime = true;
        coolTimeObject.SetActive(true);
        float t = 0f;

        while (t <= duration)
        {
            stoneCoolTime.fillAmount = Mathf.Lerp(1f, 0f, t / duration);
            t += Time.deltaTime;
            yield return null;
        }
        coolTimeObject.SetActive(false);

        this.isCoolTime = false;
    }

    private System.Collections.IEnumerator ReactiveSkill()
    {
        reactiveTween.ResetToBeginning();
        reactiveTween.PlayForward();

        float t = 0f;
        // A ratio of 5 takes the flash alpha from 1 to 0 across 0.2 s; at t=0.1 the alpha is 0.5.
        float ratio = 5f;
        reactiveRenderer.enabled = true;

        Color c = Color.white;
        while (t < 0.2f)
        {
            c.a = Mathf.Lerp(1f, 0f, t * ratio);
            reactiveRenderer.color = c;
            t += Time.deltaTime;

            yield return null;
        }

        reactiveRenderer.enabled = false;
    }

    /// <summary>
    /// With waitTime 6, the lock lasts one frame plus 3.5 s plus 2.5 s for the stop tween. A
    /// waitTime of 2.5 or less skips the first wait, so the lock still lasts at least 2.5 s.
    /// </summary>
    private System.Collections.IEnumerator UpdateLockSkill(float waitTime)
    {
        this.isSilenceLock = true;

        silenceLock.SetActive(true);
        // SetActive(true) has just disabled both tweens; the start tween is reset and played from
        // the next frame.
        yield return null;
        silenceLock.tweenStart.ResetToBeginning();
        Debug.Log("tweenStart.ResetToBeginning");
        silenceLock.tweenStart.PlayForward();
        Debug.Log("tweenStart.PlayForward()");


        if (waitTime > 2.5f)
        {
            yield return new WaitForSeconds(waitTime - 2.5f);
        }

        silenceLock.tweenStop.ResetToBeginning();
        silenceLock.tweenStop.PlayForward();

        yield return new WaitForSeconds(2.5f);


        silenceLock.SetActive(false);

        this.isSilenceLock = false;

        // Yielding a frame lets Update apply the cleared lock to the collider first; otherwise
        // buttonEnabled would still be false and SetCoolTimeOnce would do nothing.
        yield return null;

        this.SetCoolTimeOnce();
    }

    /// <summary>
    /// Inspector-filled lock overlay. Activating it resets the lock sprite to white and disables
    /// both tweens, so each tween runs only when the lock coroutine plays it.
    /// </summary>
    [System.Serializable]
    public class SilenceLock
    {
        public GameObject gameObject;
        public SpriteRenderer lockRenderer;
        public TweenScale tweenStart;
        public TweenAlpha tweenStop;

        public void SetActive(bool value)
        {
            this.gameObject.SetActive(value);
            if (value)
            {
                lockRenderer.color = Color.white;
                tweenStart.enabled = tweenStop.enabled = false;
            }
        }
    }
}
