/*
 * Loads a table of named integer settings such as costs, limits and campaign reward counts. Save
 * reads CSV rows whose first column is a CommonType name, logs unknown names and any enum value
 * left without a row, and serializes the resulting dictionary. The constructor deserializes it and
 * copies each entry into a property, and GetValue covers lookups by type, returning 0 for absent
 * keys.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Runtime.Serialization.Formatters.Binary;
using PriveRen;
using UnityEngine;

namespace PriveRen.Table
{
	public class CommonTable
	{
		/// <summary>
		/// Save matches rows by these member names, so renaming a member means renaming the CSV key
		/// too. An added member also needs a row, or the constructor's lookups fail.
		/// </summary>
		public enum CommonType
		{
			ID_CAMPAIGN_REWARD_EASY,
			ID_CAMPAIGN_REWARD_NORMAL,
			ID_CAMPAIGN_REWARD_HARD,
			ID_CAMPAIGN_REWARD_EXTREME,
			ID_MUSIC_UNLOCK_COST,
			ID_STONE_REFINE_COST,
			ID_FESTIVAL_RETRY_COST,
			ID_ARENA_REWARD_MAX_COUNT,
			ID_COMMUNITY_FOLLOWING_MAX,
			ID_COMMUNITY_STAMP_INTERVAL,
            ID_FESTIVAL_CONCOUR_STAGE,
            ID_FESTIVAL_SURVIVAL_STAGE,
		}

		public const string FileName = "CommonTable";

		private Dictionary<CommonType, int> m_data;

		public CommonTable(AssetBundle assetBundle)
		{
			TextAsset textAsset = assetBundle.LoadAsset(FileName, typeof(TextAsset)) as TextAsset;

			if (textAsset != null)
			{
                using (MemoryStream memoryStream = new MemoryStream(textAsset.bytes))
                {
                    BinaryFormatter bf = new BinaryFormatter();
                    m_data = (Dictionary<CommonType, int>)(bf.Deserialize(memoryStream));

					// The indexer throws KeyNotFoundException when a key is absent, so a file
					// missing any of these entries fails the load rather than defaulting to 0.
					MusicUnlockCost       = m_data[CommonType.ID_MUSIC_UNLOCK_COST];
					StoneRefineCost       = m_data[CommonType.ID_STONE_REFINE_COST];
					FestivalRetryCost     = m_data[CommonType.ID_FESTIVAL_RETRY_COST];
					ArenaRewardMaxCount   = m_data[CommonType.ID_ARENA_REWARD_MAX_COUNT];
                    FollowingMax          = m_data[CommonType.ID_COMMUNITY_FOLLOWING_MAX];
					FriendStampInterval   = m_data[CommonType.ID_COMMUNITY_STAMP_INTERVAL];
					CampaignRewardEasy    = m_data[CommonType.ID_CAMPAIGN_REWARD_EASY];
					CampaignRewardNormal  = m_data[CommonType.ID_CAMPAIGN_REWARD_NORMAL];
					CampaignRewardHard    = m_data[CommonType.ID_CAMPAIGN_REWARD_HARD];
					CampaignRewardExtreme = m_data[CommonType.ID_CAMPAIGN_REWARD_EXTREME];
                    FestivalConcourStage  = m_data[CommonType.ID_FESTIVAL_CONCOUR_STAGE];
					FestivalSurvivalStage = m_data[CommonType.ID_FESTIVAL_SURVIVAL_STAGE];

					memoryStream.Close();
                }
			}
			else
			{
				// With no asset, every property keeps 0 and GetValue returns 0 for every type.
				Debug.LogError("can't found table : CommonTable");
				m_data = new Dictionary<CommonType, int>();
			}
		}

		public int MusicUnlockCost { get; private set; }        // 해금에 필요
		public int StoneRefineCost { get; private set; }        // 정제석 1개 제작에 필요
		public int FestivalRetryCost { get; private set; }      // 대회, 서바이벌 재시작에 대한 패널티
		public int ArenaRewardMaxCount { get; private set; }
		public int FollowingMax { get; private set; }           // 팔로잉 최대 인원
		public int FriendStampInterval { get; private set; }    // 스탬프 보내기 재충전 시간(초)
		public int CampaignRewardEasy { get; private set; }
		public int CampaignRewardNormal { get; private set; }
		public int CampaignRewardHard { get; private set; }
		public int CampaignRewardExtreme { get; private set; }
        public int FestivalConcourStage { get; private set; }
        public int FestivalSurvivalStage { get; private set; }

		/// <summary>
		/// Any mode other than the four listed returns 0.
		/// </summary>
		public int GetCampaignRewardCouponCount(MusicMode mode)
		{
			switch (mode)
			{
			case MusicMode.EASY    : return CampaignRewardEasy;
			case MusicMode.NORMAL  : return CampaignRewardNormal;
			case MusicMode.HARD    : return CampaignRewardHard;
			case MusicMode.EXTREME : return CampaignRewardExtreme;
			}

			return 0;
		}

		public int GetValue(CommonType type)
		{
			int value = 0;
			m_data.TryGetValue(type, out value);
			return value;
		}

		public static void Save(string savePath, TextAsset textAsset)
		{
			string filePath = Path.Combine(savePath, FileName + ".bytes");

			Dictionary<CommonType, int> data = new Dictionary<CommonType, int>();

			ByteReader reader = new ByteReader(textAsset);

			BetterList<string> lines = reader.ReadCSV();
			lines = reader.ReadCSV();	// ignore first line text

			while (lines != null)
			{
				// Enum.IsDefined with a string matches member names exactly and case-sensitively,
				// so numeric text or a differently cased name is logged and skipped.
				if (Enum.IsDefined(typeof(CommonType), lines[0]))
				{
					CommonType key   = (CommonType)Enum.Parse(typeof(CommonType), lines[0]);
					int        value = int.Parse(lines[1]);

					data.Add(key, value);
				}
				else
				{
					Debug.LogError("Invalid Common Type");
				}

				lines = reader.ReadCSV();
			}

			// Missing entries are only logged and the file is still written, so loading it later
			// throws at the constructor's indexer.
			foreach (CommonType t in Enum.GetValues(typeof(CommonType)))
			{
				if (!data.ContainsKey(t))
				{
					Debug.LogError("Can't found CommonType : " + t.ToString());
				}
			}

			using (MemoryStream ms = new MemoryStream())
			{
				BinaryFormatter bf = new BinaryFormatter();

				bf.Serialize(ms, data);

				ms.Close();

				using (FileStream fs = new FileStream(filePath, FileMode.Create))
				{
					using (BinaryWriter writer = new BinaryWriter(fs))
					{
						writer.Write(ms.ToArray());
						writer.Close();
					}
				}
			}
		}
	}
}
