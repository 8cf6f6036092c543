/*
 * Displays one coupon row bound from UIShopCoupon.ItemData: icon, localized name, count, price
 * with an optional old price, event and bonus badges, a gift marker for packages, and a countdown
 * for events that end. SetItem writes all of this in one pass, lays the tables out at once, and
 * asks for a second layout on the next Update. Update ticks the countdown each frame. When the end
 * time passes, it hides the countdown and raises the static onEventTimeOut so the list can
 * rebuild. A click forwards the bound data through the static onSelect event.
 */
using System;
using UnityEngine;
using PriveRen;

public class UIShopCouponItem : MonoBehaviour
{
   //===========================================================================
   // Variable Members
   //---------------------------------------------------------------------------
   public UISprite spriteBack;
   public UISprite spriteIcon;
   public UILabel itemName;
   public UILabel itemCount;
   public ItemPrice itemPrice;
   public ItemEvent itemEvent;

   public GameObject giftObject;

   //---------------------------------------------------------------------------
   public static Action onEventTimeOut;
   public static event Action<UIShopCoupon.ItemData> onSelect;

   //---------------------------------------------------------------------------
   private UIShopCoupon.ItemData m_data;
   private UILocalize m_localize;
   /// <summary>
   /// Set by SetItem so that Update runs the layout a second time on the following frame.
   /// </summary>
   private bool m_repositionNow;

   //===========================================================================
   // Unity MonoBehavior
   //---------------------------------------------------------------------------
   void Awake()
   {
   }

   void Update()
   {
      // The countdown's enabled state is its label's active state, so only rows bound to an event
      // with an end time tick. eventTimes is reached through fields, so Update changes the stored
      // struct and its cached values last from frame to frame.
      if (itemPrice.eventTimes.enabled)
      {
         // Uses server time. The comparison is inclusive, so the countdown ticks up to and
         // including the end time and switches off on the first frame past it.
         if (ServerTime.Now <= this.itemPrice.eventTimes.endTime)
         {
            itemPrice.eventTimes.Update(this.itemPrice.eventTimes.endTime - ServerTime.Now);
         }
         else
         {
            // Turned off before the event is raised, so later frames do not raise it again.
            itemPrice.eventTimes.enabled = false;
            if (onEventTimeOut != null)
            {
               onEventTimeOut();
            }
         }
      }

      // The second layout pass requested by SetItem, one frame after the contents changed.
      if (m_repositionNow)
      {
         this.itemPrice.priceTable.Reposition();
         this.itemPrice.itemTable.Reposition();
         m_repositionNow = false;
      }
   }


   //===========================================================================
   // Member Functions
   //---------------------------------------------------------------------------
   public void SetItem(UIShopCoupon.ItemData data)
   {
      // The UILocalize lookup is cached on the first bind, since rows are reused and SetItem runs
      // many times.
      if (m_localize == null)
         m_localize = this.itemName.GetComponent<UILocalize>();

      m_data = data;

      this.spriteBack.spriteName = this.spriteIcon.spriteName = m_data.spriteName;
      this.itemName.text = m_data.itemName;
      // Set after the plain name, so the shown text comes from the localize key.
      m_localize.key = m_data.nameKey;

      // Clears the cached countdown values and hides the label, so a reused row does not keep the
      // previous row's timer. The countdown is turned back on below only for events that end.
      this.itemPrice.eventTimes.Reset();

      var bEventItem = m_data.eventItem != null;
      // A first-time event shows its own label and highlights the count.
      var bFirstEventItem = bEventItem && m_data.eventItem.isFirstItem;

      if (bEventItem)
      {
         this.itemEvent.eventObject.SetActive(true);
         this.itemEvent.firstLabel.SetActive(bFirstEventItem);
         this.itemEvent.eventLabel.SetActive(!bFirstEventItem);

         // The bonus badge appears only when the event gives more coupons than the base item.
         if (m_data.nEventCount > m_data.nItemCount)
         {
            this.itemEvent.bonusObject.SetActive(true);
            this.itemEvent.labelBonus.text = m_data.bonusCount;
         }
         else
         {
            this.itemEvent.bonusObject.SetActive(false);
         }

         if (!m_data.eventItem.forever)
         {
            // The label is enabled and the end time set in the same call, so both are in place
            // before the next Update reads them.
            this.itemPrice.eventTimes.enabled = true;
            this.itemPrice.eventTimes.endTime = m_data.eventItem.endTime;
         }
      }
      else
      {
         this.itemEvent.eventObject.SetActive(false);
      }

      this.giftObject.SetActive(m_data.isPackage);
      this.itemCount.text = m_data.itemCount;
      if (bFirstEventItem)
      {
         // A highlight colour and a 1.1 scale mark first-event rows. The else branch resets both,
         // because rows are reused.
         this.itemCount.color = new Color(0.862f, 1.0f, 0.0f);
         this.itemCount.transform.localScale = new Vector3(1.1f, 1.1f, 1.0f);
      }
      else
      {
         this.itemCount.color = Color.white;
         this.itemCount.transform.localScale = Vector3.one;
      }

      if (bEventItem)
      {
         // When the event price equals the base price only one price shows; otherwise the event
         // price is shown with the original beside it.
         if (m_data.eventItem.price != m_data.shopItem.price)
         {
            this.itemPrice.labelPrice.text = m_data.eventPrice;
            this.itemPrice.labelOldPrice.text = m_data.originPrice;
            this.itemPrice.labelOldPrice.gameObject.SetActive(true);
         }
         else
         {
            this.itemPrice.labelPrice.text = m_data.originPrice;
            this.itemPrice.labelOldPrice.gameObject.SetActive(false);
         }
      }
      else
      {
         this.itemPrice.labelPrice.text = m_data.originPrice;
         this.itemPrice.labelOldPrice.gameObject.SetActive(false);
      }

      // Immediate layout, repeated on the next Update through m_repositionNow.
      this.itemPrice.priceTable.Reposition();
      this.itemPrice.itemTable.Reposition();
      m_repositionNow = true;
   }

