/*
 * Plays a thunder skill effect. OnPlay builds a schedule of strike times over the stone's duration
 * and splits the stone's damage evenly across them. It also raises the note speed one step under a
 * "Thunder" speed lock. OnUpdate fires strikes as their times pass: each one applies damage,
 * places and plays the next particle in turn with the next sound, and restarts a full-screen white
 * flash that fades out. After the last strike and the duration, it waits for every particle to
 * finish before calling Stop, and OnStop releases the lock and restores the player's own speed.
 */
using UnityEngine;
using System.Collections.Generic;

using PriveRen;

public class UISkillFXThunder : UISkillFXBase
{
	[System.Serializable]
	public class Thunder
	{
		public ParticleSystem particle;
		public Transform transform;
	}

	public SpriteRenderer spriteRenderer;
	public float spriteMaxAlpha = 0.8f;
	public float spriteHideSpeed = 1.2f;
	public Thunder[] thunders;

	public AudioClip[] effectSound;

	public Vector3 area = new Vector3(1200, 700, 1000);

	private List<float> m_thundeTimes = new List<float>(20);
	private float m_time = 0;
	private float m_duration;
	private float m_damageAmount;
	private float m_flashTime = 0;
	private int m_timeIndex = 0;
	private int m_thunderIndex = 0;
	private int m_soundIndex = 0;

	public override PrimaryAttribute primaryAttr { get { return PrimaryAttribute.Thunder; } }

	protected override void OnInit()
	{
		// Scales the flash sprite so it spans the screen in texture pixels plus two units, so it
		// covers the view with margin.
		spriteRenderer.transform.localScale = new Vector3(2 + screenSize.x / spriteRenderer.sprite.textureRect.width,
														  2 + screenSize.y / spriteRenderer.sprite.textureRect.height, 1);
	}

	protected override void OnPlay(Stone stone, int value)
	{
		m_time = 0;
		m_duration = stone.duration;

		spriteRenderer.color = new Color(1, 1, 1, 0);

		m_flashTime = 0;

		m_thundeTimes.Clear();



		// Strikes start at 0 and are spaced a random 0.2–1.5 s apart, stopping at least a second
		// before the end; three more land exactly at the duration. With duration 3 the list could
		// be 0, 0.9, 1.7, 3, 3, 3, so each strike deals a sixth of the damage.
		for (float time = 0; time < m_duration-1; time += Random.Range(0.2f, 1.5f) )
			m_thundeTimes.Add(time);
		m_thundeTimes.Add(m_duration);
		m_thundeTimes.Add(m_duration);
		m_thundeTimes.Add(m_duration);

		m_timeIndex = 0;

		m_damageAmount = stone.damage / m_thundeTimes.Count;


		// speedMode is a local copy of the enum, so the manager's own setting is untouched for
		// OnStop to restore. Modes below SPEED_25 jump to SPEED_50, and faster modes move up one
		// step unless already at SPEED_MAX.
		SpeedMode speedMode = UIPlaySceneManager.instance.noteManager.speedMode;
		if (speedMode < SpeedMode.SPEED_25)
			speedMode = SpeedMode.SPEED_50;
		else if (speedMode < SpeedMode.SPEED_MAX)
			speedMode = speedMode + 1;

		UIPlaySceneManager.instance.noteManager.OnChangeShowTime(speedMode.ToFloat());


		UIPlaySceneManager.instance.noteManager.SetSpeedLock("Thunder", true);
	}

	protected override void OnStop()
	{
		if(m_time > 0) // 스킬에 맞았을때
		{
			// m_time only grows in OnUpdate, so the speed is restored and the lock released only
			// if the effect ran at least one frame.
			UIPlaySceneManager.instance.noteManager.OnChangeShowTime(UIPlaySceneManager.instance.noteManager.speedMode.ToFloat());
			UIPlaySceneManager.instance.noteManager.SetSpeedLock("Thunder", false);
		}
	}

	protected override void OnUpdate ()
	{
		m_time += Time.deltaTime;

		if(m_flashTime > 0)
		{
			// The flash timer falls from 1 at spriteHideSpeed per second, so at 1.2 the alpha
			// fades from spriteMaxAlpha to 0.01 in about 0.83 s.
			m_flashTime -= Time.deltaTime * spriteHideSpeed;

			Color color = Color.white;
			color.a = Mathf.Lerp(0.01f, spriteMaxAlpha, m_flashTime);

			spriteRenderer.color = color;
		}

		if(m_timeIndex < m_thundeTimes.Count)
		{
			// At most one strike fires per frame, so the three entries at the duration fire on
			// three consecutive frames.
			if(m_time >= m_thundeTimes[m_timeIndex])
			{
				// Particles and sounds are used round-robin, wrapping to 0 before indexing.
				if (m_thunderIndex >= thunders.Length)
					m_thunderIndex = 0;

				if (m_soundIndex >= effectSound.Length)
					m_soundIndex = 0;
				
				playScore.SetDamage(m_damageAmount);

				thunders[m_thunderIndex].transform.localPosition = new Vector3(Random.Range(-area.x, area.x),
																			   Random.Range(-area.y, area.y),
																			   area.z);

				thunders[m_thunderIndex].particle.Play();
				m_audio.PlayOneShot(effectSound[m_soundIndex]);

				m_flashTime = 1.0f;

				m_timeIndex++;
				m_thunderIndex++;
				m_soundIndex++;
			}
		}
		else if(m_time > m_duration)
		{
			// Returning keeps the effect alive until the next frame's check; Stop runs only when
			// no particle is still playing.
			for(int i = 0; i < thunders.Length; i++)
			{
				if(thunders[i].particle.isPlaying)
					return;	
			}
			Stop();
		}
	}


	[ContextMenu("Resize SpriteRenderer")]
	private void ResizeSpriteRenderer()
	{
		// Editor context action that sizes the flash from NGUI's screen size, scaled by the UIRoot
		// pixel-size adjustment when a root exists, and measured against sprite bounds instead of
		// the texture rect.
		UIRoot rt = NGUITools.FindInParents<UIRoot>(gameObject);

		Vector2 screenSize = NGUITools.screenSize;

		if(rt != null)
		{
			screenSize *= rt.GetPixelSizeAdjustment(Mathf.RoundToInt(screenSize.y));
		}
		spriteRenderer.transform.localScale = new Vector3(2 + screenSize.x / spriteRenderer.sprite.bounds.size.x,
														  2 + screenSize.y / spriteRenderer.sprite.bounds.size.y, 1);
	}
}
