/*
 * Drives one festival shop entry: SetItem shows exactly one of three panels (music, stone or
 * coupon), sets the ownership marker and the price, then activates the entry. OnEnable refreshes
 * the stone text after a language change, and clicks are raised through a static event that all
 * entries share.
 */
using UnityEngine;
using System.Collections.Generic;
using S = PriveRen;

public class UIFestivalShopItem : MonoBehaviour
{
    [System.Serializable]
    public struct MusicInfo
    {
        public GameObject gameObject;
        public UITexture texture;
    }

    [System.Serializable]
    public struct StoneInfo
    {
        public GameObject gameObject;
        public UIStone uiStone;
        public UILabel name;
        public UILabel desc;
    }

    [System.Serializable]
    public struct CouponInfo
    {
        public GameObject gameObject;
        public UISprite spriteBack;
        public UISprite spriteIcon;
        public UILabel name;
        public UILabel count;
    }

    /// <summary>
    /// Only one of these three panels is visible at a time. SetItem hides all of them first and
    /// then shows the one that matches the item.
    /// </summary>
    public MusicInfo musicInfo;
    public StoneInfo stoneInfo;
    public CouponInfo couponInfo;
    public UILabel labelPrice;
    public UITable priceTable;
    public GameObject hasObject;

    UILocalize m_localize;
    /// <summary>
    /// Starts empty so the first OnEnable after a stone is assigned always rewrites the stone text.
    /// </summary>
    string m_language = string.Empty;

    public int productID { get; private set; }
    public S.Festival.ShopData shopItem { get; private set; }
    /// <summary>
    /// The event is static, so one subscriber hears clicks from every entry and tells them apart by
    /// the instance it is passed.
    /// </summary>
    public static event System.Action<UIFestivalShopItem> onItemClick;
    public S.Stone stone { get; private set; }

    /// <summary>
    /// A stone's name and description are plain label text, so they are rewritten here when the
    /// language has changed since the last write.
    /// </summary>
    private void OnEnable()
    {
        if(stone != null && m_language != Localization.language)
        {
            m_language = Localization.language;

            stoneInfo.name.text = stone.name;
            stoneInfo.desc.text = stone.descSimple;
        }
    }

    /// <summary>
    /// The item kind is picked by priority: a nonzero musicid wins, then a nonzero stoneid, then
    /// isCoupon. If none of these apply, an error is logged, but the price is still shown and the
    /// entry is still activated.
    /// </summary>
    public void SetItem(int productid, S.Festival.ShopData item)
    {
        productID = productid;
        shopItem = item;

        stoneInfo.gameObject.SetActive(false);
        musicInfo.gameObject.SetActive(false);
        couponInfo.gameObject.SetActive(false);

        if (shopItem.musicid != 0)
        {
            musicInfo.gameObject.SetActive(true);

            var music = S.Music.Find(shopItem.musicid);
            if(music != null)
            {
                musicInfo.texture.mainTexture = music.texture;
            }
            // The music counts as owned when its ANOTHER mode is not locked in the player's music
            // record.
            hasObject.SetActive(!S.Me.musicRecord.IsLock(shopItem.musicid, (int)S.MusicMode.ANOTHER));
        }
        else if(shopItem.stoneid != 0)
        {
            stoneInfo.gameObject.SetActive(true);

            stone = S.GameApp.stoneTable.Find(shopItem.stoneid);
            if (stone != null)
            {
                stoneInfo.uiStone.stone = stone;
                stoneInfo.name.text = stone.name;
                stoneInfo.desc.text = stone.descSimple;
            }
            else
            {
                Debug.Log("invalid stone id : " + shopItem.stoneid);
            }

            hasObject.SetActive(false);
        }
        else if (shopItem.isCoupon)
        {
            // The UILocalize component is looked up once and kept, so later calls reuse it.
            if (m_localize == null)
            {
                m_localize = couponInfo.name.GetComponent<UILocalize>();
            }

            hasObject.SetActive(false);
            List<S.ShopItem> items = S.GameApp.shopTable.couponItems;

            for(int i = 0; i < items.Count; ++i)
            {
                // The first coupon shop item whose music mode matches is used. If none matches,
                // the coupon panel stays hidden.
                if (items[i].items.musicMode == shopItem.coupon)
                {
                    couponInfo.gameObject.SetActive(true);

                    var couponSprite = S.MusicModeExtensions.ToCouponSprite(shopItem.coupon);
                    couponInfo.spriteIcon.spriteName = couponSprite;
                    couponInfo.spriteBack.spriteName = couponSprite;
                    couponInfo.name.text = items[i].name;
                    // Setting the key lets UILocalize replace the name text when the language
                    // changes.
                    m_localize.key = items[i].nameKey;
                    couponInfo.count.text = shopItem.couponCount.ToString();
                    break;
                }
            }            
        }
        else
        {
            Debug.LogError("Invalid festival shopitem");
        }

        // "N0" adds group separators and drops decimals, so 12500 shows as "12,500" under an
        // English culture.
        labelPrice.text = shopItem.price.ToString("N0");
        // The table is repositioned after the label text changes so the layout fits the new width.
        priceTable.Reposition();
        gameObject.SetActive(true);
    }

    /// <summary>
    /// Marks the entry as owned right away, without calling SetItem again.
    /// </summary>
    public void SetBuyMusic()
    {
        hasObject.SetActive(true);
    }

    /// <summary>
    /// NGUI sends OnClick to the object whose collider was clicked.
    /// </summary>
    private void OnClick()
    {
        if(onItemClick != null)
        {
            onItemClick(this);
        }
    }
}
