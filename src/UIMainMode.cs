//------------------------------------------------
// Header File
//------------------------------------------------
using PriveRen;
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Main menu screen: keeps the player's profile, currency and badge widgets in step with events on
/// Me, and turns button presses into popups through UISceneManager.popMgr or into mode switches
/// through UIMainSceneManager after the screen's tween plays in reverse.
/// </summary>
public class UIMainMode : MonoBehaviour
{
    #region [[ System Variables Group ]]
    #endregion
    //------------------------------------------------
    #region [[ Hidden Public Variables Group ]]
    #endregion
    //------------------------------------------------
    #region [[ Public Variables Group ]]

    [Serializable]
    public class UserInfo
    {
        /// <summary>
        /// Profile widgets grouped for the inspector; each one is written only by its matching
        /// OnChange handler below, from values read on Me.
        /// </summary>
        public UIUserPhoto userPhoto;
        public UILabel userName;
        public UILabel userGradeName;
        public UISprite userGrade;
        public UISprite userGradeLevel;
        public UILabel userCrystal;
        public UILabel userGold;
    }
    public UserInfo userInfo;

    /// <summary>
    /// A badge object plus its count label; the handlers that fill one show it only when the count
    /// is above zero and hide it otherwise, so the same shape serves newComers, missionStar and
    /// newNotices.
    /// </summary>
    [Serializable]
    public class NewComers
    {
        public GameObject gameObject;
        public UILabel newsCount;
    }
    public NewComers newComers;
    public NewComers missionStar;
    public NewComers newNotices;
    /// <summary>
    /// Shown only while the daily reward step is one of Step1Ready to Step5Ready; see
    /// OnChangeDailyStep.
    /// </summary>
    public GameObject dailyReward;

    /// <summary>
    /// Played forward when the screen opens and in reverse before leaving for another mode; the
    /// festival object is switched on only in the forward completion callback and switched off
    /// before every reverse.
    /// </summary>
    public STweenPlayer tweenPlayer;
    public GameObject festivalObject;
    public GameObject gameHelpPrefab;

    #endregion
    //------------------------------------------------
    #region [[ Private Variables Group ]]

    private bool m_bStarted = false;

    #endregion
    //------------------------------------------------
    #region [[ System Functions Group ]]

    private void Awake()
    {
        // Kept hidden until the opening tween finishes.
        festivalObject.SetActive(false);
    }

    private void Start()
    {
        // On the first activation OnEnable runs before Start, so m_bStarted is still false there
        // and the tween comes from the delayed coroutine; setting it here makes later re-enables
        // replay the tween straight from OnEnable instead.
        if (Me.IsLoggedIn == true)
        {
            m_bStarted = true;
            StartCoroutine(PlayOpenTween());
        }
    }

    private System.Collections.IEnumerator PlayOpenTween()
    {
        // Wait for background fading in during starting intro.
        yield return new WaitForSeconds(0.1f);

        tweenPlayer.PlayForward(() =>
        {
            festivalObject.SetActive(true);
        });
    }

    private void OnEnable()
    {
        // Profile events are bound on every enable; following, follower and gift changes all route
        // to OnNewComer, which ignores its argument and recounts from Me.community.
        Me.onChangePhoto += OnChangePhoto;
        Me.onChangeName += OnChangeName;
        Me.onChangeGrade += OnChangeGrade;
        Me.onChangeCrystal += OnChangeCrystal;
        Me.onChangeGold += OnChangeGold;
        Me.onChangeFollowing += OnNewComer;
        Me.onChangeFollower += OnNewComer;
        Me.onReceiveGift += OnNewComer;
        Me.onChangeStar += OnChangeStar;

        // News and daily reward handlers are bound only when logged in; OnDisable removes them
        // regardless, and removing a handler that was never added leaves a C# event unchanged.
        if (Me.IsLoggedIn == true)
        {
            Me.dailyReward.onChangeStep += OnChangeDailyStep;

            GameApp.gameNews.onChangeNewsNotice += OnChangNotice;

            // Events fire only on change, so each handler is called once here to fill the widgets
            // with the current values.
            OnChangePhoto();
            OnChangeName();
            OnChangeGrade();
            OnChangeCrystal();
            OnChangeGold();
            // The 0 is discarded by OnNewComer.
            OnNewComer(0);
            OnChangeStar();
            OnChangNotice(GameApp.gameNews.newNoticeCount);
            OnChangeDailyStep(Me.dailyReward.step);
        }

        UIMainBG.SetMode(UIMainBG.ColorMode.MAIN);

        // Only true after Start ran with a login, that is when the screen is being re-enabled;
        // this replay has no 0.1 second delay.
        if (m_bStarted == true)
        {
            tweenPlayer.PlayForward(() =>
            {
                festivalObject.SetActive(true);
            });
        }
    }

