/*
 * Builds the stone shop list, filters it by stone attribute, and starts the matching purchase flow
 * when an entry is clicked. UpdateItem reads the shop table and the event manager into reusable
 * ItemData objects. It then hands off to UpdateItemType, which copies the entries that pass the
 * current filter into m_viewList and resets the scroll view to that count. The scroll view fills
 * its slots through OnIndexChanged. While the panel is enabled, shop event updates and event
 * timeouts raised by list entries rebuild the whole list, and entry clicks arrive through
 * UIShopStoneItem.onBuyStone at OnBuyStone.
 */
using System;
using UnityEngine;

using PriveRen;
using PriveRen.Network;


public class UIShopStone : MonoBehaviour
{
    public UIScrollView2 scrollView;
    public UIShopPanel shopPanel;
    public UIShopPackagePurcase packagePurchase;

    public AudioClip openSound;

    //
    // state
    //

    public class ItemData
    {
        public ItemData(ShopItem shopItem, ShopEvent eventItem)
        {
            SetData(shopItem, eventItem);
        }

        public ShopEvent eventItem { get; private set; }
        public ShopItem shopItem { get; private set; }
        public Stone stone { get; private set; }
        public string objectName { get; private set; }
        public string stoneName { get { return stone.name; } }
        public string stoneDesc { get { return stone.descSimple; } }
        public string originPrice { get; private set; }
        public string eventPrice { get; private set; }
        public bool isPackage { get; private set; }

        /// <summary>
        /// Recomputes every cached field, so one instance can be reused for another shop item on a
        /// later rebuild. eventItem may be null. isPackage counts goods from the event's items when
        /// there is an event, otherwise from the shop item's, and is true when that count is above
        /// one.
        /// </summary>
        public void SetData(ShopItem shopItem, ShopEvent eventItem)
        {
            this.shopItem = shopItem;
            this.eventItem = eventItem;

            //
            stone = shopItem.items.GetStone();
            // Used as the list entry's GameObject name, e.g. a stone named Fire whose type casts
            // to 3 gives "Fire 3".
            objectName = string.Format("{0} {1}", stone.name, (int)stone.type);
            // N0 adds group separators and drops decimals, so a price of 12000 becomes "12,000" in
            // an English culture.
            originPrice = shopItem.price.ToString("N0");
            isPackage = (eventItem != null ? eventItem.items.GetGoodsCount() : shopItem.items.GetGoodsCount()) > 1;

            // With no event, eventPrice is left empty and only originPrice is meant to be shown.
            if (eventItem != null)
                eventPrice = eventItem.price.ToString("N0");
            else
                eventPrice = string.Empty;
        }
    }

    /// <summary>
    /// None means no filter has been picked yet. All passes every entry because UpdateItemType
    /// checks no attribute for it.
    /// </summary>
    private enum ItemType
    {
        None,
        All,
        Self,
        Damage,
        Disturb,
    }


    //
    // variable
    //

    private FastList<ItemData> m_viewList = null;
    /// <summary>
    /// Entries from the latest rebuild, in shop-table order, before filtering.
    /// </summary>
    private FastList<ItemData> m_itemList = null;
    /// <summary>
    /// Pool of ItemData objects reused across rebuilds. It only grows, so objects past the current
    /// entry count stay allocated but unused until a larger rebuild needs them.
    /// </summary>
    private FastList<ItemData> m_dataList = null;
    private ItemType m_itemType = ItemType.None;


    
    private void OnEnable()
    {
        UIShopStoneItem.onBuyStone += OnBuyStone;
        UIShopStoneItem.onEventTimeOut += UpdateItem;
        ShopEventManager.onEventShopUpdate += UpdateItem;

        // Before the first toggle picks a filter, there is nothing to rebuild; the toggle handler
        // does the first build through UpdateItemType.
        if (m_itemType != ItemType.None) {
            UpdateItem();
        }
    }


    private void OnDisable()
    {
        UIShopStoneItem.onBuyStone -= OnBuyStone;
        UIShopStoneItem.onEventTimeOut -= UpdateItem;
        ShopEventManager.onEventShopUpdate -= UpdateItem;
    }


