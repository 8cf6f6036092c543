/*
 * Loops a slide-and-fade on a sprite. Each enable snaps it to tweenPos.from with alpha
 * tweenAlpha.from and reloads the delay. After delay seconds it moves toward tweenPos.to over
 * duration seconds while alpha follows animationCurve between the two alpha values. Then it waits
 * delay again and repeats.
 */
using System;
using UnityEngine;

public class UIPlayUserGageFX : MonoBehaviour {

    [Serializable]
	public class TweenPosition {
    	public Vector3 from = Vector3.zero;
	    public Vector3 to = Vector3.zero;
	}
    [Serializable]
	public class TweenAlpha {
		[Range(0, 1)]public float from = 1;
		[Range(0, 1)]public float to = 1;
		public AnimationCurve animationCurve = new AnimationCurve(new Keyframe(0, 0, 0, 1), new Keyframe(1, 1, 1, 0));
	}

    public SpriteRenderer spriteRenderer;
    public float duration = 1f; 
	public float delay = 1f;
	public TweenPosition tweenPos;
	public TweenAlpha tweenAlpha;
	
	float				m_curTime;
	float				m_delay;
	Transform			m_cachedTR;
	Color				m_color = Color.white;
	float				m_ratio;
	
	void OnEnable() {
		if( m_cachedTR == null) {
			m_cachedTR = transform;
		}
		m_curTime = 0f;
		m_delay = this.delay;
		m_cachedTR.localPosition = this.tweenPos.from;
		m_color.a = this.tweenAlpha.from;
		spriteRenderer.color = m_color;
	}
	
	
	void Update() {
		// During the delay the sprite stays where the last frame left it, which after the first
		// cycle is the end position.
		if( m_delay > 0f) {
			m_delay -= Time.deltaTime;
		}
		else {
			m_curTime += Time.deltaTime;
			
			m_ratio = m_curTime / this.duration;
			
			m_cachedTR.localPosition = Vector3.Lerp( this.tweenPos.from, this.tweenPos.to, m_ratio);
			
	        m_color.a = Mathf.Lerp(tweenAlpha.from, tweenAlpha.to, tweenAlpha.animationCurve.Evaluate(m_ratio));
			spriteRenderer.color = m_color;
			// Both Lerps clamp the ratio, so a frame past duration holds the end values before the
			// cycle resets; e.g. duration 1 resets at curTime 1.02.
			if( m_curTime > this.duration) {
				m_curTime = 0f;
				m_delay = this.delay;
			}
		}
	}
}
