/*
 * Animates one button's touch feedback: Play restarts a ring that grows and fades over its
 * showTime, plus a line sprite that scales over its own shorter showTime for untyped or short
 * notes. The component stays disabled between plays so Update runs only while an effect is live,
 * and the ring's timing curve comes from the linked UIDecideRing.
 */
using UnityEngine;
using System;
using PriveRen;

public class UIDecideTouchEffect : MonoBehaviour
{
    #region Struct
    [Serializable]
    public class RingEffect
    {
        public Transform transform;
        public SpriteRenderer scaleSprite;
        public Vector3 scaleFrom = new Vector3(1, 1, 1);
        public Vector3 scaleTo = new Vector3(3, 3, 1);
        public float showTime = 0.4f;

        public bool enabled
        {
            get { return scaleSprite.enabled; }
            set { scaleSprite.enabled = value; }
        }
    }

    [Serializable]
    public class LineEffect
    {
        public Transform transform;
        public SpriteRenderer touchFront;
        public SpriteRenderer touchBack;
        public float showTime = 0.15f;
        public Vector2 from = Vector2.one;
        public Vector2 to = Vector2.one;

        public bool enabled
        {
            get { return touchFront.enabled; }
            set { touchFront.enabled = touchBack.enabled = value; }
        }
    }
    #endregion

    #region Variables
    public UIDecideRing decideRing;
    public RingEffect ringEffect;
    public LineEffect lineEffect;

    private float m_time;
    private float m_showTime;
    private Color m_color = Color.white;
    #endregion
    
    #region Method
    void Start()
    {
        // Hides both sprites and turns Update off until the first Play.
        lineEffect.enabled = false;
        ringEffect.enabled = false;
        enabled = false;
    }

    void Update()
    {
        m_time += Time.deltaTime;
        // The whole effect lasts the ring's showTime, while the line ends earlier on its own timer
        // (0.15 s by default against 0.4 s).
        if (m_time <= m_showTime)
        {
            if (lineEffect.enabled == true)
            {
                if (m_time <= lineEffect.showTime)
                {
                    lineEffect.transform.localScale = Vector2.Lerp(lineEffect.from, lineEffect.to, m_time / lineEffect.showTime);
                }
                else
                {
                    lineEffect.enabled = false;
                }
            }

            var ratio = decideRing.effectCurve.Evaluate(m_time / m_showTime);

            // Alpha falls as the curve rises; a curve value of 0.5 gives alpha 0.5 and, with the
            // default scales, a ring of 2 by 2.
            m_color.a = 1.0f - ratio;
            ringEffect.scaleSprite.color = m_color;
            ringEffect.transform.localScale = Vector2.Lerp(ringEffect.scaleFrom, ringEffect.scaleTo, ratio);
        }
        else
        {
            enabled = ringEffect.enabled = false;
        }
    }

    public void Play(NoteType noteType)
    {
        // Calling Play mid-effect restarts it from the beginning.
        m_time = 0.0f;
        m_showTime = ringEffect.showTime;
        enabled = ringEffect.enabled = true;
        lineEffect.enabled = (noteType == NoteType.NONE || noteType == NoteType.SHORT);
    }
    #endregion
}
