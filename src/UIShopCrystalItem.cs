/*
 * Displays one crystal row from UIShopCrystal.ItemData and reports clicks and countdown expiry
 * through static events that the list subscribes to. SetItem writes the name, icon, store price,
 * event and bonus badges, gift marker and count in one pass. It then lays out the count and price
 * tables at once and again on the next Update. Update ticks the countdown against server time
 * while its label is active, and raises onEventTimeOut once when the end time passes.
 */
using System;
using UnityEngine;
using PriveRen;

public class UIShopCrystalItem : MonoBehaviour
{
   //===========================================================================
   // Variable Members
   //---------------------------------------------------------------------------
   public UISprite itemIcon;
   public UILabel itemName;
   public UILabel itemPrice;

   public EventObject eventObject;
   public GameObject giftObject;
   public UITable itemPriceTable;

   /// <summary>
   /// Held as a field, so calls made through it change the stored struct and its cached values last
   /// between frames.
   /// </summary>
   public EventTimes eventTimes;
   public ItemCount itemCount;

   //---------------------------------------------------------------------------
   public static event Action onEventTimeOut;
   public static event Action<UIShopCrystal.ItemData> onSelect;

   /// <summary>
   /// Null until SetItem runs, so a click before binding passes null to onSelect.
   /// </summary>
   private UIShopCrystal.ItemData m_data;
   private UILocalize m_localize;

   private bool m_repositionNow;

   //===========================================================================
   // Unity MonoBehavior
   //---------------------------------------------------------------------------
   void Update()
   {
      if (eventTimes.enabled)
      {
         // The inclusive comparison keeps ticking up to the end time and turns the countdown off
         // on the first frame past it.
         if (ServerTime.Now <= this.eventTimes.endTime)
         {
            eventTimes.Update(this.eventTimes.endTime - ServerTime.Now);
         }
         else
         {
            // Disabled before raising, so the event fires only once per binding.
            eventTimes.enabled = false;
            if (onEventTimeOut != null)
            {
               onEventTimeOut();
            }
         }
      }

      // Second layout pass, one frame after SetItem changed the contents.
      if (m_repositionNow)
      {
         this.itemCount.itemTable.Reposition();
         this.itemPriceTable.Reposition();
         m_repositionNow = false;
      }
   }


   //===========================================================================
   // Member Functions
   //---------------------------------------------------------------------------
   public void SetItem(UIShopCrystal.ItemData data)
   {
      // Cached on the first bind, since rows are reused and rebound often.
      if (m_localize == null)
         m_localize = this.itemName.GetComponent<UILocalize>();

      m_data = data;

      this.itemName.text = m_data.shopItem.name;
      this.itemIcon.spriteName = m_data.shopItem.spriteName;
      this.itemPrice.text = m_data.itemPrice;

      // The localize key sets the final text of the name label, after the plain name written
      // above.
      m_localize.key = m_data.shopItem.nameKey;

      // Hides the countdown and clears its cached values, so a reused row drops the previous
      // timer. It is turned back on only for events that end.
      this.eventTimes.Reset();

      var bEventItem = m_data.eventItem != null;
      var bFirstEventItem = bEventItem && m_data.eventItem.isFirstItem;

      if (bEventItem)
      {
         this.eventObject.gameObject.SetActive(true);
         this.eventObject.firstLabel.SetActive(bFirstEventItem);
         this.eventObject.eventLabel.SetActive(!bFirstEventItem);

         // Compares crystal counts directly; bonusCount already holds the "+n" text for this case.
         if (m_data.eventItem.items.crystal > m_data.shopItem.items.crystal)
         {
            this.eventObject.bonusObject.SetActive(true);
            this.eventObject.bonusCount.text = m_data.bonusCount;
         }
         else
         {
            this.eventObject.bonusObject.SetActive(false);
         }

         if (!m_data.eventItem.forever)
         {
            this.eventTimes.enabled = true;
            this.eventTimes.endTime = m_data.eventItem.endTime;
         }
      }
      else
      {
         this.eventObject.gameObject.SetActive(false);
      }

      this.giftObject.SetActive(m_data.isPackage);
      this.itemCount.itemCount.text = m_data.originCount;
      if (bFirstEventItem)
      {
         // First-event rows get a highlight colour, and the whole count table is scaled to 1.1.
         // The else branch resets both for reused rows.
         this.itemCount.itemCount.color = new Color(0.862f, 1.0f, 0.0f);
         this.itemCount.itemTable.transform.localScale = new Vector3(1.1f, 1.1f, 1.0f);
      }
      else
      {
         this.itemCount.itemCount.color = Color.white;
         this.itemCount.itemTable.transform.localScale = Vector3.one;
      }

      this.itemCount.itemTable.Reposition();
      this.itemPriceTable.Reposition();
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

      DateTime m_endTime;
      int lastSec;
      int lastDays;
      Status status;

      //-----------------------------------------------------------------------
      public bool enabled
      {
         // The label's active state is the timer's on/off switch.
         get { return this.labelTime.gameObject.activeSelf; }
         set { this.labelTime.gameObject.SetActive(value); }
      }
      public DateTime endTime
      {
         get { return this.m_endTime; }
         set { this.m_endTime = value; }
      }

      public void Reset()
      {
         // -1 forces the first seconds tick to write, and status None forces the first day-mode
         // write.
         lastSec = -1;
         status = Status.None;
         labelTime.gameObject.SetActive(false);
      }

      //-----------------------------------------------------------------------
      public void Update(TimeSpan ts)
      {
         // Under a day it shows "HH:MM:SS", for example 23 h 0 min 5 s as "23:00:05", written when
         // the seconds change. Exactly one day shows "1 Day" once, and more days show the count
         // whenever it changes.
         if (ts.Days < 1)
         {
            if (ts.Seconds != lastSec)
            {
               lastSec = ts.Seconds;
               this.labelTime.text = string.Format("{0:D2}:{1:D2}:{2:D2}", ts.Hours, ts.Minutes, ts.Seconds);
               if (status != Status.Less24)
               {
                  status = Status.Less24;
               }
            }
         }
         else if (ts.Days == 1)
         {
            if (status != Status.OneDay)
            {
               status = Status.OneDay;
               this.labelTime.text = "1 Day";
            }

         }
         else
         {
            if (status != Status.OverDays || ts.Days != lastDays)
            {
               status = Status.OverDays;
               lastDays = ts.Days;
               this.labelTime.text = string.Format("{0} Days", ts.Days);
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
   public struct EventObject
   {
      public GameObject gameObject;
      public GameObject eventLabel;
      public GameObject firstLabel;
      public GameObject bonusObject;
      public UILabel bonusCount;
   }

   //---------------------------------------------------------------------------
   [Serializable]
   public struct ItemCount
   {
      public GameObject gameObject;
      public UILabel itemCount;
      public UITable itemTable;
   }
} // End of UIShopCrystalItem
