/*
 * Shows a judgement sprite for each note hit and tints the HP percentage number as health nears a
 * warning band. PlayScore events drive it. OnChangeDecision and OnNotePress set noteDecide,
 * restart the timer and enable the component. Update then scales the sprite from start to end over
 * duration, and afterwards either repeats the held-note judgement or hides everything and disables
 * itself. OnChangeHP recolours and updates the percentage using the band that Start sets, and
 * OnInit clears all state and works out whether just-great mode applies.
 */
using UnityEngine;
using PriveRen;

public class UIPlayDecision : MonoBehaviour
{
    /// <summary>
    /// Settings and state for the HP warning tint. from and to bound the HP fraction band over
    /// which the colour runs from warningFrom to warningTo, and isWaring records whether a tint is
    /// applied, so the reset to white happens only once.
    /// </summary>
    [System.Serializable]
    public class TextHP
    {
        public UISpriteNumberText spriteText;
        public Color warningFrom = Color.white;
        public Color warningTo = Color.red;

        public float from { get; set; }
        public float to { get; set; }
        public bool isWaring { get; set; }
    }

    public Sprite great;
    public Sprite cool;
    public Sprite good;
    public Sprite bad;
    public Sprite miss;

    /// <summary>
    /// Scale at the start and end of the pop animation, lerped over duration seconds in Update.
    /// </summary>
    public Vector3 start = new Vector3(1.4f, 1.4f, 1f);
    public Vector3 end = Vector3.one;
    public float duration = 0.2f;

    public SpriteRenderer decisionRenderer;
    public SpriteRenderer justGreatRenderer;
    public UISpriteNumberText spriteTextHP;
    public TextHP textHP;

    private float m_curTime;
    private Transform m_cachedTR;
    private NoteDecision m_curDecide;

    /// <summary>
    /// ID of the note currently held, or -1 when none; only a NONE press report carrying this same
    /// ID clears it.
    /// </summary>
    private int m_pressedNoteID = -1;
    private NoteDecision m_pressDecide;

    /// <summary>
    /// Judgement sprites indexed by the NoteDecision value cast to int, filled in Awake; the NONE
    /// slot holds null.
    /// </summary>
    private Sprite[] m_sprites = new Sprite[6];

    private bool m_justGreatMode;

    //============================================================================

    private NoteDecision noteDecide 
    {
        // The sprite is swapped only when the judgement changes, but the renderer and HP number
        // are re-shown on every set, because Update or OnInit may have hidden them. In just-great
        // mode the extra renderer is shown only for MISS.
        set
        {
		    if(m_curDecide != value)
		    {
                decisionRenderer.sprite = m_sprites[(int)value];
			    m_curDecide = value;
		    }
            decisionRenderer.enabled = true;

		    if (m_justGreatMode)
            {
                justGreatRenderer.enabled = value == NoteDecision.MISS;
            }

            spriteTextHP.gameObject.SetActive(true);
        }
    }

    //============================================================================

    void Awake()
    {
        m_cachedTR = transform;

        m_sprites[(int)NoteDecision.NONE] = null;
        m_sprites[(int)NoteDecision.GREAT] = great;
        m_sprites[(int)NoteDecision.COOL] = cool;
        m_sprites[(int)NoteDecision.GOOD] = good;
        m_sprites[(int)NoteDecision.BAD] = bad;
        m_sprites[(int)NoteDecision.MISS] = miss;

        // Everything starts hidden until the first judgement arrives.
        decisionRenderer.enabled = false;
        justGreatRenderer.enabled = false;
        spriteTextHP.gameObject.SetActive(false);
    }

    void Start()
    {
        UINoteManager.onInit += OnInit;
        PlayScore.onHPEvent += OnChangeHP;
        PlayScore.onDecisionEvent += OnChangeDecision;
        PlayScore.onNotePressEvent += OnNotePress;

        // Sets the HP band that triggers the warning tint. With a mission Health condition of 40,
        // from is 0.4 and to is 0.4 + 0.6 * 0.5 = 0.7; every other case uses the band 0 to 0.2.
        if (PlayInfo.gameMode == GameMode.MISSION)
        {
            if (PlayInfo.mission != null
                && PlayInfo.mission.HasCondition(Mission.Condition.Health))
            {
                textHP.from =  0.01f * PlayInfo.mission.GetCondition(Mission.Condition.Health);
                textHP.to = textHP.from + (1f - textHP.from) * 0.5f;
            }
            else
            {
                textHP.from = 0f;
                textHP.to = 0.2f;
            }
        }
        else
        {
            textHP.from = 0f;
            textHP.to = 0.2f;
        }
        textHP.isWaring = false;
    }

