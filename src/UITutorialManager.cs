/*
 * Drives the tutorial from UINoteManager's clock. While the note manager is playing, Update
 * advances two cursors: one over tutorialItems, which starts each item once its showTime is due,
 * and one over the current music's note list. Each due note goes to the left hand for KEY_1 to
 * KEY_3 and to the right hand otherwise. Both loops stop at the first entry not yet due, so they
 * rely on ascending times. Play, pause, resume and stop events, subscribed only while enabled,
 * rebuild or reset the cursors and clear the visible items and hands.
 */
using UnityEngine;
using PriveRen;

public class UITutorialManager : MonoBehaviour {

	public UITutorialHand		leftHand;
	public UITutorialHand		rightHand;

	public UITutorialItem[]		tutorialItems;

	UINoteManager				m_noteMgr;

	int							m_iShowText;
	int							m_iShowNote;

	void Awake()
	{
		m_noteMgr = UIPlaySceneManager.instance.noteManager;
	}

	void OnEnable()
	{
		UINoteManager.onPlay += OnPlay;
		UINoteManager.onStop += OnStop;
		UINoteManager.onPause += OnPause;
		UINoteManager.onResume += OnResume;
	}

	void OnDisable()
	{
		UINoteManager.onPlay -= OnPlay;
		UINoteManager.onStop -= OnStop;
		UINoteManager.onPause -= OnPause;
		UINoteManager.onResume -= OnResume;
	}

	void Update()
	{
		if(!m_noteMgr.isPlaying)
			return;

		while(m_iShowText < tutorialItems.Length)
		{
			if(tutorialItems[m_iShowText].showTime <= m_noteMgr.currentTime)
			{
				tutorialItems[m_iShowText].Play();
				m_iShowText++;
			}
			else
			{
				break;
			}
		}

		while(m_iShowNote < PlayInfo.curMusic.noteTrack.noteList.Count)
		{
			INote noteData = PlayInfo.curMusic.noteTrack.noteList[m_iShowNote];
			// Notes are dispatched showTime seconds before their playTime, giving the hand that
			// lead to travel; entries that are not notes just advance the cursor.
			if(noteData.playTime - m_noteMgr.showTime <= m_noteMgr.currentTime)
			{
				if(noteData.isNote)
				{
					if(noteData.key ==  NoteKeyType.KEY_1 || noteData.key == NoteKeyType.KEY_2 || noteData.key == NoteKeyType.KEY_3)
					{
						leftHand.Play(noteData);
					}
					else
					{
						rightHand.Play(noteData);
					}
				}

				m_iShowNote++;
			}
			else
			{
				break;
			}
		}
	}

	void OnPlay()
	{
		// Starting at a positive time acts as a seek: the cursors skip everything already due, so
		// past items and notes are not replayed. Starting from zero resets the cursors and turns
		// the note manager's tutorial auto mode on.
		if(m_noteMgr.currentTime > 0)
		{
			m_iShowText = 0;
			while(m_iShowText < tutorialItems.Length)
			{
				if (tutorialItems[m_iShowText].showTime <= m_noteMgr.currentTime) 
				{
					m_iShowText++;
				}
				else
				{
					break;
				}
			}

			m_iShowNote = 0;
			while(m_iShowNote < PlayInfo.curMusic.noteTrack.noteList.Count)
			{
				INote noteData = PlayInfo.curMusic.noteTrack.noteList[m_iShowNote];
				if(noteData.playTime - m_noteMgr.showTime <= m_noteMgr.currentTime)
				{
					m_iShowNote++;
				}
				else
				{
					break;
				}
			}
		}
		else
		{
			m_iShowText = 0;
			m_iShowNote = 0;
			m_noteMgr.OnTutorialAuto(true);
		}
	}

	void OnPause()
	{
		if(gameObject.activeSelf)
		{
			for(int i=0; i<tutorialItems.Length; ++i )
			{
				tutorialItems[i].gameObject.SetActive(false);
			}
			
			leftHand.Stop();
			rightHand.Stop();
		}
	}

	void OnResume()
	{
		if(gameObject.activeSelf)
		{
			m_iShowText = 0;
			while(m_iShowText < tutorialItems.Length)
			{
				if (tutorialItems[m_iShowText].showTime <= m_noteMgr.currentTime) 
				{
					m_iShowText++;
				}
				else
				{
					break;
				}
			}
			
			m_iShowNote = 0;
			while(m_iShowNote < PlayInfo.curMusic.noteTrack.noteList.Count)
			{
				INote noteData = PlayInfo.curMusic.noteTrack.noteList[m_iShowNote];
				// Unlike OnPlay, this compares playTime without the showTime lead, so notes whose
				// hit time is still ahead are dispatched again by Update and queued on the hands
				// that pause stopped.
				if(noteData.playTime <= m_noteMgr.currentTime)
				{
					m_iShowNote++;
				}
				else
				{
					break;
				}
			}
		}
	}

	void OnStop()
	{
		for(int i=0; i<tutorialItems.Length; ++i )
		{
			tutorialItems[i].gameObject.SetActive(false);
		}
		
		leftHand.Stop();
		rightHand.Stop();

		m_iShowText = 0;
		m_iShowNote = 0;
	}

	public void OnFinished()
	{
		gameObject.SetActive(false);
	}

	public void OnAutoOff()
	{
		// Turns tutorial auto mode off; OnPlay from time zero is what turns it on.
		m_noteMgr.OnTutorialAuto(false);
	}

	public void OnPlayComplete()
	{
	}
}
