using UnityEngine;
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

using System.Collections.Generic;

namespace PriveRen.Table
{
	public class GradeTable
	{	//1. 定義實例
		public const string FileName = "GradeTable";
		public const int MaxGrade = 7;
		public const int MaxLevel = 3;

		private List<GradeData> m_data;
		private GradeData m_min;
		private GradeData m_max;

		//2. 構造函數的 gradeTable + 二進制的處理 
		public GradeTable (AssetBundle assetBundle)
		{	//2.1 從 assetBundle 讀出 GradeTable
			TextAsset textAsset = assetBundle.LoadAsset(FileName, typeof(TextAsset)) as TextAsset;
			//2.3 讀入 GradeTable.bytes 是一個 二進制文件記錄着 所有等級
			//2.3.1 用 Stream數據流 byteArray 做數據參數來 開啟 二進製流
			if(textAsset != null){
				using (MemoryStream memoryStream = new MemoryStream(textAsset.bytes))          
				{
					//2.3.2 用 BinaryFormatter 從 binary流裏 讀數值
					BinaryFormatter binaryFormatter = new BinaryFormatter();
					//2.3.3 從 GradeTable.bytes 文件裏 讀出 所有的 等級table
					m_data = (List<GradeData>)binaryFormatter.Deserialize(memoryStream);
					//2.3.4 讀完關流
					memoryStream.Close();
				}
					
				if(m_data.Count > 0)
				{	//2.3.5 獲取 所有 等級 裏 最小的等級
					m_min = m_data[0];
					//2.3.6 讀取 所有等級 裏 最大的那個等級 
					m_max = m_data[m_data.Count - 1];
				}else
					//2.3.7  二進制流裏讀出的 gradeTable 為空的 異常
					throw new Exception("GradeTable is Empty");
			}else{
				//2.5 gradeTable 為空
				m_data = new List<GradeData>();
				//2.6 報異常
				throw new Exception("Can't found NoteTable");
			}
		}	

		//3. 操作方法
		//3.1 根據分數 找等級 
		public void TryFind(int point, out int grade, out int level)
		{	//3.1.1 分數 比 最小的 分數 小
			if(point < m_min.point)
			{	//3.1.2 返回 0
				grade = 0;
				level = 0;
			}	//3.1.3 分數 不小於 最大等級的 分數
			else if(point >= m_max.point)
			{	
				//3.1.4 返回 最大級的 grade 和 level 
				grade = m_max.grade;
				level = m_max.level;
			}else{
				//3.1.5 分數在 最小與最大 之間
				//3.1.6 默認 grade 為 0
				grade = 0;
				//3.1.7 默認 level 為 0
				level = 0;
				//3.1.8 遍曆所有 分數段 的 等級 
				for(int i = 0 ; i < m_data.Count ; ++i)
				{	//3.1.9 分數 不小於 point 且 小於 next 的 就是對應的等級
					if(point >= m_data[i].point && point < m_data[i].next)
					{	//3.1.10 返回
						grade = m_data[i].grade;
						level = m_data[i].level;
						return;
					}
				}
			}
		}

		//3.2 通過 grade ,level 查Point	
		public int GetPoint(int grade, int level)
		{	//3.2.1 遍曆 gradeTable 裏的值 
			for(int i = 0 ; i < m_data.Count ; ++i)
			{	//3.2.2 比較 grade 與 level 
				if(m_data[i].grade == grade && m_data[i].level == level){
				//3.2.3 返回 對應的 值
					return m_data[i].point;
				}
			}
			return 0;
		}

		//3.3 通過查 之前的 Grade 和 之前的 Level
		public void PrevGrade(int curGrade, int curLevel, out int grade, out int level)
		{	//3.3.1 默認 返回 當前的 Grade 和 Level 
			grade = curGrade;
			level = curLevel;
			//3.3.2 遍曆所有等級
			for(int i = 0 ; i < m_data.Count ; ++i)
			{	//3.3.3 找到 當前等級 就返回 前一個等級
				if(m_data[i].grade == curGrade && m_data[i].level == curLevel){
					return;
				}
				//3.3.4 記下 這一級 作為 前一級 
				grade = m_data[i].grade;
				level = m_data[i].level;
			}
		}

