/*
 * Builds the gold shop list, where each gold shop item becomes one row, or one row per event entry
 * found for its product, and feeds those rows lazily to a recycling scroll view. UpdateList reuses
 * ItemData objects from m_dataList by position, so a refresh allocates only when the row count
 * grows, while m_viewList holds just the rows shown now. The list is rebuilt on enable, when shop
 * events update and when a row's event timer runs out. Selecting a row marks the user busy and
 * opens either the package panel or the simple purchase box. Confirming hands the item to the shop
 * panel's purchase request, and cancelling returns the user to standby.
 */
using System.Collections.Generic;
using UnityEngine;
using PriveRen;

public class UIShopGold : MonoBehaviour
{
    /// <summary>
    /// MsgBoxPurchase
    /// </summary>
    [System.Serializable]
    public class MsgBoxPurchase
    {
        /// <summary>
        /// These are the widgets of the simple confirm box, which OnItemSelected fills before
        /// opening it.
        /// </summary>
        public UILabel itemCount;
        public UILabel itemPrice;
        public UITable itemTable;
        public UITable priceTable;
        public UIMessageBox msgbox;
    }

    /// <summary>
    /// ItemData
    /// </summary>
    public class ItemData
    {
        public ItemData(ShopItem shopItem, ShopEvent eventItem)
        {
            SetData(shopItem, eventItem);
        }

        /// <summary>
        /// The display strings are formatted once in SetData, so a row does not reformat them each
        /// time the scroll view rebinds it.
        /// </summary>
        public ShopItem shopItem { private set; get; }
        public ShopEvent eventItem { private set; get; }
        public string itemName { get { return shopItem.name; } }
        public string originCount { private set; get; }
        public string bonusCount { private set; get; }
        public string nameKey { get { return shopItem.nameKey; } }
        public string originPrice { private set; get; }
        public string eventPrice { private set; get; }
        public bool isPackage { private set; get; }

        /// <summary>
        /// SetData overwrites every field, which lets a pooled instance be reused for a different
        /// item. A row counts as a package when GetGoodsCount of the granting goods exceeds 1, and
        /// the event's goods take precedence over the base item's when an event is present.
        /// </summary>
        public void SetData(ShopItem shopItem, ShopEvent eventItem)
        {
            this.shopItem = shopItem;
            this.eventItem = eventItem;

            if (eventItem != null)
                isPackage = eventItem.items.GetGoodsCount() > 1;
            else
                isPackage = shopItem.items.GetGoodsCount() > 1;

            // The count and price always come from the base item. "N0" adds group separators and
            // no decimals, so 12000 becomes "12,000" with the current culture's separator.
            originCount = shopItem.items.gold.ToString("N0");
            originPrice = shopItem.price.ToString("N0");

            if (eventItem != null)
            {
                eventPrice = eventItem.price.ToString("N0");

                // The bonus is the extra gold the event grants over the base item, so a base of
                // 10000 and an event of 12000 give "+2,000". An event with equal or less gold
                // shows no bonus.
                if (eventItem.items.gold > shopItem.items.gold)
                    bonusCount = string.Format("+{0:N0}", (eventItem.items.gold - shopItem.items.gold));
                else
                    bonusCount = string.Empty;
            }
            else
            {
                // Without an event, both event-only strings are empty rather than null, so labels
                // bound to them show nothing.
                eventPrice = string.Empty;
                bonusCount = string.Empty;
            }
        }
    }

    public UIScrollView2 scrollView;
    public UIShopPanel shopPanel;
    public UIShopPackagePurcase packagePurchase;
    public MsgBoxPurchase purchaseBox;

    /// <summary>
    /// m_viewList holds the rows shown in this refresh, indexed by scroll position, and m_dataList
    /// is the pool of ItemData reused across refreshes, which never shrinks. UpdateList creates
    /// both on its first call.
    /// </summary>
    FastList<ItemData> m_viewList;
    FastList<ItemData> m_dataList;

    /// <summary>
    /// The handlers attach before the first UpdateList, so later event updates and timeouts rebuild
    /// the list while the panel is enabled.
    /// </summary>
    void OnEnable()
    {
        UIShopGoldItem.onSelect += OnItemSelected;
        UIShopGoldItem.onEventTimeOut += UpdateList;

        ShopEventManager.onEventShopUpdate += UpdateList;
        UpdateList();
    }

    void OnDisable()
    {
        UIShopGoldItem.onSelect -= OnItemSelected;
        UIShopGoldItem.onEventTimeOut -= UpdateList;

        ShopEventManager.onEventShopUpdate -= UpdateList;

        // OnEnable always runs UpdateList first, so m_viewList exists by the time this runs.
        m_viewList.Clear();
        scrollView.Clear();
    }

