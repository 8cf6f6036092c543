/*
 * Stores the player's best result per music and note id, and a stored entry unlocks that chart
 * unless the music is free. Each record packs into one int for the GamePrefs cache. A
 * uid-and-version stamp decides whether that cache is kept; otherwise a getRecordAll request fills
 * it. SetRecord merges new results into the best ones, fires onUnlock on first entry and saves the
 * whole cache each time.
 */
using System;
using System.Collections.Generic;
using PriveRen.Network;


namespace PriveRen
{
	public class UserMusicRecord
	{
		private const string verKey = "midalix_musicrecord_ver";
		private const string dataKey = "midalix_musicrecord_data";

		public static event Action<int, int> onUnlock;

		public bool isInitialized { get; private set; }

		[Serializable]
		private struct RecordValue
		{
			public bool IsAllCombo { get; private set; }
			public MusicRank Rank { get; private set; }
			public int Score { get; private set; }


			/// <summary>
			/// Bits 0-19 hold the score, bits 20-23 the rank and bit 24 the all-combo flag, and a
			/// NONE rank packs to 0. Score 123456, rank 5 with all-combo gives 123456 + 5242880 +
			/// 16777216 = 22143552. Scores above 1048575 lose their high bits.
			/// </summary>
			public static explicit operator int(RecordValue record)
			{
				int record32 = 0;
				if (record.Rank != MusicRank.NONE)
				{
					record32 |= record.Score & 0x000fffff;
					record32 |= ((int)record.Rank & 0x0f) << 20;
					if (record.IsAllCombo)
					{
						record32 |= 0x01000000;
					}
				}
				return record32;
			}

			public static explicit operator RecordValue(int data32)
			{
				var score = data32 & 0x000fffff;
				// Reads bits 24 and 25, so a value with either bit set counts as all-combo.
				var allCombo = ((data32 >> 24) & 0x03) != 0;
				var rank = (MusicRank)((data32 >> 20) & 0x0f);
				return new RecordValue(score, rank, allCombo);
			}

			public RecordValue(int rank, int score, int allcombo)
			{
				this.Rank = (MusicRank)rank;
				this.Score = score;
				this.IsAllCombo = (allcombo != 0);
			}

			public RecordValue(int score, MusicRank rank, bool allcombo)
			{
				this.Rank = rank;
				this.Score = score;
				this.IsAllCombo = allcombo;
			}
		}

		/// <summary>
		/// Keyed by RecordKey(musicid, noteid).
		/// </summary>
		private Dictionary<int, RecordValue> m_record = new Dictionary<int, RecordValue>();

		public int GetScore(int musicid, int noteid)
		{
			var key = RecordKey(musicid, noteid);
			return m_record.ContainsKey(key) ? m_record[key].Score : 0;
		}

		public MusicRank GetRank(int musicid, int noteid)
		{
			var key = RecordKey(musicid, noteid);
			return m_record.ContainsKey(key) ? m_record[key].Rank : MusicRank.NONE;
		}

		public int GetClearCount(MusicMode mode)
		{
			int count = 0;
			foreach (var record in m_record)
			{
				// The mode is read from the low 16 bits of the key, which hold the noteid. Only
				// entries with a rank above FAIL are counted.
				if (GetKeyMode(record.Key) == mode)
				{
					if (record.Value.Rank > MusicRank.FAIL)
					{
						count++;
					}
				}
			}
			return count;
		}

		public bool IsLock(int musicid, int noteid)
		{
			// A free music is never locked. Otherwise any stored entry, even one with no score,
			// unlocks the chart.
			if (GameApp.musicTable.isFreeMusic(musicid)) return false;

			var key = RecordKey(musicid, noteid);
			return (m_record.ContainsKey(key) == false);
		}

		public bool IsAllCombo(int musicid, int noteid)
		{
			var key = RecordKey(musicid, noteid);
			return m_record.ContainsKey(key) ? m_record[key].IsAllCombo : false;
		}

		public void SetUnlock(int musicid, int noteid)
		{
			// Adds an entry with no score so the chart counts as unlocked. The merge keeps any
			// better result already stored.
			SetRecord(musicid, noteid, 0, MusicRank.NONE, false);
		}

