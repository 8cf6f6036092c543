/*
 * Touch pad for the sync screen: a press raises onTouch, and PlayEffect fades the effect sprite's
 * color from "to" back to "from" over duration seconds.
 */
using UnityEngine;
using System;

public class UISoundSyncTouch : MonoBehaviour
{
	public UISprite touchEffect;
	public float duration = 0.1f;
	public Color from = Color.black;
	public Color to = Color.white;

	public event Action onTouch;

	float m_effectTime = 0;

	void Awake()
	{
		
	}

	
	void OnEnable()
	{
		touchEffect.alpha = 0;
		m_effectTime = 0;
	}

	void OnDisable()
	{
		touchEffect.color = from;
	}
	
	void Update ()
	{
		// Lerp clamps its factor, so overshooting below zero still ends on "from".
		if(m_effectTime > 0){
			m_effectTime -= Time.deltaTime;
			touchEffect.color = Color.Lerp(from, to, m_effectTime / duration);
		}
	}

	void OnPress(bool pressed)
	{
		if(pressed && onTouch != null){
			onTouch();
		}
	}

	public void PlayEffect()
	{
		m_effectTime = duration;
	}
}
