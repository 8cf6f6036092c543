/*
 * Loads the festival shop, quest and reward tables and builds typed entries from their integer
 * rows. InitTable first tries the locally saved copy, which is used only when both the stored
 * format version and the stored event order match. On a miss it requests the tables from the
 * server, saves them together with the current version and order, and then builds the same
 * entries. Either way the callback stored by InitTable fires once the lists are filled, or right
 * away if the request fails.
 */
using System;
using System.Collections.Generic;

using PriveRen.Network;

namespace PriveRen.Festival
{
    public class FestivalTable
    {
        [Serializable]
        public class TableData
        {
            public List<int[]> quest;
            public List<int[]> reward;

            public List<int[]> rewardStone;
            public List<int[]> shop;
        }

        /// <summary>
        /// The saved format version; changing it makes every earlier saved copy miss in
        /// LoadTable(int) and forces a new request.
        /// </summary>
        private const int Version = 2;

        private const string VersionKey = "FT_VERSION";
        private const string OrderKey = "FT_ORDER";
        private const string DataKey = "FT_DATA";

        private List<ShopData> m_shopTable = new List<ShopData>();
        private List<RewardData> m_rewardTable = new List<RewardData>();
        private List<QuestData> m_questTable = new List<QuestData>();

        private FestivalQuest m_qeust;

        private Action m_callback;

        public void InitTable(int order, FestivalQuest quest, Action callback)
        {
            m_qeust = quest;
            m_callback = callback;

            // A cache hit builds the tables and fires the callback at once; otherwise the callback
            // fires later, from the request handler.
            if (LoadTable(order) == false)
                RequestTable(order);
        }

        public void Clear()
        {
            m_shopTable.Clear();
            m_rewardTable.Clear();
            m_questTable.Clear();
        }

        /// <summary>
        /// These enumerate the live lists, so a reload during enumeration makes the next MoveNext
        /// throw InvalidOperationException.
        /// </summary>
        public List<RewardData>.Enumerator GetRewardEnumerator()
        {
            return m_rewardTable.GetEnumerator();
        }

        public List<ShopData>.Enumerator GetShopEnumerator()
        {
            return m_shopTable.GetEnumerator();
        }

        public List<QuestData>.Enumerator GetQuestEnumerator()
        {
            return m_questTable.GetEnumerator();
        }

        private void RequestTable(int order)
        {
            GameNet.Request<NetGetFestivalTable>("getFestivalTable", null, (error, data) =>
            {
                // On failure the lists keep their previous contents, and the callback still runs
                // so the caller is not left waiting.
                if (error == 0)
                {
                    TableData table = new TableData();
                    table.shop = data.table.shop;
                    table.reward = data.table.reward;
                    table.rewardStone = data.table.rewardstone;
                    table.quest = data.table.quest;

                    // Saved before building, so a later InitTable with the same order is served
                    // from the cache.
                    SaveTable(order, table);

                    LoadTable(table);
                }
                else if (m_callback != null)
                    m_callback();
            }, false);
        }

        // Local Saved Data
        private bool LoadTable(int order)
        {
            // The defaults make a device with no saved data miss here: version 0 is not 2.
            int version = GamePrefs.GetInt(VersionKey, 0);
            if (version != Version)
                return false;

            int staleOrder = GamePrefs.GetInt(OrderKey, -1);
            if (staleOrder != order)
                return false;

            TableData table = GamePrefs.GetObject<TableData>(DataKey);
            LoadTable(table);

            return true;
        }

        private void LoadTable(TableData table)
        {
            // Clearing first makes a reload replace the entries instead of appending to them.
            Clear();

            for (int i = 0; i < table.shop.Count; ++i)
                m_shopTable.Add(new ShopData(table.shop[i]));

            for (int i = 0; i < table.quest.Count; ++i)
                m_questTable.Add(new QuestData(table.quest[i]));

            if (m_qeust != null)
                m_qeust.InitTable(table.quest);

            // Each reward is built with the one before it, and the first gets null, so every row
            // can depend on the previous tier.
            RewardData prevReward = null;
            for (int i = 0; i < table.reward.Count; ++i)
            {
                RewardData reward = new RewardData(table.reward[i], prevReward, table.rewardStone);
                m_rewardTable.Add(reward);

                prevReward = reward;
            }

            // Fires only after all three lists are filled.
            if (m_callback != null)
                m_callback();
        }

        private void SaveTable(int order, TableData table)
        {
            GamePrefs.SetInt(VersionKey, Version);
            GamePrefs.SetInt(OrderKey, order);
            GamePrefs.SetObject(DataKey, table);
        }
    }
}
