/*
 * Coupon redemption popup: the player types a code in two four-character halves and sends it to
 * the server, which answers with new item totals or a failure code. While the server-set lock time
 * has not passed, the input is hidden and a countdown shows the minutes left. A coroutine
 * re-enables input when the lock ends. After a successful redeem, each reward kind that went up is
 * shown in its own reward popup, one after another, and the panel closes after the last one.
 */
using System;
using System.Collections;
using UnityEngine;
using PriveRen;
using PriveRen.Network;


public class UISettingRedeem : UIPopupPanel
{
    /// <summary>
    /// The input half of the panel, shown only while redeeming is allowed.
    /// </summary>
    [Serializable]
    public struct EnableObject
    {
        public GameObject gameObject;
        public UIInput inputCoupon1;
        public UIInput inputCoupon2;
        public UIButton acceptButton;
    }

    /// <summary>
    /// The locked half of the panel, with the countdown label.
    /// </summary>
    [Serializable]
    public struct DisableObject
    {
        public GameObject gameObject;
        public UILabel labelTime;
    }

    // Inspector-Fields
    private const string LockStringFmt = "try again in {0:N0} minutes";
    public GameObject openRewardPrefab;
    public EnableObject enableObject;
    public DisableObject disableObject;
    public UIMessageBox msgboxAlreadyUsed;
    public UIMessageBox msgboxInvalidCoupon;

    /// <summary>
    /// Amounts gained per kind. It is a class, so the chained popup callbacks in OpenGetReward
    /// clear fields on the same shared instance.
    /// </summary>
    private class Reward
    {
        public int crystal = 0;
        public int gold = 0;
        public int refine = 0;
        public int diamond = 0;
        public int easyCoupon = 0;
        public int normalCoupon = 0;
        public int hardCoupon = 0;
        public int extremeCoupon = 0;
    }

    //=========================================================================
    #region MonoBehaviour
    //=========================================================================
    void OnEnable()
    {
        UISceneManager.onBackButton += OnButtonClose;

        // Input is allowed only once the stored reset time has passed; otherwise the locked view
        // and its countdown start.
        if (Me.redeemResetTime < ServerTime.Now)
        {
            EnableInput();
        }
        else
        {
            DisableInput();
        }
        OpenTween();
    }

    void OnDisable()
    {
        UISceneManager.onBackButton -= OnButtonClose;
    }
    #endregion

    //=========================================================================
    #region Private Methods
    //=========================================================================
    void EnableInput()
    {
        disableObject.gameObject.SetActive(false);
        enableObject.gameObject.SetActive(true);

        enableObject.inputCoupon1.value = string.Empty;
        enableObject.inputCoupon2.value = string.Empty;
        // Accept stays off until both halves are full, as checked in OnInputChange.
        enableObject.acceptButton.isEnabled = false;
    }

    void DisableInput()
    {
        enableObject.gameObject.SetActive(false);
        disableObject.gameObject.SetActive(true);

        // The countdown coroutine calls EnableInput itself when the lock expires.
        StartCoroutine(UpdateLockTime());
    }

    IEnumerator UpdateLockTime()
    {
        WaitForSeconds waitForSec = new WaitForSeconds(1f);
        while(Me.redeemResetTime > ServerTime.Now)
        {
            // The remaining minutes are rounded up by adding 1 and truncating, so 2.5 minutes left
            // shows 3 and 0.2 shows 1.
            disableObject.labelTime.text = string.Format(LockStringFmt, (int)((Me.redeemResetTime - ServerTime.Now).TotalMinutes + 1.0));
            // The label is refreshed once a second, not every frame.
            yield return waitForSec;
        }

        EnableInput();
    }


    #endregion

    //=========================================================================
    #region Others
    //=========================================================================
    public void OnButtonClose()
    {
        CloseTween();
    }

