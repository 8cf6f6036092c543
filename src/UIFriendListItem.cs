/*
 * One row of a friend list. SetUser binds an ItemData and subscribes to its onChange, so later
 * changes announced through Update redraw the row. UpdateStatus redraws the status indicators,
 * chat/challenge buttons and logout label only when the status changed. It always refreshes the
 * new-comer badge and the follow buttons. Button handlers raise static events carrying the bound
 * data, so whichever list is subscribed handles the action. Rows are recycled, so SetUser detaches
 * from the previous data before binding the new one.
 */
using System;
using UnityEngine;
using BestHTTP;
using PriveRen;
using PriveRen.Network;

public class UIFriendListItem : MonoBehaviour
{

#region subClass
    /// <summary>
    /// Shared model for one user. Lists own it and rows observe it; callers change fields, then
    /// call Update so the bound row redraws.
    /// </summary>
    public class ItemData
    {
        /// <summary>
        /// Each bound row adds UpdateStatus here, and SetUser and OnDestroy remove it.
        /// </summary>
        public event Action onChange;
        
        public int uid;
        public string name;
        public string level;
        public string image;
        public string nation;
        public int sp;
        public int bp;
        public Status status;
        public bool isFollowing;
        public bool isFollower;
        public bool isNewComer;
		public long logouttime;
        
        public void Update()
        {
            if (onChange != null)
            {
                onChange();
            }
        }
    }
    
    /// <summary>
    /// A fresh ItemData starts at None, which hides all status indicators.
    /// </summary>
    public enum Status
    {
        None,
        Unknown,
        Offline,
        Online,
        Playing
    }
#endregion

#region Members
    public UIUserPhoto userPhoto;
    public UILabel userName;
    public UILabel userLevel;
    public GameObject statusOnline;
    public GameObject statusOffline;
    public GameObject statusPlaying;
    public GameObject followButton;
    public GameObject unfollowButton;
	public GameObject challengeButton;
	public GameObject chatButton;
	public UILabel labelLogout;
    public GameObject newComer;

    private ItemData m_data;
    /// <summary>
    /// Last status drawn, so UpdateStatus can skip rewriting indicators when it has not changed.
    /// </summary>
    private Status m_status;
    
    /// <summary>
    /// Static, so every row and every list share these; lists subscribe only while enabled.
    /// </summary>
    public static event Action<int> onClick;
    public static event Action<ItemData> onFollow;
    public static event Action<ItemData> onUnfollow;
    public static event Action<ItemData> onChallenge;
    public static event Action<ItemData> onChat;
#endregion

#region Property
    public ItemData itemData { get { return m_data; } }
#endregion

#region MonoBehaviour
    void Awake()
    {
        
    }

    /// <summary>
    /// Recomputes the logout label for offline users on each enable, with a "- " prefix that
    /// UpdateStatus does not add.
    /// </summary>
    void OnEnable()
    {
		if(m_data != null)
		{
			if( m_data.status == Status.Offline )
			{
				labelLogout.text = "- " + ServerTime.ToAgoString(m_data.logouttime);
			}
			else
			{
				labelLogout.text = string.Empty;
			}
		}
    }

    void OnDestroy()
    {
        // Detaching stops the data from keeping a reference to this destroyed row.
        if (m_data != null)
        {
            m_data.onChange -= UpdateStatus;
            m_data = null;
        }
    }
    
    #endregion

    #region Methods
    public void SetUser(ItemData data)
    {
        if (m_data != null)
        {
            m_data.onChange -= UpdateStatus;
        }

        m_data = data;
        m_data.onChange += UpdateStatus;
        // (Status)(-1) matches no member, forcing the indicator branch to run even if the new
        // data's status equals the previous row's.
        m_status = (Status)(-1);

        userPhoto.SetImage(data.image, data.name);
        userName.text = data.name;
        userLevel.text = data.level;

        UpdateStatus();
    }

    void UpdateStatus()
    {
        if (m_status != m_data.status)
        {
            m_status = m_data.status;
            
            switch(m_data.status)
            {
            case Status.None:
            case Status.Unknown:
                statusOffline.SetActive(false);
                statusOnline.SetActive(false);
                statusPlaying.SetActive(false);
				chatButton.SetActive(false);
				challengeButton.SetActive(false);
				labelLogout.text = string.Empty;
                break;
            case Status.Offline:
                statusOffline.SetActive(true);
                statusOnline.SetActive(false);
                statusPlaying.SetActive(false);
				chatButton.SetActive(false);
				challengeButton.SetActive(false);
				labelLogout.text = ServerTime.ToAgoString(m_data.logouttime);
                break;
            case Status.Online:
                statusOffline.SetActive(false);
                statusOnline.SetActive(true);
                statusPlaying.SetActive(false);
				chatButton.SetActive(true);
				// Challenge appears only for online users who are followers.
				challengeButton.SetActive(m_data.isFollower);
				labelLogout.text = string.Empty;
                break;
            case Status.Playing:
                statusOffline.SetActive(false);
                statusOnline.SetActive(false);
                statusPlaying.SetActive(true);
				chatButton.SetActive(true);
				challengeButton.SetActive(false);
				labelLogout.text = string.Empty;
                break;
            }
        }

        // Not cached, so every Update shows the current flags.
        newComer.SetActive(m_data.isNewComer);

        followButton.SetActive(!m_data.isFollowing);
        unfollowButton.SetActive(m_data.isFollowing);
    }

    /// <summary>
    /// Uses m_data without a null check, so SetUser must have run first.
    /// </summary>
    void OnClick()
    {          
        if (onClick != null)
        {
            onClick(m_data.uid);
        }
    }
    
    public void OnButtonFollow()
    {
        if (onFollow != null)
        {
            onFollow(m_data);
        }
    }

    public void OnButtonUnfollow()
    {
        if (onUnfollow != null)
        {
            onUnfollow(m_data);
        }
    }

    public void OnButtonChallenge()
    {
        if (onChallenge != null)
        {
            onChallenge(m_data);
        }
    }
    
    public void OnButtonChat()
    {
        if (onChat != null)
        {
            onChat(m_data);
        }
    }

#endregion
}
