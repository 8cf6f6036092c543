/*
 * Draws one stone shop entry from an ItemData and reports clicks and event expiry back to the list
 * through static delegates. SetItem fills the name, description, event badge, gift marker and
 * prices. It starts an EventTimes countdown only for events that are not permanent. Each frame,
 * Update refreshes the countdown against server time; once the end time passes, it hides the
 * countdown and raises onEventTimeOut. Update also repeats the table layout pass once after
 * SetItem.
 */
using System;
using UnityEngine;

using PriveRen;


public class UIShopStoneItem : MonoBehaviour
{
    /// <summary>
    /// Static, so every entry raises the same event; the stone shop panel subscribes to it only
    /// while it is enabled.
    /// </summary>
    public static event Action<UIShopStone.ItemData> onBuyStone;
    /// <summary>
    /// Invoked by whichever entry sees its countdown pass the end time; the shop panel uses it to
    /// rebuild its list.
    /// </summary>
    public static Action onEventTimeOut;

    public UIStone itemStone;
    public UILabel itemName;
    public UILabel itemDesc;
    public ItemPrice itemPrice;
    public ItemEvent itemEvent;
    public GameObject giftObject;

    /// <summary>
    /// Countdown label that rewrites its text only when the shown value changes. status, lastSec
    /// and lastDays remember what is currently displayed.
    /// </summary>
    [Serializable]
    public struct EventTimes
    {
        public UILabel labelTime;
        private DateTime _endTime;
        private int lastSec;
        private int lastDays;
        private enum Status { None, Less24, OneDay, OverDays }
        private Status status;

        public bool enabled
        {
            get { return labelTime.gameObject.activeSelf; }
            set { labelTime.gameObject.SetActive(value); }
        }

	    /// <summary>
	    /// Setting lastSec to -1 and status to None forces the next Update to redraw. The label is
	    /// hidden until SetItem enables it for a timed event.
	    /// </summary>
	    public void Reset()
	    {
            lastSec = -1;
            status = Status.None;
            labelTime.gameObject.SetActive(false);
	    }

        public DateTime endTime
        {
            get { return _endTime; }
            set { _endTime = value; }
        }

        /// <summary>
        /// Under one day, shows HH:MM:SS and redraws on each new second, e.g. "04:02:09". ts.Days
        /// == 1 covers 24 hours up to 48 and shows "1 Day" once. Longer spans show the day count
        /// and redraw when it changes, e.g. "3 Days".
        /// </summary>
        public void Update(TimeSpan ts)
        {
            if (ts.Days < 1)
            {
                if (ts.Seconds != lastSec)
                {
                    lastSec = ts.Seconds;
                    labelTime.text = String.Format("{0:D2}:{1:D2}:{2:D2}", ts.Hours, ts.Minutes, ts.Seconds);
                    if (status != Status.Less24) {
                        status = Status.Less24;
                    }
                }
            }
            else if (ts.Days == 1)
            {
                if (status != Status.OneDay) {
                    status = Status.OneDay;
                    labelTime.text = "1 Day";
                }
            }
            else
            {
                if (status != Status.OverDays || lastDays != ts.Days)
                {
                    status = Status.OverDays;
                    lastDays = ts.Days;
                    labelTime.text = String.Format("{0} Days", ts.Days);
                }
            }
        }
    }

    [Serializable]
    public struct ItemPrice
    {
        public UILabel labelPrice;
        public UILabel labelOldPrice;
        public EventTimes eventTimes;
        public UITable priceTable;
        public UITable itemTable;
    }

    [Serializable]
    public struct ItemEvent
    {
        public GameObject eventObject;
        public GameObject eventLabel;
        public GameObject firstLabel;
    }


    //
    // variable
    //

    private UIShopStone.ItemData m_data = null;
    private bool m_repositionNow = false;


    private void Awake()
    {
    }


    private void Update()
    {
        if (itemPrice.eventTimes.enabled)
        {
            // Once expired, the label is disabled before the callback, so onEventTimeOut fires
            // once per expiry instead of every frame.
            if (ServerTime.Now <= itemPrice.eventTimes.endTime) {
                itemPrice.eventTimes.Update(itemPrice.eventTimes.endTime - ServerTime.Now);
            } else {
                itemPrice.eventTimes.enabled = false;
                if (onEventTimeOut != null) {
                    onEventTimeOut();
                }
            }
        }

        // The table layout already run in SetItem is run again on the next Update.
        if (m_repositionNow)
        {
            itemPrice.priceTable.Reposition();
            itemPrice.itemTable.Reposition();
            m_repositionNow = false;
        }
    }


    public void SetItem(UIShopStone.ItemData data)
    {
        m_data = data;

        gameObject.name = m_data.objectName;
        itemStone.stone = m_data.stone;
        itemName.text = m_data.stone.name;
        itemDesc.text = m_data.stone.descSimple;
        // The countdown is hidden by default and re-enabled below only for events that are not
        // permanent.
        itemPrice.eventTimes.Reset();

        bool bEvent = (m_data.eventItem != null);
        bool bFirstEvent = bEvent && m_data.eventItem.isFirstItem;
        if (bEvent)
        {
            itemEvent.eventObject.SetActive(true);
            // First-purchase events show firstLabel, and other events show eventLabel.
            itemEvent.firstLabel.SetActive(bFirstEvent);
            itemEvent.eventLabel.SetActive(!bFirstEvent);

            if (!m_data.eventItem.forever)
            {
                itemPrice.eventTimes.enabled = true;
                itemPrice.eventTimes.endTime = m_data.eventItem.endTime;
            }
        }
        else {
            itemEvent.eventObject.SetActive(false);
        }

        giftObject.SetActive(m_data.isPackage);
        if (bEvent)
        {
            // An event with a different price shows it next to the original price. An event at the
            // same price shows a single price, like a non-event entry.
            if (m_data.eventItem.price != m_data.shopItem.price)
            {
                itemPrice.labelPrice.text = m_data.eventPrice;
                itemPrice.labelOldPrice.text = m_data.originPrice;
                itemPrice.labelOldPrice.gameObject.SetActive(true);
            }
            else
            {
                itemPrice.labelPrice.text = m_data.originPrice;
                itemPrice.labelOldPrice.gameObject.SetActive(false);
            }
        }
        else 
        {
            itemPrice.labelPrice.text = m_data.originPrice;
            itemPrice.labelOldPrice.gameObject.SetActive(false);
        }

        itemPrice.priceTable.Reposition();
        itemPrice.itemTable.Reposition();
        m_repositionNow = true;
    }


    /// <summary>
    /// Sends the currently bound data to subscribers when this entry is clicked.
    /// </summary>
    private void OnClick()
    {
        if (onBuyStone != null) {
            onBuyStone(m_data);
        }
    }
}
