/*
 * Holds arena reward rows keyed by an integer id. Save turns a CSV asset into a
 * BinaryFormatter-serialized dictionary file, and the constructor deserializes that same
 * dictionary from an asset bundle for Find lookups.
 */
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using PriveRen;
using UnityEngine;

namespace PriveRen.Table
{
	public class ArenaTable
	{
		public const string FileName = "ArenaTable";

		[System.Serializable]
		public class ArenaData
		{
			public int needClearCount { get; private set; }
			public int rewardGold { get; private set; }
			public int rewardBP { get; private set; }

			/// <summary>
			/// Column 0 is the row key and is read by Save, so the record starts at column 1 with
			/// the clear count, then gold, then BP.
			/// </summary>
			public ArenaData(BetterList<string> temp)
			{
				needClearCount = int.Parse(temp[1]);
				rewardGold     = int.Parse(temp[2]);
				rewardBP       = int.Parse(temp[3]);
			}
		}

		private Dictionary<int, ArenaData> m_data;

		public ArenaTable(AssetBundle assetBundle)
		{
			TextAsset textAsset = assetBundle.LoadAsset(FileName, typeof(TextAsset)) as TextAsset;

			if (textAsset != null)
			{
				using (MemoryStream memoryStream = new MemoryStream(textAsset.bytes))
				{
					BinaryFormatter bf = new BinaryFormatter();
					m_data  = (Dictionary<int, ArenaData>)(bf.Deserialize(memoryStream));
					memoryStream.Close();
				}
			}
		}

		public ArenaData Find(int id)
		{
			ArenaData temp;
			m_data.TryGetValue(id, out temp);
			return temp;
		}

		/// <summary>
		/// Uses the mode's numeric value as the key, so arena rows must be numbered to match
		/// MusicMode values; a missing key returns null.
		/// </summary>
		public ArenaData Find(MusicMode mode) 
		{
			ArenaData temp;
			m_data.TryGetValue((int)mode, out temp);
			return temp;
		}

		public static void Save(string savePath, TextAsset textAsset)
		{
			string filePath = Path.Combine(savePath, FileName + ".bytes");

			Dictionary<int, ArenaData> data = new Dictionary<int, ArenaData>();

			ByteReader reader = new ByteReader(textAsset);

			BetterList<string> lines = reader.ReadCSV();
			// The first ReadCSV result is the header row and is dropped. A duplicate key in column
			// 0 makes Dictionary.Add throw.
			lines = reader.ReadCSV();	// ignore first line text

			while (lines != null)
			{
				int key = int.Parse(lines[0]);

				data.Add(key, new ArenaData(lines));

				lines = reader.ReadCSV();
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
						// BinaryWriter.Write(byte[]) writes the bytes without a length prefix, so
						// the file holds exactly the serialized stream that the constructor reads
						// back. ToArray still works after the MemoryStream is closed.
						writer.Write(ms.ToArray());
						writer.Close();
					}
				}
			}
		}
	}
}
