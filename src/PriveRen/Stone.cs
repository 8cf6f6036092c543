/*
 * Models a skill stone built from a packed integer array. The primary skill comes from
 * GameApp.skillTable, and optional secondary attributes add cooldown, mana cost and damage bonuses
 * that are computed once in the constructor. The stone's type (Basic, Advanced, Epic or Item)
 * comes from how many secondary attributes were read and whether a trailing amount value remains.
 * StoneTypeExtensions turns that type into a sprite name and tint. Most properties forward to the
 * primary skill, while descDetail builds a localized, color-marked description on demand and
 * caches it per Localization.language.
 */
using System.Collections.Generic;
using UnityEngine;
using PriveRen.Table;
using System;

namespace PriveRen
{
	public enum StoneType
	{
		Basic,
		Advanced,
		Epic,
        Item,
	}

	public static class StoneTypeExtensions
	{
		/// <summary>
		/// Item has no case here, so it falls through to an empty sprite name, as does any value
		/// outside the enum.
		/// </summary>
		public static string ToSprite(this StoneType type)
		{
			switch (type)
			{
                case StoneType.Basic: return "Stone_Type_A";
                case StoneType.Advanced: return "Stone_Type_B";
                case StoneType.Epic: return "Stone_Type_C";
			}

			return string.Empty;
		}

		public static Color ToColor(this StoneType type)
		{
			switch (type)
			{
				case StoneType.Basic:    return Color.white;
				case StoneType.Advanced: return new Color32(167, 255, 0, 255);
				case StoneType.Epic:     return new Color32(43, 237, 255, 255);
                case StoneType.Item:     return new Color32(255, 133, 23, 255);
			}

			return Color.white;
		}
	}

	public class Stone
	{
        /// <summary>
        /// Highest grade: the rank arrays below hold MaxGrade + 1 entries so they can be indexed by
        /// grade directly, and AttributeTable reads one maximum value per grade up to this count.
        /// </summary>
        public const int MaxGrade = 7;

        /// <summary>
        /// Indexed directly by grade, so grade 1 maps to Stone_RankC and grade 7 to Stone_RankS4.
        /// Entry 0 is empty for grade 0, and the length must stay in step with _RankText.
        /// </summary>
        private static readonly string[] _RankSprite = new string[] {
            string.Empty, "Stone_RankC", "Stone_RankB","Stone_RankA", "Stone_RankS", "Stone_RankS2","Stone_RankS3","Stone_RankS4"
        };
        private static readonly string[] _RankText    = new string[] {
            string.Empty, "C", "B", "A", "S", "S2", "S3", "S4"
        };

		/// <summary>
		/// Value of one secondary attribute as read from the stone array. For Cooldown, ManaCost
		/// and Damage the value is a percentage of the matching primary stat.
		/// </summary>
		public struct SecondaryData
		{
			public int  value;
			public bool isFixed;
			
			/// <summary>
			/// isFixed arrives as an int flag, and only exactly 1 counts as true, so 2 or -1 read
			/// as false.
			/// </summary>
			public SecondaryData(int value, int isFixed)
			{
				this.value   = value;
				this.isFixed = isFixed == 1;
			}
		}

		int m_uid;
        int m_amount;	 
        StoneType m_type; 
		float m_coolDownBonus;
		float m_manaCostBonus;
		float m_damageBonus;
		PrimarySkill m_primary;
		/// <summary>
		/// Null until the array constructor reads at least one attribute triple, so callers of
		/// secondary must handle null; Contains already does.
		/// </summary>
		Dictionary<SecondaryAttribute, SecondaryData> m_secondary;
		string             m_descDetail;
		/// <summary>
		/// Language that m_descDetail was built for. descDetail compares it with
		/// Localization.language on each read, so the cached text is rebuilt after a language
		/// change.
		/// </summary>
		string             m_language = string.Empty;

		/// <summary>
		/// Builds a stone from a skill id alone: uid and amount stay 0, no secondary attributes
		/// exist, and type keeps the enum default Basic.
		/// </summary>
		public Stone(int id)
		{
			m_primary = GameApp.skillTable.Find(id);
		}