    void OnDestroy()
    {
        UINoteManager.onInit -= OnInit;
        PlayScore.onHPEvent -= OnChangeHP;
        PlayScore.onDecisionEvent -= OnChangeDecision;
        PlayScore.onNotePressEvent -= OnNotePress;
    }

    void Update()
    {
        // Vector3.Lerp clamps its ratio, so when m_curTime overshoots duration on the last frame
        // the scale lands exactly on end.
        if (m_curTime < duration)
        {
            m_curTime += Time.deltaTime;
            float ratio = m_curTime / duration;

            m_cachedTR.localScale = Vector3.Lerp(start, end, ratio);

            // GREAT flashes a random fully saturated hue every frame. Other judgements stay white,
            // fade alpha from 1 to 0.6, and the just-great sprite copies that colour.
            if(m_curDecide == NoteDecision.GREAT)
            {
                ColorHSV rColor = new ColorHSV(Random.Range(0.1f, 0.9f), 1f, 1f);
                decisionRenderer.color = rColor.ToColor();
            }
            else
            {
                decisionRenderer.color = new Color(1f, 1f, 1f, Mathf.Lerp(1f, 0.6f, ratio));
                if(justGreatRenderer.enabled)
                {
                    justGreatRenderer.color = decisionRenderer.color;
                }
            }
        }
        else if(m_pressDecide != NoteDecision.NONE)
        {
            noteDecide = m_pressDecide;
            m_curTime = 0f;
        }
        else
        {
            // With nothing held, everything is hidden and Update stops until a new judgement
            // re-enables the component.
            enabled = false;
            decisionRenderer.enabled = false;
            justGreatRenderer.enabled = false;
            spriteTextHP.gameObject.SetActive(false);
        }
    }

    //============================================================================

    void OnInit()
    {
        m_pressedNoteID = -1;
        // Setting NONE here ensures the setter assigns a sprite for the next judgement even if it
        // matches the last one.
        m_curDecide = NoteDecision.NONE;
        m_pressDecide = NoteDecision.NONE;

        enabled = false;
        decisionRenderer.enabled = false;
        justGreatRenderer.enabled = false;
        spriteTextHP.gameObject.SetActive(false);
        justGreatRenderer.enabled = false;

        m_justGreatMode = false;

        // Just-great mode comes from the festival stage or from the mission's JustGreat condition;
        // every other mode leaves it off.
        switch(PlayInfo.gameMode)
        {
        case GameMode.FESTIVAL :
            if(PlayInfo.contest != null)
            {
                m_justGreatMode = PlayInfo.contest.stage.justGreat;
            }
            break;

        case GameMode.MISSION :
            if (PlayInfo.mission != null)
            {
                m_justGreatMode = PlayInfo.mission.HasCondition(Mission.Condition.JustGreat);
            }
            break;
        }
    }

    void OnChangeDecision(NoteDecision decision)
    {
        // NONE judgements are ignored, so the current animation keeps running.
        if(decision != NoteDecision.NONE)
        {
            noteDecide = decision;
            m_curTime = 0f;
            enabled = true;
        }
    }

    void OnChangeHP(float value, float hp, float max)
    {
        // Above to, the number goes back to white once. At or below to, the colour lerps from
        // warningFrom at from to warningTo at to; for example, with the band 0 to 0.2 a value of
        // 0.1 gives a ratio of 0.5. Color.Lerp clamps, so values below from keep warningFrom.
        if (value > textHP.to)
        {
            if (textHP.isWaring == true)
            {
                textHP.spriteText.color = Color.white;
                textHP.isWaring = false;
            }
        }
        else
        {
            float ratio = (value - textHP.from) / (textHP.to - textHP.from);
            textHP.spriteText.color = Color.Lerp(textHP.warningFrom, textHP.warningTo, ratio);
            textHP.isWaring = true;
        }

        // value is a 0 to 1 fraction shown as a truncated whole percentage: 0.456 shows 45.
        spriteTextHP.value = (int)(value * 100f);
    }

    /// <summary>
    /// A NONE report for the held note ends the hold. Any other judgement records the note as held
    /// and plays its pop at once. In every case m_pressDecide is left holding the reported
    /// judgement, which Update repeats.
    /// </summary>
    void OnNotePress(int id, NoteDecision decision)
    {
        if(decision == NoteDecision.NONE)
        {
            if(m_pressedNoteID == id)
            {
                m_pressedNoteID = -1;
                m_pressDecide = NoteDecision.NONE;
            }
        }
        else
        {
            m_pressedNoteID = id;
            noteDecide = decision;
            m_curTime = 0f;
            enabled = true;
        }

        m_pressDecide = decision;
    }
}