   //---------------------------------------------------------------------------
   void OnClick()
   {
      if (onSelect != null)
      {
         onSelect(m_data);
      }
   }


   //===========================================================================
   // Auxiliary Classes
   //---------------------------------------------------------------------------
   [Serializable]
   public struct EventTimes
   {
      //-----------------------------------------------------------------------
      public UILabel labelTime;

      /// <summary>
      /// endTime comes from SetItem. lastSec, lastDays and status remember what the label shows, so
      /// Update rewrites the text only on a change.
      /// </summary>
      DateTime m_endTime;
      int lastSec;
      int lastDays;
      Status status;

      //-----------------------------------------------------------------------
      public bool enabled
      {
         // There is no separate flag; the label's GameObject active state is the timer's on/off
         // switch.
         get { return this.labelTime.gameObject.activeSelf; }
         set { this.labelTime.gameObject.SetActive(value); }
      }
      public void Reset()
      {
         // -1 never matches the seconds of the non-negative spans passed in, so the first tick
         // after Reset always writes. lastDays is left as it is, but status None forces the first
         // day-count write anyway.
         lastSec = -1;
         status = Status.None;
         this.labelTime.gameObject.SetActive(false);
      }
      public DateTime endTime {
         get { return m_endTime; }
         set { m_endTime = value; }
      }

      //-----------------------------------------------------------------------
      public void Update(TimeSpan ts)
      {
         // Under one day it shows hours, minutes and seconds, rewritten only when the seconds
         // change; for example, 5 h 3 min 7 s shows as "05:03:07".
         if (ts.Days < 1)
         {
            if (ts.Seconds != lastSec)
            {
               lastSec = ts.Seconds;
               labelTime.text = string.Format("{0:D2}:{1:D2}:{2:D2}", ts.Hours, ts.Minutes, ts.Seconds);
               if (status != Status.Less24)
               {
                  status = Status.Less24;
               }
            }
         }
         else if (ts.Days == 1)
         {
            // Exactly one whole day, for example 1 d 20 h, shows "1 Day", written once on entering
            // this mode.
            if (status != Status.OneDay)
            {
               status = Status.OneDay;
               labelTime.text = "1 Day";
            }
         }
         else
         {
            // Two or more days shows the day count, rewritten on entering this mode or when the
            // count changes, for example from "3 Days" to "2 Days".
            if (status != Status.OverDays || lastDays != ts.Days)
            {
               lastDays = ts.Days;
               status = Status.OverDays;
               labelTime.text = string.Format("{0} Days", ts.Days);
            }
         }
      }

      //-----------------------------------------------------------------------
      enum Status
      {
         None,
         Less24,
         OneDay,
         OverDays,
      }
   }


   //---------------------------------------------------------------------------
   [Serializable]
   public struct ItemEvent
   {
      public GameObject eventObject;
      public GameObject bonusObject;
      public GameObject eventLabel;
      public GameObject firstLabel;
      public UILabel labelBonus;
   }

   //---------------------------------------------------------------------------
   [Serializable]
   public struct ItemPrice
   {
      public UILabel labelPrice;
      public UILabel labelOldPrice;
      /// <summary>
      /// Stored inside this struct, which is itself a field, so it must be used through that field
      /// chain. A local copy would tick without keeping its state.
      /// </summary>
      public EventTimes eventTimes;

      public UITable priceTable;
      public UITable itemTable;
   }
}