		/// <summary>
		/// The layout is uid, skill id, then triples of attribute, value and isFixed, then an
		/// optional amount. For example, {5, 1001, 2, 20, 0} gives uid 5, one secondary and type
		/// Advanced, while {5, 1001, 3} gives no secondaries, amount 3 and type Item.
		/// </summary>
		public Stone(int[] data)
		{
			int index = 0;

			m_uid = data[index++];
			m_primary = GameApp.skillTable.Find(data[index++]);

			// A triple is read only while at least three values remain. One or two leftover values
			// are never taken as an attribute and fall to the amount check below.
			while (index + 2 < data.Length)
			{
				if (m_secondary == null)
				{
					m_secondary = new Dictionary<SecondaryAttribute, Stone.SecondaryData>();
				}

				SecondaryAttribute attr   = (SecondaryAttribute)data[index++];
				int                value  = data[index++];
				// The loop guard ensures a third value exists, so isFixed is read from the array
				// here.
				int                isFixed = index < data.Length ? data[index++] : 0;

				// A repeated attribute keeps its first value. The whole triple has already been
				// consumed, so parsing stays aligned with the next one.
				if (m_secondary.ContainsKey(attr))
				{
					Debug.LogWarning(string.Format("same key - id:{0}, sub attr:{1}", m_primary, attr));
					continue;
				}

				m_secondary.Add(attr, new SecondaryData(value, isFixed));

				// Bonuses are stored as absolute amounts: a primary coolDown of 10 with a Cooldown
				// value of 20 stores 2, and the coolDown property then reports 8. Other attributes
				// are stored but add no bonus here.
				switch (attr)
				{
				case SecondaryAttribute.Cooldown: m_coolDownBonus = m_primary.coolDown * (value * 0.01f); break;
				case SecondaryAttribute.ManaCost: m_manaCostBonus = m_primary.manaCost * (value * 0.01f); break;
				case SecondaryAttribute.Damage:   m_damageBonus   = m_primary.skillValue * (value * 0.01f); break;
				}
			}

			// A leftover value means the array carried an amount, which marks the stone as Item
			// even if it also had secondaries. With two leftovers, only the first is read.
			if (index < data.Length)
			{
				m_amount = data[index];
				m_type   = StoneType.Item;
			}
			else if (m_secondary != null)
			{
				// Three or more distinct secondaries make an Epic stone, and one or two make an
				// Advanced one.
				if (m_secondary.Count >= 3)
				{
					m_type = StoneType.Epic;
				}
				else if (m_secondary.Count > 0)
				{
					m_type = StoneType.Advanced;
				}
				else
				{
					m_type = StoneType.Basic;
				}
			}
			else
			{
				m_type = StoneType.Basic;
			}
		}

		public int uid { get { return m_uid; } }
		public int id { get { return m_primary.id; } }
        public int amount { get { return m_amount; } set { m_amount = value; } }
        public StoneType type { get { return m_type; } }
        public Color typeColor { get { return m_type.ToColor(); } }
        public int grade { get { return m_primary.grade; } }
        public string spriteName { get { return m_primary.spriteName; } }
        public PrimaryAttribute attribute { get { return m_primary.attribute; } }
        public float duration { get { return m_primary.duration; } }
        public int primaryValue { get { return m_primary.skillValue; } }
        public string name { get { return m_primary.name; } }
        public string descSimple { get { return m_primary.desc; } }
        public string typeSpriteName { get { return m_type.ToSprite(); } }
        public string gradeSpriteName { get { return string.Empty; } }
        /// <summary>
        /// Grades 1 to 7 map to C through S4, and grade 0 or any grade past the table gives an
        /// empty string.
        /// </summary>
        public string rankText
        {
            get
            {
                return m_primary.grade < _RankText.Length ? _RankText[m_primary.grade] : string.Empty;
            }
        }
        public string rankSpriteName
        {
            get
            {
                return m_primary.grade < _RankSprite.Length ? _RankSprite[m_primary.grade] : string.Empty;
            }
        }
        /// <summary>
        /// The cooldown and mana cost bonuses reduce the base value, while the damage bonus adds to
        /// it.
        /// </summary>
        public float coolDown { get { return m_primary.coolDown - m_coolDownBonus; } }
        public float manaCost { get { return m_primary.manaCost - m_manaCostBonus; } }
        public float damage { get { return m_primary.skillValue + m_damageBonus; } }
		public float coolDownBonus { get { return m_coolDownBonus; } }
		public float manaCostBonus { get { return m_manaCostBonus; } }
		public float damageBonus { get { return m_damageBonus; } }
		public Dictionary<SecondaryAttribute, SecondaryData> secondary { get { return m_secondary; } }
		/// <summary>
		/// Returns the cached text only when it was built for the current Localization.language.
		/// Otherwise BuildDescription rebuilds it and refreshes the cache.
		/// </summary>
		public string descDetail { get { return m_descDetail != null && m_language == Localization.language ? m_descDetail : BuildDescription(); } }
	    /// <summary>
	    /// Grades 1 and 2 allow 2 refines, 3 to 5 allow 3, and 6 and 7 allow 4; any other grade
	    /// allows none.
	    /// </summary>
	    public int refineMaxCount
        {
            get
            {
                switch (grade)
                {
                    case 1:
                    case 2: return 2;
                    case 3:
                    case 4:
                    case 5: return 3;
                    case 6:
                    case 7: return 4;
                }

                return 0;
            }
        }

