/*
 * Disease effect with no visuals of its own: it keeps the skill reported active on the score for
 * the stone's duration, then stops itself.
 */
using PriveRen;

public class UISkillFXDisease : UISkillFXBase
{
	private float m_time = 0;
	private float m_duration = 0;

	public override SecondaryAttribute secondaryAttr
	{
		get { return SecondaryAttribute.Disease; }
	}

	protected override void OnPlay(Stone stone, int value)
	{
		m_time = 0;
		m_duration = stone.duration;
	}

	protected override void OnUpdate()
	{
		m_time += UnityEngine.Time.deltaTime;
		if (m_time > m_duration)
		{
			Stop();
		}
	}
}
