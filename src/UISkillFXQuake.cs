/*
 * Shakes the camera and the note spawn position during a stone's duration, with vibration pulses.
 * The effect runs in two phases. While `m_playing`, it shakes at full strength until the duration
 * is reached, then stops emitting particles. While `m_stoping`, it lets the shake decay as long as
 * particles remain, then calls Stop. OnStop and OnPause put the camera back at the position cached
 * in OnInit, and OnStop also restores the shared UINote.NoteStartPosition.
 */
using UnityEngine;
using PriveRen;

public class UISkillFXQuake : UISkillFXBase
{
    public ParticleSystem particle;
    public float vibrationTickTime = 1f;
    public float camerashakeAmout = 60f;
    public float noteShakeAmout = 250f;
    public float decreaseFactor = 5f;

    private float m_time;
    private float m_duration;
    private bool m_playing;
    private bool m_stoping;
    private float m_shakeAmount;
    private float m_noteShakeAmount;
    private float m_vibrationTime;
    private Transform m_cameraTR;
    private Vector3 m_cameraOriginPos;
    private Vector3 m_noteStartPos;

    public override PrimaryAttribute primaryAttr {
        get {
            return PrimaryAttribute.Quake;
        }
    }

    protected override void OnInit() {
        m_cameraTR = UICamera.mainCamera.transform;
        m_cameraOriginPos = m_cameraTR.localPosition;
        // The note start position is static and shared by all notes. Caching it here lets
        // UpdateShake offset it and OnStop restore it.
        m_noteStartPos = UINote.NoteStartPosition;
    }

    protected override void OnReset() {
        particle.Play();
        m_audio.Play();
    }

    protected override void OnPlay(Stone stone, int value) {
        m_time = 0f;
        m_playing = true;
        m_stoping = false;
        m_shakeAmount = camerashakeAmout;
        m_noteShakeAmount = noteShakeAmout;
        // Starting the vibration timer at half a tick makes the first pulse fire after half a
        // tick.
        m_vibrationTime = vibrationTickTime * 0.5f;
        // Leaves time for the remaining particles to die out within the stone's duration, with a
        // floor of 2 seconds. Duration 8 with lifetime 3 gives 5, and duration 4 with lifetime 3
        // gives 2.
        m_duration = Mathf.Max(stone.duration - particle.main.startLifetime.constant, 2f);
    }

    protected override void OnStop() {
        if (m_playing || m_stoping) {
            m_playing = false;
            m_stoping = false;
            m_cameraTR.localPosition = m_cameraOriginPos;
        }

        // Runs even when no phase is active, so notes always return to their cached start.
        UINote.NoteStartPosition = m_noteStartPos;
    }

    /// <summary>
    /// Resets only the camera. The note start position keeps its last shaken value.
    /// </summary>
    protected override void OnPause() {
        m_cameraTR.localPosition = m_cameraOriginPos;
    }

    protected override void OnUpdate() {
        if (m_playing) {
            m_time += Time.deltaTime;
            if (m_time <= m_duration) {
                UpdateShake();

            } else {
                m_playing = false;
                m_stoping = true;
                particle.Stop(); // stop effect.
            }
        }

        if (m_stoping) {
            if (particle.isPlaying) {
                m_shakeAmount -= Time.deltaTime * decreaseFactor;
                // The note shake fades five times faster than the camera's. With defaults, 250
                // drops by 25 per second while 60 drops by 5 per second.
                m_noteShakeAmount -= Time.deltaTime * decreaseFactor * 5f;
                if (m_shakeAmount < 0f) {
                    m_shakeAmount = 0f;
                }
                if (m_noteShakeAmount < 0f) {
                    m_noteShakeAmount = 0f;
                }
                UpdateShake();
            } else {
                Stop();
            }
        }
    }

    private void UpdateShake() {
        m_cameraTR.localPosition = m_cameraOriginPos + Random.insideUnitSphere * m_shakeAmount;
        Vector3 notePosition = m_noteStartPos + Random.insideUnitSphere * m_noteShakeAmount;
        // Keeps the original depth, so notes shake only in x and y.
        notePosition.z = m_noteStartPos.z;
        UINote.NoteStartPosition = notePosition;

        m_vibrationTime += Time.deltaTime;
        // Vibration stops once the camera shake has decayed to 1 or below.
        if (m_shakeAmount > 1f && m_vibrationTime >= vibrationTickTime) {
            m_vibrationTime = 0f;
            if (Me.gameOption.vibration) {
                Handheld.Vibrate();
            }
        }
    }
}
