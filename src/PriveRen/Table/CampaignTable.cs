/*
 * Builds the campaign level list by joining level rows with the music table. Save turns a CSV of
 * level and clear count into a serialized dictionary. The constructor deserializes it, then walks
 * every music and mode, attaching each chart whose level has a row to that LevelData while
 * tracking the highest level seen and each mode's min and max level. LevelList holds only levels
 * that received at least one music, sorted by level, and the musics lists are not serialized, so
 * they exist only after this join.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Runtime.Serialization.Formatters.Binary;
using PriveRen;
using UnityEngine;

namespace PriveRen.Table
{
	public class CampaignTable
	{
		public const string FileName = "CampaignTable";

		[System.Serializable]
		public class LevelData
		{
			public int level;
			public int clearCount;
			/// <summary>
			/// Excluded from serialization, so it is null after loading. The constructor uses that
			/// null to add each level to m_levels just once.
			/// </summary>
			[NonSerialized]
			public List<LevelMusic> musics;
		}

		public struct LevelMusic
		{
			public Music music { get; private set; }
			public Note note { get; private set; }

			public LevelMusic(Music music, Note note) : this()
			{
				this.music = music;
				this.note  = note;
			}
		}

		public struct MusicModeLevel
		{
			public int minLevel;
			public int maxLevel;

			public MusicModeLevel(int min, int max)
			{
				minLevel = min;
				maxLevel = max;
			}
		}

        Dictionary<int, LevelData> m_data;
		List<LevelData> m_levels = new List<LevelData>();
		/// <summary>
		/// Starting at min 99 and max 0 lets the first note set both ends of the range. A mode with
		/// no notes keeps this inverted range.
		/// </summary>
		MusicModeLevel m_easyLevel    = new MusicModeLevel(99, 0);
		MusicModeLevel m_normalLevel  = new MusicModeLevel(99, 0);
		MusicModeLevel m_hardLevel    = new MusicModeLevel(99, 0);
		MusicModeLevel m_extremeLevel = new MusicModeLevel(99, 0);

		public CampaignTable(AssetBundle assetBundle, MusicTable musicTable)
		{
			TextAsset textAsset = assetBundle.LoadAsset(FileName, typeof(TextAsset)) as TextAsset;

			if (textAsset != null)
			{
                using (MemoryStream memoryStream = new MemoryStream(textAsset.bytes))
                {
                    BinaryFormatter bf = new BinaryFormatter();
                    m_data = (Dictionary<int, LevelData>)(bf.Deserialize(memoryStream));
                    memoryStream.Close();
                }

				MaxLevel = 0;

				Dictionary<int, Music>.Enumerator e = musicTable.GetEnumerator();

				while (e.MoveNext())
				{
					Music music = e.Current.Value;

					// Walks the enum by numeric value from EASY to EXTREME, so the modes must stay
					// consecutive in that order.
					for (MusicMode i = MusicMode.EASY; i <= MusicMode.EXTREME; ++i)
					{
						Note note = music.GetNote(i);

						if (note != null)
						{
							LevelData levelData = null;

							// Notes whose level has no table row add no music, but they still
							// count toward MaxLevel and the mode ranges.
							if (m_data.TryGetValue(note.level, out levelData))
							{
								if (levelData.musics == null)
								{
									levelData.musics = new List<LevelMusic>();
									m_levels.Add(levelData);
								}

								levelData.musics.Add(new LevelMusic(music, note));
							}

							if (note.level > MaxLevel)
							{
								MaxLevel = note.level;
							}

							switch (i)
							{
							case MusicMode.EASY:
								if (note.level < m_easyLevel.minLevel) { m_easyLevel.minLevel = note.level; }
								if (note.level > m_easyLevel.maxLevel) { m_easyLevel.maxLevel = note.level; }
								break;
							case MusicMode.NORMAL:
								if (note.level < m_normalLevel.minLevel) { m_normalLevel.minLevel = note.level; }
								if (note.level > m_normalLevel.maxLevel) { m_normalLevel.maxLevel = note.level; }
								break;
							case MusicMode.HARD:
								if (note.level < m_hardLevel.minLevel) { m_hardLevel.minLevel = note.level; }
								if (note.level > m_hardLevel.maxLevel) { m_hardLevel.maxLevel = note.level; }
								break;
							case MusicMode.EXTREME:
								if (note.level < m_extremeLevel.minLevel) { m_extremeLevel.minLevel = note.level; }
								if (note.level > m_extremeLevel.maxLevel) { m_extremeLevel.maxLevel = note.level; }
								break;
							}
						}
					}
				}

				// Sorting happens after the join because levels are added in the order the musics
				// are enumerated, not by level.
				m_levels.Sort(delegate (LevelData o1, LevelData o2)
				{
					return o1.level.CompareTo(o2.level);
				});
			}
			else
			{
				m_data = new Dictionary<int, LevelData>();
				throw new Exception("Can't found CampaignTable");
			}
		}

		/// <summary>
		/// Counts every level row, including ones with no music, unlike LevelList.
		/// </summary>
		public int Count { get { return m_data.Count; } }
		public int MaxLevel { get; private set; }
		public List<LevelData> LevelList { get { return m_levels; } }

		/// <summary>
		/// Returns a copy of the struct, and an unlisted mode falls back to the easy range.
		/// </summary>
		public MusicModeLevel GetMusicModeLevel(MusicMode mode)
		{
			switch (mode)
			{
			case MusicMode.EASY    : return m_easyLevel;
			case MusicMode.NORMAL  : return m_normalLevel;
			case MusicMode.HARD    : return m_hardLevel;
			case MusicMode.EXTREME : return m_extremeLevel;
			}

			return m_easyLevel;
		}

		public List<LevelMusic> GetLevelMusics(int level)
		{
			LevelData levelData = null;

			if (m_data.TryGetValue(level, out levelData))
			{
				// A fresh empty list is returned for an unknown level or one without music.
				// Callers can iterate without null checks, but changes to that list are not kept.
				return levelData.musics ?? new List<LevelMusic>();
			}

			return new List<LevelMusic>();
		}

		public LevelData Find(int level)
		{
			LevelData temp = null;
			m_data.TryGetValue(level, out temp);
			return temp;
		}

		public Dictionary<int, LevelData>.Enumerator GetEnumerator() { return m_data.GetEnumerator(); }

		public static void Save(string savePath, TextAsset textAsset)
		{
			string filePath = Path.Combine(savePath, FileName + ".bytes");

			Dictionary<int, LevelData> data = new Dictionary<int, LevelData>();

			ByteReader reader = new ByteReader(textAsset);

			BetterList<string> lines = reader.ReadCSV();
			lines = reader.ReadCSV();	// ignore first line text

			while (lines != null)
			{
				LevelData cell = new LevelData();

				// Reads the list's backing buffer directly: column 0 is the level and serves as
				// the key, and column 1 is the clear count. A repeated level makes Add throw.
				cell.level      = int.Parse(lines.buffer[0]);
				cell.clearCount = int.Parse(lines.buffer[1]);

				data.Add(cell.level, cell);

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
