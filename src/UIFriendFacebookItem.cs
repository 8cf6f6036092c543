/*
 * Shows one friend row with the user's photo, names and level, plus one action button chosen from
 * the ItemData state. The row subscribes to the data's onChange so that calling ItemData.Update
 * re-runs UpdateStatus, and it unsubscribes when the data is replaced or the row is destroyed.
 * While a gift cooldown is running, Update refreshes a countdown about once per second. Clicks and
 * button presses are raised through static events that all rows share.
 */
using UnityEngine;
using System;

public class UIFriendFacebookItem : MonoBehaviour
{
    public class ItemData
    {
        public string fuid;
        public string fname;
        public int uid;
        public string name;
        public string level;
        public string nation;
        public string image;
        public int sp;
        public int bp;
        public bool hasGift;
        public bool isFollowing;
        public int status;
        public DateTime remainTime;

        public event System.Action onChange;
        /// <summary>
        /// Calling this is how outside code pushes changed fields to every row bound to this data.
        /// </summary>
        public void Update()
        {
            if (onChange != null)
            {
                onChange();
            }
        }
    }

    public UIUserPhoto userPhoto;
    public UILabel userName;
    public UILabel facebookName;
    public UILabel userLevel;
    public GameObject followButton;
    public GameObject sendButton;
    public GameObject receiveButton;
    public GameObject waitButton;
    public UILabel labelWaitTime;

    ItemData m_data;
    /// <summary>
    /// This is set only by UpdateStatus, so when it is true m_data is already assigned.
    /// </summary>
    bool m_bWaiting;
    /// <summary>
    /// Seconds left until the next countdown refresh. UpdateStatus resets it to zero, so the first
    /// refresh happens on the next frame.
    /// </summary>
    float m_curTime;

    //-------------------------------------------------------------------------
    public static event System.Action<int> onClick;
    public static event System.Action<UIFriendFacebookItem> onFollow;
    public static event System.Action<UIFriendFacebookItem> onSendGift;
    public static event System.Action<UIFriendFacebookItem> onReceiveGift;

    public ItemData itemData { get { return m_data; } }

    //-------------------------------------------------------------------------
    // Unity Event Function
    //-------------------------------------------------------------------------
    private void Awake()
    {
    }

    private void OnDestroy()
    {
        if (m_data != null)
        {
            m_data.onChange -= UpdateStatus;
            m_data = null;
        }
    }

    /// <summary>
    /// The data must not be null. The previous data is unsubscribed first, so it can no longer
    /// change this row's buttons.
    /// </summary>
    public void SetUser(ItemData data)
    {
        if (m_data != null)
        {
            m_data.onChange -= UpdateStatus;
        }

        m_data = data;
        m_data.onChange += UpdateStatus;

        userPhoto.SetImage(data.image, data.name);
        userName.text = data.name;
        facebookName.text = data.fname;
        userLevel.text = data.level;

        UpdateStatus();
    }

    private void Update()
    {
        if (m_bWaiting)
        {
            m_curTime -= Time.deltaTime;

            if (m_curTime < 0.0f)
            {
                m_curTime = 1.0f;

                if (m_data.remainTime > PriveRen.ServerTime.Now)
                {
                    var remain = m_data.remainTime - PriveRen.ServerTime.Now;
                    // Minutes are total minutes rather than the minutes component. For example, 1
                    // hour 5 minutes 7 seconds left shows as "65:07".
                    labelWaitTime.text = string.Format("{0:D2}:{1:D2}", (int)remain.TotalMinutes, remain.Seconds);
                }
                else
                {
                    // Once the cooldown has passed, the buttons are recomputed, which also stops
                    // the countdown.
                    UpdateStatus();
                }
            }
        }
    }

    /// <summary>
    /// The checks run in priority order: a pending gift, then following the user, then a running
    /// cooldown, then sending. Exactly one of the four buttons ends up active.
    /// </summary>
    public void UpdateStatus()
    {
        m_bWaiting = false;
        m_curTime = 0.0f;

        if (m_data.hasGift)
        {
            receiveButton.SetActive(true);
            followButton.SetActive(false);
            sendButton.SetActive(false);
            waitButton.SetActive(false);
        }
        else if (!m_data.isFollowing)
        {
            receiveButton.SetActive(false);
            followButton.SetActive(true);
            sendButton.SetActive(false);
            waitButton.SetActive(false);
        }
        else if (m_data.remainTime > PriveRen.ServerTime.Now)
        {
            receiveButton.SetActive(false);
            followButton.SetActive(false);
            sendButton.SetActive(false);
            waitButton.SetActive(true);
            m_bWaiting = true;
        }
        else
        {
            receiveButton.SetActive(false);
            followButton.SetActive(false);
            sendButton.SetActive(true);
            waitButton.SetActive(false);
        }
    }

    private void OnClick()
    {
        if(onClick != null)
        {
            // Only the user's uid is passed, not the row itself.
            onClick(m_data.uid);
        }
    }

    public void OnButtonFollow()
    {
        if (onFollow != null)
        {
            onFollow(this);
        }
    }

    public void OnButtonSendGift()
    {
        if (onSendGift != null)
        {
            onSendGift(this);
        }
    }

    public void OnButtonReceiveGift()
    {
        if (onReceiveGift != null)
        {
            onReceiveGift(this);
        }
    }
}