    void UpdateList()
    {
        // Row order follows the shop table, and the events for one product appear as consecutive
        // rows in the order FindItems returns them.
        List<ShopItem> itemList = GameApp.shopTable.goldItems;

        // The scroll view is cleared before rebuilding, so no cell stays bound to an index from
        // the previous list.
        scrollView.Clear();

        if (m_viewList != null)
        {
            m_viewList.Clear();
        }
        else
        {
            m_viewList = new FastList<ItemData>(itemList.Count);
            m_dataList = new FastList<ItemData>(itemList.Count);
        }

        // countIndex walks the pool: slot countIndex is reused when it exists, otherwise a new
        // ItemData is appended. For example, a pool of 5 and three items where one has 4 events
        // gives 6 rows, which reuses 5 slots and adds 1.
        int countIndex = 0;

        for (int i = 0; i < itemList.Count; ++i)
        {
            // Only a null result yields a plain row for the product. A non-null empty list gives
            // that product no row at all.
            List<ShopEvent> eventItems = ShopEventManager.FindItems(itemList[i].productID);
            if (eventItems != null)
            {
                for (int j = 0; j < eventItems.Count; ++j)
                {
                    ItemData iData = null;

                    if (countIndex < m_dataList.Count)
                    {
                        iData = m_dataList[countIndex];
                        iData.SetData(itemList[i], eventItems[j]);
                    }
                    else
                    {
                        iData = new ItemData(itemList[i], eventItems[j]);
                        m_dataList.Add(iData);
                    }

                    ++countIndex;

                    m_viewList.Add(iData);
                }
            }
            else
            {
                ItemData iData = null;

                if (countIndex < m_dataList.Count)
                {
                    iData = m_dataList[countIndex];
                    iData.SetData(itemList[i], null);
                }
                else
                {
                    iData = new ItemData(itemList[i], null);
                    m_dataList.Add(iData);
                }

                ++countIndex;

                m_viewList.Add(iData);
            }
        }

        // Init receives only the row count, and the scroll view calls OnIndexChanged to bind each
        // cell it shows.
        scrollView.Init(m_viewList.Count, OnIndexChanged);
    }

    /// <summary>
    /// Busy is set before any dialog opens. Each cancel path restores StandBy, while on confirm the
    /// status is left to RequestPurchase and its message boxes.
    /// </summary>
    void OnItemSelected(ItemData itemData)
    {
        Me.status = UserStatus.Busy;

        if (itemData.isPackage)
        {
            packagePurchase.OpenPanel(itemData.shopItem, itemData.eventItem, (bool bOK) =>
            {
                if (bOK)
                    shopPanel.RequestPurchase(itemData.shopItem, itemData.eventItem);
                else
                    Me.status = UserStatus.StandBy;
            });
        }
        else
        {
            if (itemData.eventItem != null)
            {
                purchaseBox.itemPrice.text = itemData.eventPrice;
                // The count shows base gold plus the event's extra gold, so base 10000 with event
                // 12000 shows "10,000 + 2,000".
                purchaseBox.itemCount.text = string.Format("{0:N0} + {1:N0}", itemData.shopItem.items.gold, (itemData.eventItem.items.gold - itemData.shopItem.items.gold));
            }
            else
            {
                purchaseBox.itemPrice.text = itemData.originPrice;
                purchaseBox.itemCount.text = itemData.originCount;
            }

            // The tables are flagged to reposition because the label texts just changed width.
            purchaseBox.itemTable.repositionNow = true;
            purchaseBox.priceTable.repositionNow = true;

            purchaseBox.msgbox.OpenBox((bool bOK) =>
            {
                if (bOK)
                    shopPanel.RequestPurchase(itemData.shopItem, itemData.eventItem);
                else
                    Me.status = UserStatus.StandBy;
            });
        }
    }

    /// <summary>
    /// The scroll view calls this for each recycled cell. An index past the last row hides the cell
    /// instead of binding it, and an empty list returns without touching the cell.
    /// </summary>
    void OnIndexChanged(GameObject item, int index)
    {
        if (m_viewList.Count == 0)
            return;

        if (index < m_viewList.Count)
        {
            item.GetComponent<UIShopGoldItem>().SetItem(m_viewList[index]);

            if (!item.activeSelf)
                item.SetActive(true);
        }
        else
        {
            if (item.activeSelf)
                item.SetActive(false);
        }
    }
}
