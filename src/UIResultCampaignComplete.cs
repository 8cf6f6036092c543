/*
 * A popup that announces a newly opened campaign level. OpenLevel fills the labels, stores the
 * callback and activates the object, which plays the open tween and binds the back button to
 * closing.
 */
using UnityEngine;

public class UIResultCampaignComplete : UIPopupPanel
{
    public UILabel labelLevel;
    public UILabel labelMessage;
    public UILocalizeLabels localLables;

    private System.Action m_onComplete;

    void OnEnable()
    {
        UISceneManager.onBackButton += OnButtonClose;

        OpenTween();
    }

    void OnDisable()
    {
        UISceneManager.onBackButton -= OnButtonClose;
    }

    public void OpenLevel(int level, System.Action onComplete)
    {
        m_onComplete = onComplete;

        // For level 2 the headline reads LEVEL 3 OPENED !, and the localized message gets 2 and 3
        // as its two arguments.
        labelLevel.text = string.Format("LEVEL {0} OPENED !", level + 1);
        var message = localLables.GetText(0);
        labelMessage.text = string.Format(message, level, level + 1);

        gameObject.SetActive(true);
    }

    public void OnButtonClose()
    {
        if (m_onComplete != null)
            m_onComplete();

        CloseTween();
    }
}
