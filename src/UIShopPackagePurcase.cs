/*
 * Runs the package confirmation popup. OpenPanel lists the goods a shop item or its event grants:
 * the item's own goods type first, then the other nonzero goods in a fixed order, then stones. It
 * also shows the buy button that matches the payment type, with its price. Entries come from a
 * pool of UIShopPackageItem children that grows on demand and is hidden and refilled from index
 * zero on each open. The caller's callback gets true from the purchase button or false from
 * cancel, at most once per open, and is dropped when the panel is disabled.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using PriveRen;

public class UIShopPackagePurcase : UIPopupPanel
{
    [Serializable]
    public struct ButtonObject
    {
        public GameObject gameObject;
        public UILabel labelPrice;
        public UITable table;
    }

    /// <summary>
    /// This is a working copy of the goods counts. The lead entry's count is zeroed after it is
    /// added, so the later pass does not list it twice.
    /// </summary>
    struct Items
    {
        public int crystal;
        public int gold;
        public int diamond;
        public List<int> stones;
        public int easy;
        public int normal;
        public int hard;
        public int extreme;
    }

    public UIScrollView scrollView;
    public GameObject itemPrefab;
    public UIGrid itemGrid;
    public ButtonObject cashButton;
    public ButtonObject crystalButton;
    public ButtonObject goldButton;

    /// <summary>
    /// m_onClick is cleared after it is invoked and on disable, so a later button press does
    /// nothing.
    /// </summary>
    Action<bool> m_onClick;
    /// <summary>
    /// m_listIndex is the next pool slot AddItem will fill, reset to zero on each open.
    /// </summary>
    int m_listIndex;
    List<UIShopPackageItem> m_items = new List<UIShopPackageItem>(5);

    void OnEnable()
    {
        OpenTween(null);
    }

    void OnDisable()
    {
        m_onClick = null;
    }

    public void OpenPanel(ShopItem shopItem, ShopEvent eventItem, Action<bool> onClick)
    {
        m_listIndex = 0;
        m_onClick = onClick;

        // Every pooled entry is hidden first, and AddItem reactivates only the slots it refills.
        for (int i = 0; i < m_items.Count; ++i)
        {
            m_items[i].gameObject.SetActive(false);
        }

        // When an event exists, its goods replace the base goods entirely.
        ShopGoods itemGoods = (eventItem != null) ? eventItem.items : shopItem.items;

        Items items;

        items.crystal = itemGoods.crystal;
        items.gold = itemGoods.gold;
        items.diamond = itemGoods.diamond;
        items.easy = itemGoods.easy;
        items.normal = itemGoods.normal;
        items.hard = itemGoods.hard;
        items.extreme = itemGoods.extreme;

        // The stones are copied into a new list so that removing the lead stone below leaves the
        // item's own list unchanged.
        items.stones = (itemGoods.stones != null) ? new List<int>(itemGoods.stones) : null;

        // The lead entry depends on itemType. For example, a GOLD item granting 5000 gold and 10
        // crystal lists Gold 5000 first and Crystal 10 after it.
        if (shopItem.itemType == ShopItem.ItemType.CRYSTAL)
        {
            if (items.crystal > 0)
            {
                AddItem(UIShopPackageItem.Goods.Crystal, items.crystal);
                items.crystal = 0;
            }
        }
        else if (shopItem.itemType == ShopItem.ItemType.GOLD)
        {
            if (items.gold > 0)
            {
                AddItem(UIShopPackageItem.Goods.Gold, items.gold);
                items.gold = 0;
            }
        }
        else if (shopItem.itemType == ShopItem.ItemType.COUPON)
        {
            // The coupon mode is read from the base item's goods, while the count comes from the
            // event's goods when there is an event.
            MusicMode mode = shopItem.items.musicMode;
            if (mode == MusicMode.EASY && items.easy > 0)
            {
                AddItem(UIShopPackageItem.Goods.Easy, items.easy);
                items.easy = 0;
            }
            else if (mode == MusicMode.NORMAL && items.normal > 0)
            {
                AddItem(UIShopPackageItem.Goods.Normal, items.normal);
                items.normal = 0;
            }
            else if (mode == MusicMode.HARD && items.hard > 0)
            {
                AddItem(UIShopPackageItem.Goods.Hard, items.hard);
                items.hard = 0;
            }
            else if (mode == MusicMode.EXTREME && items.extreme > 0)
            {
                AddItem(UIShopPackageItem.Goods.Extreme, items.extreme);
                items.extreme = 0;
            }
        }
        else if (shopItem.itemType == ShopItem.ItemType.STONE)
        {
            // The lead stone is removed by value. List.Remove drops only the first matching id, so
            // a duplicate of it still appears in the later pass.
            int id = shopItem.items.GetStoneID();

            if (items.stones != null)
            {
                for (int i = 0; i < items.stones.Count; ++i)
                {
                    if (items.stones[i] == id)
                    {
                        AddItem(items.stones[i]);
                        items.stones.Remove(id);
                        break;
                    }
                }
            }
        }

        // The remaining nonzero goods follow in a fixed order regardless of item type.
        if (items.crystal > 0)   AddItem(UIShopPackageItem.Goods.Crystal, items.crystal);
        if (items.gold > 0)      AddItem(UIShopPackageItem.Goods.Gold, items.gold);
        if (items.diamond > 0)   AddItem(UIShopPackageItem.Goods.Diamond, items.diamond);
        if (items.easy > 0)      AddItem(UIShopPackageItem.Goods.Easy, items.easy);
        if (items.normal > 0)    AddItem(UIShopPackageItem.Goods.Normal, items.normal);
        if (items.hard > 0)      AddItem(UIShopPackageItem.Goods.Hard, items.hard);
        if (items.extreme > 0)   AddItem(UIShopPackageItem.Goods.Extreme, items.extreme);

        if (items.stones != null)
        {
            for (int i = 0; i < items.stones.Count; ++i)
                AddItem(items.stones[i]);
        }

        // Only the button matching the payment type is shown, and buttons for other payment values
        // stay hidden.
        cashButton.gameObject.SetActive(shopItem.payment == ShopItem.Payment.CASH);
        crystalButton.gameObject.SetActive(shopItem.payment == ShopItem.Payment.CRYSTAL);
        goldButton.gameObject.SetActive(shopItem.payment == ShopItem.Payment.GOLD);

        switch (shopItem.payment)
        {
            case ShopItem.Payment.CASH:
                // The store price string is fetched only on Android and iPhone players; everywhere
                // else the label shows "-".
                if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer)
                {
                    cashButton.labelPrice.text = IAPManager.GetProductPriceString(shopItem.productID);
                }
                else
                {
                    cashButton.labelPrice.text = "-";
                }
                break;
            case ShopItem.Payment.CRYSTAL:
                // The event price replaces the base price when there is an event. Plain ToString
                // adds no group separators.
                crystalButton.labelPrice.text = (eventItem != null) ? eventItem.price.ToString() : shopItem.price.ToString();
                crystalButton.table.Reposition();
                break;
            case ShopItem.Payment.GOLD:
                goldButton.labelPrice.text = (eventItem != null) ? eventItem.price.ToString() : shopItem.price.ToString();
                goldButton.table.Reposition();
                break;
        }

        // The panel is activated after it is filled, which lets OnEnable start the open tween. The
        // scroll view is then reset to its start.
        gameObject.SetActive(true);
        scrollView.ResetPosition();
    }

    /// <summary>
    /// This reuses pool slot m_listIndex when it exists, and otherwise instantiates the prefab
    /// under the grid and adds it to the pool.
    /// </summary>
    void AddItem(UIShopPackageItem.Goods type, int count)
    {
        if (m_listIndex < m_items.Count)
        {
            m_items[m_listIndex].SetGoods(type, count);
            m_items[m_listIndex].gameObject.SetActive(true);
        }
        else
        {
            GameObject go = NGUITools.AddChild(itemGrid.gameObject, itemPrefab);

            UIShopPackageItem item = go.GetComponent<UIShopPackageItem>();
            item.SetGoods(type, count);

            m_items.Add(item);
        }

        ++m_listIndex;
    }

    void AddItem(int stoneid)
    {
        // An unknown stone id logs an error and returns before using a slot, so the following
        // entries move up.
        Stone stone = GameApp.stoneTable.Find(stoneid);

        if (stone == null)
        {
            Debug.LogError("Invalid stoneid : " + stoneid);
            return;
        }

        if (m_listIndex < m_items.Count)
        {
            m_items[m_listIndex].SetStone(stone);
            m_items[m_listIndex].gameObject.SetActive(true);
        }
        else
        {
            GameObject go = NGUITools.AddChild(itemGrid.gameObject, itemPrefab);

            UIShopPackageItem item = go.GetComponent<UIShopPackageItem>();
            item.SetStone(stone);

            m_items.Add(item);
        }

        ++m_listIndex;
    }

    /// <summary>
    /// The popup closes first and then the callback gets true once. Cancel does the same with
    /// false.
    /// </summary>
    public void OnButtonPurchase()
    {
        CloseTween();

        if (m_onClick != null)
        {
            m_onClick(true);
            m_onClick = null;
        }
    }

    public void OnButtonCancel()
    {
        CloseTween();

        if (m_onClick != null)
        {
            m_onClick(false);
            m_onClick = null;
        }
    }
}
