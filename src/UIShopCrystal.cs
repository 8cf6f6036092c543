/*
 * Builds the crystal shop list the same way as the coupon shop: one row per shop event of each
 * crystal product, or one plain row, pooled in ItemData objects and bound by index through a
 * scroll view. Selecting a row opens a package panel or a confirm box. A confirmed buy runs a
 * store purchase only on iPhone or Android, first requesting a server payload when none is cached
 * for the product. The IAP success and failure callbacks finish the flow: both release the input
 * wait and the status, success consumes the event used, and failure cancels the server payload.
 */
using System;
using System.Collections.Generic;
using PriveRen;
using UnityEngine.Purchasing;

public class UIShopCrystal : UnityEngine.MonoBehaviour
{
   //===========================================================================
   public enum CrystalType
   {
      Public,
      FirstEvent,
      EventItem,
   }

   //===========================================================================
   // Variable Members
   //---------------------------------------------------------------------------
   public UIScrollView2 scrollView;
   public UIShopPanel shopPanel;
   public UIShopPackagePurcase packagePurchase;
   public MsgBoxPurchase purchaseBox;
   public UIMessageBox msgboxPurchaseComplete;
   public UIMessageBox msgboxPurchaseError;
   public UIMessageBox msgboxPurchaseCanceled;

   /// <summary>
   /// Rows in display order, rebuilt by each UpdateList; its indices are the ones passed to
   /// OnIndexChanged.
   /// </summary>
   private FastList<ItemData> m_viewList;
   /// <summary>
   /// Pool of ItemData that only grows. Entries are reused by position, so a refresh creates no new
   /// ItemData unless the row count grows.
   /// </summary>
   private FastList<ItemData> m_dataList;

   /// <summary>
   /// Event id of the purchase under way, where 0 means none. Purchase sets it, and the success or
   /// failure handler reads and clears it.
   /// </summary>
   private int m_eventid;

   //===========================================================================
   // Unity MonoBehavior
   //---------------------------------------------------------------------------
   void Start()
   {
   }

   void OnEnable()
   {
      UIShopCrystalItem.onSelect += OnItemSelected;
      UIShopCrystalItem.onEventTimeOut += UpdateList;
      IAPManager.onPurchaseSuccess += this.OnPurchaseSuccess;
      IAPManager.onPurchaseFailed += this.OnPurchaseFailed;

      ShopEventManager.onEventShopUpdate += this.UpdateList;
      // Builds the list at once rather than waiting for an update. This also creates m_viewList,
      // which OnDisable clears.
      this.UpdateList();
   }

   void OnDisable()
   {
      UIShopCrystalItem.onSelect -= OnItemSelected;
      UIShopCrystalItem.onEventTimeOut -= UpdateList;
      IAPManager.onPurchaseSuccess -= this.OnPurchaseSuccess;
      IAPManager.onPurchaseFailed -= this.OnPurchaseFailed;

      ShopEventManager.onEventShopUpdate -= this.UpdateList;

      // The pool in m_dataList is kept for the next enable.
      m_viewList.Clear();
      scrollView.Clear();

   }


