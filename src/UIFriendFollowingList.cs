/*
 * Shows the users the player follows, loaded from a queue of pending uids. On first enable it
 * copies Me.community.following into m_users. Each RequestFriends sends up to MaxLoadCount uids
 * from the front of the queue to getFollowing, appends the returned rows to m_viewList, and
 * removes those uids from the queue. Drag-to-end paging stays armed while the queue is non-empty.
 * Newly followed uids are appended to the queue later, and an unfollow removes the row and rebinds
 * the scroll view. There is no follow handler here.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using PriveRen;
using PriveRen.Network;

public class UIFriendFollowingList : MonoBehaviour
{
#region CONST
    /// <summary>
    /// Maximum number of uids sent in one getFollowing request.
    /// </summary>
    private const int MaxLoadCount = 15;
#endregion

#region Members
    public UIScrollView2 scrollView;
    
    /// <summary>
    /// Uids still to fetch, front first; each successful response trims them.
    /// </summary>
    private List<int> m_users = new List<int>();
    private FastList<UIFriendListItem.ItemData> m_viewList = new FastList<UIFriendListItem.ItemData>(20);
    private bool m_bRefresh = true;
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
        UIFriendListItem.onClick += OnItemClick;
        UIFriendListItem.onUnfollow += OnItemUnfollow;
        UIFriendListItem.onChallenge += OnItemChallenge;
        UIFriendListItem.onChat += OnItemChat;

        // OnDisable detached paging, so reopening re-arms it while uids remain queued.
        if (!m_bRefresh) SetDragEvent(m_users.Count > 0);
        if (m_bRefresh)
        {
            m_bRefresh = false;
            // A snapshot taken at first load. Later follows reach it only through UpdateNewComers.
            m_users.AddRange(Me.community.following);
            RequestFriends();
        }
        else if( Me.community.newFollowingCount > 0 )
        {
            UpdateNewComers();
        }
    }

    void OnDisable()
    {
        UIFriendListItem.onClick -= OnItemClick;
        UIFriendListItem.onUnfollow -= OnItemUnfollow;
        UIFriendListItem.onChallenge -= OnItemChallenge;
        UIFriendListItem.onChat -= OnItemChat;

        Me.community.ClearFollowingNewComers();
        // Loaded rows also lose their new-comer flag, so their badges are gone when the list
        // reopens.
        for(int i = 0; i < m_viewList.Count; ++i)
        {   
            m_viewList[i].isNewComer = false;
            m_viewList[i].Update();
        }
        
        SetDragEvent(false);
    }

    /// <summary>
    /// Empties the queue, the rows and the scroll view. The next OnEnable copies the following list
    /// again.
    /// </summary>
    public void Clear()
    {
        m_users.Clear();
        m_viewList.Clear();
        scrollView.Clear();
        m_bRefresh = true;
    }

    /// <summary>
    /// Flags loaded rows that are new, drops uids already loaded or already queued, then queues the
    /// rest and fetches. Example: new {4, 5, 6} with row 4 loaded and 5 queued appends only 6. The
    /// fetch takes the queue's front, which may be older pending uids rather than 6.
    /// </summary>
    void UpdateNewComers()
    {
        List<int> newList = Me.community.ToNewFollowingList();
        for (int i = 0; i < m_viewList.Count; ++i)
        {
            if (newList.Contains(m_viewList[i].uid))
            {
                m_viewList[i].isNewComer = true;
                m_viewList[i].Update();
                newList.Remove(m_viewList[i].uid);
            }
        }

        // Skips uids already queued so they are not requested twice.
        for (int i = 0; i < m_users.Count; ++i)
        {
            if (newList.Contains(m_users[i]))
            {
                newList.Remove(m_users[i]);
            }
        }

        if (newList.Count > 0)
        {
            m_users.AddRange(newList);
            RequestFriends();
        }
    }

    void OnItemClick(int uid)
    {
        if (UISceneManager.popMgr != null)
        {
            UISceneManager.popMgr.OpenProfile(uid);
        }
    }

    void OnItemUnfollow(UIFriendListItem.ItemData data)
    {
        Me.community.Unfollow(data.uid, (success) =>
        {
            if (success)
            {
                // Removed from both the queue and the rows. The scroll view is rebound only if the
                // row was actually present.
                m_users.Remove(data.uid);
                if (m_viewList.Remove(data))
                {
                    scrollView.Init(m_viewList.Count, OnIndexChanged);
                }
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
    /// Takes at most MaxLoadCount uids from the queue front. With 40 pending it sends 15 and leaves
    /// 25; with 8 pending it sends all 8.
    /// </summary>
    void RequestFriends()
    {
        int loadCount = m_users.Count;
        if (loadCount > MaxLoadCount)
            loadCount = MaxLoadCount;

        NetGetFollowing.Param param = new NetGetFollowing.Param();
        // GetRange copies the window, and the queue is untouched until a success. A failed request
        // therefore leaves the same uids to retry.
        param.uids = m_users.GetRange(0, loadCount);

        GameNet.Request<NetGetFollowing>("getFollowing", param, (error, data) =>
        {
            if (error != 0)
            {
                // On error, paging is re-armed if uids remain, so a later drag retries.
                SetDragEvent(m_users.Count > 0);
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
                item.isFollower = false;
                item.isNewComer = Me.community.isNewFollowing(data.users[i].uid);
                item.logouttime = data.users[i].logouttime;
                switch (data.users[i].status)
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
                scrollView.Init(m_viewList.Count, OnIndexChanged);
            }

            // Exactly loadCount uids are removed, however many users the response held.
            m_users.RemoveRange(0, loadCount);

            // Paging stays armed while any uid remains queued.
            SetDragEvent(m_users.Count > 0);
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
    /// The scroll view calls this to bind a recycled item to a row index; indices past the loaded
    /// rows hide it.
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
    /// Only a negative y constrain offset loads more. The handler detaches first so a drag during a
    /// pending request cannot send another.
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
