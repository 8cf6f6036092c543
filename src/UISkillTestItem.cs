/*
 * Grid entry for one stone. A click runs the stone through the play score's test and also delivers
 * attack stones to the score. Each click starts a one-second cooldown, shown by a fill sprite and
 * ignoring further clicks. A double-click raises the static onDoubleClick event with the stone,
 * and disabling the item cancels any cooldown.
 */
using UnityEngine;

using PriveRen;

public class UISkillTestItem : MonoBehaviour 
{
	public UIStone stone;
	public UISprite spriteCool;
	public AudioClip warningSound;

	private bool m_bCoolTime = false;
	private float m_coolTime;
	private float m_duration;

	public static event System.Action<Stone> onDoubleClick;

	void OnDisable()
	{
		spriteCool.enabled = false;
		m_bCoolTime = false;
	}

	void OnClick()
	{
		if (m_bCoolTime)
			return;

		if(UIPlaySceneManager.instance != null && UIPlaySceneManager.instance.noteManager != null)
		{
			PlayScore playScore = UIPlaySceneManager.instance.noteManager.playScore;
			if(stone != null && stone.stone != null)
			{
				playScore.TestStone(stone.stone);
				m_bCoolTime = true;
				m_coolTime = 0;
				m_duration = 1.0f;
				spriteCool.enabled = true;

				if(stone.stone.attribute.IsAttack())
				{
					playScore.ReceiveStone(stone.stone);
				}
			}
		}
	}

	void OnDoubleClick()
	{
		if (onDoubleClick != null)
			onDoubleClick(stone.stone);
	}

	// Update is called once per frame
	void Update () 
	{	
		if(m_bCoolTime)
		{
			m_coolTime += Time.deltaTime;
			// Fill drops linearly from 1 to 0 over the cooldown; after a 0.5 s wait it is at 0.5.
			spriteCool.fillAmount = Mathf.Lerp(1, 0, (m_coolTime / m_duration));
			if(m_coolTime >= m_duration)
			{
				spriteCool.enabled = false;
				m_bCoolTime = false;
			}
		}
	}
}