   //===========================================================================
   // Member Functions
   //---------------------------------------------------------------------------
   private void UpdateList()
   {
      // Same expansion as the coupon list: product A with two events and product B with none give
      // rows A+e1, A+e2 and B+null.
      var itemList = GameApp.shopTable.crystalItems;

      scrollView.Clear();

      if (m_viewList == null)
      {
         m_viewList = new FastList<ItemData>(itemList.Count);
         m_dataList = new FastList<ItemData>(itemList.Count);
      }
      else
      {
         m_viewList.Clear();
      }

      // Next pool slot, equal to the number of rows made so far.
      int nCount = 0;
      for (int n = 0; n < itemList.Count; n++)
      {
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

      // Rows are filled on demand through OnIndexChanged.
      scrollView.Init(m_viewList.Count, OnIndexChanged);
   }

   //---------------------------------------------------------------------------
   private void OnItemSelected(ItemData itemData)
   {
      // Ignores a selection while a store purchase is running, before the status is touched.
      if (IAPManager.IsPurchaseProcessing)
         return;

      Me.status = UserStatus.Busy;

      if (itemData.isPackage)
      {
         packagePurchase.OpenPanel(itemData.shopItem, itemData.eventItem, bOK =>
         {
            if (bOK)
            {
               // Store purchases run only on iPhone and Android. Other platforms take the failure
               // path with PurchasingUnavailable, which shows the error box and restores StandBy.
               if (UnityEngine.Application.platform == UnityEngine.RuntimePlatform.IPhonePlayer ||
                   UnityEngine.Application.platform == UnityEngine.RuntimePlatform.Android)
               {
                  Purchase(itemData);
               }
               else
               {
                  OnPurchaseFailed(itemData.shopItem.productID, PurchaseFailureReason.PurchasingUnavailable);
               }
            }
            else
            {
               Me.status = UserStatus.StandBy;
            }
         });
      }
      else
      {
         // calculate the crystal bonus.
         var eventCount = itemData.eventItem != null ? itemData.eventItem.items.crystal - itemData.shopItem.items.crystal : 0;
         // For example, 100 base crystals and 120 in the event shows "100 + 20". With no event, or
         // no extra crystals, the plain count is shown.
         string sItemCount;
         if (eventCount > 0)
            sItemCount = string.Format("{0:N0} + {1:N0}", itemData.shopItem.items.crystal, eventCount);
         else
            sItemCount = itemData.originCount;

         purchaseBox.itemCount.text = sItemCount;
         // The store price string cached by ItemData, or "-" on platforms other than mobile.
         purchaseBox.itemPrice.text = itemData.itemPrice;
         purchaseBox.itemTable.repositionNow = true;

         purchaseBox.msgbox.OpenBox(bOK =>
         {
            if (bOK)
            {
               if (UnityEngine.Application.platform == UnityEngine.RuntimePlatform.IPhonePlayer ||
                   UnityEngine.Application.platform == UnityEngine.RuntimePlatform.Android)
               {
                  Purchase(itemData);
               }
               else
               {
                  OnPurchaseFailed(itemData.shopItem.productID, PurchaseFailureReason.PurchasingUnavailable);
               }
            }
            else
            {
               Me.status = UserStatus.StandBy;
            }
         });
      }
   }

   /// <summary>
   /// A purchase needs a server payload per product. A payload already in Me.payload skips the
   /// server and starts the store purchase. Otherwise purchasePrepare is sent with the product and
   /// event ids, and the reply's payload is stored under the product id before buying. The
   /// "purchase" input wait is added before PurchaseProduct and removed in both IAP handlers.
   /// </summary>
   private void Purchase(ItemData itemData)
   {
      if (Me.payload.Contains(itemData.shopItem.productID))
      {
         UIInputWait.Add("purchase", false);
         IAPManager.PurchaseProduct(itemData.shopItem.productID);
      }
      else
      {
         // Recorded so OnPurchaseSuccess can consume this event; it stays 0 for a plain product.
         m_eventid = itemData.eventItem != null ? itemData.eventItem.eventid : 0;
         var param = new PriveRen.Network.NetPurchasePrepare.Param();
         param.productid = itemData.shopItem.productID;
         param.eventid = m_eventid;
         PriveRen.Network.GameNet.Request<PriveRen.Network.NetPurchasePrepare>("purchasePrepare", param, (error, data) => 
         {
            // An error code of 0 means the prepare request succeeded.
            if (0 == error)
            {
               Me.payload.Add(itemData.shopItem.productID, data.payload);

               UIInputWait.Add("purchase", false);
               IAPManager.PurchaseProduct(itemData.shopItem.productID);
            }
            else
            {
               // Prepare failed and no store purchase starts, so the event id is dropped. The
               // status returns to StandBy when the error box is closed.
               m_eventid = 0;
               msgboxPurchaseError.OpenBox(bOK => Me.status = UserStatus.StandBy);
            }
         }, true);
      }
   }

   //---------------------------------------------------------------------------
   private void OnIndexChanged(UnityEngine.GameObject item, int index)
   {
      // Nothing is bound or hidden while there are no rows.
      if (m_viewList.Count == 0)
         return;

      // Slots past the row count are hidden, and activation changes only when needed.
      if (index < m_viewList.Count)
      {
         item.GetComponent<UIShopCrystalItem>().SetItem(m_viewList[index]);
         if (!item.activeSelf)
            item.SetActive(true);
      }
      else if (item.activeSelf)
      {
         item.SetActive(false);
      }
   }

   /// <summary>
   /// Subscribed to IAPManager.onPurchaseSuccess while this panel is enabled.
   /// </summary>
   private void OnPurchaseSuccess()
   {
      Me.status = UserStatus.StandBy;
      UIInputWait.Remove("purchase");

      // Only a purchase made for an event consumes that event through ShopEventManager.
      if (m_eventid > 0)
      {
         ShopEventManager.ConsumeItem(m_eventid);
         m_eventid = 0;
      }

      msgboxPurchaseComplete.OpenBox();
   }

   /// <summary>
   /// Also called directly when the platform cannot make store purchases.
   /// </summary>
   private void OnPurchaseFailed(string productid, PurchaseFailureReason failureReason)
   {
      Me.status = UserStatus.StandBy;
      UIInputWait.Remove("purchase");
      m_eventid = 0;

      String payload;
      // The server cancel is skipped when no payload is cached for the product, or when IAPManager
      // reports the product as incomplete.
      if (Me.payload.TryGetValue(productid, out payload) && !IAPManager.IsIncomplete(productid))
      {
         // Remove local payload before the cancel request.
         Me.payload.Remove(productid);
         
         // cancel action - the callback is unnecessary.
         PriveRen.Network.NetPurchaseCancel.Param param = new PriveRen.Network.NetPurchaseCancel.Param();
         param.payload = payload;
         PriveRen.Network.GameNet.Request<PriveRen.Network.NetPurchaseCancel>("purchaseCancel", param, null, false);
      }

      // A user cancel gets its own box. Any other reason shows the error box with the enum name as
      // its text.
      switch (failureReason)
      {
         case PurchaseFailureReason.UserCancelled:
            msgboxPurchaseCanceled.OpenBox();
            break;

         default:
            msgboxPurchaseError.OpenBox(failureReason.ToString(), null);
            break;
      }
   }


   //===========================================================================
   // Auxiliary Classes
   //---------------------------------------------------------------------------
   [Serializable]
   public class MsgBoxPurchase
   {
      public UILabel itemCount;
      public UILabel itemPrice;
      public UITable itemTable;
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
      /// The setters here are private, so only SetData changes this pair.
      /// </summary>
      public ShopEvent eventItem { get; private set; }

      public string itemPrice { get; private set; }
      public string originCount { get; private set; }
      public string bonusCount { get; private set; }

      public string spriteName
      {
         get { return shopItem.spriteName; }
      }
      public string nameKey
      {
         get { return this.shopItem.nameKey; }
      }
      public string itemName
      {
         get { return this.shopItem.name; }
      }
      public bool isPackage { get; private set; }

      //-----------------------------------------------------------------------
      public void SetData(ShopItem shopItem, ShopEvent eventItem)
      {
         // Recomputes every cached value from the two inputs, so a pooled object keeps nothing
         // from its previous row.
         this.shopItem = shopItem;
         this.eventItem = eventItem;

         // N0 adds the current culture's group separators; for example, 1200 becomes "1,200".
         this.originCount = shopItem.items.crystal.ToString("N0");
         // A package is an item with more than one kind of goods. When an event is given, this is
         // judged on the event's contents.
         this.isPackage = eventItem != null ? eventItem.items.GetGoodsCount() > 1 : shopItem.items.GetGoodsCount() > 1;
         if (eventItem != null)
         {
            // The bonus text is set only when the event gives more crystals; for example, 100 and
            // 120 give "+20".
            if (eventItem.items.crystal > shopItem.items.crystal)
            {
               this.bonusCount = string.Format("+{0:N0}", (eventItem.items.crystal - shopItem.items.crystal));
            }
            else
            {
               this.bonusCount = string.Empty;
            }
         }
         else
         {
            this.bonusCount = string.Empty;
         }

         // The store price string is read when the data is built, so a later rebuild picks up any
         // change. Other platforms show "-".
         if (UnityEngine.Application.platform == UnityEngine.RuntimePlatform.IPhonePlayer ||
             UnityEngine.Application.platform == UnityEngine.RuntimePlatform.Android)
         {
            this.itemPrice = IAPManager.GetProductPriceString(shopItem.productID);
         }
         else
         {
            this.itemPrice = "-";
         }
      }

   } // End of ItemData
} // End of UIShopCrystal
