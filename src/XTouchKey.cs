/*
 * One on-screen key: touch calls from the dispatcher or AutoKeyEvent are forwarded to the note
 * track and drive a press sprite and the key tint. A single EffectUpdate coroutine, guarded by
 * m_playing, counts down timers stored in fields: flashing while decided, shrinking the press
 * sprite, fading the tint and timing the decide particle. The coroutine ends once none of these
 * remain active.
 */
using UnityEngine;
using System.Collections;
using PriveRen;

public class XTouchKey : MonoBehaviour 
{
	public Color normal = new Color(1.0f, 1.0f, 1.0f, 0.35f);
	public Color click = new Color(1.0f, 1.0f, 1.0f, 1.0f);
	
	public int noteKey;
	public GameObject decideParticle;
	public SpriteRenderer pressRenderer;
	public SpriteRenderer keyRenderer;

	[HideInInspector]
	public XPlayNoteTrack	noteTrack;

	bool m_pressed;
	
	bool  m_decided;
	bool  m_playing;

	float m_flashTime;
	float m_scaleTime;
	float m_decideTime;
	float m_pressTime;

	Vector3 m_tarScale;
	Vector3 m_curScale;

	void Awake()
	{
		keyRenderer.color = normal;

		m_tarScale = m_curScale = pressRenderer.transform.localScale;
		pressRenderer.enabled = false;
	}

	/// <summary>
	/// A positive fTime marks the key decided so a running EffectUpdate flashes it, and only its
	/// sign is used; otherwise a 0.3 s particle timer is set for EffectUpdate to count down.
	/// </summary>
	public void PlayDecide(float fTime=0)
	{
		if(fTime > 0)
		{
			m_decided = true;
			m_flashTime = 0;
		} 
		else 
		{
			m_decideTime = 0.3f;
		}
		
		decideParticle.gameObject.SetActive(true);
	}

	public void StopDecide()
	{
		StopAllCoroutines();
		decideParticle.gameObject.SetActive(false);
		m_decided = false;
		m_playing = false;
	}

	/// <summary>
	/// Simulates a press: down now and up after fTime seconds, or after 0.01 s when fTime is not
	/// positive.
	/// </summary>
	public void AutoKeyEvent(float fTime=0)
	{
		OnTouchDown ();
		
		if( fTime > 0 )
		{
			Invoke("OnTouchUp", fTime);
		} 
		else 
		{
			Invoke("OnTouchUp", 0.01f);
		}
	}

	public void OnTouchDown()
	{
		m_pressed = true;
		// Pressing clears the decided flag, so a PlayDecide with a time must follow the press for
		// the key to flash.
		m_decided = false;

		keyRenderer.color = click;
		pressRenderer.enabled = true;
		if(noteTrack.KeyDown(noteKey) && !m_playing)
		{
			StartCoroutine(EffectUpdate());
		}
	}

	public void OnTouchUp()
	{
		// An up without a prior down does nothing, so repeated OnTouchUp calls have no effect;
		// releasing a decided key turns the flash into a 0.1 s particle timer.
		if(m_pressed)
		{
			if(m_decided)
			{
				m_decideTime = 0.1f;
				m_decided = false;
			}
			
			// Release starts a 0.067 s shrink of the press sprite and a 0.1 s fade of the tint
			// back to normal.
			m_scaleTime = 0.067f;
			m_pressTime = 0.1f;
			
			noteTrack.KeyUp( noteKey );
			if(!m_playing)
			{
				StartCoroutine(EffectUpdate());
			}

			m_pressed = false;
		}
	}

	public void OnTouchDragBegin(int touchID, Vector3 pos)
	{
		noteTrack.KeyDragBegin(noteKey, touchID, pos);
	}

	public void OnTouchDragEnd(int touchID)
	{
		noteTrack.KeyDragEnd(noteKey, touchID);
	}

	public void OnTouchDragMove(int touchID, Vector3 pos)
	{
		noteTrack.KeyDragMove(noteKey, touchID, pos);
	}

	IEnumerator EffectUpdate()
	{
		m_playing = true;
		bool remain = false;
		while(m_playing)
		{	
			remain = false;
			if(m_decided)
			{
				remain = true;
				
				m_flashTime += Time.deltaTime;
				if (m_flashTime >= 0.16f) 
					m_flashTime = 0.0f;
				
				// A triangle wave over 0.16 s: |t-0.08|*12.5 goes 1 to 0 to 1, e.g. t = 0.04 gives
				// a half blend.
				keyRenderer.color = Color.Lerp(normal, click, Mathf.Abs(m_flashTime-0.08f)*12.5f);
			} 
			
			if(m_scaleTime > 0)
			{
				remain = true;

				m_scaleTime -= Time.deltaTime;
				
				if(m_scaleTime <= 0)
				{
					pressRenderer.enabled = false;
					pressRenderer.transform.localScale = m_tarScale;
					
					m_scaleTime = 0.0f;
				}
				else
				{
					// Only y shrinks, by m_scaleTime*10, starting near 0.67 of full height at
					// 0.067 s and reaching 0.
					m_curScale.y = Mathf.Lerp(0, m_tarScale.y, m_scaleTime*10.0f );
					
					
					pressRenderer.transform.localScale = m_curScale;
				}
			}
			
			if(m_pressTime > 0)
			{
				remain = true;
				m_pressTime -= Time.deltaTime;
				
				if(m_pressTime <= 0)
				{
					keyRenderer.color = normal;
					m_pressTime = 0.0f;
				}
				else
				{
					// The blend runs from 1 at 0.1 s remaining down to 0, e.g. 0.05 s left gives
					// half click colour.
					keyRenderer.color = Color.Lerp(normal, click, m_pressTime*10.0f );
				}
			}

			if(m_decideTime > 0)
			{
				remain = true;
				m_decideTime -= Time.deltaTime;
				
				if(m_decideTime <= 0)
				{				
					decideParticle.gameObject.SetActive(false);
					m_decideTime = 0.0f;
				}
			}

			// The loop ends once no flash or timer is active; the next down or up starts it again.
			if(!remain) 
				break;
			
			yield return new WaitForEndOfFrame();
		}
		
		m_playing = false;
	}	
}
