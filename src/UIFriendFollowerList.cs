/*
 * Shows the player's followers as a paged scroll list. Each page of up to MaxLoadCount users is
 * fetched from the server and appended to m_viewList. OnEnable subscribes to the static
 * UIFriendListItem events, then either loads the first page (on first use or after Clear) or marks
 * followers who arrived while the list was hidden. While more pages may remain, SetDragEvent keeps
 * OnDragFinished attached to the scroll view, so a drag past the end loads the next page. Follow
 * clicks go through onReqFollow, which the owner supplies; unfollow, chat, challenge and profile
 * are handled here directly.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using PriveRen;
using PriveRen.Network;

public class UIFriendFollowerList : MonoBehaviour
{
#region CONST
    /// <summary>
    /// Page size for each getFollowers request. A page that comes back full (15 users) is read as a
    /// sign that more may follow.
    /// </summary>
    private const int MaxLoadCount = 15;
#endregion

#region Members
    public UIScrollView2 scrollView;
    /// <summary>
    /// Set by the owning panel; it receives the uid and a callback that reports success. When it is
    /// null, follow clicks do nothing.
    /// </summary>
    public Action<int, Action<bool>> onReqFollow;
    
    /// <summary>
    /// Rows loaded so far, in server order. Its Count is also the start offset of the next page
    /// request.
    /// </summary>
    private FastList<UIFriendListItem.ItemData> m_viewList = new FastList<UIFriendListItem.ItemData>(20);
    /// <summary>
    /// True until the first load after creation or Clear. OnEnable consumes it to choose between a
    /// fresh load and a new-comer update.
    /// </summary>
    private bool m_bRefresh = true;
    /// <summary>
    /// Tracks whether OnDragFinished is attached to the scroll view, so SetDragEvent never adds or
    /// removes the handler twice.
    /// </summary>
    private bool m_bDragEvent;
#endregion

#region Methods
    void Awake()
    {
    }

    void Start()
    {
    }

    void OnEnable()
    {
        Me.onChangeFollower += OnChangeFollower;

        UIFriendListItem.onClick += OnItemClick;
        UIFriendListItem.onFollow += OnItemFollow;
        UIFriendListItem.onUnfollow += OnItemUnfollow;
        UIFriendListItem.onChallenge += OnItemChallenge;
        UIFriendListItem.onChat += OnItemChat;

        // OnDisable detached paging, so reopening re-arms it whenever any rows are loaded.
        if (!m_bRefresh) SetDragEvent(m_viewList.Count > 0);
        if (m_bRefresh)
        {
            m_bRefresh = false;
            // After Clear, m_viewList is empty, so this request starts at offset 0.
            RequestFriends();
        }
        else if( Me.community.newFollowerCount > 0 )
		{
			UpdateNewComers();
		}
    }

    void OnDisable()
    {
        Me.onChangeFollower -= OnChangeFollower;
        UIFriendListItem.onClick -= OnItemClick;
        UIFriendListItem.onFollow -= OnItemFollow;
        UIFriendListItem.onUnfollow -= OnItemUnfollow;
        UIFriendListItem.onChallenge -= OnItemChallenge;
        UIFriendListItem.onChat -= OnItemChat;

        // Runs on every disable, whether or not new followers were shown.
        Me.community.ClearFollowerNewComers();
        
        // Paging handlers stay detached while the list is hidden.
        SetDragEvent(false);
    }

    /// <summary>
    /// Drops all loaded rows and empties the scroll view. The next OnEnable then reloads from the
    /// first page.
    /// </summary>
    public void Clear()
    {
        m_viewList.Clear();
        scrollView.Clear();
        m_bRefresh = true;
    }

    void OnChangeFollower(int count)
    {
        // Zero or negative counts are ignored.
        if( count > 0 )
        {
            UpdateNewComers();
        }
    }

    /// <summary>
    /// Flags loaded rows whose uid is in the new-follower list and redraws them. Uids not found
    /// among loaded rows belong to followers not loaded yet, so the next page is requested by
    /// offset, not by those uids. Example: new list {7, 9} with row 7 loaded flags row 7, leaves 9,
    /// and fetches from m_viewList.Count.
    /// </summary>
    void UpdateNewComers()
    {
        List<int> newList = Me.community.ToNewFollowerList();
        for(int i = 0; i < m_viewList.Count; ++i)
        {
            if( newList.Contains(m_viewList[i].uid) )
            {
                m_viewList[i].isNewComer = true;
                m_viewList[i].Update();
                // List.Remove drops only the first match, so a duplicated uid can survive and
                // trigger a request.
                newList.Remove(m_viewList[i].uid);
            }
        }

        if( newList.Count > 0 )
        {
            RequestFriends();
        }
    }

    void OnItemClick(int uid)
    {
        if( UISceneManager.popMgr != null )
        {
            UISceneManager.popMgr.OpenProfile(uid);
        }
    }

    void OnItemFollow(UIFriendListItem.ItemData data)
    {
        if (onReqFollow != null)
        {
            // The callback changes the shared ItemData, so whichever row is showing it redraws
            // through onChange.
            onReqFollow(data.uid, (success) =>
            {
                if( success )
                {
                    data.isFollowing = true;
                    data.Update();
                }
            });
        }
    }

    void OnItemUnfollow(UIFriendListItem.ItemData data)
    {
        // The row stays in the list; only its follow buttons flip.
        Me.community.Unfollow(data.uid, (success) =>
        {
            if (success)
            {
                data.isFollowing = false;
                data.Update();
            }
        });
    }

    void OnItemChallenge(UIFriendListItem.ItemData data)
    {
        if (UISceneManager.popMgr != null)
        {
            UISceneManager.popMgr.OpenChallengeRequest(data.uid, data.name, data.nation, data.sp, data.bp, data.image);
        }
    }

    void OnItemChat(UIFriendListItem.ItemData data)
    {
        if (UISceneManager.popMgr != null)
        {
            UISceneManager.popMgr.OpenChatWhisper(data.uid, data.name);
        }
    }

    /// <summary>
    /// Requests the inclusive index range from the current count. With 15 rows loaded, start is 15
    /// and end is 29.
    /// </summary>
    void RequestFriends()
    {
        NetGetFollowers.Param param = new NetGetFollowers.Param();
        param.start = m_viewList.Count;
        param.end = m_viewList.Count + MaxLoadCount - 1;

        GameNet.Request<NetGetFollowers>("getFollowers", param, (error, data) =>
            {
                if (error != 0)
                {
                    // On error, paging is re-armed if rows exist, so a later drag retries the same
                    // offset.
                    SetDragEvent(m_viewList.Count > 0);
                    return;
                }

                for (int i = 0; i < data.users.Count; ++i)
                {
                    UIFriendListItem.ItemData item = new UIFriendListItem.ItemData();
                    item.uid = data.users[i].uid;
                    item.name = data.users[i].name;
                    item.level = GameApp.levelTable.GetLevel(data.users[i].sp).ToString();
                    item.nation = data.users[i].nation;
                    item.image = data.users[i].image;
                    item.sp = data.users[i].sp;
                    item.bp = data.users[i].bp;
                    item.isFollowing = Me.community.isFollowing(data.users[i].uid);
                    item.isFollower = true;
                    // Status codes outside 0 to 3 leave status at its default None, which hides
                    // every indicator in the row.
                    item.isNewComer = Me.community.isNewFollower(data.users[i].uid);
                    item.logouttime = data.users[i].logouttime;
                    switch(data.users[i].status)
                    {
                    case 0:
                        item.status = UIFriendListItem.Status.Offline;
                        break;
                    case 1:
                        item.status = UIFriendListItem.Status.Online;
                        break;
                    case 2:
                    case 3:
                        item.status = UIFriendListItem.Status.Playing;
                        break;
                    }
                    m_viewList.Add(item);
                }

                if (data.users.Count > 0)
                {
                    // Rebinds the scroll view with the full row count. An empty page leaves it
                    // untouched.
                    scrollView.Init(m_viewList.Count, OnIndexChanged);
                }

                // Only a full page keeps paging armed. 15 users re-arm it; 14 or fewer mean the
                // end was reached.
                SetDragEvent(data.users.Count >= MaxLoadCount);
            }, true);
    }

    private void SetDragEvent(bool bEnable)
    {
        if (m_bDragEvent != bEnable)
        {
            m_bDragEvent = bEnable;
            if (m_bDragEvent)
            {
                scrollView.onDragFinished += OnDragFinished;
                scrollView.onStoppedMoving += OnDragFinished;
            }
            else
            {
                scrollView.onDragFinished -= OnDragFinished;
                scrollView.onStoppedMoving -= OnDragFinished;
            }
        }
    }

    /// <summary>
    /// The scroll view calls this to bind a recycled item GameObject to a row index. Indices past
    /// the loaded rows hide the item.
    /// </summary>
    void OnIndexChanged(GameObject item, int index)
    {
        if (m_viewList.Count == 0)
            return;

        if (index < m_viewList.Count)
        {
            item.GetComponent<UIFriendListItem>().SetUser(m_viewList[index]);
            if (!item.activeSelf)
                item.SetActive(true);
        }
        else
        {
            if (item.activeSelf)
                item.SetActive(false);
        }
    }

    /// <summary>
    /// CalculateConstrainOffset gives the offset that would bring the content back inside the panel
    /// bounds. Only a negative y loads more. Detaching first blocks repeat requests while one is in
    /// flight; the request callback re-arms paging.
    /// </summary>
    void OnDragFinished()
    {
        Vector3 constraint = scrollView.panel.CalculateConstrainOffset(
            (Vector2)scrollView.bounds.min,
            (Vector2)scrollView.bounds.max);
        
        if (constraint.y < 0)
        {
            SetDragEvent(false);
            RequestFriends();
        }
    }
    
#endregion
}
