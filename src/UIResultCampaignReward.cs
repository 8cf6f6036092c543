/*
 * A popup that grants coupons for a music mode. OpenPanel sets the coupon sprite, the count and
 * the localized description, then activates the object so OnEnable plays the open tween and binds
 * the back button to closing.
 */
using UnityEngine;
using PriveRen;

public class UIResultCampaignReward : UIPopupPanel
{
    public UISprite spriteCoupon;
    public UILabel labelDesc;
    public UILabel labelCount;
    public UILocalizeLabels labels;

    private System.Action m_onClose;

    void Awake()
    {
    }

    void OnEnable()
    {
        UISceneManager.onBackButton += OnButtonClose;

        OpenTween();
    }

    void OnDisable()
    {
        UISceneManager.onBackButton -= OnButtonClose;

        // The close callback fires on disable, however the panel ends up hidden, and is then
        // cleared so it runs once per OpenPanel.
        if (m_onClose != null)
        {
            m_onClose();
            m_onClose = null;
        }
    }

    public void OpenPanel(MusicMode mode, int count, System.Action onClose)
    {
        spriteCoupon.spriteName = mode.ToCouponSprite();
        labelCount.text = count.ToString();
        labelDesc.text = string.Format(labels.GetText(0), mode.ToString());
        m_onClose = onClose;

        gameObject.SetActive(true);
    }

    public void OnButtonClose()
    {
        CloseTween();
    }
}
