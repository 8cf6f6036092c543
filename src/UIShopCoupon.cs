/*
 * Builds the coupon shop list. Each coupon product in the shop table becomes one row per shop
 * event found for it, or a single row with no event. The rows are handed to a scroll view that
 * asks back for each row's data by index. On enable it subscribes to row selection, row countdown
 * expiry and shop-event updates, each of which rebuilds the list, and it unsubscribes on disable.
 * Selecting a row opens either the package panel or a coupon message box, and a confirmed choice
 * goes to shopPanel.RequestPurchase.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using PriveRen;


public class UIShopCoupon : MonoBehaviour
{
   //===========================================================================
   // Variable Members
   //---------------------------------------------------------------------------
   public UIScrollView2 scrollView;
   public UIShopPanel shopPanel;
   public UIShopPackagePurcase packagePurchase;
   public MsgBoxPurcase purchaseBox;

   //---------------------------------------------------------------------------
   private FastList<ItemData> m_viewList;
   /// <summary>
   /// Pool of ItemData objects that only grows. UpdateItem overwrites entries by position, so a
   /// refresh with no more rows than before creates no new ItemData. Entries past the current row
   /// count keep old data but are not in m_viewList.
   /// </summary>
   private FastList<ItemData> m_dataList;


   //===========================================================================
   // Unity MonoBehavior
   //---------------------------------------------------------------------------
   void Awake()
   {
   }

   //---------------------------------------------------------------------------
   void OnEnable()
   {
      UIShopCouponItem.onSelect += this.OnItemSelected;
      UIShopCouponItem.onEventTimeOut += this.UpdateItem;
      ShopEventManager.onEventShopUpdate += this.UpdateItem;

      // Builds the list at once instead of waiting for one of the subscribed events. This call
      // also creates m_viewList, which OnDisable clears.
      this.UpdateItem();
   }

   //---------------------------------------------------------------------------
   void OnDisable()
   {
      UIShopCouponItem.onSelect -= this.OnItemSelected;
      UIShopCouponItem.onEventTimeOut -= this.UpdateItem;
      ShopEventManager.onEventShopUpdate -= this.UpdateItem;

      // Only m_viewList is emptied; m_dataList keeps its pooled objects for the next enable.
      m_viewList.Clear();
      scrollView.Clear();
   }


   //===========================================================================
   // Member Functions
   //---------------------------------------------------------------------------
   private void UpdateItem()
   {
      // Walks every coupon product in order. For example, product A with two events and product B
      // with none give three rows, A+e1, A+e2 and B+null, using pool slots 0, 1 and 2.
      List<ShopItem> itemList = GameApp.shopTable.couponItems;

      // Cleared before the data is rebuilt, so the view is not bound against a half-built list.
      scrollView.Clear();

      // Both lists are created on the first build, with the product count as their starting
      // capacity; later builds reuse them.
      if (m_viewList == null)
      {
         m_viewList = new FastList<ItemData>(itemList.Count);
         m_dataList = new FastList<ItemData>(itemList.Count);
      }
      else
      {
         m_viewList.Clear();
      }

      // nCount is the next pool slot and equals the number of rows made so far, so it matches
      // m_viewList.Count after each row.
      int nCount = 0;
      for (int n = 0; n < itemList.Count; n++)
      {
         // A null result means the product has no event, and the product falls to the single plain
         // row below.
         List<ShopEvent> eventList = ShopEventManager.FindItems(itemList[n].productID);
         if (eventList != null)
         {
            for (int i = 0; i < eventList.Count; i++)
            {
               ItemData data = null;
               if (nCount < m_dataList.Count)
               {
                  // re-use structure
                  data = m_dataList[nCount];
                  data.SetData(itemList[n], eventList[i]);
               }
               else
               {
                  data = new ItemData(itemList[n], eventList[i]);
                  m_dataList.Add(data);
               }
               nCount++;

               m_viewList.Add(data);
            }
         }
         else
         {
            ItemData data = null;
            if (nCount < m_dataList.Count)
            {
               // re-use structure
               data = m_dataList[nCount];
               data.SetData(itemList[n], null);
            }
            else
            {
               data = new ItemData(itemList[n], null);
               m_dataList.Add(data);
            }
            nCount++;
            
            m_viewList.Add(data);
         }
      }

      // Passes the row count and the binding callback; rows are filled on demand through
      // OnIndexChanged.
      scrollView.Init(m_viewList.Count, OnIndexChanged);
   }

   //---------------------------------------------------------------------------
   private void OnItemSelected(ItemData itemData)
   {
      // Set before any dialog opens. The cancel branches set StandBy again, while a confirmed
      // choice leaves the status as set here.
      Me.status = UserStatus.Busy;
      if (itemData.isPackage)
      {
         // Multi-goods items go through the package panel, which reports confirm or cancel through
         // the callback.
         packagePurchase.OpenPanel(itemData.shopItem, itemData.eventItem, bOK =>
         {
            if (bOK)
            {
               shopPanel.RequestPurchase(itemData.shopItem, itemData.eventItem);
            }
            else
            {
               Me.status = UserStatus.StandBy;
            }
         });
      }
      else
      {
         MusicMode mode = itemData.shopItem.items.musicMode;
         // Both counts use the product's own music mode, so event and base counts are compared in
         // the same mode. With no event the count is zero and is not shown.
         int nEventCount = itemData.eventItem != null ? itemData.eventItem.items.GetCouponCount(mode) : 0;
         int nItemCount = itemData.shopItem.items.GetCouponCount(mode);

         if (itemData.eventItem != null)
         {
            // Splits the event count into base and extra; for example, 10 base and 15 in the event
            // gives "10 + 5".
            purchaseBox.buyCoupon.labelCount.text = string.Format("{0:N0} + {1:N0}", nItemCount, nEventCount - nItemCount);
            purchaseBox.itemPrice.text = itemData.eventPrice;
         }
         else
         {
            purchaseBox.buyCoupon.labelCount.text = itemData.itemCount;
            purchaseBox.itemPrice.text = itemData.originPrice;
         }

         // Shows the player's current coupons for this mode over the total open count.
         purchaseBox.hasCoupon.labelCount.text = string.Format("{0} / {1}", Me.GetCoupons(mode), Me.GetTotalOpenCoupons(mode));
         purchaseBox.buyCoupon.spriteIcon.spriteName = itemData.spriteName;
         purchaseBox.hasCoupon.spriteIcon.spriteName = itemData.spriteName;

         // Flags both coupon tables so they lay out again after the label and icon changes above.
         purchaseBox.buyCoupon.itemTable.repositionNow = true;
         purchaseBox.hasCoupon.itemTable.repositionNow = true;

         purchaseBox.msgbox.OpenBox(bOK =>
         {
            if (bOK)
            {
               shopPanel.RequestPurchase(itemData.shopItem, itemData.eventItem);
            }
            else
            {
               Me.status = UserStatus.StandBy;
            }
         });
         // Lays the price table out after the box is opened and flags it again for the next layout
         // pass.
         purchaseBox.priceTable.Reposition();
         purchaseBox.priceTable.repositionNow = true;
      }
   }

   //---------------------------------------------------------------------------
   private void OnIndexChanged(GameObject item, int index)
   {
      // Nothing is bound or hidden while there are no rows.
      if (m_viewList.Count == 0)
         return;

      // Slots past the row count are hidden rather than bound, and activation is changed only when
      // it differs.
      if (index < m_viewList.Count)
      {
         item.GetComponent<UIShopCouponItem>().SetItem(m_viewList[index]);
         if (!item.activeSelf)
            item.SetActive(true);
      }
      else if (item.activeSelf)
      {
         item.SetActive(false);
      }
   }


   //===========================================================================
   // Auxiliary Classes
   //---------------------------------------------------------------------------
   [Serializable]
   public class MsgBoxPurcase
   {
      /// <summary>
      /// One count display (icon, number, table) in the message box, used for both the count being
      /// bought and the count already held.
      /// </summary>
      [Serializable]
      public struct CouponCount
      {
         public UISprite spriteIcon;
         public UILabel labelCount;
         public UITable itemTable;
      }

      public CouponCount buyCoupon;
      public CouponCount hasCoupon;
      public UILabel itemPrice;
      public UITable priceTable;
      public UIMessageBox msgbox;
   }

   //---------------------------------------------------------------------------
   public class ItemData
   {
      //-----------------------------------------------------------------------
      public ItemData(ShopItem shopItem, ShopEvent eventItem)
      {
         SetData(shopItem, eventItem);
      }

      //-----------------------------------------------------------------------
      public ShopItem shopItem { get; private set; }
      /// <summary>
      /// Unlike the other properties, this setter is public.
      /// </summary>
      public ShopEvent eventItem { get; set; }

      public string spriteName { get; private set; }
      public string itemName
      {
         get { return this.shopItem.name; }
      }
      public string itemCount { get; private set; }
      public string bonusCount { get; private set; }

      public string nameKey
      {
         get { return this.shopItem.nameKey; }
      }
      public string originPrice { get; private set; }
      public string eventPrice { get; private set; }
      public int nEventCount { get; private set; }
      public int nItemCount { get; private set; }
      public bool isPackage { get; private set; }

      //-----------------------------------------------------------------------
      public void SetData(ShopItem shopItem, ShopEvent eventItem)
      {
         // Recomputes every cached value from the two inputs, so a pooled object keeps nothing
         // from its previous row. A null eventItem means a plain product.
         this.shopItem = shopItem;
         this.eventItem = eventItem;

         // The icon comes from the product's music mode, not from a sprite on the item.
         this.spriteName = shopItem.items.musicMode.ToCouponSprite();
         // N0 gives a whole number with the current culture's group separators; for example, 12345
         // becomes "12,345".
         this.originPrice = shopItem.price.ToString("N0");
         this.nItemCount = shopItem.items.GetCouponCount(shopItem.items.musicMode);
         this.itemCount = this.nItemCount.ToString("N0");
         // An item counts as a package when it holds more than one kind of goods. When there is an
         // event, this is judged on the event's contents.
         this.isPackage = eventItem != null ? eventItem.items.GetGoodsCount() > 1 : shopItem.items.GetGoodsCount() > 1;

         if (eventItem != null)
         {
            this.eventPrice = eventItem.price.ToString("N0");

            this.nEventCount = eventItem.items.GetCouponCount(shopItem.items.musicMode);
            // The bonus text is set only when the event gives more coupons; for example, 10 base
            // and 15 in the event yields "+5". Otherwise the text is empty.
            if (this.nEventCount > this.nItemCount)
            {
               this.bonusCount = string.Format("+{0:N0}", this.nEventCount - this.nItemCount);
            }
            else
            {
               this.bonusCount = string.Empty;
            }
         }
         else
         {
            // Cleared so a reused object does not keep the previous row's event values.
            this.nEventCount = 0;
            this.eventPrice = string.Empty;
            this.bonusCount = string.Empty;
         }
      }
   };

} // End of UIShopCoupon
