/*
 * Drops a series of fireballs at random screen positions. Each explosion deals an equal share of
 * the stone's damage, shakes the camera briefly, plays a sound and can vibrate the device. OnPlay
 * gives the fireballs increasing start delays, records when each one explodes, and sorts them by
 * that time. OnUpdate then fires the explosions in order and calls Stop 2 seconds after the last
 * one. OnStop restores the camera position cached in OnInit.
 */
using System.Collections.Generic;
using UnityEngine;
using PriveRen;

public class UISkillFXMeteor : UISkillFXBase
{
    [System.Serializable]
    public class FireBall
    {
        public Transform transform;
        public ParticleSystem ps;
        /// <summary>
        /// Set in OnPlay as the particle start delay plus its lifetime, in seconds from the start
        /// of play.
        /// </summary>
        [HideInInspector]
        public float explosionTime;
    }

    public ParticleSystem particle;
    public SpriteRenderer spriteRenderer;
    public AudioClip effectSound;
    public float duration = 6f;
    public FireBall[] fireball;
    public float shakeAmout = 15f;	
    public float decreaseFactor = 0.5f;

    private bool m_playing;
    private float m_time;
    private float m_duration;
    private int m_damageIndex;
    private float m_damageAmount;
    private float m_shakeDuration;
    private Transform m_cameraTR;
    private Vector3 m_cameraOriginPos;
    private List<FireBall> m_fireball;

    public override PrimaryAttribute primaryAttr {
        get {
            return PrimaryAttribute.Meteor;
        }
    }

    protected override void OnInit() {
        spriteRenderer.transform.localScale = new Vector3(
            2f + screenSize.x / spriteRenderer.sprite.textureRect.width,
            2f + screenSize.y / spriteRenderer.sprite.textureRect.height, 1f);

        m_cameraTR = UICamera.mainCamera.transform;
        m_cameraOriginPos = m_cameraTR.localPosition;

        // Works on a copy of the inspector array, so the sort in OnPlay does not reorder
        // `fireball`.
        m_fireball = new List<FireBall>(fireball);
    }

    protected override void OnReset() {
        particle.Play();
        if (m_audio != null) {
            m_audio.Play();
        }
    }

    protected override void OnPlay(Stone stone, int value) {
        m_time = 0f;
        m_damageIndex = 0;
        m_playing = true;
        // Splits the total damage evenly across the fireballs, one share per explosion.
        m_damageAmount = stone.damage / m_fireball.Count;

        // Each delay is the previous one plus 0.5 to 1 second, so the first lands between 1 and
        // 1.5 seconds and the delays strictly increase.
        float lastFireDelay = 0.5f;
        for (int i = 0; i < m_fireball.Count; ++i) {
            ParticleSystem.MainModule fxMain = m_fireball[i].ps.main;
            // play fireball.
            m_fireball[i].transform.localPosition = new Vector3(Random.Range(-640, 640), Random.Range(-400,400), 0f);
            fxMain.startDelay = lastFireDelay + Random.Range(0.5f, 1f);
            // Reads the constant values only, so the timing assumes constant start delay and
            // lifetime.
            m_fireball[i].explosionTime = fxMain.startDelay.constant + fxMain.startLifetime.constant;
            lastFireDelay = fxMain.startDelay.constant;

            m_fireball[i].ps.Play();
        }

        // sort by explosion time.
        m_fireball.Sort( (o1,o2) => o1.explosionTime.CompareTo(o2.explosionTime) );
        m_duration = m_fireball[m_fireball.Count - 1].explosionTime + 2f;
        m_audio.Play();
    }

    protected override void OnStop() {
        if (m_playing) {
            m_playing = false;
            m_audio.Stop();
            m_shakeDuration = 0f;
            m_cameraTR.localPosition = m_cameraOriginPos;
        }
    }

    protected override void OnUpdate() {
        m_time += Time.deltaTime;
        if (m_shakeDuration > 0f) {
            UpdateShake();
        }

        // Fires at most one explosion per frame. Explosions that fall due in the same frame go out
        // on consecutive frames.
        if (m_damageIndex < m_fireball.Count) {
            if (m_time >= m_fireball[m_damageIndex].explosionTime) {
                // With decreaseFactor 0.5, a shake of 0.2 lasts 0.4 real seconds.
                m_shakeDuration = 0.2f;
                playScore.SetDamage(m_damageAmount);
                m_audio.PlayOneShot(effectSound);
                ++m_damageIndex;
                if (Me.gameOption.vibration) {
                    Handheld.Vibrate();
                }
            }

        } else if (m_time > m_duration) {
            Stop();
        }
    }

    private void UpdateShake() {
        // Offsets the camera in all three axes by up to shakeAmout from its cached origin.
        m_cameraTR.localPosition = m_cameraOriginPos + Random.insideUnitSphere * shakeAmout;
        m_shakeDuration -= Time.deltaTime * decreaseFactor;

        // Snaps the camera back to its origin when the shake runs out.
        if (m_shakeDuration <= 0f) {
            m_shakeDuration = 0f;
            m_cameraTR.localPosition = m_cameraOriginPos;
        }
    }

    [ContextMenu("Resize SpriteRenderer")]
    private void ResizeSpriteRenderer() {
        UIRoot uiRoot = NGUITools.FindInParents<UIRoot>(gameObject);
        Vector2 screenSize = NGUITools.screenSize;
        if (uiRoot != null) {
            screenSize = screenSize * uiRoot.GetPixelSizeAdjustment(Mathf.RoundToInt(screenSize.y));
        }

        spriteRenderer.transform.localScale = new Vector3(
            2f + screenSize.x / spriteRenderer.sprite.bounds.size.x,
            2f + screenSize.y / spriteRenderer.sprite.bounds.size.y, 1f);
    }
}
