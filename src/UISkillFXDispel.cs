/*
 * Dispel effect that stays active until both its particle system and its audio have finished, then
 * stops itself.
 */
using UnityEngine;
using PriveRen;

public class UISkillFXDispel : UISkillFXBase
{
	public ParticleSystem particle;

	public override PrimaryAttribute primaryAttr
	{
		get { return PrimaryAttribute.Dispel; }
	}

	protected override void OnReset()
	{
		particle.Play();
		m_audio.Play();
	}

	protected override void OnUpdate()
	{
		if (particle.isPlaying || m_audio.isPlaying)
			return;

		Stop();
	}
}
