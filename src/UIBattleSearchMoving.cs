/*
 * Animates the matchmaking search marker. StartSearch shows the arena name, starts the movement
 * loop and plays the attached AudioSource, and StopSearch halts both. The marker moves at speed
 * units per second to positions from a shuffled copy of targetPosition, pausing delayTime seconds
 * at each one.
 */
using UnityEngine;
using PriveRen;
using System.Collections;

public class UIBattleSearchMoving : MonoBehaviour
{
	[System.Serializable]
	public struct CountryData
	{
		public string		nation;
		public Vector2		position;
	}

	public float			speed		= 500;
	public float			delayTime	= 1;
	public UILabel			labelArena;
	public Transform		target;
	public Vector2[]		targetPosition;
	public CountryData[]	country;

	private int				m_lastIndex	= 0;
	private FastList<Vector2> m_posList	= null;

	void Awake()
	{		
	}

	public void StartSearch(int arena)
	{
		gameObject.SetActive(true);
		// The arena id is cast to MusicMode, and its name becomes the label text.
		labelArena.text = ((PriveRen.MusicMode)arena).ToString();
		StartCoroutine(UpdateEffect());
		GetComponent<AudioSource>().Play();
	}

	public void StopSearch(string nation)
	{
		// Ends UpdateEffect; the marker stays where it stopped and the object stays active.
		StopAllCoroutines();
		GetComponent<AudioSource>().Stop();
	}

	//-------------------------------------------------------------------------------------------
	private Vector2 GetNewPosition()
	{
		// Shuffled once on first use. Later calls cycle through that order and wrap to the start;
		// an empty array yields Vector2.zero.
		if (m_posList == null)
		{
			m_posList = new FastList<Vector2>(targetPosition);
			m_posList.Shuffle();
		}
		if (targetPosition.Length > 0)
		{
			if (m_lastIndex >= m_posList.Count)
			{
				m_lastIndex = 0;
			}
			return m_posList[m_lastIndex++];
		}
		return Vector2.zero;
	}

	//-------------------------------------------------------------------------------------------
	private IEnumerator UpdateEffect()
	{
		Vector3 newPos = GetNewPosition();
		while (enabled)
		{			
			// Moves until the squared distance is under 5, which is about 2.24 units.
			while ((target.localPosition - newPos).sqrMagnitude >= 5)
			{
				target.localPosition = Vector3.MoveTowards(target.localPosition, newPos, Time.deltaTime * speed);
				yield return null;
			}
			newPos = GetNewPosition();
			yield return new WaitForSeconds(delayTime);
		}
	}
}
