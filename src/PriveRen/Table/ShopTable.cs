/*
 * Loads shop offers from a binary table in an asset bundle and exposes them as six lists grouped
 * by item kind: crystal, gold, diamond, stone, coupon and event. The static Save converts a CSV
 * asset by parsing each row into a ShopItem, filing it into the list that matches its itemType,
 * and writing the serialized grouping to ShopTable.bytes. The constructor later reads that
 * grouping back under the same asset name. FindStone delegates to the shared stone table on
 * GameApp, so that table must exist before FindStone is called.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Collections.Generic;
using UnityEngine;

namespace PriveRen.Table
{
    public class ShopTable
    {
        public const string FileName = "ShopTable";
        /// <summary>
        /// Serialized as one object graph, so field names and types must stay in step between Save
        /// and the constructor, or deserializing existing bytes fails.
        /// </summary>
        [Serializable]
        private class ShopItems
        {
            public List<ShopItem> crystalItems = new List<ShopItem>();
            public List<ShopItem> goldItems = new List<ShopItem>();
            public List<ShopItem> stoneItems = new List<ShopItem>();
            public List<ShopItem> couponItems = new List<ShopItem>();
            public List<ShopItem> diamondItems = new List<ShopItem>();
            public List<ShopItem> eventItems = new List<ShopItem>();
        }

        private ShopItems m_shopItems;

        /// <summary>
        /// Deserializes the whole grouping from the bundle's ShopTable asset; if the asset is
        /// absent, construction throws, so no ShopTable exists without data.
        /// </summary>
        public ShopTable(AssetBundle assetBundle, SkillTable skillTable)
        {
            TextAsset text = assetBundle.LoadAsset(FileName, typeof(TextAsset)) as TextAsset;
            if (text != null)
            {
                using (var stream = new MemoryStream(text.bytes))
                {
                    BinaryFormatter bf = new BinaryFormatter();
                    this.m_shopItems = (ShopItems)bf.Deserialize(stream);
                    stream.Close();
                }
            }
            else
            {
                this.m_shopItems = new ShopItems();
                this.m_shopItems.crystalItems = new List<ShopItem>();
                this.m_shopItems.goldItems = new List<ShopItem>();
                this.m_shopItems.diamondItems = new List<ShopItem>();
                this.m_shopItems.stoneItems = new List<ShopItem>();
                this.m_shopItems.couponItems = new List<ShopItem>();
                this.m_shopItems.eventItems = new List<ShopItem>();
                this.m_shopItems.couponItems = new List<ShopItem>();

                throw new Exception("Can't found ShopTable");
            }
        }

        public List<ShopItem> crystalItems
        {
            get { return this.m_shopItems.crystalItems; }
        }

        public List<ShopItem> goldItems
        {
            get { return this.m_shopItems.goldItems; }
        }

        public List<ShopItem> diamondItems
        {
            get { return this.m_shopItems.diamondItems; }
        }

        public List<ShopItem> stoneItems
        {
            get { return this.m_shopItems.stoneItems; }
        }

        public List<ShopItem> couponItems
        {
            get { return this.m_shopItems.couponItems; }
        }

        public List<ShopItem> eventItems
        {
            get { return this.m_shopItems.eventItems; }
        }

        /// <summary>
        /// Collects the product identifiers of the crystal offers in list order, one per item; an
        /// empty crystal list yields an empty array.
        /// </summary>
        public string[] GetCrystalProducts()
        {
            string[] ret = new string[crystalItems.Count];
            for (int i = 0; i < crystalItems.Count; ++i)
            {
                ret[i] = crystalItems[i].productID;
            }
            return ret;
        }

        public Stone FindStone(int id)
        {
            return GameApp.stoneTable.Find(id);
        }

        /// <summary>
        /// Resolves each stone offer to its Stone and drops offers whose item yields null, so the
        /// result may be shorter than stoneItems.
        /// </summary>
        public List<Stone> GetStones()
        {
            var list = new List<Stone>(this.stoneItems.Count);
            for (int i = 0; i < stoneItems.Count; ++i)
            {
                Stone stone = stoneItems[i].items.GetStone();
                if (stone != null)
                {
                    list.Add(stone);
                }
            }
            return list;
        }

        /// <summary>
        /// Writes ShopTable.bytes under savePath, replacing any existing file because of
        /// FileMode.Create.
        /// </summary>
        public static void Save(string savePath, TextAsset textAsset)
        {
            var filePath = Path.Combine(savePath, "ShopTable.bytes");
            var data = new ShopItems();
            data.crystalItems = new List<ShopItem>();
            data.goldItems = new List<ShopItem>();
            data.diamondItems = new List<ShopItem>();
            data.stoneItems = new List<ShopItem>();
            data.couponItems = new List<ShopItem>();
            data.eventItems = new List<ShopItem>();

            var reader = new ByteReader(textAsset);
            // The first CSV row is read and discarded as the header; data starts on the second
            // row, and ReadCSV returning null ends the loop.
            var temp = reader.ReadCSV();
            temp = reader.ReadCSV();
            while (null != temp)
            {
                var shopitem = new ShopItem(temp.buffer);

                // Rows with an unknown itemType are logged and left out of the table rather than
                // stopping the conversion.
                switch (shopitem.itemType)
                {
                    case ShopItem.ItemType.CRYSTAL: data.crystalItems.Add(shopitem); break;
                    case ShopItem.ItemType.GOLD: data.goldItems.Add(shopitem); break;
                    case ShopItem.ItemType.STONE: data.stoneItems.Add(shopitem); break;
                    case ShopItem.ItemType.COUPON: data.couponItems.Add(shopitem); break;
                    case ShopItem.ItemType.DIAMOND: data.diamondItems.Add(shopitem); break;
                    case ShopItem.ItemType.EVENT: data.eventItems.Add(shopitem); break;
                    default: Debug.LogWarning("Invalid ShopItem type"); break;
                }

                temp = reader.ReadCSV();

            }

            // MemoryStream.ToArray still returns the buffered bytes after Close, so the serialized
            // data survives the close and is then copied to the file.
            using (var stream = new MemoryStream())
            {
                BinaryFormatter bf = new BinaryFormatter();
                bf.Serialize(stream, data);
                stream.Close();
                using (var fsCsvFile = new FileStream(filePath, FileMode.Create))
                using (var bnr = new BinaryWriter(fsCsvFile))
                {
                    bnr.Write(stream.ToArray());
                    bnr.Close();
                }
            }
        }
    }
}
