/*
 * Base of the game's own tweens (alpha, position, rotation, scale). Play runs a 0..1 factor over
 * duration seconds after an optional delay, shapes it by the curve and hands it to OnEvaluate;
 * isBackward runs it from 1 down to 0. The finish callback given to Play runs once at the end.
 * Time is unscaled by default, so a tween keeps moving while the game's time scale is changed.
 */
using System;
using UnityEngine;

namespace PriveRen.Tween
{
	public abstract class UITween : MonoBehaviour
	{
		public float duration = 1f;
		public float delay = 0f;
		public AnimationCurve curve = new AnimationCurve(new Keyframe(0f, 0f, 0f, 1f), new Keyframe(1f, 1f, 1f, 0f));
		public bool ignoreTimeScale = true;

		private bool m_playing;
		private bool m_backward;
		private float m_elapsed;
		private Action m_onFinished;

		public bool isPlaying
		{
			get { return m_playing; }
		}

		/// <summary>
		/// Runs the next Play from the end back to the start; changing it while playing turns the
		/// tween around where it is.
		/// </summary>
		public bool isBackward
		{
			get { return m_backward; }
			set
			{
				if (m_playing && value != m_backward && duration > 0f)
				{
					float passed = Mathf.Clamp(m_elapsed - delay, 0f, duration);
					m_elapsed = delay + (duration - passed);
				}
				m_backward = value;
			}
		}

		public void Play()
		{
			Play(null);
		}

		/// <summary>
		/// Starts again from the beginning of the current direction; a callback from an earlier
		/// Play that had not finished is dropped.
		/// </summary>
		public void Play(Action onFinished)
		{
			m_onFinished = onFinished;
			m_elapsed = 0f;
			m_playing = true;
			Evaluate(0f);
		}

		/// <summary>
		/// Halts where it is without running the finish callback.
		/// </summary>
		public void Stop()
		{
			m_playing = false;
			m_onFinished = null;
		}

		/// <summary>
		/// Stops and shows the beginning of the current direction.
		/// </summary>
		public void Reset()
		{
			Stop();
			m_elapsed = 0f;
			Evaluate(0f);
		}

		/// <summary>
		/// Shows or hides what the tween drives, for tweens that have such a switch.
		/// </summary>
		public void SetTweenActive(bool bActive)
		{
			OnActive(bActive);
		}

		protected abstract void OnEvaluate(float t);

		protected virtual void OnActive(bool bActive)
		{
		}

		void Update()
		{
			if (!m_playing)
			{
				return;
			}

			m_elapsed += ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
			if (m_elapsed < delay)
			{
				return;
			}

			float factor = duration > 0f ? Mathf.Clamp01((m_elapsed - delay) / duration) : 1f;
			Evaluate(factor);

			if (factor >= 1f)
			{
				m_playing = false;
				Action onFinished = m_onFinished;
				m_onFinished = null;
				if (onFinished != null)
				{
					onFinished();
				}
			}
		}

		/// <summary>
		/// Progress 0..1 along the current direction, through the curve, to the subclass.
		/// </summary>
		private void Evaluate(float progress)
		{
			float t = m_backward ? 1f - progress : progress;
			OnEvaluate(curve != null && curve.length > 0 ? curve.Evaluate(t) : t);
		}
	}
}