    public void OnInputChange()
    {
        // Accept is enabled only when each half has exactly four characters.
        enableObject.acceptButton.isEnabled = (enableObject.inputCoupon1.value.Length == 4)
                                              && (enableObject.inputCoupon2.value.Length == 4);
    }

    public void OnInputSubmit()
    {
        enableObject.acceptButton.isEnabled = (enableObject.inputCoupon1.value.Length == 4)
                                              && (enableObject.inputCoupon2.value.Length == 4);
    }

    public void OnButtonAccept()
    {
        var reqParam = new NetSetRedeemCode.Param();
        // Both halves are upper-cased and joined with a dash, so "ab12" and "cd34" are sent as
        // "AB12-CD34".
        reqParam.code = enableObject.inputCoupon1.value.ToUpper() + "-" + enableObject.inputCoupon2.value.ToUpper();

        // The reply callback receives a network error code and the decoded reply.
        GameNet.Request<NetSetRedeemCode>("setRedeemCode", reqParam,
                delegate(int error, NetSetRedeemCode data)
                {
                    // The fields are cleared whatever the result, so a failed code has to be typed
                    // again.
                    enableObject.inputCoupon1.value = string.Empty;
                    enableObject.inputCoupon2.value = string.Empty;
                    enableObject.acceptButton.isEnabled = false;

                    // Only error 0 with result 0 grants rewards; a network error and any result
                    // other than 1 or 2 both show the invalid-coupon box.
                    if (error == 0)
                    {
                        if (data.result == 0)
                        {
                            Reward reward = new Reward();
                            if (data.hasCrystal)
                            {
                                // The server sends new totals, not amounts, so the reward is the
                                // new total minus the current one, for example 150 sent against
                                // 100 held gives 50, and the total is then stored.
                                reward.crystal = data.items.crystal - Me.crystal;
                                Me.crystal = data.items.crystal;
                            }

                            if (data.hasGold)
                            {
                                reward.gold = data.items.gold - Me.gold;
                                Me.gold = data.items.gold;
                            }

                            if (data.hasRefine)
                            {
                                reward.refine = data.items.refine - Me.refine;
                                Me.refine = data.items.refine;
                            }

                            if (data.hasDiamond)
                            {
                                reward.diamond = data.items.diamond - Me.diamond;
                                Me.diamond = data.items.diamond;
                            }

                            if (data.hasCoupons)
                            {
                                // The coupon array is indexed by each MusicMode's integer value,
                                // and each gain is worked out before SetCoupons replaces the
                                // stored counts.
                                reward.easyCoupon = data.items.coupons[(int)MusicMode.EASY] 
                                                    - Me.GetCoupons(MusicMode.EASY);
                                reward.normalCoupon = data.items.coupons[(int)MusicMode.NORMAL] 
                                                      - Me.GetCoupons(MusicMode.NORMAL);
                                reward.hardCoupon = data.items.coupons[(int)MusicMode.HARD] 
                                                    - Me.GetCoupons(MusicMode.HARD);
                                reward.extremeCoupon = data.items.coupons[(int)MusicMode.EXTREME] 
                                                       - Me.GetCoupons(MusicMode.EXTREME);

                                Me.SetCoupons(data.items.coupons);
                            }

                            // Shows the gained kinds one at a time and closes the panel after the
                            // last.
                            OpenGetReward(reward);
                        }
                        else if (data.result == 1)
                            msgboxAlreadyUsed.OpenBox();
                        else if (data.result == 2)
                        {
                            // Result 2 carries a server time when redeeming reopens; input is
                            // locked only if that time is still in the future.
                            Me.redeemResetTime = ServerTime.ToDateTime(data.redeemremain);
                            if (Me.redeemResetTime > ServerTime.Now)
                            {
                                DisableInput();
                            }

                            msgboxInvalidCoupon.OpenBox();
                        }
                        else
                            msgboxInvalidCoupon.OpenBox();
                    }
                    else
                        msgboxInvalidCoupon.OpenBox();
                }, true);
    }
    #endregion
    
