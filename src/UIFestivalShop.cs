/*
 * Festival shop popup that sells songs, stones and coupons for diamonds. On enable it subscribes
 * to the back button, item clicks and balance changes, and fills the diamond, gold and coupon
 * labels. Inside the OpenTween callback it builds the item grids from FestivalManager's shop data,
 * but only on the first open. A click sets the user Busy and opens a confirmation that fits the
 * item; confirming calls RequestPurchase, which checks diamonds locally, sends "purchaseFestival",
 * applies the returned balances and shows a result box whose close sets StandBy. OnDisable removes
 * every handler and also resets the status to StandBy.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using PriveRen;
using PriveRen.Festival;
using PriveRen.Network;

public class UIFestivalShop : UIPopupPanel
{
    /// <summary>
    /// Holds one shop category's panel, its item grid and its scroll bar; CreateShopItem fills the
    /// grid, and OnEnable resets the scroll bar on later opens.
    /// </summary>
    [Serializable]
    public class ShopList
    {
        public GameObject gameObject;
        public UIGrid itemGrid;
        public UIScrollBar scrollBar;
    }

    /// <summary>
    /// Song preview box; OnItemClick refills every field on each music click before opening msgbox.
    /// </summary>
    [Serializable]
    public class MusicInfo
    {
        public UIMessageBox msgbox;

        public UILabel musicTitle;
        public UILabel musicArtist;
        public UILabel musicBPM;
        public UILabel musicLevel;
        public UILabel musicNotes;
        public UITexture texture;
        public UILabel price;
        public GameObject hasObject;
        public UIButton button;
    }

    [Serializable]
    public struct CouponInfo
    {
        public UILabel labelEasy;
        public UILabel labelNormal;
        public UILabel labelHard;
        public UILabel labelExtreme;
    }
    /// <summary>
    /// Coupon purchase confirmation showing the amount bought, owned versus total, and the price;
    /// its tables are repositioned after their labels change.
    /// </summary>
    [Serializable]
    public class CouponMsgBox
    {
        [Serializable]
        public struct CouponCount
        {
            public UISprite spriteIcon;
            public UILabel labelCount;
            public UITable itemTable;
        }
        public CouponCount buyCoupon;
        public CouponCount hasCoupon;
        public UILabel itemPrice;
        public UITable priceTable;
        public UIMessageBox msgbox;
    }

    public GameObject itemPrefab;
    public ShopList musicShop;
    public ShopList stoneShop;
    public ShopList couponShop;
    public GameObject diamondShop;

    public UIIntEffect labelPoint;
    public UIIntEffect labelGold;

    public MusicInfo musicInfo;
    public CouponInfo couponInfo;
    public CouponMsgBox msgboxPurchaseCoupon;

    public UIMessageBox msgboxPurchaseComplete;
    public UIMessageBox msgboxNotEnoughDiamond;
    public UIMessageBox msgboxPurchaseError;

    /// <summary>
    /// Stays true after the first open, so the grid children persist across later openings and are
    /// never created twice.
    /// </summary>
    private bool m_bItemCreated = false;

    void OnEnable()
    {
        // Each subscription here is removed in OnDisable; without the removal, a hidden shop would
        // still react to item clicks and balance events.
        UISceneManager.onBackButton += OnButtonClose;

        UIFestivalShopItem.onItemClick += OnItemClick;

        Me.onChangeGold += OnChangeGold;
        Me.onChangeCoupons += OnChangeCoupon;
        Me.onChangeDiamond += OnChangeDiamond;

        // initValue sets the starting number; later updates go through changeValue in the change
        // handlers.
        labelPoint.initValue = Me.diamond;
        labelGold.initValue = Me.gold;

        couponInfo.labelEasy.text = Me.GetCoupons(MusicMode.EASY).ToString();
        couponInfo.labelNormal.text = Me.GetCoupons(MusicMode.NORMAL).ToString();
        couponInfo.labelHard.text = Me.GetCoupons(MusicMode.HARD).ToString();
        couponInfo.labelExtreme.text = Me.GetCoupons(MusicMode.EXTREME).ToString();

        // Later opens only rewind the music and stone scroll bars to the top, because their items
        // already exist.
        OpenTween(() =>
            {
                 if (m_bItemCreated)
                 {
                     musicShop.scrollBar.value = 0;
                     stoneShop.scrollBar.value = 0;
                 }
                 else
                 {
                     m_bItemCreated = true;
                     CreateShopItem();
                 }
            }
        );
    }

    void OnDisable()
    {
        UISceneManager.onBackButton -= OnButtonClose;

        UIFestivalShopItem.onItemClick -= OnItemClick;

        Me.onChangeGold -= OnChangeGold;
        Me.onChangeCoupons -= OnChangeCoupon;
        Me.onChangeDiamond -= OnChangeDiamond;
        Me.status = UserStatus.StandBy;
    }

    public void Open()
    {
        gameObject.SetActive(true);
    }

    /// <summary>
    /// Sorts each entry by the first match: music id, then stone id, then the coupon flag. An entry
    /// with both a music id and a stone id goes only to the music grid, and an entry with none of
    /// the three is skipped.
    /// </summary>
    void CreateShopItem()
    {
        List<ShopData>.Enumerator enumerator = FestivalManager.GetShopEnumerator();
        while(enumerator.MoveNext())
        {
            ShopData data = enumerator.Current;
            if (data.musicid != 0)
            {
                GameObject obj = NGUITools.AddChild(musicShop.itemGrid.gameObject, itemPrefab);
                UIFestivalShopItem item = obj.GetComponent<UIFestivalShopItem>();
                item.SetItem(data.id, data);
            }
            else if (data.stoneid != 0)
            {
                GameObject obj = NGUITools.AddChild(stoneShop.itemGrid.gameObject, itemPrefab);
                UIFestivalShopItem item = obj.GetComponent<UIFestivalShopItem>();
                item.SetItem(data.id, data);
            }
            else if(data.isCoupon)
            {
                GameObject obj = NGUITools.AddChild(couponShop.itemGrid.gameObject, itemPrefab);
                UIFestivalShopItem item = obj.GetComponent<UIFestivalShopItem>();
                item.SetItem(data.id, data);
            }
        }

        // Repositioning after all children are added lays out each grid once with its full
        // contents.
        stoneShop.itemGrid.Reposition();
        musicShop.itemGrid.Reposition();
        couponShop.itemGrid.Reposition();
    }

    //  Toggle button click
    public void OnToggleMusic()
    {
        musicShop.gameObject.SetActive(UIToggle.current.value);
    }

    public void OnToggleStone()
    {
        stoneShop.gameObject.SetActive(UIToggle.current.value);
    }

    public void OnToggleCoupon()
    {
        couponShop.gameObject.SetActive(UIToggle.current.value);
    }

    public void OnToggleDiamond()
    {
        diamondShop.gameObject.SetActive(UIToggle.current.value);
    }

    public void OnButtonClose()
    {
        CloseTween();
    }

    /// <summary>
    /// Uses the value the event carries, while OnChangeGold reads Me.gold directly.
    /// </summary>
    void OnChangeDiamond(int point)
    {
        labelPoint.changeValue = point;
    }

    void OnChangeGold()
    {
        labelGold.changeValue = Me.gold;
    }

    /// <summary>
    /// Any mode outside these four, such as ANOTHER, leaves every label unchanged.
    /// </summary>
    void OnChangeCoupon(MusicMode mode, int count)
    {
        switch(mode)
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

    //  Action function
    void OnItemClick(UIFestivalShopItem item)
    {
        // The user stays Busy while a dialog is open; the coupon and music cancel paths set
        // StandBy again.
        Me.status = UserStatus.Busy;

        // Branch order matters: an item with a stone takes the stone dialog even if it is also
        // flagged as a coupon.
        if(item.stone != null)
        {
            if (UISceneManager.popMgr != null)
            {
                // The stone dialog gets the diamond price type and the shop price; only its
                // confirm callback is given, and that callback starts the purchase.
                UISceneManager.popMgr.OpenBuyStone(item.stone, UIStoneInfo.PriceType.Diamond, item.shopItem.price,
                    () =>
                    {
                        RequestPurchase(item);
                    }
                );
            }
        }
        else if(item.shopItem.isCoupon)
        {
            msgboxPurchaseCoupon.buyCoupon.labelCount.text = item.shopItem.couponCount.ToString();
            // Shows owned coupons over the total open for that mode, for example "3 / 10".
            msgboxPurchaseCoupon.hasCoupon.labelCount.text = string.Format("{0} / {1}", Me.GetCoupons(item.shopItem.coupon), Me.GetTotalOpenCoupons(item.shopItem.coupon));
            msgboxPurchaseCoupon.buyCoupon.spriteIcon.spriteName = item.shopItem.coupon.ToCouponSprite();
            msgboxPurchaseCoupon.hasCoupon.spriteIcon.spriteName = item.shopItem.coupon.ToCouponSprite();
            msgboxPurchaseCoupon.buyCoupon.itemTable.repositionNow = true;
            msgboxPurchaseCoupon.hasCoupon.itemTable.repositionNow = true;
            // "N0" adds group separators and no decimals, so 12000 shows as "12,000" under an
            // English culture.
            msgboxPurchaseCoupon.itemPrice.text = item.shopItem.price.ToString("N0");
            msgboxPurchaseCoupon.priceTable.repositionNow = true;
            msgboxPurchaseCoupon.msgbox.OpenBox(
                (bool bOK) =>
                    {
                        if (bOK)
                        {
                            RequestPurchase(item);
                        }
                        else
                        {
                            Me.status = UserStatus.StandBy;
                        }
                    }
            );
        }
        else if(item.shopItem.musicid > 0)
        {
            Music music = Music.Find(item.shopItem.musicid);
            if(music == null)
                return;

            // Level and note count in the preview come from the ANOTHER chart, and the early
            // returns above open no box.
            Note note = music.GetNote(MusicMode.ANOTHER);
            if(note == null)
                return;

            // Starts the song preview; the box callback stops it on either answer.
            UIMainSceneManager.instance.mainSound.Play(music);

            musicInfo.musicTitle.text = music.titleOnly;
            musicInfo.musicArtist.text = music.artist;
            musicInfo.musicBPM.text = music.bpm;
            musicInfo.musicLevel.text = note.level.ToString();
            musicInfo.musicNotes.text = note.noteCount.ToString();
            musicInfo.texture.mainTexture = music.texture;
            musicInfo.price.text = item.shopItem.price.ToString();

            // An unlocked chart counts as owned: hasObject appears, and the buy button is enabled
            // only while the chart is locked.
            musicInfo.hasObject.SetActive(!note.isLock);
            musicInfo.button.isEnabled = note.isLock;

            musicInfo.msgbox.OpenBox(
                (bool bOK) =>
                    {
                        UIMainSceneManager.instance.mainSound.Stop();

                        if(bOK)
                        {
                            RequestPurchase(item);
                        }
                        else
                        {
                            Me.status = UserStatus.StandBy;
                        }
                    }
            );   
        }
        else
        {
            Debug.LogError("Invalid shop item");
        }
    } //  EndOf_void OnItemClick(UIFestivalShopItem item)

    void RequestPurchase(UIFestivalShopItem item)
    {
        // Set again because this runs from dialog callbacks, which may come after other status
        // changes.
        Me.status = UserStatus.Busy;

        // The local diamond check avoids a network call; a short balance opens
        // msgboxNotEnoughDiamond instead.
        if(Me.diamond >= item.shopItem.price)
        {
            NetPurchaseFestival.Param p = new NetPurchaseFestival.Param();
            p.product = item.productID;

            GameNet.Request<NetPurchaseFestival>("purchaseFestival", p,
                (int error, NetPurchaseFestival data) =>
                {
                    // Zero means success; any other code opens msgboxPurchaseError and changes no
                    // balance.
                    if(error == 0)
                    {
                        // The server's diamond total replaces the local value, which raises
                        // onChangeDiamond when Me fires it on assignment.
                        Me.diamond = data.diamond;

                        // Stones are added and coupons set only when the server returns a
                        // non-empty array, so a music-only purchase leaves them unchanged.
                        if(data.stone != null && data.stone.Length > 0)
                        {
                            Me.AddUserStone(data.stone);
                        }
                        if(data.coupons != null && data.coupons.Length > 0)
                        {
                            Me.SetCoupons(data.coupons);
                        }

                        if(data.musicid != 0)
                        {
                            // Records the song unlock for the player, then SetBuyMusic updates
                            // this grid item to show the song as bought.
                            Me.musicRecord.SetUnlock(data.musicid, (int)MusicMode.ANOTHER);
                            item.SetBuyMusic();
                        }

                        // StandBy is restored only once the player closes the result box, which
                        // blocks other actions until then.
                        msgboxPurchaseComplete.OpenBox(
                            (bool bOK) =>{
                                Me.status = UserStatus.StandBy;
                            }
                        );
                    }
                    else
                    {
                        msgboxPurchaseError.OpenBox(
                            (bool bOK) => {
                                Me.status = UserStatus.StandBy;
                            }
                        );
                    }
                }, true);
        }
        else
        {
            msgboxNotEnoughDiamond.OpenBox(
                (bool bOK) =>{
                    Me.status = UserStatus.StandBy;
                }
            );
        }
    }
} //  EndOf-class UIFestivalShop
