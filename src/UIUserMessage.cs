/*
 * Renders a status message with optional effects set by a MessageOption: scrolling right to left
 * across textArea, blinking by alpha, and fading between random colours. Init sets text and
 * effects from scratch, resetting position, blink timer and colour, while the Option setter
 * applies only what changed, so live edits don't restart running effects. Update advances each
 * enabled effect every frame from Time.deltaTime.
 */
using UnityEngine;
using PriveRen;

public class UIUserMessage : MonoBehaviour
{
    public UILabel	labelText;
    public UIWidget	textArea;
    public GameObject textObject;

    /// <summary>
    /// Seconds per random-colour fade.
    /// </summary>
    const float _ColorChangeTime = 0.5f;

    Transform	m_target;
    float		m_blinkTime;
    float		m_randomTime;
    float		m_moveSpeed;
    Color		m_prevColor;
    Color		m_nextColor;

    MessageOption	m_option	= MessageOption.Default;

    public string Text
    {
        get
        {
            return labelText.text;
        }
        set
        {
            labelText.text	= value;
        }
    }

    public MessageOption Option
    {
        get
        {
            return m_option;
        }
        set
        {
            SetOption( value );
        }
    }

    public Color curTextColor { get { return labelText.color; } }

    void Awake()
    {
        m_target = labelText.transform;
    }

    /// <summary>
    /// Re-shows the text so a HideText call never carries over to the next time this is enabled.
    /// </summary>
    void OnDisable()
    {
        textObject.SetActive( true );
    }

    void Update()
    {
        if( m_option.isScroll )
        {
            // Moves left by the negative m_moveSpeed until the label's right edge passes x = 0,
            // then restarts at textArea's right edge.
            if( m_target.localPosition.x + labelText.width >= 0f )
            {
                m_target.Translate( m_moveSpeed * Time.deltaTime, 0f, 0f );
            }
            else
            {
                m_target.localPosition = new Vector3( textArea.width, 0f, 0f );
            }
        }

        if( m_option.isBlink )
        {
            // The blink period shrinks from 1 s at blink 0 to 0.1 s at blink 1; alpha rises over
            // the first half and falls over the second. With blink 0.5, blinkPeriod is 0.55, and at
            // m_blinkTime 0.4 alpha is 0.15/0.275, about 0.55.
            float blinkPeriod = Mathf.Lerp( 1f, 0.1f, m_option.blink );
            m_blinkTime += Time.deltaTime;
            if( m_blinkTime > blinkPeriod )
                m_blinkTime = 0f;

            float halfPeriod = blinkPeriod * 0.5f;
            if( m_blinkTime < halfPeriod )
                labelText.alpha = Mathf.Lerp( 0f, 1f, m_blinkTime / halfPeriod );
            else
                labelText.alpha = Mathf.Lerp( 0f, 1f, (blinkPeriod - m_blinkTime) / halfPeriod );
        }

        if( m_option.isRandomColor )
        {
            // Every 0.5 s the old target becomes the start, a new random target is drawn, and the
            // colour fades between them.
            m_randomTime += Time.deltaTime;
            if( m_randomTime > _ColorChangeTime )
            {
                m_prevColor = m_nextColor;
                m_nextColor = RandomColor();
                m_randomTime = 0f;
            }

            // Both ends take the label's alpha so the colour fade never overwrites the blink
            // alpha.
            m_nextColor.a = m_prevColor.a = labelText.color.a;
            labelText.color = Color.Lerp( m_prevColor, m_nextColor, m_randomTime / _ColorChangeTime );
        }
    }

    public void Init( string message, long optionValue )
    {
        Init( message, new MessageOption(optionValue) );
    }

    public void Init( string message, MessageOption op )
    {
        // A null or empty message always falls back to MessageOption.Default, ignoring op.
        labelText.text	= message != null ? message : string.Empty;

        if( string.IsNullOrEmpty(message) )
            m_option	= MessageOption.Default;
        else
            m_option	= op;

        if( m_option.isScroll )
        {
            // Speed runs from 0.1 at scroll 0 to 2 at scroll 1, negated to move left; scroll 0.5
            // gives -1.05 local units per second.
            m_moveSpeed = -1f * Mathf.Lerp( 0.1f, 2f, m_option.scroll );
            labelText.transform.localPosition = new Vector3( textArea.width, 0f, 0f );
        }
        else
        {
            labelText.transform.localPosition = Vector3.zero;
        }

        if( m_option.isBlink )
        {
            m_blinkTime		= 0f;
        }
        else
        {
            labelText.alpha	= 1f;
        }

        if( m_option.isRandomColor )
        {
            m_randomTime	= 0f;
            // Starts from the current colour so the first fade begins where the label already is.
            m_prevColor		= labelText.color;
            m_nextColor		= labelText.color;
        }
        else
        {
            // Setting color also sets alpha, so the blink alpha is saved and restored.
            float alpha		= labelText.alpha;
            labelText.color	= m_option.color;
            labelText.alpha	= alpha;
        }
    }

    public void ShowText()
    {
        textObject.SetActive( true );
    }

    public void HideText()
    {
        textObject.SetActive( false );
    }

    /// <summary>
    /// Compares each flag with the current option and resets only the effects that toggled;
    /// changing just the scroll speed keeps the label where it is and only updates m_moveSpeed.
    /// </summary>
    void SetOption( MessageOption op )
    {
        if( m_option.isScroll != op.isScroll )
        {
            if( op.isScroll )
                labelText.transform.localPosition = new Vector3( textArea.width, 0f, 0f );
            else
                labelText.transform.localPosition = Vector3.zero;
        }

        if( m_option.isBlink != op.isBlink )
        {
            if( op.isBlink )
            {
                m_blinkTime		= 0f;
            }
            else
            {
                labelText.alpha	= 1f;
            }
        }

        if( m_option.isRandomColor != op.isRandomColor )
        {
            if( op.isRandomColor )
            {
                m_randomTime	= 0f;
                m_prevColor		= labelText.color;
                m_nextColor		= labelText.color;
            }
            else
            {
                float alpha		= labelText.alpha;
                labelText.color	= op.color;
                labelText.alpha	= alpha;
            }
        }

        // A new fixed colour applies at once unless random colour is on.
        if( m_option.color != op.color && op.isRandomColor == false )
        {
            float alpha		= labelText.alpha;
            labelText.color	= op.color;
            labelText.alpha	= alpha;
        }

        m_option	= op;

        if( m_option.isScroll )
        {
            m_moveSpeed	= -1f * Mathf.Lerp( 0.1f, 2f, m_option.scroll );
        }
    }

    /// <summary>
    /// Picks a colour with one channel at full and the other two summing to 1, keeping the label's
    /// alpha.
    /// </summary>
    Color RandomColor()
    {
        Color color = labelText.color;
        switch( Random.Range(1, 4) )
        {
            case 1:
                color.r	= 1f;
                color.g = Random.Range( 0f, 1f );
                color.b	= 1f - color.g;
                break;

            case 2:
                color.r	= Random.Range( 0f, 1f );
                color.g	= 1f;
                color.b = 1f - color.r;
                break;

            case 3:
                color.r	= Random.Range( 0f, 1f );
                color.g = 1f - color.r;
                color.b	= 1f;
                break;

            case 4:
                color.r = 1f;
                color.g = 1f;
                color.b = 1f;
                break;
        }
        return color;
    }
}
