/*
 * Drives the visuals of a held long note. Init resets and layers the sprites, and Play starts the
 * press. Each frame, Update then grows the fill, unwinds the ring rotation, flashes the ring
 * colour and emits particles until the shared clock UINote.currentTime reaches longNote.longTime.
 * Stop hides everything, and SetMiss freezes the colour to gray and halts particles. The timing,
 * colours and fill sizes come from UINote's static note options, so UINote.Init must have run
 * before any of this is used.
 */
using UnityEngine;
using System;

public class UILongPress : MonoBehaviour
{
    [Serializable]
    public class xFillEffect
    {
        public Transform transform;
        public SpriteRenderer fillRenderer;
        /// <summary>
        /// Setter-only: switches just the fill sprite on or off; its transform keeps being scaled
        /// by Update either way.
        /// </summary>
        public bool enabled
        {
            set
            {
                fillRenderer.enabled = value;
            }
        }
    }

    [Serializable]
    public class xRotateEffect
    {
        public Transform transform;
        public SpriteRenderer pointRenderer;
        public SpriteRenderer ringRenderer;
        public ParticleSystem rotateParticle;
        /// <summary>
        /// Fractional particle count carried between frames, so a 100-per-second emission rate
        /// still holds when one frame's share is below one particle.
        /// </summary>
        public float fEmitCount;

        public bool enabled
        {
            set
            {
                pointRenderer.enabled = ringRenderer.enabled = value;
            }
        }
        public Color color
        {
            set
            {
                pointRenderer.color = ringRenderer.color = value;
            }
        }
    }

    /// <summary>
    /// A full turn on z; Update subtracts a growing fraction of it, so the ring turns from 360
    /// degrees back to 0 over the press.
    /// </summary>
    private static readonly Vector3 RotateAngle = new Vector3(0f, 0f, 360f);
    private static NoteOption.LongOption longOption
    {
        get { return UINote.noteOption.longOption; }
    }

    public UILongNote longNote;
    public xFillEffect fillEffect;
    public xRotateEffect rotateEffect;
    public SpriteRenderer noteRenderer;
    public SpriteRenderer duelRenderer;
    public ParticleSystem[] particleEffect;
    /// <summary>
    /// Reports only whether the rotate particle system is still running, not whether the note is
    /// being held.
    /// </summary>
    public bool isPlaying { get { return rotateEffect.rotateParticle.isPlaying; } }
    public Color noteColor
    {
        get { return noteRenderer.color; }
        set { noteRenderer.color = value; }
    }
    public Color duelColor
    {
        get { return duelRenderer.color; }
        set { duelRenderer.color = value;}
    }
    public bool duelEnabled
    {
        set
        {
            duelRenderer.enabled = value;
        }
    }

    private void Awake()
    {
        // Puts every particle renderer on the ScreenParticle sorting layer so the particles draw
        // against the same layer as the screen effects.
        rotateEffect.rotateParticle.GetComponent<Renderer>().sortingLayerName = "ScreenParticle";
        for (int i = 0; i < particleEffect.Length; ++i)
            particleEffect[i].GetComponent<Renderer>().sortingLayerName = "ScreenParticle";
    }

