/*
 * Muffles the music with the note manager's low-pass filter for a stone's duration. OnPlay sets
 * the filter's cutoff to 300 Hz and enables it. In the final FadeOutTime second, OnUpdate raises
 * the cutoff linearly toward 22000 Hz, and OnStop disables the filter again.
 */
using UnityEngine;
using PriveRen;

public class UISkillFXSilence : UISkillFXBase
{
    private const float StartFrequency = 300f;
    private const float FadeOutTime = 1f;

    private float m_time;
    private float m_duration;
    private float m_fadeTime;
    private AudioLowPassFilter m_audioFilter;

    public override PrimaryAttribute primaryAttr {
        get {
            return PrimaryAttribute.Silence;
        }
    }

    protected override void OnInit() {
        m_audioFilter = UIPlaySceneManager.instance.noteManager.audioFilter;
    }

    protected override void OnReset() {
        m_audio.Play();
    }

    protected override void OnPlay(Stone stone, int value) {
        m_time = 0f;
        m_duration = stone.duration;
        // For durations under one second, the fade starts at once. For example, a duration of 5
        // starts the fade at 4 seconds.
        m_fadeTime = Mathf.Max(m_duration - FadeOutTime, 0f);
        m_audioFilter.cutoffFrequency = StartFrequency;
        m_audioFilter.enabled = true;
    }

    protected override void OnStop() {
        m_audioFilter.enabled = false;
    }

    protected override void OnUpdate() {
        m_time += Time.deltaTime;

        if (m_time >= m_duration) {
            Stop();

        } else if (m_time >= m_fadeTime) {
            // For example, at 4.5 seconds of a 5-second effect the factor is 0.5, giving a cutoff
            // of 11150 Hz.
            m_audioFilter.cutoffFrequency = Mathf.Lerp(StartFrequency, 22000f, (m_time - m_fadeTime) / FadeOutTime);
        }
    }
}
