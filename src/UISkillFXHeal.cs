/*
 * Heals by a stone's percentage value and plays a particle-and-sound effect. OnPlay passes
 * primaryValue as a fraction, and OnUpdate calls Stop once both the particles and the audio have
 * finished.
 */
using UnityEngine;
using PriveRen;

public class UISkillFXHeal : UISkillFXBase
{
    public ParticleSystem particleSys;

    public override PrimaryAttribute primaryAttr {
        get {
            return PrimaryAttribute.Heal;
        }
    }

    protected override void OnReset() {
        particleSys.Play();
        m_audio.Play();
    }

    protected override void OnPlay(Stone stone, int value) {
        // Converts a percentage to a fraction. For example, a primaryValue of 25 gives a heal of
        // 0.25.
        playScore.SetHeal(stone.primaryValue * 0.01f);
    }

    protected override void OnUpdate() {
        if (particleSys.isPlaying || m_audio.isPlaying) {
            return;
        }

        Stop();
    }
}
