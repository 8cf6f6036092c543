/*
 * Drives the hold effect shown while a link is pressed. Play shows the ring and resets the timers.
 * While pressed, Update fades the ring colour back and forth and emits particles every frame. Stop
 * or Init hide the ring again. Colours and the fade period come from the shared note options on
 * UINote.
 */
using UnityEngine;

/// <summary>
/// 롱 프레스
/// </summary>
public class UILinkPress : MonoBehaviour
{
	public Transform moveTransform;
	public SpriteRenderer ringRenderer;
	public ParticleSystem[] pressParticle;

	//
	// 프로퍼티
	//
	private static NoteOption.LinkOption linkOption { get { return UINote.noteOption.linkOption; } }

	/// <summary>네임드 vec3 localPosition(local space)</summary>
	public Vector3 localPosition
	{
		get { return moveTransform.localPosition; }
		set { moveTransform.localPosition = value; }
	}

	/// <summary>네임드 vec3 position(world space)</summary>
	public Vector3 position { get { return moveTransform.position; } }

	/// <summary>네임드 b isPlaying</summary>
	public bool isPlaying { get { return pressParticle[3].isPlaying; } }

	//
	// 하위 클래스 재정의
	//
	/// <summary>초기화</summary>
	private void Awake()
	{
		// Every particle renderer is put on the "ScreenParticle" sorting layer, so all bursts draw
		// in that layer's order.
		for (int i = 0; i < pressParticle.Length; i++)
		{
			pressParticle[i].GetComponent<Renderer>().sortingLayerName = "ScreenParticle";
		}
	}

	/// <summary>Unity Engine callback</summary>
	private void Update()
	{
		if (m_bPressed)
		{
			// The ring lerps one way for UINote.flashTime seconds, then the else branch zeroes the
			// timer and flips m_bFlash, so the fade ping-pongs between the two colours.
			if (m_flashTime <= UINote.flashTime)
			{
				m_flashTime += Time.deltaTime;
				if (m_bFlash)
				{
					ringRenderer.color = Color.Lerp(linkOption.fromColor, linkOption.toColor, m_flashTime / UINote.flashTime);
				}
				else
				{
					ringRenderer.color = Color.Lerp(linkOption.toColor, linkOption.fromColor, m_flashTime / UINote.flashTime);
				}

				m_particleTime += Time.deltaTime;
				// A burst fires every half second of holding, for example after 1.2 s two bursts
				// have fired and 0.2 s carries into the next one.
				if (m_particleTime >= 0.5f)
				{
					m_particleTime -= 0.5f;
					pressParticle[0].Emit(1);
					pressParticle[1].Emit(3);
					pressParticle[2].Emit(1);
				}

				// The fourth system gets about 100 particles per second, and the fraction is kept,
				// for example at 60 fps one frame adds about 1.67, emits 1 and carries about 0.67.
				m_emitCount += Time.deltaTime * 100.0f;
				if (m_emitCount >= 1.0f)
				{
					int emitCount = (int)m_emitCount;
					m_emitCount -= emitCount;
					pressParticle[3].Emit(emitCount);
				}
			}
			else
			{
				m_flashTime = 0.0f;
				m_bFlash = !m_bFlash;
			}
		}
	}

	//
	// 멤버 함수
	//
	/// <summary>초기화</summary>
	public void Init()
	{
		m_bPressed = false;
		ringRenderer.enabled = false;
	}

	/// <summary>네임드 Press</summary>
	public void Play()
	{
		m_bPressed = true;
		m_flashTime = 0.0f;
		ringRenderer.enabled = true;
		m_particleTime = 0.0f;
		m_emitCount = 0.0f;
	}

	/// <summary>네임드 Release</summary>
	public void Stop()
	{
		m_bPressed = false;
		ringRenderer.enabled = false;
	}

	//
	// 멤버 변수
	//
	private bool m_bPressed;        // 누름 상태

	private float m_flashTime;      // 점멸 시간
	private bool m_bFlash;          // 점멸 상태

	private float m_particleTime;   // 파편 이펙트 발생 시간

	private float m_emitCount;      // 이미터 개수
}
