/*
 * View component for one row of a ranking list, showing either a user entry or the page-navigation
 * footer depending on the ItemInfo passed to SetUser. Clicks and button presses are not handled
 * here but forwarded through static events. onUserInfo carries the clicked uid, while onPrev,
 * onNext, onFirst and onTop drive paging in whichever UIRankingList is enabled. The footer
 * re-reads the shared PageInfo every frame, so its buttons follow the list's state while a request
 * is running.
 */
using UnityEngine;
using System;

public class UIRankingListItem : MonoBehaviour
{
    #region Class UserInfo

    [System.Serializable]
    public class UserInfo
    {
        public GameObject gameObject;
        public UILabel userRanking;
        public UIUserPhoto userPhoto;
        public UILabel userName;
        public UILabel userLevel;
        public UILabel userScore;
        public UISprite userNation;
        public UISprite userRank;
        public UISprite userRankLevel;
        public UISprite background;
        public Color defaultColor = new Color32(150, 150, 150, 30);
        public Color highlightColor = new Color32(150, 150, 150, 120);

        public bool enabled
        {
            get
            {
                return gameObject.activeSelf;
            }
            set
            {
                gameObject.SetActive(value);
            }
        }

        /// <summary>
        /// Write-only. true gives the stronger highlight background used for the player's own row.
        /// </summary>
        public bool isMe
        {
            set
            {
                background.color = value ? highlightColor : defaultColor;
            }
        }
    }

    #endregion

    #region Class PageInfo

    [System.Serializable]
    public class PageInfo
    {
        public GameObject gameObject;
        public UILabel labelPage;
        public UIButton prevButton;
        public UIButton nextButton;

        public bool enabled
        {
            get
            {
                return gameObject.activeSelf;
            }
            set
            {
                gameObject.SetActive(value);
            }
        }
    }

    #endregion

    public UserInfo userInfo;
    public PageInfo pageInfo;

    /// <summary>
    /// Static, so all rows share one set of handlers and any row's button reaches every subscribed
    /// list or panel.
    /// </summary>
    public static event Action<int> onUserInfo;
    public static event Action onPrev;
    public static event Action onNext;
    public static event Action onFirst;
    public static event Action onTop;

    public UIRankingList.ItemInfo iteminfo
    {
        get;
        private set;
    }

    private Collider m_collider;

    private void Awake()
    {
        m_collider = GetComponent<Collider>();
    }

    private void LateUpdate()
    {
        // The list changes prevEnable and nextEnable after SetUser has run, for example turning
        // both off during a request and back on after the reply. The flags are therefore copied
        // again here, and only values that changed are written.
        if (iteminfo.page != null)
        {
            if (pageInfo.prevButton.isEnabled != iteminfo.page.prevEnable)
            {
                pageInfo.prevButton.isEnabled = iteminfo.page.prevEnable;
            }

            if (pageInfo.nextButton.isEnabled != iteminfo.page.nextEnable)
            {
                pageInfo.nextButton.isEnabled = iteminfo.page.nextEnable;
            }
        }
    }

    public void SetUser(UIRankingList.ItemInfo info)
    {
        iteminfo = info;
        if (info.page != null)
        {
            userInfo.enabled = false;
            pageInfo.enabled = true;
            // The collider is turned off on the footer, so clicking it does not raise onUserInfo.
            m_collider.enabled = false;
            // Shows the footer's rank range, for example 51 ~ 100 on page 2.
            pageInfo.labelPage.text = string.Format("{0} ~ {1}", info.page.start, info.page.end);
            pageInfo.prevButton.isEnabled = info.page.prevEnable;
            pageInfo.nextButton.isEnabled = info.page.nextEnable;
        }
        else
        {
            userInfo.enabled = true;
            pageInfo.enabled = false;
            m_collider.enabled = true;
            userInfo.userRanking.text = info.ranking;
            userInfo.userPhoto.SetImage(info.image, info.name);
            userInfo.userName.text = info.name;
            userInfo.userLevel.text = info.level;
            userInfo.userScore.text = info.score;
            userInfo.userNation.spriteName = info.nation;
            userInfo.userNation.MakePixelPerfect();
            userInfo.userRank.spriteName = info.grade.ToGradeSprite();
            userInfo.userRankLevel.spriteName = info.grade.ToLevelSprite();
            // Highlights the row that belongs to the logged-in player.
            userInfo.isMe = (info.uid == PriveRen.Me.uid);
        }
    }

    private void OnClick()
    {
        // With no subscriber, the click is ignored.
        if (onUserInfo != null)
        {
            onUserInfo(iteminfo.uid);
        }
    }

    public void OnButtonPrev()
    {
        if (onPrev != null)
        {
            onPrev();
        }
    }

    public void OnButtonNext()
    {
        if (onNext != null)
        {
            onNext();
        }
    }

    public void OnButtonFirst()
    {
        if (onFirst != null)
        {
            onFirst();
        }
    }

    public void OnButtonTop()
    {
        if (onTop != null)
        {
            onTop();
        }
    }
}