		public bool Contains(SecondaryAttribute attr)
		{
			return m_secondary != null ? m_secondary.ContainsKey(attr) : false;
		}

		private string BuildDescription()
		{
			// The localized format string is keyed by the numeric attribute. Its placeholders must
			// match the arguments chosen in the switch below: one value for Heal and Meteor,
			// duration then value for Shiled, Blizzard, Bomb, Thunder and Poison, and only
			// duration for Quake through Friendly.
			string primaryDesc = Localization.Get(string.Format("skill_primary_attr_{0}", (int)attribute));
            string valueText = string.Empty;
			string durationText = string.Empty;

            if (attribute.IsDamage())
			{
				// With a bonus, the text shows the total followed by base+bonus, so a base of 100
				// with a bonus of 15 shows as 115(100+15). Without a bonus, only the total
				// appears.
				if (m_damageBonus > 0f)
				{
					valueText = string.Format("[d8ff27]{0}[-]([d8ff27]{1}+{2}[-])", damage, primaryValue, m_damageBonus);
				}
				else
				{
					valueText = string.Format("[d8ff27]{0}[-]", damage);
				}
			}
			else if (attribute == PrimaryAttribute.Heal || attribute == PrimaryAttribute.Shiled)
			{
				// Heal and shield amounts are shown as a percentage of the raw primary value,
				// without secondary bonuses.
				valueText = string.Format("[d8ff27]{0}%[-]", primaryValue);
			}

			// A zero duration leaves durationText empty, so a format that expects a duration
			// renders nothing in that slot.
			if (m_primary.duration > 0f)
			{
				durationText = string.Format("[d8ff27]{0}[-]", m_primary.duration);
			}

			switch (attribute)
			{
                case PrimaryAttribute.Heal:     m_descDetail = string.Format(primaryDesc, valueText); break;
                case PrimaryAttribute.Shiled:   m_descDetail = string.Format(primaryDesc, durationText, valueText); break;
                case PrimaryAttribute.Dispel:   m_descDetail = primaryDesc; break;
                case PrimaryAttribute.Meteor:   m_descDetail = string.Format(primaryDesc, valueText); break;
                case PrimaryAttribute.Blizzard: m_descDetail = string.Format(primaryDesc, durationText, valueText); break;
                case PrimaryAttribute.Bomb:     m_descDetail = string.Format(primaryDesc, durationText, valueText); break;
                case PrimaryAttribute.Thunder:  m_descDetail = string.Format(primaryDesc, durationText, valueText); break;
                case PrimaryAttribute.Poison:   m_descDetail = string.Format(primaryDesc, durationText, valueText); break;
                case PrimaryAttribute.Quake:    m_descDetail = string.Format(primaryDesc, durationText); break;
                case PrimaryAttribute.Cloud:    m_descDetail = string.Format(primaryDesc, durationText); break;
                case PrimaryAttribute.Flash:    m_descDetail = string.Format(primaryDesc, durationText); break;
                case PrimaryAttribute.Speed:    m_descDetail = string.Format(primaryDesc, durationText); break;
                case PrimaryAttribute.Silence:  m_descDetail = string.Format(primaryDesc, durationText); break;
                case PrimaryAttribute.Friendly: m_descDetail = string.Format(primaryDesc, durationText); break;
                default:                        m_descDetail = primaryDesc; break;
			}

			// Recording the language here is what lets descDetail serve the cache until the
			// language changes.
			m_language = Localization.language;

			return m_descDetail;
		}

		/// <summary>
		/// Returns the secondary attributes of other that this stone lacks, mapped to other's
		/// values. The result is empty when other has none, and it holds all of other's attributes
		/// when this stone has none.
		/// </summary>
		public Dictionary<SecondaryAttribute, int> GetNewAttributes(Stone other)
		{
			Dictionary<SecondaryAttribute, int> results = new Dictionary<SecondaryAttribute, int>();

			if (other.secondary != null)
			{
				Dictionary<SecondaryAttribute, SecondaryData>.Enumerator e = other.secondary.GetEnumerator();

				while (e.MoveNext())
				{
					if (m_secondary != null)
					{
						if (m_secondary.ContainsKey(e.Current.Key))
						{
							continue;
						}
					}

					results.Add(e.Current.Key, e.Current.Value.value);
				}
			}

			return results;
		}
	}
}
