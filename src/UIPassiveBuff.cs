/*
 * Shows one passive buff icon with an optional count label and a highlight tween. Setting Count
 * shows the label only for positive values. PlayEffect with a duration also schedules
 * OnTweenComplete through Invoke, and that notifies onBuffTweenComplete; disabling the object
 * cancels any pending call.
 */
using UnityEngine;
using System;

public class UIPassiveBuff : MonoBehaviour 
{
    public UISpriteNumber itemCount;
    public UITweener effectTweener;
    public Action onBuffTweenComplete;

    public int Count
    {
        get 
        {
            return m_count; 
        }
        set 
        { 
            // The value is stored even when there is no label; zero or negative values hide the
            // label rather than showing them.
            m_count = value;
            if (itemCount != null)
            {
                if (value > 0)
                {
                    itemCount.value = value;
                    itemCount.gameObject.SetActive(true);
                }
                else
                {
                    itemCount.gameObject.SetActive(false);
                }
            }
        }
    }
    public bool isActive
    {
        get { return gameObject.activeSelf; }
        set 
        {
            // Disables the tweener before deactivating, so a running highlight does not resume
            // when the object is shown again.
            if (!value && effectTweener != null)
            {
                effectTweener.enabled = false;
            }
            gameObject.SetActive(value); 
        }
    }

    private int m_count;

    private void Awake()
    {
        // Hides the label at startup unless Count was set before Awake ran.
        if(m_count == 0 && itemCount != null)
            itemCount.gameObject.SetActive(false);
    }

    void OnDisable()
    {
        // Cancels any pending OnTweenComplete, so hiding the buff early means onBuffTweenComplete
        // never fires for that play.
        CancelInvoke();
    }

    public void PlayEffect()
    {
        if (effectTweener != null)
        {
            effectTweener.ResetToBeginning();
            effectTweener.PlayForward();
        }
    }

    public void PlayEffect(float duration)
    {
        if (effectTweener != null)
        {
            effectTweener.ResetToBeginning();
            effectTweener.PlayForward();
        }
        // The callback timing comes from duration alone, not from the tween's own length.
        Invoke("OnTweenComplete", duration);
    }

    public void OnTweenComplete()
    {
        if(onBuffTweenComplete != null)
        {
            onBuffTweenComplete();
        }
    }
}