    /// <summary>
    /// Shows a reward popup for the first kind, in fixed order, that has a positive amount. That
    /// popup's close callback zeroes the kind, destroys the popup and calls this again. For
    /// example, 50 crystals and 2 easy coupons give a crystal popup, then an easy coupon popup,
    /// then the panel closes. Kinds with zero or negative gains are skipped.
    /// </summary>
    private void OpenGetReward(Reward reward)
    {
        if (reward.crystal > 0)
        {
            var openObj = NGUITools.AddChild(this.gameObject, openRewardPrefab);
            var rewardPopup = openObj.GetComponent<UIOpenReward>();
            rewardPopup.OpenCrystal(reward.crystal, delegate()
            {
                reward.crystal = 0;
                Destroy(openObj);
                OpenGetReward(reward);
            });
        }
        else if (reward.gold > 0 )
        {
            var openObj = NGUITools.AddChild(this.gameObject, openRewardPrefab);
            var rewardPopup = openObj.GetComponent<UIOpenReward>();
            rewardPopup.OpenGold(reward.gold, delegate()
            {
                reward.gold = 0;
                Destroy(openObj);
                OpenGetReward(reward);
            });
        }
        else if (reward.refine > 0)
        {
            var openObj = NGUITools.AddChild(this.gameObject, openRewardPrefab);
            var rewardPopup = openObj.GetComponent<UIOpenReward>();
            rewardPopup.OpenRefine(reward.refine, delegate()
            {
                reward.refine = 0;
                Destroy(openObj);
                OpenGetReward(reward);
            });
        }
        else if (reward.diamond > 0)
        {
            var openObj = NGUITools.AddChild(this.gameObject, openRewardPrefab);
            var rewardPopup = openObj.GetComponent<UIOpenReward>();
            rewardPopup.OpenDiamond(reward.diamond, delegate()
            {
                reward.diamond = 0;
                Destroy(openObj);
                OpenGetReward(reward);
            });
        }
        else if (reward.easyCoupon > 0)
        {
            var openObj = NGUITools.AddChild(this.gameObject, openRewardPrefab);
            var rewardPopup = openObj.GetComponent<UIOpenReward>();
            rewardPopup.OpenCoupon(MusicMode.EASY, reward.easyCoupon, delegate()
            {
                reward.easyCoupon = 0;
                Destroy(openObj);
                OpenGetReward(reward);
            });
        }
        else if (reward.normalCoupon > 0)
        {
            var openObj = NGUITools.AddChild(this.gameObject, openRewardPrefab);
            var rewardPopup = openObj.GetComponent<UIOpenReward>();
            rewardPopup.OpenCoupon(MusicMode.NORMAL, reward.normalCoupon, delegate()
            {
                reward.normalCoupon = 0;
                Destroy(openObj);
                OpenGetReward(reward);
            });
        }
        else if (reward.hardCoupon > 0)
        {
            var openObj = NGUITools.AddChild(this.gameObject, openRewardPrefab);
            var rewardPopup = openObj.GetComponent<UIOpenReward>();
            rewardPopup.OpenCoupon(MusicMode.HARD, reward.hardCoupon, delegate()
            {
                reward.hardCoupon = 0;
                Destroy(openObj);
                OpenGetReward(reward);
            });
        }
        else if (reward.extremeCoupon > 0)
        {
            var openObj = NGUITools.AddChild(this.gameObject, openRewardPrefab);
            var rewardPopup = openObj.GetComponent<UIOpenReward>();
            rewardPopup.OpenCoupon(MusicMode.EXTREME, reward.extremeCoupon, delegate()
            {
                reward.extremeCoupon = 0;
                Destroy(openObj);
                OpenGetReward(reward);
            });
        }
        else
        {
            // Reached only when every field is zero or less, which also closes the panel when
            // nothing was gained.
            CloseTween();
        }
    }
}
