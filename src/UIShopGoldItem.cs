/*
 * Shows one gold shop row. SetItem fills the name, count, price, event badges and an optional
 * countdown from an ItemData, and a click raises the static onSelect with that data. Update
 * advances the countdown against ServerTime each frame; once the event end has passed, it hides
 * the timer and raises the static onEventTimeOut so the list owner can rebuild. Both events are
 * static, so every row shares the same subscribers. Table repositioning happens immediately in
 * SetItem and again on the next Update.
 */
using UnityEngine;
using System;
using PriveRen;

public class UIShopGoldItem : MonoBehaviour
{
    /// <summary>
    /// The countdown label rewrites its text only when the shown value changes: every second under
    /// a day, once on entering the one-day state, and whenever the day count changes beyond that.
    /// It is a struct reached through the itemPrice and eventTimes fields, so calls on it change
    /// the stored copy in place.
    /// </summary>
    [Serializable]
    public struct EventTimes
    {
        public UILabel labelTime;
            
        private enum Status
        { 
            None,
            Less24,
            OneDay,
            OverDays
        }

        private Status status;
        private DateTime endTime_;
        private int lastSec;
        private int lastDays;

        /// <summary>
        /// The label's active state doubles as the on switch that the row's Update checks before
        /// running the countdown.
        /// </summary>
        public bool enabled
        {
            get { return labelTime.gameObject.activeSelf; }
            set { labelTime.gameObject.SetActive(value); }
        }

        /// <summary>
        /// Setting lastSec to -1 forces the next sub-day Update to write text, and status None does
        /// the same for the day states. This matters because a recycled row may still hold values
        /// from an earlier item.
        /// </summary>
        public void Reset()
        {
            lastSec = -1;
            status = Status.None;
            labelTime.gameObject.SetActive(false);
        }

        public DateTime endTime
        {
            get { return endTime_; }
            set { endTime_ = value; }
        }

        public void Update(TimeSpan ts)
        {
            // Under a day the label shows hours, minutes and seconds, so 5h 3m 9s shows
            // "05:03:09". Comparing only Seconds is enough to redraw once per second.
            if (ts.Days < 1)
            {
                if (ts.Seconds != lastSec)
                {
                    lastSec = ts.Seconds;
                    labelTime.text = string.Format("{0:D2}:{1:D2}:{2:D2}", ts.Hours, ts.Minutes, ts.Seconds);

                    if (status != Status.Less24)
                        status = Status.Less24;
                }
            }
            else if (ts.Days == 1)
            {
                if (status != Status.OneDay)
                {
                    status = Status.OneDay;
                    labelTime.text = "1 Day";
                }
            }
            else
            {
                // At two or more days the text is redrawn when the day count drops, for example
                // from "3 Days" to "2 Days".
                if (status != Status.OverDays || ts.Days != lastDays)
                {
                    status = Status.OverDays;
                    lastDays = ts.Days;
                    labelTime.text = string.Format("{0} Days", ts.Days);
                }
            }
        }
    }

    [Serializable]
    public struct ItemEvent
    {
        public GameObject eventObject;
        public GameObject eventLabel;
        public GameObject firstLabel;
        public GameObject bonusObject;
        public UILabel labelBonus;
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

    public UILabel itemName;
    public UILabel itemCount;
    public ItemPrice itemPrice;
    public ItemEvent itemEvent;
    public GameObject giftObject;

    /// <summary>
    /// m_data is the ItemData bound last, which OnClick passes to onSelect. m_localize is fetched
    /// from the name label on the first SetItem and then kept.
    /// </summary>
    private UIShopGold.ItemData m_data;
    private UILocalize m_localize;
    /// <summary>
    /// m_repositionNow is set in SetItem and consumed by the next Update to reposition the tables
    /// one more time.
    /// </summary>
    private bool m_repositionNow;

    /// <summary>
    /// Both are static, so one subscriber, such as the gold list, receives events from every row.
    /// </summary>
    public static Action<UIShopGold.ItemData> onSelect;
    public static Action onEventTimeOut;

    void Update()
    {
        if (itemPrice.eventTimes.enabled)
        {
            // The label is disabled before the event is raised, so the timeout fires only once for
            // this row until SetItem enables the timer again.
            if (ServerTime.Now > itemPrice.eventTimes.endTime)
            {
                itemPrice.eventTimes.enabled = false;
                if (onEventTimeOut != null)
                    onEventTimeOut();
            }
            else
            {
                itemPrice.eventTimes.Update(itemPrice.eventTimes.endTime - ServerTime.Now);
            }
        }

        if (m_repositionNow)
        {
            itemPrice.priceTable.Reposition();
            itemPrice.itemTable.Reposition();
            m_repositionNow = false;
        }
    }

    public void SetItem(UIShopGold.ItemData data)
    {
        // The UILocalize component sits on the name label and is looked up only once.
        if (m_localize == null)
            m_localize = itemName.GetComponent<UILocalize>();

        m_data = data;
        itemName.text = m_data.itemName;
        itemCount.text = m_data.originCount;
        m_localize.key = m_data.nameKey;

        // Reset hides the timer, so a recycled cell that showed a timed event stops counting when
        // bound to a row without one.
        itemPrice.eventTimes.Reset();

        bool isEvent = (m_data.eventItem != null);
        bool isFirstItem = false;

        if (isEvent)
        {
            // A first-purchase offer shows the first-purchase label in place of the regular event
            // label.
            isFirstItem = m_data.eventItem.isFirstItem;

            itemEvent.eventObject.SetActive(true);
            itemEvent.firstLabel.SetActive(isFirstItem);
            itemEvent.eventLabel.SetActive(!isFirstItem);

            if (m_data.eventItem.items.gold > m_data.shopItem.items.gold)
            {
                itemEvent.bonusObject.SetActive(true);
                itemEvent.labelBonus.text = m_data.bonusCount;
            }
            else
            {
                itemEvent.bonusObject.SetActive(false);
            }

            // Events marked forever show no timer, which Reset has already hidden.
            if (!m_data.eventItem.forever)
            {
                itemPrice.eventTimes.enabled = true;
                itemPrice.eventTimes.endTime = m_data.eventItem.endTime;
            }
        }
        else
        {
            itemEvent.eventObject.SetActive(false);
        }

        giftObject.SetActive(m_data.isPackage);

        // First-purchase rows tint the count and scale it 1.1x. Other rows are set back explicitly
        // because cells are recycled.
        if (isFirstItem)
        {
            itemCount.color = new Color(0.862f, 1f, 0f, 1f);
            itemCount.transform.localScale = new Vector3(1.1f, 1.1f, 1f);
        }
        else
        {
            itemCount.color = Color.white;
            itemCount.transform.localScale = Vector3.one;
        }

        if (isEvent)
        {
            // The old price is shown beside the new one only when the event changes the price.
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
    /// m_data is null if SetItem has not yet run, and in that case it is passed to onSelect as
    /// null.
    /// </summary>
    void OnClick()
    {
        if (onSelect != null)
            onSelect(m_data);
    }
}
