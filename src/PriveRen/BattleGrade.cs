/*
 * A player's battle grade worked out from battle points with the grade table: one of seven grades,
 * each in levels 1 to 3, or None below the lowest entry. Grades compare by grade, then level.
 */
namespace PriveRen
{
	public struct BattleGrade
	{
		/// <summary>
		/// The grades, numbered as in the grade table (1 to GradeTable.MaxGrade).
		/// </summary>
		public enum Type
		{
			None = 0,
			Bronze = 1,
			Silver = 2,
			Gold = 3,
			Platinum = 4,
			Diamond = 5,
			Master = 6,
			Legend = 7,
		}

		private Type m_type;
		private int m_level;

		public BattleGrade(int battlePoint)
		{
			int grade = 0;
			int level = 0;
			if (GameApp.gradeTable != null)
			{
				GameApp.gradeTable.TryFind(battlePoint, out grade, out level);
			}
			m_type = (Type)grade;
			m_level = grade > 0 ? level : 0;
		}

		public Type type
		{
			get { return m_type; }
		}

		public int level
		{
			get { return m_level; }
		}

		public string ToGradeSprite()
		{
			return string.Format("battle_grade_{0}", (int)m_type);
		}

		public string ToLevelSprite()
		{
			return m_level > 0 ? string.Format("battle_grade_level_{0}", m_level) : string.Empty;
		}

		/// <summary>
		/// The grade's name.
		/// </summary>
		public override string ToString()
		{
			return m_type.ToString();
		}

		private int order
		{
			get { return (int)m_type * 10 + m_level; }
		}

		public override bool Equals(object obj)
		{
			return obj is BattleGrade && this == (BattleGrade)obj;
		}

		public override int GetHashCode()
		{
			return order;
		}

		public static bool operator ==(BattleGrade a, BattleGrade b)
		{
			return a.order == b.order;
		}

		public static bool operator !=(BattleGrade a, BattleGrade b)
		{
			return a.order != b.order;
		}

		public static bool operator <(BattleGrade a, BattleGrade b)
		{
			return a.order < b.order;
		}

		public static bool operator >(BattleGrade a, BattleGrade b)
		{
			return a.order > b.order;
		}
	}
}
