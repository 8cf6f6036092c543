/*
 * Links the player's game account to Facebook, Google Play or Game Center through confirmation
 * boxes, social login and server requests. OpenBindAccount asks to bind; AddLink then logs in
 * afresh, and RequestAddLink asks the server to add the link, falling through to RequestChangeLink
 * if the server refuses. OpenBindInfo asks to switch account; ChangeLink then logs in, and
 * RequestChangeLink looks up the game user tied to that social account. That lookup either reports
 * that the account is the current one, opens an account selection prefab for another user, or logs
 * out and reports that no account exists.
 */
using UnityEngine;
using PriveRen;
using PriveRen.Network;
using PriveRen.SocialPlatforms;

//-------------------------------------------------
//
// User Account Popup Controll.
//
//-------------------------------------------------
public class UIUserAccount : MonoBehaviour
{
    //------------------------------------------
    //
    // SNS Account Element.
    //
    //------------------------------------------
    [System.Serializable]
    public class SNSAccount
    {
        /// <summary>
        /// Each social service has its own bind confirmation box and linked-account box.
        /// </summary>
        public UIMessageBox    msgboxBind;
        public UIMessageBox    msgboxAccount;
    }

    //------------------------------------------
    //
    // Inspector
    //
    //------------------------------------------
    public SNSAccount           googlePlay;
    public SNSAccount           gameCenter;
    public SNSAccount           facebook;

    public GameObject           selecAccountPrefab;
    public UIMessageBox         msgboxNoAccount;
    public UIMessageBox         msgboxCurAccount;

    //-------------------------------------------------
    //
    // Bind Account Menu Open.
    //
    //-------------------------------------------------
    public void OpenBindAccount(LinkCode code, System.Action<bool> callback)
    {
        gameObject.SetActive(true);

        // Only the three link codes shown open a box; any other code just activates this object.
        switch(code)
        {
        case LinkCode.FB:
            facebook.msgboxBind.OpenBox((bool bOK) =>
            {
                // Cancelling the box ends the flow without calling callback.
                if(bOK) AddLink(code, callback);
            });
            break;

        case LinkCode.GP:
            googlePlay.msgboxBind.OpenBox((bool bOK) =>
            {
                if(bOK) AddLink(code, callback);
            });
            break;

        case LinkCode.GC:
            gameCenter.msgboxBind.OpenBox((bool bOK) =>
            {
                if(bOK) AddLink(code, callback);
            });
            break;
        }
    }

    //-------------------------------------------------
    //
    // Bind Info Menu Open.
    //
    //-------------------------------------------------
    public void OpenBindInfo(LinkCode code)
    {
        gameObject.SetActive(true);

        switch(code)
        {
        case LinkCode.FB:
            facebook.msgboxAccount.OpenBox((bool bOK) =>
            {
                if(bOK) ChangeLink(code);
            });
            break;

        case LinkCode.GP:
            googlePlay.msgboxAccount.OpenBox((bool bOK) =>
            {
                if(bOK) ChangeLink(code);
            });
            break;

        case LinkCode.GC:
            gameCenter.msgboxAccount.OpenBox((bool bOK) =>
            {
                if(bOK) ChangeLink(code);
            });
            break;
        }
    }

    //-------------------------------------------------
    //
    // Add Link with Social Connection.
    //
    //-------------------------------------------------
    private void AddLink(LinkCode linkCode, System.Action<bool> callback)
    {
        ISocialConnect conn = SocialConnect.GetConnect(linkCode);

        // An existing session is ended first, so the login below is a fresh one for the account
        // being bound.
        if(conn.IsLoggedIn) conn.Logout();

        // Input is blocked under "SocialConnect" until the login callback runs, on success or
        // failure.
        UIInputWait.Add("SocialConnect", false);
        conn.Login((bool success) =>
        {
            UIInputWait.Remove("SocialConnect");
            if(success) RequestAddLink(conn, callback);
        });
    }

    //-------------------------------------------------
    //
    // Change linked user to new Connected Social account.
    //
    //-------------------------------------------------
    private void ChangeLink(LinkCode linkCode)
    {
        ISocialConnect conn = SocialConnect.GetConnect(linkCode);

        UIInputWait.Add("SocialConnect", false);
        conn.Login((bool success) =>
        {
            UIInputWait.Remove("SocialConnect");
            // A failed login that still left a session is logged out.
            if(success) RequestChangeLink(conn);
            else if(conn.IsLoggedIn) conn.Logout();
        });
    }

    //-------------------------------------------------
    //
    // Response Link.
    //
    //-------------------------------------------------
    private void RequestAddLink(ISocialConnect conn, System.Action<bool> callback)
    {
        ISocialUser user = conn.localUser;
        NetAddLink.Param param = new NetAddLink.Param();
        // The link is sent as the link code's name, the social user id and the service's link
        // data.
        param.linkcode = user.linkCode.ToString();
        param.linkid = user.id;
        param.linkdata = user.linkData;

        GameNet.Request<NetAddLink>("addLink", param, (int error, NetAddLink data) =>
        {
            if(error == 0)
            {
                // The link is stored locally only after the server accepts it, and then true is
                // reported to the caller.
                PriveRen.Me.links.SetLink(user.linkCode, user.id, user.name, user.image);

                if(callback != null) callback(true);

                // The social picture becomes the profile image only when the player has none and
                // the social account has one.
                if(string.IsNullOrEmpty(PriveRen.Me.image) && !string.IsNullOrEmpty(user.image))
                    RequestAddImage(user);
            }
            else
            {
                // 해당 소셜 계정과 다른 계정에 이미 등록되어 있으므로, 이 계정에 로그인 시킴.
                RequestChangeLink(conn);
            }
        }, true);
    }

    //-------------------------------------------------
    //
    // Request Set User's Image.
    //
    //-------------------------------------------------
    private void RequestAddImage(ISocialUser user)
    {
        NetSetProfile.Param param = new NetSetProfile.Param();
        param.profile = "image";
        param.value = user.image;

        GameNet.Request<NetSetProfile>("setProfile", param, (int error, NetSetProfile data) =>
        {
            if(error == 0)
            {
                // The local image is set only after the server accepts the profile change.
                PriveRen.Me.SetImage(user.image);
            }
        }, true);
    }

    //-------------------------------------------------
    //
    // Response Change Link.
    //
    //-------------------------------------------------
    private void RequestChangeLink(ISocialConnect conn)
    {
        NetGetUserByLink.Param param = new NetGetUserByLink.Param();
        param.linkcode = conn.localUser.linkCode.ToString();
        param.linkid = conn.localUser.id;
        GameNet.Request<NetGetUserByLink>("getUserByLink", param, (int error, NetGetUserByLink data) =>
        {
            if(error == 0)
            {
                // The social account already belongs to the current player.
                if(data.uid == PriveRen.Me.uid)
                {
                    msgboxCurAccount.OpenBox();
                }
                else
                {
                    // For another game user, an account selection popup is created as a child and
                    // given that user's uid, name, bp, nation and image.
                    GameObject  selectObject = NGUITools.AddChild(gameObject, selecAccountPrefab);
                    UISelectAccount selectAccount = selectObject.GetComponent<UISelectAccount>();
                    selectAccount.Open(conn, data.uid, data.name, data.bp, data.nation, data.image);
                }
            }
            else
            {
                // The lookup failed, so the social session is closed and the no-account box is
                // shown.
                if(conn.IsLoggedIn) conn.Logout();
                msgboxNoAccount.OpenBox();
            }
        }, true);
    }
}
