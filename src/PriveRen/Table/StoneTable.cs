/*
 * Stores each stone as a packed int array keyed by id and creates a Stone object from that array
 * on every Find. Save flattens a 15-column CSV row into the array and drops empty attribute slots,
 * so the arrays vary in length.
 */
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;

namespace PriveRen.Table
{
    [System.Serializable]
    public class StoneTable
    {
        public const string FileName = "StoneTable";

        private Dictionary<int, int[]> m_data;

        public StoneTable(AssetBundle assetBundle)
        {
            TextAsset text = assetBundle.LoadAsset(FileName, typeof(TextAsset)) as TextAsset;
            if (text != null)
            {
                using (var stream = new MemoryStream(text.bytes))
                {
                    BinaryFormatter bf = new BinaryFormatter();
                    this.m_data = (Dictionary<int, int[]>)bf.Deserialize(stream);
                    stream.Close();
                }
            }
            else
            {
                this.m_data = new Dictionary<int, int[]>();
                throw new System.Exception("Can't found StoneTable");
            }
        }

        /// <summary>
        /// Builds a fresh Stone on each call and returns null for unknown ids.
        /// </summary>
        public Stone Find(int id)
        {
            int[] data;
            if (this.m_data.TryGetValue(id, out data))
            {
                return new Stone(data);
            }
            return null;
        }

        public static void Save(string savePath, TextAsset textAsset)
        {
            // Output goes to StoneTable.bytes under savePath, overwriting any existing file.
            string localFileName = Path.Combine(savePath, "StoneTable.bytes");

            var table = new Dictionary<int, int[]>();
            {
            var reader = new ByteReader(textAsset);
                var temp = reader.ReadCSV();
                temp = reader.ReadCSV();
                while (temp != null)
                {
                    // Column 0 is the id. The array starts with a 0, then column 1, then up to
                    // four triples taken from columns 2 to 13, and ends with column 14. A triple
                    // is dropped when its first value is 0 or less, and column 14 is dropped when
                    // it is 0 or less. A row with only the triple at column 2 set and column 14
                    // zero gives [0, c1, c2, c3, c4].
                    List<int> data = new List<int>(15);
                    int id = int.Parse(temp[0]);
                    int extra = int.Parse(temp[14]);
                    data.Add(0);
                    data.Add(int.Parse(temp[1]));
                    for (int index = 2; index < 14; index += 3)
                    {
                        int attr = int.Parse(temp[index]);
                        if (attr > 0)
                        {
                            data.Add(attr);
                            data.Add(int.Parse(temp[index + 1]));
                            data.Add(int.Parse(temp[index + 2]));
                        }
                    }
                    if (extra > 0)
                    {
                        data.Add(extra);
                    }
                    // A repeated id makes Add throw and stops the conversion.
                    table.Add(id, data.ToArray());
                    temp = reader.ReadCSV();
                }
            }
            using (var stream = new MemoryStream())
            {
                    BinaryFormatter bf = new BinaryFormatter();
                    bf.Serialize(stream, table);
                    stream.Close();
                using (var fsCsvFile = new FileStream(localFileName, FileMode.Create))
                using (var bnr = new BinaryWriter(fsCsvFile))
                {
                    bnr.Write(stream.ToArray());
                    bnr.Close();
                }
            }
        }
    }
}
