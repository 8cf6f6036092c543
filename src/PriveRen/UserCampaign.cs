/*
 * Tracks the player's campaign level and, for each level, a set of music ids. Reset rebuilds
 * everything from a server snapshot and marks the object initialized. Add and Contains then update
 * and query the per-level sets, and SetLevel moves the level.
 */
using UnityEngine;
using System.Collections.Generic;
using PriveRen.Network;

namespace PriveRen
{
	public class UserCampaign
	{
		public int currentLevel { get; private set; }
        public bool isInitialized { get; private set; }

		/// <summary>
		/// Keyed by level. Each set holds the ids from that level's server row plus any passed to
		/// Add.
		/// </summary>
		private Dictionary<int, HashSet<int>> m_stages = new Dictionary<int, HashSet<int>>();
        
        public UserCampaign()
		{
			currentLevel = 1;
			isInitialized = false;
		}

		public void SetLevel(int level)
		{
			// Capped at the table's MaxLevel. Values below 1 pass through unchanged.
			if (level <= GameApp.campaignTable.MaxLevel)
			{
				currentLevel = level;
			}
			else
			{
				currentLevel = GameApp.campaignTable.MaxLevel;
			}
		}

		public void Reset(NetGetCampaignAll data)
		{
			m_stages.Clear();

			for (int n = 0; n < data.stages.Length; ++n)
			{
				// Each row is [level, id, id, ...]. An empty row is skipped, and a level repeated
				// across rows makes Dictionary.Add throw.
				if (data.stages[n].Length > 0)
				{
					int level = data.stages[n][0];
					var stageSet = new HashSet<int>();
					m_stages.Add(level, stageSet);

					for (int i = 1; i < data.stages[n].Length; ++i)
					{
						stageSet.Add(data.stages[n][i]);
					}
				}
			}

			if (data.level <= GameApp.campaignTable.MaxLevel)
			{
				currentLevel = data.level;
			}
			else
			{
				currentLevel = GameApp.campaignTable.MaxLevel;
			}
			isInitialized = true;
		}

		public void Add(int musicid, int level)
		{
			HashSet<int> stageSet;
            if (m_stages.TryGetValue(level, out stageSet) == false)
			{
				stageSet = new HashSet<int>();
				m_stages.Add(level, stageSet);
			}

			stageSet.Add(musicid);
		}

		public bool Contains(int musicid, int level)
		{
			HashSet<int> stageSet;
			if (m_stages.TryGetValue(level, out stageSet))
			{
				return stageSet.Contains(musicid);
			}
			return false;
		}
	}
}