		//3.4 升一級
		public void NextGrade(int curGrade, int curLevel, out int grade, out int level)
		{	//3.4.1 遍曆所有等級	
			for(int i = 0 ; i < m_data.Count ; ++i)
			{
			//3.4.2 比較 當前等級 如果 當前等級等於 遍曆的等級
				if(m_data[i].grade == curGrade && m_data[i].level == curLevel && i + 1 < m_data.Count){
					//3.4.3 返回 下一級
					grade = m_data[i + 1].grade;
					level = m_data[i + 1].level;
					return;
				}
			}
			//3.4.4 沒有下一級 返回 當前等級
			grade = curGrade;
			level = curLevel;
		}

		//3.5 返回 升到下一級的 比率
		public float NextGradeRate(int point)
		{	//3.5.1 對容器裏的 最小值進行判斷  分數 小於 
			if(point < m_min.point)
			{	//3.5.2 返回 分數 與 最小分數 之比
				return point / (float)m_min.point;
			}
			//3.5.3 大於 容器裏最大的點數返回滿分
			if(point >= m_max.point)
				return 1f;
			//3.5.4 遍曆 所有等級點數
			for(int i = 0 ; i < m_data.Count ; ++i)
			{	//3.5.5 找到 分數所在的 分數段 返回 在段內的 比率
				if(point >= m_data[i].point && point < m_data[i].next){
					return (point - m_data[i].point) / (float)(m_data[i].next - m_data[i].point);
				}
			}
			return 0;
		}

		//4. 把 csv 轉成 二進制 用 BinaryFormatter 存到本地
		public static void Save(string savePath, TextAsset textAsset)
		{	//4.1  獲取本地存儲的路徑
			string fileName = Path.Combine(savePath, "GradeTable.bytes");
			List<GradeData> data = new List<GradeData>();
			//4.2 生成一個閱讀 二進制數組
			ByteReader byteReader = new ByteReader(textAsset);
			//4.3 把 csv 頭抽出
			BetterList<string> list = byteReader.ReadCSV();
			//4.4 把 csv 內容抽出
			list = byteReader.ReadCSV();
			//4.5 把 csv 內容存到 data 
			while(list!=null)
			{
				GradeData row = new GradeData(list.buffer);
			
				if(row.grade<1 || row.grade>MaxGrade)
				{	//報錯 處理grade超出了 MaxGrade
					throw new Exception("GradeTable save error : invalid grade");
				}else if(row.level<1 || row.level>MaxLevel)
				{	//報錯 處理level超出了 MaxLevel
					throw new Exception("GradeTable save error : invalid level");
				}

				data.Add(row);	
				list = byteReader.ReadCSV();
			}
			//4.6  排序   點數比較 
			data.Sort((GradeData o1, GradeData o2)=>{	
				return o1.point.CompareTo(o2.point);	
			});
			for(int i = 0 ; i < data.Count ; ++i)
				data[i].next = (i + 1 < data.Count) ? data[i + 1].point : data[i].point + 1;

			//4.7 對存本地的資料進行格式序列化
			using (MemoryStream memoryStream = new MemoryStream())      
			{	//存入
				BinaryFormatter binaryFormatter = new BinaryFormatter();
				binaryFormatter.Serialize(memoryStream, data);
				memoryStream.Close();	//最後關閉
				//4.8 用 二進製流 往 本地 進行存儲
				using(FileStream fs = new FileStream(fileName, FileMode.Create))
				{										
					//4.9 往 本地 進行寫數據 GradeTable.bytes
					using(BinaryWriter bw = new BinaryWriter(fs))	
					{
						bw.Write(memoryStream.ToArray());		
						bw.Close();
					}					
				}							
			}		
		}


		//5. 給 Grade 一個類 存(等級 ， 級別，點數，下一級點數)
		[Serializable]
		private class GradeData
		{
			public int grade;
			public int level;
			public int point;
			public int next;

			public GradeData(string[] _buffer)
			{
				grade = int.Parse(_buffer[0]);
				level = int.Parse(_buffer[1]);
				point = int.Parse(_buffer[2]);
				next = point + 1;
			}
		}
	}
}
