/*
 * Runs a 3-2-1 resume countdown on unscaled time, so it still advances while Time.timeScale is
 * zero during a pause. Each number plays a sound, scales the text from `from` to `to` over
 * `duration`, and holds until `countTime` has passed. The callback then runs and the object hides
 * itself.
 */
using UnityEngine;
using System;
using System.Collections;

/// <summary>
/// 재개 시 화면 카운트 연출
/// </summary>
public class UIPlayResume : MonoBehaviour {
    public TextMesh textMesh;
    public AnimationCurve animationCurve;
    public Vector3 from;
    public Vector3 to;
    public AudioClip countSound;
    /// <summary>
    /// Seconds per count, so the default countdown lasts 3 × 0.5 = 1.5 s.
    /// </summary>
    public float countTime = 0.5f;
    public float duration = 0.2f;

    /// <summary>
    /// 재개 연출 시작
    /// </summary>
    /// <param name="callback">연출 완료 후 호출되는 콜백</param>
    public void Open(Action callback)
    {
        gameObject.SetActive(true);
        // Open has no guard against a countdown that is already running; Close stops any running
        // countdown.
        StartCoroutine(UpdateCount( callback));
    }

    public void Close()
    {
        if(gameObject.activeSelf)
        {
            // Stopping the coroutine here means the callback is not called.
            StopAllCoroutines();
            gameObject.SetActive(false);
        }
    }

    IEnumerator UpdateCount(Action callback)
    {
        Transform tr = textMesh.transform;
        for (int i = 3; i >= 1; i--)
        {
            textMesh.text = i.ToString();
            NGUITools.PlaySound(countSound);
            float t = 0f;
            while (t < duration)
            {
                t += Time.unscaledDeltaTime;
                // Vector3.Lerp clamps its factor, so the last frame's overshoot of t past duration
                // ends exactly at `to`.
                tr.localScale = Vector3.Lerp(from, to, t / duration);
                yield return null;
            }
            // t carries over from the scale phase, so each number lasts countTime in total, not
            // duration plus countTime.
            while (t < countTime)
            {
                t += Time.unscaledDeltaTime;
                yield return null;
            }
        }
        if(callback != null)
        {
            callback();
        }
        // The callback runs before the object hides.
        gameObject.SetActive(false);
    }
}
