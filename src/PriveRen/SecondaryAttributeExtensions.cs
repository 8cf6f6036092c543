/*
 * Sorts skill attributes into groups and turns them into UI text. IsSelf covers the four Passive
 * values plus cooldown, mana cost, damage, vampire and the regeneration values. IsAttack covers
 * the four remaining effects, and IsPassive is a subset of IsSelf. ToSprite and ToDescription map
 * each attribute to a sprite name and a localized sentence.
 */
namespace PriveRen
{
	public static class SecondaryAttributeExtensions
	{
		public static bool IsSelf(this SecondaryAttribute attr) //버프인지 검사
		{
			switch(attr)
			{
			case SecondaryAttribute.Cooldown:
			case SecondaryAttribute.ManaCost:
			case SecondaryAttribute.Damage:
			case SecondaryAttribute.Vampire:
			case SecondaryAttribute.RegenerationHP:
			case SecondaryAttribute.RegenerationMP:
			case SecondaryAttribute.PassiveBarrier:
			case SecondaryAttribute.PassiveCapsule:
			case SecondaryAttribute.PassiveMaxHP:
			case SecondaryAttribute.PassiveMaxMP:
				return true;

			// Values outside the ten listed give false, including every attack attribute.
			default:
				return false;
			}
		}

		public static bool IsAttack(this SecondaryAttribute attr) //공격인지 검사
		{
			switch(attr)
			{
			case SecondaryAttribute.Disease:
			case SecondaryAttribute.ManaBurn:
			case SecondaryAttribute.Fast:
			case SecondaryAttribute.Slow:
				return true;

			// IsSelf and IsAttack never both return true for the same value.
			default:
				return false;
			}
		}

		public static string ToSprite(this SecondaryAttribute attr) //어트리뷰트 텍스쳐 이름
		{
			switch(attr)
			{
			case SecondaryAttribute.Cooldown:
				return "Buff_Cooldown";
			case SecondaryAttribute.ManaCost:
				return "Buff_ManaCost";
			case SecondaryAttribute.Damage:
				return "Buff_Damage";
			case SecondaryAttribute.Vampire:
				return "Buff_Vampire";
			case SecondaryAttribute.Disease:
				return "Buff_Disease";
			case SecondaryAttribute.ManaBurn:
				return "Buff_ManaBurn";
			case SecondaryAttribute.Fast:
				return "Buff_Fast";
			case SecondaryAttribute.Slow:
				return "Buff_Slow";
			// Passive sprite names drop the Passive word: PassiveCapsule maps to Buff_Capsule, and
			// RegenerationHP maps to Buff_RegenHP.
			case SecondaryAttribute.PassiveCapsule:
				return "Buff_Capsule";
			case SecondaryAttribute.PassiveBarrier:
				return "Buff_Barrier";
			case SecondaryAttribute.PassiveMaxHP:
				return "Buff_MaxHP";
			case SecondaryAttribute.PassiveMaxMP:
				return "Buff_MaxMP";
			case SecondaryAttribute.RegenerationHP:
				return "Buff_RegenHP";
			case SecondaryAttribute.RegenerationMP:
				return "Buff_RegenMP";
			}

			// Attributes without a sprite give an empty string instead of an exception.
			return string.Empty;
		}

		public static bool IsPassive(this SecondaryAttribute attr)
		{
			if(attr == SecondaryAttribute.PassiveBarrier ||
				attr == SecondaryAttribute.PassiveCapsule ||
				attr == SecondaryAttribute.PassiveMaxHP ||
				attr == SecondaryAttribute.PassiveMaxMP)
				return true;

			return false;
		}

		public static string ToDescription(this SecondaryAttribute attr, int value)
		{
			// The lookup key uses the attribute's numeric value, so an attribute with value 3
			// reads skill_secondary_attr_3. The lookup runs even when the switch below returns
			// empty.
			string fmt = global::Localization.Get(string.Format("skill_secondary_attr_{0}", (int)attr));
			string valueString = string.Empty;

			switch(attr)
			{
			case SecondaryAttribute.Cooldown:
				// Rates get a percent sign, so Damage with 15 becomes [d8ff27]15%[-]. Fast, Slow,
				// Capsule and Barrier show the bare number, and max HP and MP show a leading plus.
				valueString = string.Format("[d8ff27]{0}%[-]", value);
				break;
			case SecondaryAttribute.ManaCost:
				valueString = string.Format("[d8ff27]{0}%[-]", value);
				break;
			case SecondaryAttribute.Damage:
				valueString = string.Format("[d8ff27]{0}%[-]", value);
				break;
			case SecondaryAttribute.Vampire:
				valueString = string.Format("[d8ff27]{0}%[-]", value);
				break;
			case SecondaryAttribute.Disease:
				valueString = string.Format("[d8ff27]{0}%[-]", value);
				break;
			case SecondaryAttribute.ManaBurn:
				valueString = string.Format("[d8ff27]{0}%[-]", value);
				break;
			case SecondaryAttribute.Fast:
				valueString = string.Format("[d8ff27]{0}[-]", value);
				break;
			case SecondaryAttribute.Slow:
				valueString = string.Format("[d8ff27]{0}[-]", value);
				break;
			case SecondaryAttribute.PassiveCapsule:
				valueString = string.Format("[d8ff27]{0}[-]", value);
				break;
			case SecondaryAttribute.PassiveBarrier:
				valueString = string.Format("[d8ff27]{0}[-]", value);
				break;
			case SecondaryAttribute.PassiveMaxHP:
				valueString = string.Format("[d8ff27]+{0}[-]", value);
				break;
			case SecondaryAttribute.PassiveMaxMP:
				valueString = string.Format("[d8ff27]+{0}[-]", value);
				break;
			case SecondaryAttribute.RegenerationHP:
				valueString = string.Format("[d8ff27]{0}%[-]", value);
				break;
			case SecondaryAttribute.RegenerationMP:
				valueString = string.Format("[d8ff27]{0}%[-]", value);
				break;
			default:
				// Unlisted attributes skip formatting and return an empty string.
				return string.Empty;
			}

			// The localized text must hold a {0} slot for the value; a higher slot such as {1}
			// would make string.Format throw.
			return string.Format(fmt, valueString);
		}
	}
}