    private void Update()
    {
        if (m_bPressed)
        {
            if (UINote.currentTime < longNote.longTime)
            {
                // Progress through the hold, from 0 at Play to 1 at longTime. Example: pressed
                // with 2s left, so m_pressTime is 2; with 1.5s left, lerp = 1 - 1.5/2 = 0.25,
                // giving a quarter-grown fill and a z rotation of 270 degrees.
                float lerp = 1f - (longNote.longTime - UINote.currentTime) / m_pressTime;

                fillEffect.transform.localScale = Vector3.Lerp(longOption.fromFill, longOption.toFill, lerp);
                rotateEffect.transform.localRotation = Quaternion.Euler(RotateAngle - RotateAngle * lerp);
                
                if (!m_bMiss)
                {
                    // Ping-pongs the ring colour. m_flashTime runs up to flashTime, lerping one
                    // way; on the frame it passes, it resets and m_bFlash flips the direction.
                    // After SetMiss this block is skipped, so the gray colour stays.
                    if (m_flashTime <= UINote.flashTime) 
                    {
                        m_flashTime += Time.deltaTime;
                        if (m_bFlash)
                        {
                            rotateEffect.color = Color.Lerp(longOption.fromColor, longOption.toColor, m_flashTime / UINote.flashTime);
                        }
                        else
                        {
                            rotateEffect.color = Color.Lerp(longOption.toColor, longOption.fromColor, m_flashTime / UINote.flashTime);
                        }
                    }
                    else
                    {
                        m_flashTime = 0;
                        m_bFlash = !m_bFlash;
                    }
                }

                if (m_paricleEnable)
                {
                    // Accrues 100 particles per second and emits only the whole part. Example: a
                    // 0.016s frame adds 1.6, so one particle is emitted and 0.6 is kept.
                    rotateEffect.fEmitCount += Time.deltaTime * 100;

                    if(rotateEffect.fEmitCount >= 1f)
                    {
                        int emitCount = (int)rotateEffect.fEmitCount;
                        rotateEffect.fEmitCount = rotateEffect.fEmitCount - emitCount;

                        rotateEffect.rotateParticle.Emit(emitCount);
                    }

                    m_particleTime += Time.deltaTime;
                    // Every half second, bursts the three side effects; this needs particleEffect
                    // to hold at least three systems. Subtracting 0.5 instead of zeroing keeps any
                    // overshoot in the timer.
                    if (m_particleTime >= 0.5f)
                    {
                        m_particleTime = m_particleTime - 0.5f;
                        particleEffect[0].Emit(1);
                        particleEffect[1].Emit(3);
                        particleEffect[2].Emit(1);
                    }
                }                
            }
            else
            {
                // Once the hold time is reached, it snaps to the final fill and the unrotated pose
                // and stops updating. If Play ran at or after longTime, this branch is taken at
                // once, so the division above never sees a zero or negative m_pressTime.
                fillEffect.transform.localScale = longOption.toFill;
                rotateEffect.transform.localRotation = Quaternion.identity;

                m_bPressed = false;
            }
        }
    }

    private bool m_bPressed;
    private bool m_bMiss;
    /// <summary>
    /// Time left to longTime at the moment of Play; it is the denominator of the progress value.
    /// </summary>
    private float m_pressTime;
    private float m_flashTime;
    private bool m_bFlash;
    private float m_particleTime;
    private bool m_paricleEnable;
    public void Init(bool isDuel)
    {
        if (isDuel)
        {
            // Each nextDepth call returns a lower sorting order, so the call order here stacks the
            // sprites: the duel sprite is on top, then the note, point, ring and fill.
            duelRenderer.sortingOrder = UINote.nextDepth;            
            duelRenderer.enabled = true;
        }
        else
        {
            duelRenderer.enabled = false;
        }       

        // 미스는 되살리기
        if (m_bMiss)
        {
            noteRenderer.sprite = UINote.noteOption.noteSprites.noteLong;
            m_bMiss = false;
        }
        noteRenderer.sortingOrder = UINote.nextDepth;
        rotateEffect.pointRenderer.sortingOrder = UINote.nextDepth;
        rotateEffect.ringRenderer.sortingOrder = UINote.nextDepth;
        fillEffect.fillRenderer.sortingOrder = UINote.nextDepth;
        noteRenderer.enabled = true;

        // The effects stay hidden until Play; Init only restores the idle note sprite.
        rotateEffect.enabled = false;
        fillEffect.enabled = false;
        rotateEffect.enabled = false;
        m_paricleEnable = false;
    }

    public void Play()
    {
        m_bPressed = true;
        // This is captured per press, so the progress starts at 0 wherever in the note's span the
        // press begins.
        m_pressTime = longNote.longTime - UINote.currentTime;

        duelRenderer.enabled = false;
        fillEffect.enabled = true;
        rotateEffect.enabled = true;
        m_paricleEnable = true;

        m_particleTime = 0f;
        m_flashTime = 0f;
    }

    public void Stop()
    {
        m_bPressed = false;

        noteRenderer.enabled = false;
        duelRenderer.enabled = false;
        fillEffect.enabled = false;
        rotateEffect.enabled = false;
        m_paricleEnable = false;
    }

    public void SetMiss()
    {
        // m_bMiss stops the flash loop, but m_bPressed stays set, so the fill scale and ring
        // rotation keep advancing until longTime.
        m_bMiss = true;
        fillEffect.enabled = false;
        noteRenderer.sprite = UINote.noteOption.noteSprites.noteMiss;
        rotateEffect.color = Color.gray;
        m_paricleEnable = false;
    }
}