    private void OnDisable()
    {
        // Mirrors OnEnable so a hidden screen gets no updates and handlers are not added twice on
        // the next enable.
        Me.onChangePhoto -= OnChangePhoto;
        Me.onChangeName -= OnChangeName;
        Me.onChangeGrade -= OnChangeGrade;
        Me.onChangeCrystal -= OnChangeCrystal;
        Me.onChangeGold -= OnChangeGold;
        Me.onChangeFollowing -= OnNewComer;
        Me.onChangeFollower -= OnNewComer;
        Me.onReceiveGift -= OnNewComer;
        Me.onChangeStar -= OnChangeStar;
        Me.dailyReward.onChangeStep -= OnChangeDailyStep;
        GameApp.gameNews.onChangeNewsNotice -= OnChangNotice;
    }

    #endregion
    //------------------------------------------------
    #region [[ Public Functions Group ]]

    private void OnChangeStar()
    {
        // Star badge: with Me.star at 3 the label reads "3" and the badge shows; at 0 or below it
        // hides.
        if (Me.star > 0)
        {
            missionStar.newsCount.text = Me.star.ToString();
            missionStar.gameObject.SetActive(true);
        }
        else
        {
            missionStar.gameObject.SetActive(false);
        }
    }

    private void CloseMode()
    {
        festivalObject.SetActive(false);
    }

    /// <summary>
    /// Popup buttons all share this guard: with no popMgr the press does nothing.
    /// </summary>
    public void OnButtonProfile()
    {
        if (UISceneManager.popMgr != null)
        {
            UISceneManager.popMgr.OpenProfile(Me.uid);
        }
    }

    /// <summary>
    /// Mode switches hide the festival object, reverse the tween and open the target mode only in
    /// the completion callback; if UIMainSceneManager.instance is null at that point the screen
    /// stays reversed with no mode opened.
    /// </summary>
    public void OnButtonCampaign()
    {
        CloseMode();

        tweenPlayer.PlayReverse(() =>
        {
            if (UIMainSceneManager.instance != null)
            {
                UIMainSceneManager.instance.OpenCampaignMode();
            }
        });
    }

    public void OnButtonSingle()
    {
        CloseMode();

        tweenPlayer.PlayReverse(() =>
        {
            if (UIMainSceneManager.instance != null)
            {
                UIMainSceneManager.instance.OpenSingleMode();
            }
        });
    }

    public void OnButtonBattle()
    {
        CloseMode();

        tweenPlayer.PlayReverse(() =>
        {
            if (UIMainSceneManager.instance != null)
            {
                UIMainSceneManager.instance.OpenBattleMode();
            }
        });
    }

    public void OnButtonFestival()
    {
        // While the festival status is None the press is ignored and nothing is hidden or
        // reversed.
        if (FestivalManager.status != FestivalManager.Status.None)
        {
            CloseMode();

            tweenPlayer.PlayReverse(() =>
            {
                if (UIMainSceneManager.instance != null)
                {
                    UIMainSceneManager.instance.OpenFestivalMode();
                }
            });
        }
    }

    public void OnButtonCrystal()
    {
        if (UISceneManager.popMgr != null)
        {
            UISceneManager.popMgr.OpenShopCrystal();
        }
    }

