/*
 * Shows one tutorial text: Play activates the object, replays its content and reveals the label
 * two frames later. When duration is positive, it deactivates itself after that many seconds.
 */
using UnityEngine;
using System.Collections;
using PriveRen;

public class UITutorialItem : MonoBehaviour {

	public UILabel labelText;

	public float	showTime;
	public float	duration;

	TypewriterEffect	m_typerEffect;

	bool				m_bStarted;

	void Awake()
	{
		labelText.enabled = false;
		m_typerEffect = labelText.GetComponent<TypewriterEffect>();
	}

	void OnEnable()
	{
		// m_bStarted keeps the first enable, which comes before Start, from rewinding the
		// typewriter.
		if(m_bStarted && m_typerEffect != null )
		{
			m_typerEffect.ResetToBeginning();
		}
	}

	void Start()
	{
		m_bStarted = true;
	}

	void OnDisable()
	{
		labelText.enabled = false;
	}

	public void Play()
	{
		gameObject.SetActive(true);
		GameTools.ReplayAll(gameObject);
		StartCoroutine(UpdateItem());
	}

	IEnumerator UpdateItem()
	{
		yield return null;
		yield return null;
		labelText.enabled = true;

		float t = 0;
		if(duration > 0)
		{
			while(t < duration)
			{
				t += Time.deltaTime;
				yield return null;
			}
			
			gameObject.SetActive(false);
		}
	}
}
