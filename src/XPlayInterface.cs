using UnityEngine;

/// <summary>
/// The touch keys of one key layout (4, 5 or 6 keys) of the chart tool's player: XPlayNoteTrack
/// shows the layout of its chart and reads where its keys sit, presses them in auto play and
/// lights them while a note is judged. Key -1 stands for a slide, which has its own effect
/// (TSlideNote), so nothing is lit for it.
/// </summary>
public class XPlayInterface : MonoBehaviour
{
	public XTouchKey[] keys;

	private int[] m_decideNote;

	void Awake()
	{
		m_decideNote = new int[keys != null ? keys.Length : 0];
		XPlayNoteTrack track = GetComponentInParent<XPlayNoteTrack>();
		if (track == null)
		{
			track = FindObjectOfType<XPlayNoteTrack>();
		}
		for (int i = 0; i < m_decideNote.Length; i++)
		{
			m_decideNote[i] = -1;
			if (keys[i].noteTrack == null)
			{
				keys[i].noteTrack = track;
			}
		}
	}

	/// <summary>Presses the key as a player would and lets it go after holdTime.</summary>
	public void AutoKeyEvent(int key, float holdTime)
	{
		if (IsKey(key))
		{
			keys[key].AutoKeyEvent(holdTime);
		}
	}

	/// <summary>Lights the key for the note judged on it; longTime &gt; 0 keeps it lit while the note is held.</summary>
	public void PlayDecide(int noteIndex, int key, float longTime)
	{
		if (IsKey(key))
		{
			m_decideNote[key] = noteIndex;
			keys[key].PlayDecide(longTime);
		}
	}

	/// <summary>Puts the key out, if it is still lit for that note.</summary>
	public void StopDecide(int noteIndex, int key)
	{
		if (IsKey(key) && m_decideNote[key] == noteIndex)
		{
			m_decideNote[key] = -1;
			keys[key].StopDecide();
		}
	}

	public Vector3 GetKeyPosition(int key)
	{
		return keys[key].transform.localPosition;
	}

	public Vector3 GetKeyScale(int key)
	{
		return keys[key].transform.localScale;
	}

	private bool IsKey(int key)
	{
		return m_decideNote != null && key >= 0 && key < m_decideNote.Length;
	}
}