    public void OnButtonGold()
    {
        if (UISceneManager.popMgr != null)
        {
            UISceneManager.popMgr.OpenShopGold();
        }
    }

    public void OnButtonHelp()
    {
        // Each press adds a new help instance from the prefab as a child of this object.
        GameObject obj = NGUITools.AddChild(this.gameObject, gameHelpPrefab);
        UIGameHelp gameHelp = obj.GetComponent<UIGameHelp>();
        gameHelp.OpenHelp();
    }

    public void OnButtonOption()
    {
        if (UISceneManager.popMgr != null)
        {
            UISceneManager.popMgr.OpenOption();
        }
    }

    public void OnButtonRanking()
    {
        if (UISceneManager.popMgr != null)
        {
            UISceneManager.popMgr.OpenRanking();
        }
    }

    public void OnButtonFriends()
    {
        if (UISceneManager.popMgr != null)
        {
            UISceneManager.popMgr.OpenFriends();
        }
    }

    public void OnButtonStoneInven()
    {
        if (UISceneManager.popMgr != null)
        {
            UISceneManager.popMgr.OpenInventory();
        }
    }

    public void OnButtonShop()
    {
        if (UISceneManager.popMgr != null)
        {
            UISceneManager.popMgr.OpenShop();
        }
    }

    public void OnButtonMission()
    {
        if (UISceneManager.popMgr != null)
        {
            UISceneManager.popMgr.OpenMission();
        }
    }

    public void OnButtonDailyReward()
    {
        if (UISceneManager.popMgr != null)
        {
            UISceneManager.popMgr.OpenDailyReward();
        }
    }

    /// <summary>
    /// Same badge rule as the star badge, driven by the count passed in from gameNews.
    /// </summary>
    private void OnChangNotice(int count)
    {
        if (count > 0)
        {
            newNotices.newsCount.text = count.ToString();
            newNotices.gameObject.SetActive(true);
        }
        else
        {
            newNotices.gameObject.SetActive(false);
        }
    }

    private void OnChangePhoto()
    {
        userInfo.userPhoto.SetImage(Me.image, Me.name);
    }

    private void OnChangeName()
    {
        userInfo.userName.text = Me.name;
        // The photo is redrawn as well because SetImage takes the name alongside the image.
        userInfo.userPhoto.SetImage(Me.image, Me.name);
    }

    private void OnChangeGrade()
    {
        // All three grade widgets come from one BattleGrade built from the player's battle points.
        var grade = new BattleGrade(Me.battlePoint);

        userInfo.userGrade.spriteName = grade.ToGradeSprite();
        userInfo.userGradeLevel.spriteName = grade.ToLevelSprite();
        userInfo.userGradeName.text = grade.ToString();
    }

    private void OnChangeCrystal()
    {
        // N0 adds group separators and drops decimals, so 1234567 shows as 1,234,567 under a
        // culture that groups with commas.
        userInfo.userCrystal.text = string.Format("{0:N0}", Me.crystal);
    }

    private void OnChangeGold()
    {
        userInfo.userGold.text = string.Format("{0:N0}", Me.gold);
    }

    private void OnNewComer(int count)
    {
        // The incoming count is overwritten; the badge always shows the community's combined new
        // total.
        count = Me.community.newTotalCount;

        if (count > 0)
        {
            newComers.newsCount.text = count.ToString();
            newComers.gameObject.SetActive(true);
        }
        else
        {
            newComers.gameObject.SetActive(false);
        }
    }

    private void OnChangeDailyStep(UserDailyReward.Step step)
    {
        // Any of the five ready steps shows the daily reward button; every other step hides it.
        switch (step)
        {
            case UserDailyReward.Step.Step1Ready:
            case UserDailyReward.Step.Step2Ready:
            case UserDailyReward.Step.Step3Ready:
            case UserDailyReward.Step.Step4Ready:
            case UserDailyReward.Step.Step5Ready:
                dailyReward.SetActive(true);
                break;
            default:
                dailyReward.SetActive(false);
                break;
        }
    }

    #endregion
}
