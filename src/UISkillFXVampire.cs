/*
 * Keeps the vampire effect alive for the stone's duration, summing frame time from OnPlay and
 * calling Stop once reached.
 */
using UnityEngine;

using PriveRen;

public class UISkillFXVampire : UISkillFXBase
{
	private float m_time;
	private float m_duration;

	public override SecondaryAttribute secondaryAttr { get { return SecondaryAttribute.Vampire; } }

	protected override void OnPlay(Stone stone, int value)
	{
		m_time = 0;
		m_duration = stone.duration;
	}

	protected override void OnUpdate()
	{
		m_time += Time.deltaTime;

		if(m_time >= m_duration)
			Stop();
	}

}
