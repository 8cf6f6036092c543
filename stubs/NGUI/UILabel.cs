// Stand-in for NGUI's UILabel (NGUI not available here): keeps its text and text settings; nothing is laid out or drawn.
using System.Text.RegularExpressions;
using UnityEngine;

public class UILabel : UIWidget
{
	[SerializeField] private string mText = string.Empty;
	[SerializeField] private int mSpacingX = 0;
	[SerializeField] private int mSpacingY = 0;

	/// <summary>
	/// Never null: null becomes "".
	/// </summary>
	public string text
	{
		get { return mText; }
		set { mText = value ?? string.Empty; }
	}

	public int spacingX
	{
		get { return mSpacingX; }
		set { mSpacingX = value; }
	}

	public int spacingY
	{
		get { return mSpacingY; }
		set { mSpacingY = value; }
	}

	/// <summary>
	/// With no text layout here, a touch anywhere on the label hits its first [url=...] link; null when it has none.
	/// </summary>
	public string GetUrlAtPosition(Vector3 worldPos)
	{
		Match match = Regex.Match(mText, @"\[url=([^\]]*)\]");
		return match.Success ? match.Groups[1].Value : null;
	}
}
