/*
 * Fades a UIPanel's alpha along animationCurve to show or hide the object this component sits on.
 * PlayOpen fades in and stays visible, PlayClose fades out and then deactivates the object, and
 * Play fades in, holds half a second, runs the callback and then either fades out or stays up.
 * Each entry point stops any running fade first, so a new request replaces the old one instead of
 * running beside it.
 */
using UnityEngine;
using System.Collections;

public class UIPlayScreenEffect : MonoBehaviour
{
    private UIPanel m_panel;
    private bool m_bHideOnly = false;
    public AnimationCurve animationCurve;
    public float showTime = 0.5f;
    public float hideTime = 0.3f;
    
    public bool isOpened
    {
        get
        {
            // True only while the object is active and the panel is not fully transparent; it
            // reads m_panel, so it relies on Awake having run.
            return gameObject.activeSelf && m_panel.alpha > 0f;
        }
    }

    void Awake()
    {
        m_panel = GetComponent<UIPanel>();
    }

    public void PlayOpen(System.Action callback)
    {
        Debug.Log("UIPlayScreenEffect.PlayOpen");

        // Deactivating a GameObject already stops its coroutines, so stopping is only needed while
        // it is active; activation must come before StartCoroutine, which cannot start on an
        // inactive object.
        if (gameObject.activeSelf)
        {
            StopAllCoroutines();
        }

        gameObject.SetActive(true);
        StartCoroutine(UpdateOpen(callback));
    }

    public void PlayClose(System.Action callback)
    {
        Debug.Log("UIPlayScreenEffect.PlayClose");

        // When there is nothing running to fade out, the callback still fires at once, so a caller
        // waiting on the close gets its notification.
        if (gameObject.activeSelf && enabled)
        {
            StopAllCoroutines();
            StartCoroutine(UpdateClose(callback));
        }
        else
        {
            if (callback != null)
            {
                callback();
            }
        }
    }

    public void Play(System.Action callback)
    {
        Debug.Log("UIPlayScreenEffect.Play");

        if (gameObject.activeSelf)
        {
            StopAllCoroutines();
        }

        gameObject.SetActive(true);
        m_bHideOnly = false;
        StartCoroutine(UpdateEffect(callback));
    }

    public void Play(System.Action callback, bool hideOnly)
    {
        Debug.Log("UIPlayScreenEffect.Play");

        if (gameObject.activeSelf)
        {
            StopAllCoroutines();
        }

        gameObject.SetActive(true);
        m_bHideOnly = hideOnly;
        StartCoroutine(UpdateEffect(callback));
    }
    
    IEnumerator UpdateOpen(System.Action callback)
    {
        float t = 0f;

        // Example with showTime 0.5 and 0.2 second frames: t goes 0.2, 0.4, then 0.6 clamped to
        // 0.5, so the curve is sampled at 0.4, 0.8 and 1.0 and the loop ends.
        while (t < showTime)
        {
            t += Time.deltaTime;
            if (t > showTime)
            {
                t = showTime;
            }
            m_panel.alpha = animationCurve.Evaluate(t / showTime);
            yield return null;
        }

        // Forces full opacity whatever value the curve ends on.
        m_panel.alpha = 1f;
        if (callback != null)
        {
            callback();
        }
    }

    IEnumerator UpdateClose(System.Action callback)
    {
        // Runs the curve backwards from 1 to 0 over hideTime, so one curve serves both directions;
        // the final alpha is the curve's value at 0.
        float t = hideTime;

        while (t > 0f)
        {
            t -= Time.deltaTime;
            if (t < 0f)
            {
                t = 0f;
            }
            m_panel.alpha = animationCurve.Evaluate(t / hideTime);
            yield return null;
        }

        if (callback != null)
        {
            callback();
        }

        // The callback runs before deactivation, so it still sees the object active.
        gameObject.SetActive(false);
    }

    IEnumerator UpdateEffect(System.Action callback)
    {
        float t = 0f;

        while (t < showTime)
        {
            t += Time.deltaTime;
            if (t > showTime)
            {
                t = showTime;
            }
            m_panel.alpha = animationCurve.Evaluate(t / showTime);
            yield return null;
        }

        // Holds the faded-in state for a fixed half second before the callback, independent of
        // showTime.
        yield return new WaitForSeconds(0.5f);

        if (callback != null)
        {
            callback();
        }

        // With m_bHideOnly set, the object stays active at full alpha after the callback;
        // otherwise it fades out as in UpdateClose and is deactivated.
        if (m_bHideOnly)
        {
            m_panel.alpha = 1f;
        }
        else
        {
            t = hideTime;

            while (t > 0f)
            {
                t -= Time.deltaTime;
                if (t < 0f)
                {
                    t = 0f;
                }
                m_panel.alpha = animationCurve.Evaluate(t / hideTime);
                yield return null;
            }

            gameObject.SetActive(false);
        }
    }
}
