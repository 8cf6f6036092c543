/*
 * Popup that hosts four friend tabs, their new-count badges and the shared follow request. Start
 * routes three lists' onReqFollow to RequestFollow, which enforces a follow cap. OnEnable
 * subscribes to community change events and seeds the badges from current counts. OnDisable
 * unsubscribes and clears every list so the next open reloads. Each toggle handler shows or hides
 * its tab from UIToggle.current.
 */
using UnityEngine;
using System;
using PriveRen;
using PriveRen.Network;

public class UIFriendsPanel : UIPopupPanel
{
#region MonoBehaviour
    public UIFriendFollowingList followingList;
    public UIFriendFollowerList followerList;
    public UIFriendFacebookList facebookList;
    public UIFriendFindList findList;
    public UINewsCount newFollowing;
    public UINewsCount newFollower;
    public UINewsCount newFacebook;
    public GameObject msgboxFollowLimitPrefab;

    void Start()
    {
        // Subscribed once in Start, so the routing survives the panel being disabled and
        // re-enabled.
        followerList.onReqFollow += RequestFollow;
        facebookList.onReqFollow += RequestFollow;
        findList.onReqFollow += RequestFollow;
    }
    
    public void OnEnable()
    {
        UISceneManager.onBackButton += OnButtonClose;
        Me.onChangeFollowing += OnChangeFollowing;
        Me.onChangeFollower += OnChangeFollower;
        Me.onReceiveGift += OnReceiveGift;
        // Calling the handlers directly seeds the badges and clears any hidden list whose data may
        // be stale.
        OnChangeFollowing(Me.community.newFollowingCount);
        OnChangeFollower(Me.community.newFollowerCount);
        OnReceiveGift(Me.community.newSenderCount);
        OpenTween(null);
    }

    public void OnDisable()
    {
        UISceneManager.onBackButton -= OnButtonClose;
        Me.onChangeFollowing -= OnChangeFollowing;
        Me.onChangeFollower -= OnChangeFollower;
        Me.onReceiveGift -= OnReceiveGift;

        // Clearing makes each list reload on its next OnEnable.
        followingList.Clear();
        followerList.Clear();
        facebookList.Clear();
        findList.Clear();
    }
#endregion
    
    
#region Methods

    public void OnButtonClose()
    {
        CloseTween();
    }

    public void OnToggleFollowing()
    {
        followingList.gameObject.SetActive(UIToggle.current.value);
    }
    
    public void OnToggleFollowers()
    {
        followerList.gameObject.SetActive(UIToggle.current.value);
    }

    public void OnToggleFacebook()
    {
        facebookList.gameObject.SetActive(UIToggle.current.value);
    }

    public void OnToggleFind()
    {        
        findList.gameObject.SetActive(UIToggle.current.value);
    }

    void OnChangeFollowing(int count)
    {
        newFollowing.value = count;

        // A hidden list is discarded so it reloads when shown. A visible list keeps its rows; the
        // follower list reacts to positive counts itself.
        if(! followingList.gameObject.activeSelf )
        {
            followingList.Clear();
        }
    }
    
    void OnChangeFollower(int count)
    {
        newFollower.value = count;

        if (!followerList.gameObject.activeSelf)
        {
            followerList.Clear();
        }
    }
    
    void OnReceiveGift(int count)
    {
        newFacebook.value = count;

        if (!facebookList.gameObject.activeSelf)
        {
            facebookList.Clear();
        }
    }

    /// <summary>
    /// At 100 or more follows, a limit message box opens instead. Closing it with either button
    /// reports failure. Otherwise the follow goes to the community and its result is passed back.
    /// </summary>
    void RequestFollow(int uid, Action<bool> callback)
    {
        if(Me.community.followCount >= 100)
        {
            GameObject obj = NGUITools.AddChild(this.gameObject, msgboxFollowLimitPrefab);
            UIMessageBox msg = obj.GetComponent<UIMessageBox>();
            msg.OpenBox((bool bOK) =>
            {
                // The box instance is destroyed before the caller learns the follow failed.
                GameObject.Destroy(obj);
                callback(false);
            });
        }
        else
        {
            Me.community.Follow(uid, (success) => 
            {
                callback(success);
            });
        }
    }
#endregion
}
