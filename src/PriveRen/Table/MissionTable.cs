/*
 * Holds mission data grouped into chapters, each a list of missions sorted by stage. The
 * constructor prefers a CSV in the persistent data path and falls back to the bundled binary table
 * only when that file is absent or cannot be opened. Save builds the same chapter list from a CSV
 * asset and writes it as a binary file. Chapters and stages are addressed by 1-based ids mapped to
 * list positions.
 */
using UnityEngine;
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Collections.Generic;

namespace PriveRen.Table
{
	public class MissionTable
	{
		public const string FileName = "MissionTable";
		/// <summary>
		/// A CSV at this path replaces the bundled table entirely.
		/// </summary>
		private static readonly string localFileName = Application.persistentDataPath + "/MissionTable.csv";
		private List<Chapter> m_data;

		public MissionTable (AssetBundle assetBundle)
		{
			// load local file
			if(LoadTable())
				return;
			
			// load embed file
			TextAsset textAsset = assetBundle.LoadAsset(FileName, typeof(TextAsset)) as TextAsset;
			if(textAsset != null)
			{
				using (MemoryStream memoryStream = new MemoryStream(textAsset.bytes))          
				{
					BinaryFormatter binaryFormatter = new BinaryFormatter();
			        m_data = (List<Chapter>)binaryFormatter.Deserialize(memoryStream);
					memoryStream.Close();
				}			
			} else {
				m_data = new List<Chapter>();
				throw new Exception("Can't found CampaignTable"); 
			}
		}

		public int ChapterCount { get { return m_data.Count; } }
		public int MaxChapter { get { return m_data.Count; } }
		/// <summary>
		/// Chapter id 1 maps to m_data[0]. Ids outside 1..ChapterCount return null instead of
		/// throwing.
		/// </summary>
		public Chapter GetChapter(int chapterid) {
			if(chapterid > 0 && chapterid <= m_data.Count)
				return m_data[chapterid - 1];
			return null;
		}

		public int GetMaxStageID(int chapterid)
		{
			if(chapterid > 0 && chapterid <= m_data.Count)
				return m_data[chapterid - 1].maxStageID;
			return 0;
		}

		/// <summary>
		/// The stage lookup goes by position. Stage n returns the nth mission after SortByStage,
		/// which matches the mission's own stageID only when stage ids run 1, 2, 3 with no gaps.
		/// </summary>
		public Mission Find(int chapterid, int stageid) {
			if(chapterid > 0 && chapterid <= m_data.Count)
			{
				Chapter chapter = m_data[chapterid - 1];
				if(stageid > 0 && stageid <= chapter.missions.Count)
					return chapter.missions[stageid - 1];
			}
			return null;
		}

		public Mission Find(int id) {
			return null;
		}

		public Dictionary<int, Mission>.Enumerator GetEnumerator()
	    {
			return new Dictionary<int, Mission>.Enumerator();
		}

		private bool LoadTable()
		{
			if(!File.Exists(localFileName))
				return false;
			ByteReader bytes = ByteReader.Open(localFileName);
			if(bytes == null)
				return false;
			
			m_data = new List<Chapter>();
			BetterList<string> csv = bytes.ReadCSV();
			csv = bytes.ReadCSV();
			while(csv!=null)
			{
				Mission mission = new Mission(csv.buffer);
				// Only one chapter is appended per new id, so rows must introduce chapter ids in
				// order. For example, with two chapters loaded, chapterID 3 appends Chapter(3) at
				// index 2, and the next line files the mission there.
				if(mission.chapterID > m_data.Count) {
					m_data.Add(new Chapter(mission.chapterID));
				}
				m_data[mission.chapterID - 1].missions.Add(mission);
				csv = bytes.ReadCSV();
			}

			SortByStage(m_data);
			return true;
		}

		/// <summary>
		/// Find indexes missions by position, so rows may list stages in any order within a
		/// chapter.
		/// </summary>
		static void SortByStage(List<Chapter> chapters)
		{
			// 배열순서가 lvl 순서로 되어 있지 않아서 정렬한다.
			for(int i=0;i<chapters.Count;i++)
			{
				chapters[i].missions.Sort((Mission m1, Mission m2) => {
					return m1.stageID.CompareTo(m2.stageID);
				});
			}
		}

		public static void Save(string savePath, TextAsset textAsset)
		{
			string fileName = Path.Combine(savePath, "MissionTable.bytes");
			List<Chapter> data = new List<Chapter>();
			ByteReader byteReader = new ByteReader(textAsset);
			BetterList<string> list = byteReader.ReadCSV();
			// The first row read is the header and is discarded. The loop ends when ReadCSV
			// returns null.
			list = byteReader.ReadCSV();
			while(list!=null)
			{
				Mission mission = new Mission(list.buffer);
				if(mission.chapterID > data.Count)
					data.Add(new Chapter(mission.chapterID));
				data[mission.chapterID - 1].missions.Add(mission);
				list = byteReader.ReadCSV();	
			}

			SortByStage(data);
	
			using (MemoryStream memoryStream = new MemoryStream())      
			{	
				BinaryFormatter binaryFormatter = new BinaryFormatter();
				binaryFormatter.Serialize(memoryStream, data);
				memoryStream.Close();
		
				using(FileStream fs = new FileStream(fileName, FileMode.Create))
				{										
					using(BinaryWriter bw = new BinaryWriter(fs))	
					{
						bw.Write(memoryStream.ToArray());		
						bw.Close();
					}					
				}							
			}		

		}

		[Serializable]
		public class Chapter
		{
			public int chapterID { get; private set; }
			public List<Mission> missions { get; private set; }
			/// <summary>
			/// Counts missions, which equals the highest stage id only under the gap-free layout
			/// that Find relies on.
			/// </summary>
			public int maxStageID { get { return missions.Count; } }

			public Chapter(int id)
			{
				chapterID = id;
				missions = new List<Mission>();
			}
		}
	}
}
