/*
 * Shows a popup that compares the signed-in player with another account found through a social
 * login, and lets the player switch to that other account. Open fills in both account cards and
 * decides which of the current player's bound links to display. Accept goes through an optional
 * guest warning and then a confirmation box. On confirmation it saves the other account's link
 * code and id as the local user, disconnects and reloads the logo scene. Cancel logs the social
 * session out and closes the popup. The back-button subscription and the "OnButton" input-wait key
 * are tied to enable and disable.
 */
using UnityEngine;
using System;
using PriveRen;
using PriveRen.SocialPlatforms;


public class UISelectAccount : UIPopupPanel
{
    /// <summary>
    /// Holds the widgets of one account card, plus the uid, name and image that Open copied into
    /// them.
    /// </summary>
    [Serializable]
    public class UserCharacter
    {
        public UISprite linkCode;
        public UILabel linkName;

        public UIUserPhoto userPhoto;
        public UILabel userName;
        public UISprite userGrade;
        public UISprite userGradeLevel;

        public int uid { get; set; }
        public string name { get; set; }
        public string image { get; set; }
    }

    public UserCharacter currentChar;
    public UserCharacter otherChar;
    public UISwitchWarning warningBox;
    public UIMessageBox msgboxRelogin;

    // member fields
    private ISocialConnect m_socialConnect;
    /// <summary>
    /// The current player's link shown on the left card, or LinkCode.NO when the player has no
    /// bound link and counts as a guest.
    /// </summary>
    private LinkCode m_curLink;

    //=========================================================================
    #region MonoBehaviour
    //=========================================================================
    void Awake()
    { }

    void OnEnable()
    {
        // Subscribed here and removed in OnDisable, so the back button closes this popup only
        // while it is shown.
        UISceneManager.onBackButton += CloseTween;
        OpenTween();
    }

    void OnDisable()
    {
        UISceneManager.onBackButton -= CloseTween;

        // Dropping the social connection and hiding the warning means a reopened popup never acts
        // on a stale login.
        m_socialConnect = null;
        warningBox.gameObject.SetActive(false);

        // Clears the key that OnButtonCancel adds, so closing the popup always releases it.
        if (UIInputWait.Contains("OnButton"))
            UIInputWait.Remove("OnButton");
    }
    #endregion

    //=========================================================================
    #region Others
    //=========================================================================
    public void Open(ISocialConnect socialUser, int uid, string name, int bp, string nation, string image)
    {
        // Stays NO when the player has no bound link at all, which makes Accept show the guest
        // warning.
        m_curLink = LinkCode.NO;
        m_socialConnect = socialUser;

        // find bound link
        if (!Me.links.isBindLink(m_socialConnect.localUser.linkCode))
        {
            // find first bound link
            var boundLinks = Me.links.GetBindLinks();
            // The social login's own link code is not bound to this player, so the first real
            // bound link is shown instead.
            for (int i = 0; i < boundLinks.Count; ++i)
            {
                if (boundLinks[i] != LinkCode.NO)
                {
                    m_curLink = boundLinks[i];
                    break;
                }
            }
        }
        else
        {
            m_curLink = m_socialConnect.localUser.linkCode;
        }

        // current user
        {
            var grade = new BattleGrade(Me.battlePoint);
            currentChar.linkCode.spriteName = m_curLink.ToSprite();
            // The left card is labeled "Guest" when no bound link was found.
            currentChar.linkName.text = m_curLink != LinkCode.NO ? Me.links.GetLinkName(m_curLink) : "Guest";
            currentChar.userPhoto.SetImage(Me.image, Me.name);
            currentChar.userName.text = Me.name;
            currentChar.userGrade.spriteName = grade.ToGradeSprite();
            currentChar.userGradeLevel.spriteName = grade.ToLevelSprite();
            currentChar.uid = Me.uid;
            currentChar.name = Me.name;
            currentChar.image = Me.image;
        }

        // ohter user
        {
            var grade = new BattleGrade(bp);
            // The right card shows the social login's link icon and account name, with the other
            // player's game profile beneath them.
            otherChar.linkCode.spriteName = m_socialConnect.localUser.linkCode.ToSprite();
            otherChar.linkName.text = m_socialConnect.localUser.name;
            otherChar.userPhoto.SetImage(image, name);
            otherChar.userName.text = name;
            otherChar.userGrade.spriteName = grade.ToGradeSprite();
            otherChar.userGradeLevel.spriteName = grade.ToLevelSprite();
            otherChar.uid = uid;
            otherChar.name = name;
            otherChar.image = image;
        }

        // Showing the popup runs OnEnable, which starts the open tween.
        this.gameObject.SetActive(true);
    }

    public void OnButtonAccept()
    {
        // A guest has no bound link, so the switch goes through the warning box first; declining
        // it cancels as if the player had pressed Cancel.
        if (m_curLink == LinkCode.NO)
        {
            warningBox.Open(delegate(bool bOK)
            {
                if (bOK)
                {
                    Relogin();
                }
                else
                {
                    OnButtonCancel();
                }
            });
        }
        else
        {
            Relogin();
        }
    }

    public void OnButtonCancel()
    {
        UIInputWait.Add("OnButton", false);
        // The social login was made only to look up the other account, so it is ended when the
        // player declines the switch.
        if (m_socialConnect != null && m_socialConnect.IsLoggedIn)
            m_socialConnect.Logout();

        CloseTween();
    }
    #endregion

    private void Relogin()
    {
        // Nothing changes unless the player confirms this box; closing it with no leaves the popup
        // open.
        msgboxRelogin.OpenBox(delegate(bool bOK)
        {
            if (bOK)
            {
                // The other account's link and id become the saved local user, so the restart from
                // LogoScene logs in as that account.
                GameApp.localUser.Save(m_socialConnect.localUser.linkCode, m_socialConnect.localUser.id);
                PriveRen.Network.GameNet.Disconnect();
                UISceneManager.LoadLevel("LogoScene", false);
            }
        });
    }
}
