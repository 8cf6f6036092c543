/*
 * Animates a tutorial hand that slides to each queued note's key and presses it in time with the
 * play scene's note clock. Play queues a note and starts the coroutine only when none is running.
 * The coroutine drains the queue: it slides the hand in, switches to the touch sprite at the hit
 * time, then follows links, holds long notes or flicks for directional notes. Afterwards it fades
 * the hand out unless another note is waiting. Stop cancels everything and hides the hand by
 * zeroing its alpha.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using PriveRen;

public class UITutorialHand : MonoBehaviour {

	public UIWidget		spriteNormal;
	public UIWidget		spriteTouch;

	Queue<INote>		m_noteQueue = new Queue<INote>();

	Transform			m_trans;

	bool				m_bPlaying;

	void Awake()
	{
		m_trans = transform;
		spriteNormal.enabled = false;
		spriteTouch.enabled = false;
	}

	public void Play(INote noteData)
	{
		m_noteQueue.Enqueue(noteData);
		// m_bPlaying stays true until the queue drains, so notes queued during an animation are
		// picked up by the running loop instead of starting a second coroutine.
		if(!m_bPlaying){
			StartCoroutine(UpdateHand());
		}
	}

	public void Stop()
	{
		StopAllCoroutines();
		m_noteQueue.Clear();
		spriteNormal.enabled = true;
		spriteTouch.enabled = false;
		m_bPlaying = false;
		spriteNormal.alpha = 0;
	}

	IEnumerator UpdateHand()
	{
		m_bPlaying = true;
		spriteNormal.enabled = true;

		var noteMgr = UIPlaySceneManager.instance.noteManager;

		while(m_noteQueue.Count > 0)
		{
			INote noteData = m_noteQueue.Dequeue();
			Vector3 end = noteData.key.ToPosition();
			Vector3 start = m_trans.localPosition;

			float t = 0;
			// Travel ends 0.2 s before the note's playTime; e.g. playTime 5.0 at currentTime 4.0
			// gives 0.8 s of sliding, and a negative value skips the slide so the hand snaps to
			// the key below.
			float duration = noteData.playTime - noteMgr.currentTime - 0.2f;
			while(t <= duration)
			{
				t += Time.deltaTime;
				float ratio = t / duration;

				m_trans.localPosition = Vector3.Lerp(start, end, ratio);

				// Alpha only rises here, so a hand still visible from the previous note is not
				// dimmed again.
				if(spriteNormal.alpha < ratio)
				{
					spriteNormal.alpha = ratio;
				}

				yield return null;
			}
			
			m_trans.localPosition = end;
			spriteNormal.alpha = 1.0f;

			// Waits out the remaining time less 0.1 s, so the touch sprite appears just before the
			// note's playTime.
			yield return new WaitForSeconds(noteData.playTime - noteMgr.currentTime - 0.1f);

			spriteNormal.enabled = false;
			spriteTouch.enabled = true;

			if(noteData.isLink)
			{
				NoteLink curData = noteData.link;
				// For linked notes the hand walks each link to the next, taking exactly the gap
				// between their playTimes for each segment.
				while(curData.nextLink != null)
				{
					t = 0;
					duration = curData.nextLink.playTime - curData.playTime;

					start = curData.key.ToPosition();
					end = curData.nextLink.key.ToPosition();

					while(t < duration)
					{
						t += Time.deltaTime;
						m_trans.localPosition = Vector3.Lerp( start, end, t/duration );
						yield return null;
					}

					curData = curData.nextLink;
				}
			}
			else if(noteData.isLong)
			{
				yield return new WaitForSeconds(noteData.longTime - noteMgr.currentTime - 0.1f);
			}
			else
			{
				if(m_noteQueue.Count > 0)
				{
					INote nextData = m_noteQueue.Peek();
					// If the next note is more than 0.2 s away the touch is held for 0.1 s;
					// otherwise it is held for only one frame so the hand can still reach the next
					// key.
					if(nextData.playTime - noteMgr.currentTime > 0.2f)
					{
						yield return new WaitForSeconds(0.1f);
					}
					else
					{
						yield return null;
					}
				}
				else
				{
					yield return new WaitForSeconds(0.1f);
				}

				// Directional notes flick the hand 120 units toward the note's direction over 0.1
				// s; diagonals move 120 on both axes.
				if(noteData.dir > NoteDirectionMode.NONE)
				{
					start = m_trans.localPosition;
					switch(noteData.dir)
					{
						case NoteDirectionMode.TOP: 		end = start + new Vector3(0.0f, 120.0f, 0.0f);	break;
						case NoteDirectionMode.TOPRIGHT:	end = start + new Vector3(120.0f, 120.0f, 0.0f);	break;
						case NoteDirectionMode.RIGHT:		end = start + new Vector3(120.0f, 0.0f, 0.0f);	break;
						case NoteDirectionMode.BOTTOMRIGHT: end = start + new Vector3(120.0f, -120.0f, 0.0f);	break;
						case NoteDirectionMode.BOTTOM:		end = start + new Vector3(0.0f, -120.0f, 0.0f);	break;
						case NoteDirectionMode.BOTTOMLEFT:	end = start + new Vector3(-120.0f, -120.0f, 0.0f);	break;
						case NoteDirectionMode.LEFT:		end = start + new Vector3(-120.0f, 0.0f, 0.0f);	break;
						case NoteDirectionMode.TOPLEFT:		end = start + new Vector3(-120.0f, 120.0f, 0.0f);	break;
					}

					t = 0;
					duration = 0.1f;
					while(t < duration)
					{
						t += Time.deltaTime;
						m_trans.localPosition = Vector3.Lerp( start, end, t/duration );
						yield return null;
					}
				}


			}

			spriteNormal.enabled = true;
			spriteTouch.enabled = false;
			t = 0;
			duration = 0.4f;
			// The fade stops as soon as another note is queued, leaving alpha partly reduced until
			// the next slide raises it again.
			while(m_noteQueue.Count == 0 && t < duration)
			{
				t += Time.deltaTime;
				spriteNormal.alpha = 1 - (t/duration);
				yield return null;
			}
		}

		m_bPlaying = false;
	}
}
