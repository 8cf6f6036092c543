/*
 * Bomb effect: while the stone's duration runs, it asks the note manager for a bomb note every
 * bombTickTime seconds. Each time a bomb note raises UINote.onBomb, it applies the stone damage
 * through the shared score, flashes a full-screen sprite, shakes the camera and plays a sound.
 * After the duration it waits a further note show time plus one second before stopping, and OnStop
 * removes any bomb notes that are left.
 */
using UnityEngine;
using PriveRen;

public class UISkillFXBomb : UISkillFXBase
{
	public SpriteRenderer spriteRenderer;
	public UITweener tweenEffect;
	public AudioClip explosionSound;
	public float bombTickTime = 1.5f;
	public float shakeAmout = 15;
	public float decreaseFactor = 0.5f;

	private float m_curTime = 0;
	private float m_activeTime = 0;
	private float m_bombTime = 0;
	private float m_bombDamage = 0;
	private float m_shakeDuration = 0;
	private Transform m_cameraTR;
	private Vector3 m_cameraOriginPos;
	private UINoteManager m_noteManager = null;

	public override PrimaryAttribute primaryAttr
	{
		get { return PrimaryAttribute.Bomb; }
	}

	void OnEnable()
	{
		// Subscribed only while the object is active, which Play and Stop control, so explosions
		// apply this effect's damage only during a run.
		UINote.onBomb += PlayBomb;
	}

	void OnDisable()
	{
		UINote.onBomb -= PlayBomb;
	}

	protected override void OnInit()
	{
		// Scales the sprite to cover the shared NGUI screen size plus two units per axis, which
		// relies on UISkillFX setting the screen size before Init.
		spriteRenderer.transform.localScale = new Vector3(2 + screenSize.x / spriteRenderer.sprite.textureRect.width, 2 + screenSize.y / spriteRenderer.sprite.textureRect.height, 1);
		spriteRenderer.enabled = false;
		tweenEffect.enabled = false;
		
		m_noteManager = UIPlaySceneManager.instance.noteManager;
		m_cameraTR = UICamera.mainCamera.transform;
		m_cameraOriginPos = m_cameraTR.localPosition;
	}

	protected override void OnPlay(Stone stone, int value)
	{
		m_curTime = 0;
		m_activeTime = stone.duration;
		m_bombTime = 0;
		m_bombDamage = stone.damage;
		m_audio.Play();
	}

	protected override void OnStop()
	{
		m_shakeDuration = 0;
		m_cameraTR.localPosition = m_cameraOriginPos;
		m_noteManager.RemoveBombNote();
		spriteRenderer.enabled = false;
		tweenEffect.enabled = false;
		
		m_audio.Stop();
	}

	protected override void OnUpdate()
	{
		m_curTime += Time.deltaTime;
		if (m_shakeDuration > 0)
		{
			UpdateShake();
		}
		// Example: with duration 10 and showTime 2, ticks run up to 10 s and Stop happens once
		// more than 13 s have passed.
		if (m_curTime <= m_activeTime)
		{
			m_bombTime += Time.deltaTime;
			if (m_bombTime >= bombTickTime)
			{
				// When the note manager refuses a bomb note, the timer is set back 0.05 s, so the
				// add is retried 0.05 s later instead of a full tick later.
				if (m_noteManager.AddBombNote()) m_bombTime = 0;
				else m_bombTime -= 0.05f;
			}
		}
		else if (m_curTime > m_activeTime + m_noteManager.showTime + 1)
		{
			Stop();
		}
	}

	private void UpdateShake()
	{
		m_cameraTR.localPosition = m_cameraOriginPos + Random.insideUnitSphere * shakeAmout;
		m_shakeDuration -= Time.deltaTime * decreaseFactor;
		if (m_shakeDuration <= 0)
		{
			m_shakeDuration = 0;
			m_cameraTR.localPosition = m_cameraOriginPos;
		}
	}

	private void PlayBomb()
	{
		playScore.SetBomb(m_bombDamage);
		m_shakeDuration = 0.2f;
		spriteRenderer.enabled = true;
		tweenEffect.ResetToBeginning();
		tweenEffect.PlayForward();
		if (Me.gameOption.vibration) Handheld.Vibrate();
		m_audio.PlayOneShot(explosionSound);
	}

	/// <summary>
	/// Editor menu version of the OnInit sizing; it computes the screen size itself and divides by
	/// sprite bounds rather than texture pixels.
	/// </summary>
	[ContextMenu("Resize SpriteRenderer")]
	private void ResizeSpriteRenderer()
	{
		UIRoot root = NGUITools.FindInParents<UIRoot>(gameObject);
		Vector2 screenSize = NGUITools.screenSize;
		if (root != null) screenSize *= root.GetPixelSizeAdjustment(Mathf.RoundToInt(screenSize.y));
		spriteRenderer.transform.localScale = new Vector3(2 + screenSize.x / spriteRenderer.sprite.bounds.size.x, 2 + screenSize.y / spriteRenderer.sprite.bounds.size.y, 1);
	}
}
