/*
 * Shows one entry in the package contents grid, either a goods icon with a count or a stone. Only
 * stone entries keep their collider enabled, so only they answer clicks by opening stone info.
 */
using UnityEngine;
using PriveRen;

public class UIShopPackageItem : MonoBehaviour
{
    public enum Goods
    {
        Crystal,
        Gold,
        Diamond,
        Easy,
        Normal,
        Hard,
        Extreme
    }

    /// <summary>
    /// The array is indexed by (int)Goods, so it must keep the enum's order with one name per
    /// member.
    /// </summary>
    static string[] iconName = new string[] {
        "icon_Crystal2",
        "icon_Gold2",
        "icon_Diamond",
        "icon_CouponEasy",
        "icon_CouponNormal",
        "icon_CouponHard",
        "icon_CouponExtreme"
    };

    public UISprite spriteIcon;
    public UIStone uiStone;
    public UILabel labelName;
    public UILocalizeLabels labels;

    void OnClick()
    {
        if (UISceneManager.popMgr != null && uiStone.stone != null)
            UISceneManager.popMgr.OpenStoneInfo(uiStone.stone);
    }

    public void SetGoods(Goods type, int count)
    {
        // ANOTHER marks goods that are not coupons. Coupon entries also show the player's current
        // and total open coupons, as in "label 3 (2 / 5)".
        MusicMode mode = MusicMode.ANOTHER;
        switch (type)
        {
            case Goods.Easy:
                mode = MusicMode.EASY;
                break;
            case Goods.Normal:
                mode = MusicMode.NORMAL;
                break;
            case Goods.Hard:
                mode = MusicMode.HARD;
                break;
            case Goods.Extreme:
                mode = MusicMode.EXTREME;
                break;
        }

        spriteIcon.spriteName = iconName[(int)type];

        if (mode != MusicMode.ANOTHER)
        {
            int cur = Me.GetCoupons(mode);
            int max = Me.GetTotalOpenCoupons(mode);
            // labels.GetText is also indexed by the Goods value, so its entries follow the enum
            // order.
            labelName.text = string.Format("{0} {1} ({2} / {3})", labels.GetText((int)type), count, cur, max);
        }
        else
        {
            labelName.text = string.Format("{0} {1}", labels.GetText((int)type), count);
        }

        spriteIcon.gameObject.SetActive(true);
        uiStone.gameObject.SetActive(false);
        GetComponent<Collider>().enabled = false;
    }

    public void SetStone(Stone stone)
    {
        uiStone.stone = stone;
        labelName.text = stone.name;

        spriteIcon.gameObject.SetActive(false);
        uiStone.gameObject.SetActive(true);
        GetComponent<Collider>().enabled = true;
    }
}
