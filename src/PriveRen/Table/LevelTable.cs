using UnityEngine;
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

using System.Collections.Generic;

namespace PriveRen.Table
{
	public class LevelTable
	{
		public const string FileName = "LevelTable";

		//1. 定義的 字段
		private LevelData m_data;
		private float m_basicHP;
		private float m_basicMP;

		//2. 構造函數
		public LevelTable (AssetBundle assetBundle)
		{	//3. 得到 載入的 assetBundle的 csv
			TextAsset textAsset = assetBundle.LoadAsset(FileName, typeof(TextAsset)) as TextAsset;
			if(textAsset != null){
				using (MemoryStream memoryStream = new MemoryStream(textAsset.bytes))          
				{
					BinaryFormatter binaryFormatter = new BinaryFormatter();
						m_data = (LevelData)binaryFormatter.Deserialize(memoryStream);
						memoryStream.Close();
				}
			} else {
				//3.1 設成 默認的 levelTable 報異常
				m_data = new LevelData();
				throw new Exception("Can't found NoteTable");
			}
					//3.2 當 HP有值 且不為空時
			m_basicHP = m_data.dicHP.ContainsKey(1) ? m_data.dicHP[1] : 1000.0F;
					//3.3 當 MP存在 且不為空時
			m_basicMP = m_data.dicMP.ContainsKey(1) ? m_data.dicMP[1] : 100.0F;
		}

		//4. 根據 sp 值 返回 等級 GetLevel
		public int GetLevel(int sp)
		{	//4.1 在 expList 裏 進行 二分搜索
			int index = m_data.expList.BinarySearch(sp);
			//4.2 沒找到 取反 得 插入位置
			return index < 0 ? ~index : index;
		}

		//5. 根據 sp 值 返回 HP
		public float GetHP(int sp)
		{	//5.1 在 expList 裏 進行 二分搜索
			int index = m_data.expList.BinarySearch(sp);
			//5.2 得到 等級
			int level = index < 0 ? ~index : index;
			//5.3 存貯的 二進製TableData裏 HP 有值
			if(m_data.dicMP.ContainsKey(level))
				return m_data.dicHP[level];
			//5.4 二進制裏 沒有 HP值 那就為空 返回默認的 HP
			return m_basicHP;
		}

		//6. 根據 sp 值 返回 MP 跟 HP 一樣 
		public float GetMP(int sp)
		{	//查 二進制裏 levelData 的 exp表 
			int index = m_data.expList.BinarySearch(sp);
			int level = index < 0 ? ~index : index;
			if(m_data.dicMP.ContainsKey(level))
				return m_data.dicMP[level];
			return m_basicMP;
		}

		//7. 返回 升一級 的比率
		public float GetNextLevelRate(int sp)
		{	//7.1 在 expList 裏 進行 二分搜索
			int index = m_data.expList.BinarySearch(sp);
			if(index < 0)
			{	//7.2 沒找到 取反 得 等級 
				int level = ~ index;
				//7.3 判斷 等級 小於 expList的長度
				if(level < m_data.expList.Count){	
					//7.4 等級與 SP 點數 比較 根據多少點升一級		
					if(level > 1) 
						return (sp - m_data.expList[level - 1]) / (float)(m_data.expList[level] - m_data.expList[level - 1]);					
					return sp / (float)m_data.expList[level];				
				}
			}
			return 0;
		}

		//把 csv 轉成 二進制文件 存到本地 
		public static void Save(string savePath, TextAsset textAsset)
		{	
			//1. 獲取本地存儲的路徑
			string fileName = Path.Combine(savePath, "LevelTable.bytes");
			LevelData data = new LevelData();
			//2. 生成一個閱讀 二進制數組
			ByteReader byteReader = new ByteReader(textAsset);
			//3. 把 csv 頭抽出
			BetterList<string> list = byteReader.ReadCSV();
			//4. 把 csv 內容抽出
			list = byteReader.ReadCSV();
			//5. 從 1級 開始
			int level = 1;
			//6. 先放一個 -1 在 expList 裏 佔位
			data.expList.Add(-1);
			//7. 把 csv 內容存到 LevelData 
			while(list!=null)
			{	//8. 等級 
				int l = int.Parse(list.buffer[0]);
				//9. EXP 一個等級要達到的 分數
				int exp = int.Parse(list.buffer[1]) - 1;
				//10. HP
				int hp = int.Parse(list.buffer[2]);
				//11. MP
				int mp = int.Parse(list.buffer[3]);
				//12. 如果 csv 裏 的等級 與 預期的等級 吻合 就存進去
				if(level == l)
				{
					data.dicHP.Add(l, hp);
					data.dicMP.Add(l, mp);
					data.expList.Add(exp);
					++level;
				}else
				{
					Debug.LogError("Invalid level table"); 
				}	

				list = byteReader.ReadCSV();	
			}

			//14. 讀完 對寫入的格式進行轉化
			using (MemoryStream memoryStream = new MemoryStream())      
			{	//從二進制流 寫到 LevelTable.bytes 裏
				BinaryFormatter binaryFormatter = new BinaryFormatter();
				//把 LevelData 序列化 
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

		//15. 關聯存儲 等級hp mp 跟 exp之間的 關係
		[Serializable]
		private class LevelData
		{
			public Dictionary<int, int> dicHP;
			public Dictionary<int, int> dicMP;
			public List<int> expList;

			public LevelData()
			{
				dicHP = new Dictionary<int, int>();
				dicMP = new Dictionary<int, int>();
				expList = new List<int>();
			}
		}
	}
}