    private void UpdateItem()
    {
        var shopItems = GameApp.shopTable.stoneItems;
        // The three lists are always created together, so checking one is enough. m_dataList is
        // deliberately not cleared because its objects are reused below.
        if (m_itemList != null) {
            m_itemList.Clear();
            m_viewList.Clear();
        } else {
            m_itemList = new FastList<ItemData>(shopItems.Count);
            m_dataList = new FastList<ItemData>(shopItems.Count);
            m_viewList = new FastList<ItemData>(shopItems.Count);
        }


        // event 된 아이템을 찾아서 수가 2이상이면 그 수 만큼 item 생성
        int itemDataCount = 0;
        // Makes one entry per event on a shop item, or one plain entry when it has none. For
        // example, three shop items where the second has two events give four entries: item1,
        // item2 with event A, item2 with event B, item3. itemDataCount walks the pool so existing
        // objects are overwritten before new ones are added.
        for (int i = 0; i < shopItems.Count; ++i)
        {
            var shopItem = shopItems[i];
            var eventItems = ShopEventManager.FindItems(shopItem.productID);
            // Only a null result gives a plain entry; a non-null empty list adds no entry for that
            // shop item.
            if (eventItems != null)
            {
                for (int j = 0; j < eventItems.Count; ++j)
                {
                    ItemData itemData = null;
                    if (itemDataCount < m_dataList.Count)
                    {
                        itemData = m_dataList[itemDataCount];
                        itemData.SetData(shopItem, eventItems[j]);
                    }
                    else
                    {
                        itemData = new ItemData(shopItem, eventItems[j]);
                        m_dataList.Add(itemData);
                    }

                    itemDataCount++;
                    m_itemList.Add(itemData);
                }
            }
            else
            {
                ItemData itemData = null;
                if (itemDataCount < m_dataList.Count)
                {
                    itemData = m_dataList[itemDataCount];
                    itemData.SetData(shopItem, null);
                }
                else
                {
                    itemData = new ItemData(shopItem, null);
                    m_dataList.Add(itemData);
                }

                itemDataCount++;
                m_itemList.Add(itemData);
            }
        }

        // Reapplies the stored filter so the visible list and scroll view match the rebuilt data.
        UpdateItemType(m_itemType);
    }


    /// <summary>
    /// The filter is stored first. When the lists do not exist yet, UpdateItem builds them and
    /// calls back here with the stored type, so the scroll view is initialised exactly once on that
    /// path.
    /// </summary>
    private void UpdateItemType(ItemType type)
    {
        m_itemType = type;
        if (m_itemList == null || m_viewList == null) {
            UpdateItem();
            return;
        }

        m_viewList.Clear();
        for (int i = 0; i < m_itemList.Count; ++i)
        {
            var itemData = m_itemList[i];
            if (m_itemType == ItemType.Damage && !itemData.stone.attribute.IsDamage()) continue;
            if (m_itemType == ItemType.Self && !itemData.stone.attribute.IsSelf()) continue;
            if (m_itemType == ItemType.Disturb && !itemData.stone.attribute.IsDisturb()) continue;
            m_viewList.Add(itemData);
        }

        // Resets the scroll view to the filtered count. It then asks OnIndexChanged to fill each
        // slot.
        scrollView.Init(m_viewList.Count, OnIndexChanged);
    }


    public void OnToggleAll()
    {
        // A toggle group reports both the toggle turning off and the one turning on, so only the
        // toggle that became active applies its filter.
        if (UIToggle.current.value) {
            UpdateItemType(ItemType.All);
        }
    }


    public void OnToggleSelf()
    {
        if (UIToggle.current.value) {
            UpdateItemType(ItemType.Self);
        }
    }


    public void OnToggleDamage()
    {
        if (UIToggle.current.value) {
            UpdateItemType(ItemType.Damage);
        }
    }


    public void OnToggleDisturb()
    {
        if (UIToggle.current.value) {
            UpdateItemType(ItemType.Disturb);
        }
    }


    private void OnBuyStone(ItemData itemData)
    {
        var stone = itemData.stone;
        if (itemData.shopItem == null || stone == null) {
            return;
        }

        // The user stays Busy while the package panel is open. Confirming keeps Busy for the
        // purchase request, and cancelling returns the user to StandBy.
        if (itemData.isPackage)
        {
            Me.status = UserStatus.Busy;
            packagePurchase.OpenPanel(itemData.shopItem, itemData.eventItem, delegate(bool bOK)
            {
                if (bOK) {
                    shopPanel.RequestPurchase(itemData.shopItem, itemData.eventItem);
                } else {
                    Me.status = UserStatus.StandBy;
                }
            });
        }
        else
        {
            // Without a popup manager, a click on a single stone does nothing.
            if (UISceneManager.popMgr != null)
            {
                NGUITools.PlaySound(openSound);
                // The event price takes precedence over the base shop price when an event is
                // attached.
                int price = (itemData.eventItem != null ? itemData.eventItem.price : itemData.shopItem.price);
                UISceneManager.popMgr.OpenBuyStone(stone, UIStoneInfo.PriceType.Crystal, price, delegate
                {
                    Me.status = UserStatus.Busy;
                    shopPanel.RequestPurchase(itemData.shopItem, itemData.eventItem);
                });
            }
        }
    }


    private void OnIndexChanged(GameObject item, int index)
    {
        // With an empty list, slots are left exactly as they were.
        if (m_viewList.Count == 0) {
            return;
        }

        // Slots past the end of the filtered list are hidden, e.g. with 5 entries, a slot asked
        // for index 6 is deactivated.
        if (index < m_viewList.Count)
        {
            item.GetComponent<UIShopStoneItem>().SetItem(m_viewList[index]);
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
