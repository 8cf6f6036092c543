using UnityEngine;
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Collections.Generic;

namespace PriveRen.Table
{
	public class DailyRewardTable
	{	//1. daily table 定義
		public const string FileName = "DailyRewardTable";
		
		private Dictionary<int, DailyReward> m_data = new Dictionary<int, DailyReward>();

		private int m_lastOrder = 0;

		//2. 構造函數
		public DailyRewardTable (AssetBundle assetBundle)
		{
	      	//2.1 取得存儲是csv化成二進制的本地存儲檔名.
	      	TextAsset textAsset = assetBundle.LoadAsset(FileName, typeof(TextAsset)) as TextAsset;
	      	//2.2 存判斷 daily table 是否為空	
	      	if(textAsset != null){
				using (MemoryStream memoryStream = new MemoryStream(textAsset.bytes))          
				{
					BinaryFormatter binaryFormatter = new BinaryFormatter();	//2.2.1 用 生成一 BinaryFormatter
			        m_data = (Dictionary<int, DailyReward>)binaryFormatter.Deserialize(memoryStream);	//2.2.2 BinaryFormatter 與 memoryStream準換成	Dictionary<int, DailyReward>  
					memoryStream.Close();
				}			
			}else{
				//2.3 若為空 報異常
				m_data = new Dictionary<int, DailyReward>();
				throw new Exception("Can't found DailyRewardTable");
			}

			//2.4 計算最後的 order 值
			Dictionary<int, DailyReward>.Enumerator iter = m_data.GetEnumerator();
			while(iter.MoveNext())
			{
				m_lastOrder = Mathf.Max(m_lastOrder, iter.Current.Value.order);
			}
		}

		//3. 獲取方法
		//3.1 搜索 某個 DailyReward
		public DailyReward Find(int order)	
		{
			DailyReward reward = null;
			if(m_data.TryGetValue(order, out reward))
				return reward;
			return null;
		}

		//3.2 獲取 保存在 order 最後的值
		public int lastOrder{ get { return m_lastOrder; } }

		//4. 保存 把 csv 轉成 二進制 存到本地
		public static void Save(string savePath, TextAsset textAsset)
		{	//4.1  獲取本地存儲的路徑 DailyRewardTable.bytes
			string fileName = Path.Combine(savePath, "DailyRewardTable.bytes");
			Dictionary<int, DailyReward>	data = new Dictionary<int, DailyReward>();
			ByteReader byteReader = new ByteReader(textAsset);															//4.2 生成一個閱讀 二進制數組
			BetterList<string> list = byteReader.ReadCSV();																//4.3 把 csv 頭抽出
			list = byteReader.ReadCSV();																				//4.4 把 csv 內容抽出
			//4.5 把 csv 內容存到 DailyReward 
			while(list!=null)
			{
				DailyReward reward = new DailyReward(list.buffer);														//4.5.1 生成一 DailyReward 實例，存儲 抽出 csv 的單行記錄
				data.Add(reward.order, reward);																		//4.5.2 用 DailyReward 的 order 做 key		

				list = byteReader.ReadCSV();																			//4.5.3 把 csv 的 記錄 一個個讀出來	
			}

			//4.6 對存本地的資料進行格式序列化
			using (MemoryStream memoryStream = new MemoryStream())      
			{	
				//4.6.1 用 二進製流 往 本地 進行存儲
				BinaryFormatter binaryFormatter = new BinaryFormatter();
				binaryFormatter.Serialize(memoryStream, data);
				memoryStream.Close();	
				//4.6.2 用 二進製流 往 本地 進行寫數據 到 DailyRewardTable.bytes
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
	}
}
