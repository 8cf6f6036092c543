/*
 * Fills a stone's info panel with a main text block (description, refine count, mana cost,
 * cooldown) plus up to four active and four passive secondary-attribute rows. SetStone writes all
 * the text, shows only the rows it filled and hides any section header with no rows. It then asks
 * the UITable to reposition. The table's reposition callback is forwarded to onReposition so a
 * parent can relayout afterwards.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Text;
using PriveRen;

public class UIStoneInfoAttribute : MonoBehaviour
{
	public UITable infoTable;
	public UILabel mainAtrribute;
	public GameObject activeLabel;
	public GameObject passiveLabel;

	public UILocalizeLabels localLabels;

	public Action onReposition;

	[Serializable]
	public class AttributeInfo
	{
		/// <summary>
		/// Row root; SetStone shows it only when the row was filled.
		/// </summary>
		public GameObject gameObject;

		[SerializeField] UISprite sprite;
		[SerializeField] UILabel label;

		public string spriteName	{ set { sprite.spriteName = value; } }
		public string text	{ get { return label.text; } set { label.text = value; } }
	}

	/// <summary>
	/// Four slots each, all read by SetStone's hiding loops, so every element must be assigned in
	/// the inspector.
	/// </summary>
	public AttributeInfo[] activeInfo = new AttributeInfo[4];
	public AttributeInfo[] passiveInfo = new AttributeInfo[4];

	void Awake()
	{
		infoTable.onReposition = OnReposition;
	}

	void OnReposition()
	{
		if(onReposition != null)
			onReposition();
	}

	public void SetStone(Stone stone)
	{
		StringBuilder sb = new StringBuilder();

		sb.AppendLine(stone.descDetail);
		// Opens an NGUI color tag that stays open until the final [-], so every following line
		// uses it; nested [ffffff]...[-] spans color the values.
		sb.AppendLine("[aaaaaa]");

		// Item stones skip the refine line; others show the secondary count over refineMaxCount,
		// using 0 when secondary is null.
		if (stone.type != StoneType.Item)
			sb.AppendLine(string.Format("{0} : [ffffff]{1}[-] / [ffffff]{2}[-]",
			                            localLabels.GetText(5), 
			                            (stone.secondary != null) ? stone.secondary.Count : 0,
			                            stone.refineMaxCount));
		
		// With a bonus, the line shows the current cost, then in parentheses the base (cost plus
		// bonus) minus the bonus. With g2 formatting, cost 3 and bonus 1 print as "3 (4 -1)".
		if(stone.manaCostBonus > 0f)
			sb.AppendLine(string.Format("{0} : [ffffff]{1:g2}[-] ([d8ff27]{2:g2} -{3:g2}[-])", 
			                             localLabels.GetText(1),
			                             stone.manaCost, 
			                             stone.manaCost + stone.manaCostBonus, 
			                             stone.manaCostBonus));
		else
			sb.AppendLine(string.Format("{0} : [ffffff]{1:g2}[-]", 
			                             localLabels.GetText(1),
			                             stone.manaCost));

		// Same layout for cooldown, but Append leaves no trailing newline after the last line.
		if(stone.coolDownBonus > 0f)
			sb.Append(string.Format("{0} : [ffffff]{1:g2} sec[-] ([d8ff27]{2:g2} -{3:g2} sec[-])", 
			                         localLabels.GetText(2),
			                         stone.coolDown, 
			                         stone.coolDown + stone.coolDownBonus, 
			                         stone.coolDownBonus));
		else
			sb.Append(string.Format("{0} : [ffffff]{1:g2} sec[-]", 
			                         localLabels.GetText(2),
			                         stone.coolDown));

		sb.Append("[-]");

		mainAtrribute.text = sb.ToString();

		int activeIndex = 0;
		int passiveIndex = 0;

		if(stone.secondary != null)
		{
			foreach(KeyValuePair<SecondaryAttribute, Stone.SecondaryData> pair in stone.secondary)
			{
				// passive
				if(pair.Key.IsPassive())
				{
					// Attributes past four of a kind are logged and dropped; a fifth passive is
					// skipped while later actives still fill their rows.
					if(passiveIndex >= passiveInfo.Length)
					{
						Debug.LogError("passive array is full !!!");
						continue;
					}

					AttributeInfo info = passiveInfo[passiveIndex++];

					info.spriteName = pair.Key.ToSprite();

					// Fixed values get localized label 5, the refine line's label, appended in
					// parentheses.
					if(pair.Value.isFixed)
						info.text = string.Format("{0} ({1})", 
						                          pair.Key.ToDescription(pair.Value.value),
						                          localLabels.GetText(5));
					else
						info.text = pair.Key.ToDescription(pair.Value.value);
				}
				// active
				else
				{
					if(activeIndex >= activeInfo.Length)
					{
						Debug.LogError("active array is full !!!");
						continue;
					}

					AttributeInfo info = activeInfo[activeIndex++];

					info.spriteName = pair.Key.ToSprite();
					info.text = pair.Key.ToDescription(pair.Value.value);

					if(pair.Value.isFixed)
						info.text = string.Format("{0} ({1})", 
						                          pair.Key.ToDescription(pair.Value.value),
						                          localLabels.GetText(5));
					else
						info.text = pair.Key.ToDescription(pair.Value.value);
				}
			}
		}

		activeLabel.SetActive(activeIndex > 0);
		passiveLabel.SetActive(passiveIndex > 0);

		// Rows past the filled count are hidden, so rows left over from a previous stone never
		// show.
		for(int i=0; i<activeInfo.Length; ++i)
			activeInfo[i].gameObject.SetActive(i < activeIndex);

		for(int i=0; i<passiveInfo.Length; ++i)
			passiveInfo[i].gameObject.SetActive(i < passiveIndex);

		// Requests a relayout; the table then calls OnReposition, which forwards to onReposition.
		infoTable.repositionNow = true;
	}
}
