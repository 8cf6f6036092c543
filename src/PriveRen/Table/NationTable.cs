using UnityEngine;
using System;
using System.IO;
using System.Xml;
using System.Runtime.Serialization.Formatters.Binary;
using System.Collections.Generic;

namespace PriveRen.Table
{
	public class NationTable
	{
		public const string FileName = "NationTable";

		private Dictionary<string, string> m_data = new Dictionary<string, string>();

		public NationTable (AssetBundle assetBundle)
		{	//1. 讀取 二進制 的 NationTable
			TextAsset textAsset = assetBundle.LoadAsset(FileName, typeof(TextAsset)) as TextAsset;
			if(textAsset != null){
				using (MemoryStream memoryStream = new MemoryStream(textAsset.bytes))          
				{
					BinaryFormatter binaryFormatter = new BinaryFormatter();
					m_data = (Dictionary<string, string>)binaryFormatter.Deserialize(memoryStream);
					memoryStream.Close();
				}			
			} else {
				m_data = new Dictionary<string, string>();
				throw new Exception("Can't found NationTable");
			}
		}
	
		public int Count { get { return m_data.Count; } }

		public Dictionary<string, string>.Enumerator GetEnumerator()
		{
			return m_data.GetEnumerator();
		}

		public string FindName(string code)
		{
			string countryname = null;
			//用 國家代碼 在 m_data 裏 搜 國家名
			if(m_data.TryGetValue(code, out countryname))
				return countryname;
			return string.Empty;
		}

		//把 xml 轉成 二進制 存到本地
		public static void Save(string savePath, TextAsset textAsset)
		{
			string fileName = Path.Combine(savePath, "NationTable.bytes");
			// 실제 스는 테이블 Value를 Country Name으로 한다.
			Dictionary<string, string> data = new Dictionary<string, string>();

			//2. 把 xml文件 讀取到 xmldocument裏 
			XmlDocument xml = new XmlDocument();
			xml.XmlResolver = null;
			xml.LoadXml(textAsset.text);
			//3. 把 xml文件 讀取出來 只存 國家的 代碼 和 名字
			XmlNodeList NationNodes = xml.SelectNodes("ISO_3166-1_List_en/ISO_3166-1_Entry");
			
			for(int i=0;i<NationNodes.Count;i++)
			{	
				//讀出 國家的 代碼 和 名字
				string countrycode = NationNodes[i].SelectSingleNode("ISO_3166-1_Alpha-2_Code_element").InnerText;
				string countryName = NationNodes[i].SelectSingleNode("ISO_3166-1_Country_name").InnerText;
						//4. key值 為 國家的 代碼， 值為 國家的名字
				data.Add(countrycode, countryName);
			}
			//8. 把 Dic 序列化
			using (MemoryStream memoryStream = new MemoryStream())      
			{	
				//9. 存成 二進製 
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
	}
}
