/*
 * One secondary attribute that a stone can take, with its description already filled in for the
 * stone's grade; SkillTable.GetAttachableAttributs builds the list and the refine screen shows it.
 */
namespace PriveRen.Table
{
	public class AttributeInfo
	{
		public SecondaryAttribute attr;
		public string descText;
	}
}
