/*
 * Keeps the bundled music catalogue keyed by music id and layers runtime state onto it. After
 * construction, InitNoteTable must run with a loaded NoteTable. It attaches notes, collects free
 * songs, captures the tutorial's URL and asset name, and then removes the tutorial entry. Textures
 * load from a bundle once until ClearMusicTexture releases them. InitHotMusic overwrites
 * popularity rankings. Save converts a CSV asset into the dictionary the constructor reads.
 */
using UnityEngine;
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Collections.Generic;
using PriveRen.Network;

namespace PriveRen.Table
{
	public class MusicTable
	{
		public const string FileName = "MusicTable";
		/// <summary>
		/// Music id 0 is the tutorial and is gone from m_data after InitNoteTable.
		/// </summary>
		private const int TutorialMusicID = 0;

		private Dictionary<int, Music> m_data;
		private string m_tutorialURL = string.Empty;
		private string m_tutorialAssetName = string.Empty;
		/// <summary>
		/// Makes LoadMusicTexture scan the bundle only once until ClearMusicTexture resets the
		/// flag.
		/// </summary>
		private bool isTextureLoaded;

		private List<HotMusic> m_hotMusic;
		private HashSet<int> m_freeMusic;

		public MusicTable (AssetBundle assetBundle)
		{
			TextAsset textAsset = assetBundle.LoadAsset(FileName, typeof(TextAsset)) as TextAsset;
			if(textAsset != null){
				using (MemoryStream memoryStream = new MemoryStream(textAsset.bytes))          
				{
					BinaryFormatter binaryFormatter = new BinaryFormatter();
					m_data = (Dictionary<int, Music>)binaryFormatter.Deserialize(memoryStream);
					memoryStream.Close();
				}			
			} else {
				m_data = new Dictionary<int, Music>();
				throw new Exception("Can't found MusicTable");
			}

			m_freeMusic = new HashSet<int>();
		}

		public int Count { get { return m_data.Count; } }

		public Dictionary<int, Music>.Enumerator GetEnumerator()
		{
			return m_data.GetEnumerator();
		}
		
		public Music Find(int musicid)
		{
			Music music = null;
			//通過 m_data 存儲 musicid 找到 歌曲
			m_data.TryGetValue(musicid, out music);
			//返回 音樂播放 music
			return music;
		}

		public string tutorialURL { get { //返回教學歌曲的 url
			return m_tutorialURL; } }

		public string tutorialAssetName { get { return m_tutorialAssetName; } }

		public bool isFreeMusic(int musicid)
		{
			return m_freeMusic.Contains(musicid);
		}

		public List<int> GetFreeMusic()
		{
			// Returns a copy, so callers cannot change the free set.
			return new List<int>(m_freeMusic);
		}

		public void InitNoteTable(NoteTable noteTable)
		{ //初始化 每首歌曲的 note 表 和 免費歌曲
			Dictionary<int, Music>.Enumerator iter = m_data.GetEnumerator();
			while(iter.MoveNext())
			{
				Music music = iter.Current.Value;
				
				// 튜토리얼은 잠깐 골라서
				if(music.id == TutorialMusicID)
				{
					m_tutorialURL = music.assetURL;
					List<Note> notes = noteTable[music.id];
					if(notes != null) {
						m_tutorialAssetName = notes[0].fileName;		// 튜토리얼 파일명은 모두 같음
					} else
						Debug.LogError("Can't found note of tutorial");
				} else {
					// Free ids are collected only here, so isFreeMusic and GetFreeMusic report
					// nothing until InitNoteTable has run.
					if(music.isFree) m_freeMusic.Add(music.id);
					List<Note> notes = noteTable[music.id];
					if(notes != null)
						music.AddNote(notes);
					else
						Debug.LogError("Can't found note of musicid : " + music.id);
				}
			} 
			// 튜토리얼 음악은 없애버린다.
			m_data.Remove(TutorialMusicID);
		}

		public void LoadMusicTexture(AssetBundle assetBundle)
		{
			if(!isTextureLoaded)
			{
				Dictionary<int, Music>.Enumerator iter = m_data.GetEnumerator();
				while(iter.MoveNext())
				{
					Music music = iter.Current.Value;
					
					// Songs that already have a texture are skipped. A missing texture asset
					// leaves the song's texture null without error.
					if(music.texture == null)
					{	
						Texture texture = assetBundle.LoadAsset(music.assetName, typeof(Texture)) as Texture;
						if(texture != null)
						{
							music.SetTexture(texture);
						}
					}
				}
				isTextureLoaded = true;
			}
		}

		public void ClearMusicTexture()
		{
			Dictionary<int, Music>.Enumerator iter = m_data.GetEnumerator();
			while(iter.MoveNext())
			{
				Music music = iter.Current.Value;
				music.SetTexture(null);
			}

			isTextureLoaded = false;
		}

		public void InitHotMusic(List<NetGetLikeMusic.HotMusic> hotmusics)
		{
			// Rankings and like counts from the previous call are zeroed first, so songs that
			// dropped off the list do not keep stale values.
			if(m_hotMusic != null) {
				for(int i=0;i<m_hotMusic.Count;i++)
				{
					Music music = null;
					if(m_data.TryGetValue(m_hotMusic[i].musicid, out music)) {
						music.hotRanking = 0;
						music.likeCount = 0;
					}
				}
				m_hotMusic.Clear();
			} else
				m_hotMusic = new List<HotMusic>(hotmusics.Count);

			for(int i=0;i<hotmusics.Count;i++)
			{
				Music music = null;
				if(m_data.TryGetValue(hotmusics[i].musicid, out music)) {
					// The rank comes from the position in the incoming list, so unknown ids leave
					// gaps. For ids [5, 99, 7] where 99 is not in m_data, song 5 gets rank 1 and
					// song 7 gets rank 3.
					music.hotRanking = i + 1;
					music.likeCount = hotmusics[i].count;
					m_hotMusic.Add(new HotMusic(hotmusics[i].musicid, hotmusics[i].count));
				}
			}
		}

		public static void Save(string savePath, TextAsset textAsset)
		{
			string fileName = Path.Combine(savePath, "MusicTable.bytes");
			Dictionary<int, Music> data = new Dictionary<int, Music>();
			ByteReader byteReader = new ByteReader(textAsset);
			BetterList<string> list = byteReader.ReadCSV();
			list = byteReader.ReadCSV();
			while(list!=null)
			{
				// Only rows whose column 10 parses to 1 are stored. A non-numeric value makes
				// int.Parse throw and aborts the save.
				bool include = int.Parse(list[10]) == 1;
				if(include){
					Music music = new Music(list.buffer);
					// Dictionary.Add throws on a repeated id, so each included row needs a
					// distinct music id.
					data.Add(music.id, music);
				}
				list = byteReader.ReadCSV();	
			}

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

		private struct HotMusic
		{
			public int musicid;
			public int like;

			public HotMusic(int musicid, int like) {
				this.musicid = musicid;
				this.like = like;
			}
		}
	}
}