		public void SetRecord(int musicid, int noteid, int score, MusicRank rank, bool allcombo)
		{
			var key = RecordKey(musicid, noteid);
			// Each field is merged on its own, so score, rank and all-combo can come from
			// different plays, and none of them ever decreases.
			if (m_record.ContainsKey(key))
			{
				var old = m_record[key];
				if (score < old.Score)
				{
					score = old.Score;
				}

				if (rank < old.Rank)
				{
					rank = old.Rank;
				}

				if (allcombo == false && old.IsAllCombo == true)
				{
					allcombo = old.IsAllCombo;
				}

				m_record[key] = new RecordValue(score, rank, allcombo);
			}
			else
			{
				m_record.Add(key, new RecordValue(score, rank, allcombo));
				// unlock !
				if (onUnlock != null)
				{
					onUnlock(musicid, noteid);
				}
			}

			// Runs on every call, including merges that change nothing, and rewrites the whole
			// cache.
			Music.SendChangeEvent(musicid);
			SaveData();
		}

		public void Create(LoginData loginData)
		{
			var uid = (loginData.profile != null) ? loginData.profile.uid : Me.uid;
			SetVerify(uid);
			SaveData();

			isInitialized = true;
		}

		public void Load(LoginData loginData, Action onComplete)
		{
			var uid = (loginData.profile != null) ? loginData.profile.uid : Me.uid;
			// A device change or a stale stamp clears memory and cache, which forces the server
			// fetch below.
			if (loginData.devicechange || ! isVerify(uid))
			{
				SetVerify(uid);

				isInitialized = false;
				m_record.Clear();

				GamePrefs.DeleteKey(dataKey);
			}

			if (isInitialized)
			{
				onComplete();
			}
			else if (LoadData())
			{
				isInitialized = true;
				onComplete();
			}
			else
			{
				RequestMusicRecord(onComplete);
			}
		}

		private bool isVerify(int uid)
		{
			var verify = string.Format("{0}_{1}", uid, GameApp.version.ToString());
			var value = GamePrefs.GetString(verKey, string.Empty);
			return verify.Equals(value);
		}

		private void SetVerify(int uid)
		{
			var verify = string.Format("{0}_{1}", uid, GameApp.version.ToString());
			GamePrefs.SetString(verKey, verify);
		}

		private bool LoadData()
		{
			int[,] data = null;
			if (GamePrefs.GetObject<int[,]>(dataKey, out data))
			{
				int count = data.GetLength(0);
				m_record = new Dictionary<int, RecordValue>(count);
				for (int i=0; i<count; ++i)
				{
					// Cached rows are [key, packed record]. A repeated key would make Add throw.
					m_record.Add(data[i, 0], (RecordValue)data[i, 1]);
				}
				return true;
			}
			else
			{
				m_record.Clear();
				GamePrefs.DeleteKey(dataKey);
			}
			return false;
		}

		private void SaveData()
		{
			var data = new int[m_record.Count, 2];
			int index = 0;
			foreach (var record in m_record)
			{
				data[index, 0] = record.Key;
				data[index, 1] = (int)record.Value;
				++index;
			}
			GamePrefs.SetObject(dataKey, data);
		}

		private void RequestMusicRecord(Action onComplete)
		{
			GameNet.Request<NetGetRecordAll>("getRecordAll", null, (error, data) => {

				if (error == AckCode.SUCCESS)
				{
					m_record = new Dictionary<int, RecordValue>(data.records.Length);
					for (int i=0; i<data.records.Length; ++i)
					{
                        int[] record = data.records[i];
                        // Server rows are [musicid, noteid, rank, score, allcombo]. Any other
                        // length is skipped with a warning.
                        if (record.Length == 5)
                        {
                            int key = RecordKey(record[0], record[1]);
                            m_record.Add(key, new RecordValue(record[2], record[3], record[4]));
                        }
                        else
                        {
                            UnityEngine.Debug.LogWarning("Invalid Record Data");
                        }
					}

					SaveData();
				}
				else
				{
					// Dropping the stamp forces a fresh fetch on the next Load. isInitialized is
					// set either way, so onComplete still runs.
					m_record.Clear();
					GamePrefs.DeleteKey(verKey);
					GamePrefs.DeleteKey(dataKey);
				}
				isInitialized = true;
				onComplete();
			});
		}

		private static int RecordKey(int musicid, int noteid)
		{
            // Music id goes in the high 16 bits and note id in the low 16. Music 3, note 2 gives
            // 0x30002 = 196610.
            return (musicid << 16) | noteid;
		}

		private static MusicMode GetKeyMode(int key)
		{
			return (MusicMode)(key & 0xffff);
		}
	} // class MusicRecord
}
