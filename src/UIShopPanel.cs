/*
 * Runs the main shop popup. It shows the player's gold, crystal and coupon counts, switches among
 * the crystal, gold, stone and coupon tabs, and carries out purchases. Each Open method activates
 * the panel and requests shop event items, and only when that request calls back does it reveal
 * the content and pick a tab. RequestPurchase checks the crystal or gold balance locally and sends
 * one "purchase" request at a time, guarded by m_isRequest. It then applies the returned balances,
 * stones and coupons to Me and opens a result box whose close returns the user to standby.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Analytics;
using PriveRen;
using PriveRen.Network;

public class UIShopPanel : UIPopupPanel
{
    [Serializable]
    public class CouponInfo
    {
        public UILabel labelEasy;
        public UILabel labelNormal;
        public UILabel labelHard;
        public UILabel labelExtreme;
    }

    public GameObject contentsObject;
    public CouponInfo couponInfo;
    public UIIntEffect userGold;
    public UIIntEffect userCrystal;
    public UIToggle toggleCrystal;
    public UIToggle toggleGold;
    public UIToggle toggleStone;
    public UIToggle toggleCoupon;
    public GameObject crystalList;
    public GameObject goldList;
    public GameObject stoneList;
    public GameObject couponList;
    public UIMessageBox msgboxPurchaseComplete;
    public UIMessageBox msgboxPurchaseCanceled;
    public UIMessageBox msgboxNotEnoughCrystal;
    public UIMessageBox msgboxNotEnoughGold;
    public UIMessageBox msgboxPurchaseError;

    // 사운드
    public AudioClip soundCrystal;
    public AudioClip soundGold;
    public AudioClip soundPurchase;

    /// <summary>
    /// m_isRequest is true while a purchase request is in flight. It blocks both new purchases and
    /// closing the panel.
    /// </summary>
    bool m_isRequest;

    /// <summary>
    /// The content stays hidden until the event items have been requested and returned.
    /// </summary>
    void Awake()
    {
        contentsObject.SetActive(false);
    }

    void OnEnable()
    {
        UISceneManager.onBackButton += OnButtonClose;

        Me.onRelogin += OnEventShopUpdate;

        Me.onChangeGold += OnChangeGold;
        Me.onChangeCrystal += OnChangeCrystal;
        Me.onChangeCoupons += OnChangeCoupon;

        // The counts are read from Me when the panel is enabled, and later changes arrive through
        // the Me events subscribed above.
        userGold.initValue = Me.gold;
        userCrystal.initValue = Me.crystal;
        couponInfo.labelEasy.text = Me.GetCoupons(MusicMode.EASY).ToString();
        couponInfo.labelNormal.text = Me.GetCoupons(MusicMode.NORMAL).ToString();
        couponInfo.labelHard.text = Me.GetCoupons(MusicMode.HARD).ToString();
        couponInfo.labelExtreme.text = Me.GetCoupons(MusicMode.EXTREME).ToString();

        OpenTween();
    }

    void OnDisable()
    {
        UISceneManager.onBackButton -= OnButtonClose;

        Me.onRelogin -= OnEventShopUpdate;

        Me.onChangeGold -= OnChangeGold;
        Me.onChangeCrystal -= OnChangeCrystal;
        Me.onChangeCoupons -= OnChangeCoupon;

        // Disabling always returns the user to standby, which covers any dialog left open.
        Me.status = UserStatus.StandBy;

        contentsObject.SetActive(false);
    }

    public void OpenPanel()
    {
        gameObject.SetActive(true);

        ShopEventManager.RequestEventItems(() =>
        {
            contentsObject.SetActive(true);

            // OpenPanel keeps whichever tab is already on and selects crystal only when none is.
            if (!toggleCrystal.value && !toggleGold.value && !toggleStone.value && !toggleCoupon.value)
                toggleCrystal.Set(true, true);
        });
    }

    public void OpenCrystal()
    {
        gameObject.SetActive(true);

        ShopEventManager.RequestEventItems(() =>
        {
            contentsObject.SetActive(true);
            toggleCrystal.Set(true, true);
        });
    }

    public void OpenGold()
    {
        gameObject.SetActive(true);

        ShopEventManager.RequestEventItems(() =>
        {
            contentsObject.SetActive(true);
            toggleGold.Set(true, true);
        });
    }

    public void OpenCoupon()
    {
        gameObject.SetActive(true);

        ShopEventManager.RequestEventItems(() =>
        {
            contentsObject.SetActive(true);
            toggleCoupon.Set(true, true);
        });
    }

    /// <summary>
    /// UIToggle.current is the toggle raising the callback, so each list is shown only while its
    /// tab is on.
    /// </summary>
    public void OnToggleCrystal()
    {
        crystalList.SetActive(UIToggle.current.value);
    }

    public void OnToggleGold()
    {
        goldList.SetActive(UIToggle.current.value);
    }

    public void OnToggleStone()
    {
        stoneList.SetActive(UIToggle.current.value);
    }

    public void OnToggleCoupon()
    {
        couponList.SetActive(UIToggle.current.value);
    }

    public void OnButtonClose()
    {
        // Closing is ignored while a purchase is pending, so its callback still finds the panel
        // active.
        if (m_isRequest)
            return;

        CloseTween();
    }

    void OnChangeGold()
    {
        userGold.changeValue = Me.gold;
    }

    void OnChangeCrystal()
    {
        userCrystal.changeValue = Me.crystal;
    }

    /// <summary>
    /// After a relogin the event items are requested again, with no callback.
    /// </summary>
    void OnEventShopUpdate()
    {
        ShopEventManager.RequestEventItems(null);
    }

    void OnChangeCoupon(MusicMode mode, int count)
    {
        switch (mode)
        {
            case MusicMode.EASY:
                couponInfo.labelEasy.text = count.ToString();
                break;
            case MusicMode.NORMAL:
                couponInfo.labelNormal.text = count.ToString();
                break;
            case MusicMode.HARD:
                couponInfo.labelHard.text = count.ToString();
                break;
            case MusicMode.EXTREME:
                couponInfo.labelExtreme.text = count.ToString();
                break;
        }
    }

    public void RequestPurchase(ShopItem shopItem, ShopEvent eventItem)
    {
        if (m_isRequest)
            return;

        Me.status = UserStatus.Busy;

        // The event price replaces the base price for the balance check.
        int price = (eventItem != null) ? eventItem.price : shopItem.price;
        switch (shopItem.payment)
        {
            // Cash purchases skip any local balance check.
            case ShopItem.Payment.CASH:
                break;
            case ShopItem.Payment.CRYSTAL:
                if (Me.crystal < price)
                {
                    msgboxNotEnoughCrystal.OpenBox((bool bOK) =>
                    {
                        Me.status = UserStatus.StandBy;
                    });
                    return;
                }
                break;
            case ShopItem.Payment.GOLD:
                if (Me.gold < price)
                {
                    msgboxNotEnoughGold.OpenBox((bool bOK) =>
                    {
                        Me.status = UserStatus.StandBy;
                    });
                    return;
                }
                break;
        }

        // The flag is set only after the balance checks pass, so a failed check leaves new
        // purchases allowed.
        m_isRequest = true;

        NetPurchase.Param param = new NetPurchase.Param();
        param.productid = shopItem.productID;
        // An eventid of 0 is sent when the purchase has no event.
        param.eventid = (eventItem != null) ? eventItem.eventid : 0;

        GameNet.Request<NetPurchase>("purchase", param, (int error, NetPurchase data) =>
        {
            // The flag is cleared first, so both success and error allow the next purchase.
            m_isRequest = false;

            if (error == 0)
            {
                Analytics.CustomEvent("shop_purchase", new Dictionary<string, object>
                {
                     { "productid", shopItem.productID }
                });

                // The purchased event entry is consumed in ShopEventManager.
                if (eventItem != null)
                    ShopEventManager.ConsumeItem(eventItem.eventid);

                int prevCrystal = Me.crystal;
                int prevGold = Me.gold;

                // Only the fields the server marks as present are written to Me.
                if (data.hasCrystal) Me.crystal = data.crystal;
                if (data.hasGold) Me.gold = data.gold;
                if (data.hasDiamond) Me.diamond = data.diamond;
                if(data.hasStamp) Me.stamp = data.stamp;

                if (data.hasStones)
                {
                    for (int i = 0; i < data.stones.Count; ++i)
                        Me.AddUserStone(data.stones[i]);
                }

                if (data.hasCoupons)
                {
                    Me.SetCoupons(data.coupons);
                }

                // The completion sound depends on what grew: crystal first, then gold, otherwise
                // the general sound. For example, 100 crystal before and 150 after picks the
                // crystal sound.
                if (data.crystal > prevCrystal)
                    msgboxPurchaseComplete.openSound = soundCrystal;
                else if (data.gold > prevGold)
                    msgboxPurchaseComplete.openSound = soundGold;
                else
                    msgboxPurchaseComplete.openSound = soundPurchase;

                msgboxPurchaseComplete.OpenBox((bool bOK) =>
                {
                    Me.status = UserStatus.StandBy;
                });
            }
            else
            {
                msgboxPurchaseError.OpenBox((bool bOK) =>
                {
                    Me.status = UserStatus.StandBy;
                });
            }
        }, true);
    }
}
