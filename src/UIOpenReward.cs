/*
 * Popup that shows a single reward of one kind: crystal, gold, refine, stone, diamond or coupon.
 * Each Open method stores the close callback, hides the other five groups and activates the panel,
 * which registers the back button and starts the open tween in OnEnable. It then fills and shows
 * its own group. Closing goes through CloseTween, and the stored callback runs once from
 * OnDisable. Tapping the shown stone opens the shared stone-info popup.
 */
using UnityEngine;
using System;

public class UIOpenReward : UIPopupPanel
{
    /// <summary>
    /// Each reward struct pairs the group's root object, which is toggled on and off, with the
    /// widgets filled for that kind.
    /// </summary>
    [Serializable]
    public struct RewardCrystal
    {
        public GameObject gameObject;
        public UILabel labelCrystal;
    }

    [Serializable]
    public struct RewardGold
    {
        public GameObject gameObject;
        public UILabel labelGold;
    }

    [Serializable]
    public struct RewardRefine
    {
        public GameObject gameObject;
        public UILabel labelRefine;
    }

    [Serializable]
    public struct RewardStone
    {
        public GameObject gameObject;
        public UIStone uiStone;
    }

    [Serializable]
    public struct RewardDiamond
    {
        public GameObject gameObject;
        public UILabel labelDiamond;
    }

    [Serializable]
    public struct RewardCoupon
    {
        public GameObject gameObject;
        public UISprite spriteCoupon;
        public UILabel labelCount;
    }

    public RewardCrystal rewardCrystal;
    public RewardGold rewardGold;
    public RewardRefine rewardRefine;
    public RewardStone rewardStone;
    public RewardDiamond rewardDiamond;
    public RewardCoupon rewardCoupon;

    /// <summary>
    /// Only the latest Open call's callback is kept; a second Open before closing replaces the
    /// first.
    /// </summary>
    private Action m_onClose;

    void OnEnable()
    {
        UISceneManager.onBackButton += OnButtonClose;
        // Wired on every enable and removed on disable, so stone taps reach OnStoneClick only
        // while the popup is shown.
        rewardStone.uiStone.onStoneClick = OnStoneClick;
        OpenTween();
    }

    void OnDisable()
    {
        UISceneManager.onBackButton -= OnButtonClose;
        rewardStone.uiStone.onStoneClick = null;
        // The callback is cleared after the call so a later disable does not fire it again.
        if (m_onClose != null)
        {
            m_onClose();
            m_onClose = null;
        }
    }

    public void OnButtonClose()
    {
        CloseTween();
    }

    public void OpenCrystal(int crystal, Action onClose)
    {
        m_onClose = onClose;
        
        rewardGold.gameObject.SetActive(false);
        rewardRefine.gameObject.SetActive(false);
        rewardStone.gameObject.SetActive(false);
        rewardDiamond.gameObject.SetActive(false);
        rewardCoupon.gameObject.SetActive(false);
        // Activation here runs OnEnable before the group is filled; both happen within this one
        // call.
        gameObject.SetActive(true);

        // "N0" adds group separators and no decimals; for example, 12345 becomes "12,345" under a
        // culture that uses commas.
        rewardCrystal.labelCrystal.text = crystal.ToString("N0");
        rewardCrystal.gameObject.SetActive(true);
    }

    public void OpenGold(int gold, Action onClose)
    {
        m_onClose = onClose;

        rewardCrystal.gameObject.SetActive(false);
        rewardRefine.gameObject.SetActive(false);
        rewardStone.gameObject.SetActive(false);
        rewardDiamond.gameObject.SetActive(false);
        rewardCoupon.gameObject.SetActive(false);
        gameObject.SetActive(true);

        // Uses the same "N0" formatting as crystals.
        rewardGold.labelGold.text = gold.ToString("N0");
        rewardGold.gameObject.SetActive(true);
    }

    public void OpenStone(PriveRen.Stone stone, Action onClose)
    {
        m_onClose = onClose;

        rewardCrystal.gameObject.SetActive(false);
        rewardGold.gameObject.SetActive(false);
        rewardRefine.gameObject.SetActive(false);
        rewardDiamond.gameObject.SetActive(false);
        rewardCoupon.gameObject.SetActive(false);
        gameObject.SetActive(true);

        // The UIStone setter redraws only when this is a different stone reference.
        rewardStone.uiStone.stone = stone;
        rewardStone.gameObject.SetActive(true);
    }

    public void OpenRefine(int refine, Action onClose)
    {
        m_onClose = onClose;

        rewardCrystal.gameObject.SetActive(false);
        rewardGold.gameObject.SetActive(false);
        rewardStone.gameObject.SetActive(false);
        rewardDiamond.gameObject.SetActive(false);
        rewardCoupon.gameObject.SetActive(false);
        gameObject.SetActive(true);

        // Refine and diamond amounts are shown without group separators, so 12345 stays "12345".
        rewardRefine.labelRefine.text = refine.ToString();
        rewardRefine.gameObject.SetActive(true);
    }

    public void OpenDiamond(int diamond, Action onClose)
    {
        m_onClose = onClose;

        rewardCrystal.gameObject.SetActive(false);
        rewardGold.gameObject.SetActive(false);
        rewardRefine.gameObject.SetActive(false);
        rewardStone.gameObject.SetActive(false);
        rewardCoupon.gameObject.SetActive(false);
        gameObject.SetActive(true);

        rewardDiamond.labelDiamond.text = diamond.ToString();
        rewardDiamond.gameObject.SetActive(true);
    }

    public void OpenCoupon(PriveRen.MusicMode musicMode, int count, Action onClose)
    {
        m_onClose = onClose;

        rewardCrystal.gameObject.SetActive(false);
        rewardGold.gameObject.SetActive(false);
        rewardRefine.gameObject.SetActive(false);
        rewardStone.gameObject.SetActive(false);
        rewardDiamond.gameObject.SetActive(false);
        gameObject.SetActive(true);

        rewardCoupon.labelCount.text = count.ToString();
        // The coupon sprite is chosen from the music mode, so each mode gets its own coupon icon.
        rewardCoupon.spriteCoupon.spriteName = PriveRen.MusicModeExtensions.ToCouponSprite(musicMode);
        rewardCoupon.gameObject.SetActive(true);
    }

    /// <summary>
    /// Opens the stone-info popup only when a stone is given and the popup manager exists;
    /// otherwise the tap is ignored.
    /// </summary>
    private void OnStoneClick(PriveRen.Stone stone)
    {
        if (stone != null && UISceneManager.popMgr != null)
        {
            UISceneManager.popMgr.OpenStoneInfo(stone);
        }
    }
}
