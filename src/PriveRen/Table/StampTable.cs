/*
 * Maps stamp ids to rows of five integers read from the bundled StampTable asset, and Save builds
 * that asset from a CSV sheet whose first row is a header. FindStoneNext is the only lookup, and
 * it searches by the needStone column rather than by key.
 */
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Collections.Generic;
using UnityEngine;

namespace PriveRen.Table
{
    public class StampTable
    {
        [System.Serializable]
        public class StampData
        {
            public int id;
            public int stamp;
            public int stone;
            public int refine;
            public int needStone;

            /// <summary>
            /// Reads columns 0 to 4 in order as id, stamp, stone, refine and needStone; a
            /// non-numeric cell throws FormatException.
            /// </summary>
            public StampData(BetterList<string> data)
            {
                this.id = int.Parse(data[0]);
                this.stamp = int.Parse(data[1]);
                this.stone = int.Parse(data[2]);
                this.refine = int.Parse(data[3]);
                this.needStone = int.Parse(data[4]);
            }
        }

        public const string FileName = "StampTable";

        Dictionary<int, StampData> m_data;

        /// <summary>
        /// A missing asset throws, so a constructed table always holds deserialized data.
        /// </summary>
        public StampTable(AssetBundle assetBundle)
        {
            TextAsset text = assetBundle.LoadAsset(FileName, typeof(TextAsset)) as TextAsset;
            if (text != null)
            {
                using (var stream = new MemoryStream(text.bytes))
                {
                    BinaryFormatter bf = new BinaryFormatter();
                    this.m_data = (Dictionary<int, StampData>)bf.Deserialize(stream);
                    stream.Close();
                }
            }
            else
            {
                this.m_data = new Dictionary<int, StampData>();
                throw new System.Exception("Can't found StampTable");
            }
        }

        public int Count()
        {
            return m_data.Count;
        }

        /// <summary>
        /// Scans every entry in turn and returns the first one whose needStone equals stoneid, or
        /// null if none does. If several entries share a needStone, which one is returned depends
        /// on dictionary enumeration order.
        /// </summary>
        public StampData FindStoneNext(int stoneid)
        {
            var enumerator = m_data.GetEnumerator();
            while( enumerator.MoveNext() )
            {
                if( enumerator.Current.Value.needStone == stoneid )
                {
                    return enumerator.Current.Value;
                }
            }
            return null;
        }

        /// <summary>
        /// Skips the header row and keys rows by id, so a repeated id makes Add throw. Writes
        /// StampTable.bytes under savePath, replacing any old file.
        /// </summary>
        public static void Save(string savePath, TextAsset textAsset)
        {
            string localFileName = Path.Combine(savePath, "StampTable.bytes");
            var table = new Dictionary<int, StampData>();
            {
                var reader = new ByteReader(textAsset);
                var temp = reader.ReadCSV();
                temp = reader.ReadCSV();
                while (temp != null)
                {
                    var stamp = new StampData(temp);
                    table.Add(stamp.id, stamp);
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
