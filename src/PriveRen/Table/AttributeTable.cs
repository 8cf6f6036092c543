/*
 * Stores, for each secondary attribute, which primary attributes it may appear with and its value
 * range per stone grade. Save parses a CSV into a dictionary and serializes it to a .bytes file.
 * The constructor deserializes it from an asset bundle and throws if the asset is missing, and
 * callers walk the entries through GetEnumerator.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Runtime.Serialization.Formatters.Binary;
using PriveRen;
using UnityEngine;

namespace PriveRen.Table
{
	public class AttributeTable
	{
		public const string FileName = "AttributeTable";

		[System.Serializable]
		public class AttributeData
		{
			public int minValue { get; private set; }
			List<int> m_maxValue;
			List<PrimaryAttribute> m_primary;

			public AttributeData(BetterList<string> temp)
			{
				// A "0" in column 1 leaves m_primary null, which Contains treats as allowed with
				// every primary attribute. Otherwise the column is a comma-separated list of
				// numeric attribute values.
				if (temp[1] != "0")
				{
					string[] attrs = temp[1].Split(',');
					m_primary = new List<PrimaryAttribute>(attrs.Length);

					for (int i = 0; i < attrs.Length; ++i)
					{
						m_primary.Add((PrimaryAttribute)int.Parse(attrs[i]));
					}
				}

				// Column 3 holds the minimum, and columns 4 through 10 hold one maximum for each
				// grade from 1 to MaxGrade.
				minValue = int.Parse(temp[3]);
				m_maxValue = new List<int>(Stone.MaxGrade);

				for (int i = 0; i < Stone.MaxGrade; ++i)
				{
					m_maxValue.Add(int.Parse(temp[4 + i]));
				}
			}

			public bool Contains(PrimaryAttribute attr)
			{
				return m_primary != null ? m_primary.Contains(attr) : true;
			}

			/// <summary>
			/// Grade 1 reads index 0, so grade 3 returns the value that came from column 6. Grades
			/// above MaxGrade fall back to minValue.
			/// </summary>
			public int GetMaxValue(int grade) { return (grade - 1) < m_maxValue.Count ? m_maxValue[grade - 1] : minValue; }
		}

		private Dictionary<SecondaryAttribute, AttributeData> m_data;

		public AttributeTable(AssetBundle assetBundle)
		{
			TextAsset textAsset = assetBundle.LoadAsset(FileName, typeof(TextAsset)) as TextAsset;

			if (textAsset != null)
			{
                using (MemoryStream memoryStream = new MemoryStream(textAsset.bytes))
                {
                    BinaryFormatter bf = new BinaryFormatter();
                    m_data = (Dictionary<SecondaryAttribute, AttributeData>)(bf.Deserialize(memoryStream));
                    memoryStream.Close();
                }
			}
			else
			{
				m_data = new Dictionary<SecondaryAttribute, AttributeData>();
				throw new Exception("Can't found CampaignTable");
			}
		}

		public Dictionary<SecondaryAttribute, AttributeData>.Enumerator GetEnumerator() { return m_data.GetEnumerator(); }

		public static void Save(string savePath, TextAsset textAsset)
		{
			string filePath = Path.Combine(savePath, FileName + ".bytes");

			Dictionary<SecondaryAttribute, AttributeData> data = new Dictionary<SecondaryAttribute, AttributeData>();

			ByteReader reader = new ByteReader(textAsset);

			BetterList<string> lines = reader.ReadCSV();
			lines = reader.ReadCSV();	// ignore first line text

			while (lines != null)
			{
				// Column 0 is the numeric SecondaryAttribute, and a repeated attribute row makes
				// Add throw.
				SecondaryAttribute key = (SecondaryAttribute)int.Parse(lines[0]);
				AttributeData value = new AttributeData(lines);

				data.Add(key, value);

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
						writer.Write(ms.ToArray());
						writer.Close();
					}
				}
			}
		}
	}
}
