/*
 * Holds the digit and character sprites for one font style. Awake registers the instance in a
 * static slot for its style and OnDestroy clears that slot, so number and text renderers fetch a
 * font through GetFont by style. A later instance of the same style replaces the earlier one in
 * the slot.
 */
using UnityEngine;
using System.Collections.Generic;

public class UISpriteFont : MonoBehaviour
{
	public enum FontStyle
	{
		Normal,
		Bold,
		ShadowBold,
		Text
	}

	[System.Serializable]
	public class TextFont
	{
		public string text;
		public Sprite sprite;
		public int width = 20;
	}

	public static UISpriteFont normalFont = null;
	public static UISpriteFont boldFont = null;
	public static UISpriteFont shadowBoldFont = null;
	public static UISpriteFont textFont = null;

	public FontStyle fontStyle;
	[SerializeField]
	private Sprite[] numFonts;
	[SerializeField]
	private TextFont[] textFonts;

	private Dictionary<char, TextFont> m_textDic;

	public static UISpriteFont GetFont(FontStyle fontStyle)
	{
		switch (fontStyle)
		{
			case FontStyle.Normal: return normalFont;
			case FontStyle.Bold: return boldFont;
			case FontStyle.ShadowBold: return shadowBoldFont;
			case FontStyle.Text: return textFont;
			default: break;
		}
		
		return null;
	}

	/// <summary>
	/// The number renderers index this with a single decimal digit, 0 to 9.
	/// </summary>
	public Sprite this[int id] { get { return numFonts[id]; } }

	public List<TextFont> GetTextSprite(string text)
	{
		// The lookup is built on first use, keyed by the first character of each entry's text;
		// Dictionary.Add throws if two entries share that character.
		if(m_textDic == null)
		{
			m_textDic = new Dictionary<char, TextFont>();
			for(int i = 0; i < textFonts.Length; i++)
			{
				m_textDic.Add(textFonts[i].text[0], textFonts[i]);
			}
		}
		List<TextFont> result = new List<TextFont>();
		TextFont font;
		// Characters with no entry are skipped, so the result can be shorter than the text: "A?B"
		// gives two sprites if only A and B are defined.
		for (int i = 0; i < text.Length; i++)
		{
			if (m_textDic.TryGetValue(text[i], out font))
			{
				result.Add(font);
			}
		}

		return result;
	}

	void Awake()
	{
		switch (fontStyle)
		{
			case FontStyle.Normal: normalFont = this; break;
			case FontStyle.Bold: boldFont = this; break;
			case FontStyle.ShadowBold: shadowBoldFont = this; break;
			case FontStyle.Text: textFont = this; break;
			default: break;
		}
	}

	void OnDestroy()
	{
		switch (fontStyle)
		{
			case FontStyle.Normal: normalFont = null; break;
			case FontStyle.Bold: boldFont = null; break;
			case FontStyle.ShadowBold: shadowBoldFont = null; break;
			case FontStyle.Text: textFont = null; break;
			default: break;
		}
	}
}
