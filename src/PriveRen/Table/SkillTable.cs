/*
 * Holds primary skill definitions keyed by id, together with the secondary attributes a stone can
 * carry. The constructor first tries a CSV file in persistentDataPath and falls back to the
 * serialized dictionary in the asset bundle only when that file is missing or cannot be opened.
 * Save turns a CSV asset into that serialized form. Each CSV row becomes a PrimarySkill whose
 * display name and description are looked up through Localization on every read, so they follow
 * the current language.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;

namespace PriveRen.Table
{
    [System.Serializable]
    public class PrimarySkill
    {
        /// <summary>
        /// Parses one CSV row by fixed column position: id, attribute, grade, sprite, duration,
        /// cooldown, mana cost and value. An unparsable number throws, and float.Parse uses the
        /// invariant culture, so a dot is the decimal separator whatever the device locale.
        /// </summary>
        public PrimarySkill(BetterList<string> temp)
        {
            this.id = int.Parse(temp[0]);

            // Integer division drops the last digit, so ids that differ only in that digit share
            // text: id 1234 gives 1230, and therefore the keys skill_name_1230 and
            // skill_desc_1230.
            string _id = (this.id / 10 * 10).ToString();
            this.m_nameKey = string.Format("skill_name_{0}", _id);
            this.m_descKey = string.Format("skill_desc_{0}", _id);

            this.attribute = (PrimaryAttribute)int.Parse(temp[1]);
            this.grade = int.Parse(temp[2]);
            this.spriteName = temp[3];
            this.duration = float.Parse(temp[4], CultureInfo.InvariantCulture);
            this.coolDown = float.Parse(temp[5], CultureInfo.InvariantCulture);
            this.manaCost = float.Parse(temp[6], CultureInfo.InvariantCulture);
            this.skillValue = int.Parse(temp[7]);
        }

        public int id { get; private set; }
        public PrimaryAttribute attribute { get; private set; }
        public int grade { get; private set; }
        public string spriteName { get; private set; }
        public float duration { get; private set; }
        public float coolDown { get; private set; }
        public float manaCost { get; private set; }
        public int skillValue { get; private set; }

        private string m_nameKey;
        private string m_descKey;

        public string name { get { return Localization.Get(this.m_nameKey); } }
        public string desc { get { return Localization.Get(this.m_descKey); } }
    }

    public class SkillTable
    {
        public const string FileName = "SkillTable";
        /// <summary>
        /// Points to a .csv in the persistent data folder, which LoadTable reads as text; Save
        /// writes a .bytes file elsewhere, so the two are separate inputs.
        /// </summary>
        static readonly string localFileName = Application.persistentDataPath + "/SkillTable.csv";

        private Dictionary<int, PrimarySkill> m_data;
        private AttributeTable m_attribute;

        /// <summary>
        /// The attribute table is built first, so GetAttachableAttributs works whichever source the
        /// skills come from.
        /// </summary>
        public SkillTable(AssetBundle assetBundle)
        {
            this.m_attribute = new AttributeTable(assetBundle);

            if (this.LoadTable())
            {
                return;
            }

            TextAsset text = assetBundle.LoadAsset(FileName, typeof(TextAsset)) as TextAsset;
            if (text != null)
            {
                using (var stream = new MemoryStream(text.bytes))
                {
                    BinaryFormatter bf = new BinaryFormatter();
                    this.m_data = (Dictionary<int, PrimarySkill>)bf.Deserialize(stream);
                    stream.Close();
                }
            }
            else
            {
                this.m_data = new Dictionary<int, PrimarySkill>();

                throw new System.Exception("Can't found SkillTable");
            }
        }

        /// <summary>
        /// Returns null for an unknown id instead of throwing.
        /// </summary>
        public PrimarySkill Find(int id)
        {
            PrimarySkill skill = null;
            this.m_data.TryGetValue(id, out skill);
            return skill;
        }

        /// <summary>
        /// Copies the values into a new list, so callers can change it without touching the table;
        /// order follows dictionary enumeration.
        /// </summary>
        public List<PrimarySkill> GetSkills()
        {
            return new List<PrimarySkill>(this.m_data.Values);
        }

        /// <summary>
        /// Walks every attribute entry and keeps those whose definition contains the stone's
        /// attribute. The localized text's first placeholder gets the entry's minimum, and the
        /// second gets the maximum for the stone's grade.
        /// </summary>
        public List<AttributeInfo> GetAttachableAttributs(Stone stone)
        {
            var attributes = new List<AttributeInfo>(m_data.Count);
            var enumerator = this.m_attribute.GetEnumerator();
            while (enumerator.MoveNext())
            {
                if (enumerator.Current.Value.Contains(stone.attribute))
                {
                    var key = string.Format("skill_secondary_desc_{0}", (int)enumerator.Current.Key);
                    AttributeInfo ai = new AttributeInfo();
                    ai.attr = enumerator.Current.Key;
                    ai.descText = string.Format(Localization.Get(key), enumerator.Current.Value.minValue, enumerator.Current.Value.GetMaxValue(stone.grade));
                    attributes.Add(ai);
                }
            }
            return attributes;
        }

        /// <summary>
        /// Returns false without touching m_data when the file is absent or unreadable, which sends
        /// the constructor to the bundle; a duplicate id in the file makes Add throw.
        /// </summary>
        private bool LoadTable()
        {
            if (!File.Exists(localFileName))
                return false;

            var reader = ByteReader.Open(localFileName);
            if (reader == null)
                return false;

            m_data = new Dictionary<int, PrimarySkill>();

            var temp = reader.ReadCSV();
            temp = reader.ReadCSV();

            while (temp != null)
            {
                var skill = new PrimarySkill(temp);
                this.m_data.Add(skill.id, skill);

                temp = reader.ReadCSV();
            }

            return true;
        }

        public static void Save( string savePath, TextAsset textAsset )
        {
            // Uses the same header skip and row parsing as LoadTable, but serializes the result to
            // SkillTable.bytes under savePath, overwriting any existing file.
            string localFileName = Path.Combine(savePath, "SkillTable.bytes");
            var table = new Dictionary<int, PrimarySkill>();
            {
                var reader = new ByteReader(textAsset);
                var temp = reader.ReadCSV();
                temp = reader.ReadCSV();
                while (temp != null)
                {
                    var skill = new PrimarySkill(temp);
                    table.Add(skill.id, skill);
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
