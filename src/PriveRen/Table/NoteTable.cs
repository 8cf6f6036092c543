using UnityEngine;
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Collections.Generic;

namespace PriveRen.Table
{
	public class NoteTable
	{
		//1. 表 notetable
		public const string FileName = "NoteTable";

		//2. 字典 集合 musicid對應的 note表
		private Dictionary<int, List<Note>> noteDic;

		//3. NoteTable 的構造函數
		public NoteTable (AssetBundle assetBundle)
		{
			//4. 取得csv 化 二進制 存在本地 csv的名字
			TextAsset textAsset = assetBundle.LoadAsset(FileName, typeof(TextAsset)) as TextAsset;
			//5. 判斷TextAsset是否為空
			if(textAsset != null){
				//6. 讀入 NoteTable.bytes 是一個 二進制文件記錄着 musicid對應的 note table記錄
				//6.1 用 Stream數據流 byteArray 做數據參數來 開啟 二進製流
				using (MemoryStream memoryStream = new MemoryStream(textAsset.bytes))          
				{
					//6.1 生成 BinaryFormatter
					BinaryFormatter binaryFormatter = new BinaryFormatter();
					//6.2 從 NoteTable.bytes 文件裏 讀出 musicid對應的 note表
					noteDic = (Dictionary<int, List<Note>>)binaryFormatter.Deserialize(memoryStream);
					//6.3 讀完關流
					memoryStream.Close();
				}			
			} else {
				//7. 沒讀取 報異常
				noteDic = new Dictionary<int, List<Note>>();
				throw new Exception("Can't found NoteTable");
			}
		}

		//8. 取得記錄 music id 和 note表對應的
		public List<Note> this[int musicid]
		{
			get { return noteDic.ContainsKey(musicid) ? noteDic[musicid] : null; }
		}
		
		//9. 通過 musicid 取得 note表內容
		public Note this[int musicid, int noteid]
		{
			get { return noteDic.ContainsKey(musicid) ? noteDic[musicid][noteid] : null; }
		}

		//10. 把 noteDic 清空
		public void Clear()
		{
			if(noteDic != null)
				noteDic.Clear();
		}

		//11. 保存所有歌曲 字典集合  通過保存的方法  來進行 csv  二進制文件
		public static void Save(string savePath, TextAsset textAsset)
		{
			//11.1 a 本地存儲 NoteTable.bytes 的路徑
			string fileName = Path.Combine(savePath, "NoteTable.bytes");
			//11.2 b 項目 創建一個 note表 集合字典
			Dictionary<int, List<Note>> data = new Dictionary<int, List<Note>>();
			//11.3 c 定義一個 字符串 讀取 從本地 csv文件存的
			ByteReader byteReader = new ByteReader(textAsset);
			//11.4 d 把 csv文件的 頭一行 叫 csv頭  把csv  的內容 存起來
			BetterList<string> list = byteReader.ReadCSV();
			list = byteReader.ReadCSV();
			//11.5 e 排除 csv 頭 把csv主記錄 讀完  實例化一個 音符類
			while(list!=null)
			{
				//11.6 f 對csv 的內容保存進去 note
				Note note = new Note(list.buffer);
				//11.7 g 存先通過 每首歌曲的id 保存一個集合
				if(data.ContainsKey(note.musicid))
					//11.8 g1 已有這首歌 就加進去
					data[note.musicid].Add(note);
				else
				{	
					//11.9 g2 把每首歌曲 的不同 音符 保存起來
					List<Note> noteList = new List<Note>();
					//11.10 g3 加入 音符
					noteList.Add(note);
					//11.11 以 musicid 為 key 存入 data 
					data.Add(note.musicid, noteList);
				}

				list = byteReader.ReadCSV();	
			}
			//12. 一切完 存成 二進制流 數組格式
			using (MemoryStream memoryStream = new MemoryStream())      
			{
				//12.1 用 序列化二進制格式的 流
				BinaryFormatter binaryFormatter = new BinaryFormatter();
				//12.2 用 二進制流 往 內存裏 存data
				binaryFormatter.Serialize(memoryStream, data);
				//12.3 存完 關流
				memoryStream.Close();
				
				//12.4 用 二進製流  往 本地存儲 notetable文件 裏 寫
				using(FileStream fs = new FileStream(fileName, FileMode.Create))
				{	//12.5 往 notetable 裏 寫數據
					using(BinaryWriter bw = new BinaryWriter(fs))	
					{
						bw.Write(memoryStream.ToArray());		
						//12.6 結束 關流
						bw.Close();
					}					
				}							
			}	
		}
	}
}
