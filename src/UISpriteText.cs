/*
 * Editor tool that turns the text field into sprites. The context action finds the Text-style font
 * and builds one child object with a SpriteRenderer for each character the font knows, taking that
 * character's width. It then lays the children out left, centered or right, scaling each width by
 * spacing. Sort order and color are copied onto every new renderer.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UISpriteText : MonoBehaviour
{
	[Serializable]
	public class TextObject
	{
		public Transform transform;
		public SpriteRenderer renderer;
		public int size = 18;
	}

	public enum Alignment
	{
		LEFT,
		CENTER,
		RIGHT
	}

	public TextObject[] textObject;
	public string text;
	public Alignment alignment = Alignment.CENTER;
	public float spacing = 1.0f;
	public int sortingOrder = -1;
	public Color color = Color.white;

	[ContextMenu("Excute Create Text")]
	private void UpdateText()
	{
		if(string.IsNullOrEmpty(text))
			return;

		// When the static Text slot is empty, the font is looked up on a scene object with that
		// name instead.
		UISpriteFont font = UISpriteFont.GetFont(UISpriteFont.FontStyle.Text);
		if(font == null)
		{
			GameObject obj = GameObject.Find("GameObject - SpriteFont");
			if(obj != null)
			{
				UISpriteFont[] spriteFonts = obj.GetComponents<UISpriteFont>();
				for(int i = 0; i < spriteFonts.Length; i++)
				{
					if(spriteFonts[i].fontStyle == UISpriteFont.FontStyle.Text)
					{
						font = spriteFonts[i];
						break;
					}
				}
			}
		}
		
		if(font == null)
		{
			Debug.LogError("can't found font");
			return;
		}
		
		List<UISpriteFont.TextFont> fonts = font.GetTextSprite(text);
		textObject = new TextObject[fonts.Count];

		Transform parent = transform;
		for (int i = 0; i < fonts.Count; i++)
		{
			GameObject obj = new GameObject();
			Transform trans = obj.transform;
			trans.parent = parent;
			trans.localPosition = Vector3.zero;
			trans.localRotation = Quaternion.identity;
			trans.localScale = Vector3.one;
			obj.layer = gameObject.layer;

			TextObject item = new TextObject();
			item = new TextObject();
			item.transform = trans;
			item.renderer = obj.AddComponent<SpriteRenderer>();
			item.renderer.sortingOrder = sortingOrder;
			item.renderer.sprite = fonts[i].sprite;
			item.renderer.color = color;
			item.size = fonts[i].width;
			// Stored in reverse, so index 0 holds the last character; LEFT and CENTER walk from
			// the highest index, putting the first character leftmost.
			textObject[fonts.Count - 1 - i] = item;
		}
		
		UpdateAlignment();
	}

	[ContextMenu("Excute Alignment")]
	private void UpdateAlignment()
	{
		float startPos = 0.0f;
		
		Vector3 pos = Vector3.zero;
		
		switch (alignment)
		{
		case Alignment.LEFT:
			for (int i = textObject.Length - 1; i >= 0; i--)
			{
				pos.x = startPos + textObject[i].size * spacing * 0.5f;
				textObject[i].transform.localPosition = pos;
				startPos += textObject[i].size * spacing;
			}
			break;
		case Alignment.RIGHT:
			for (int i = 0; i < textObject.Length; i++)
			{
				pos.x = startPos - textObject[i].size * spacing * 0.5f;
				textObject[i].transform.localPosition = pos;
				startPos -= textObject[i].size * spacing;
			}
			break;
		case Alignment.CENTER:
			// CENTER: two characters 20 wide at spacing 1 total 40, start at -20 and get centers
			// -10 and 10.
			float amount = 0;
			for(int i = 0; i < textObject.Length; i++)
			{
				amount += textObject[i].size * spacing;
			}
			
			startPos = -0.5f * (amount);
			for (int i = textObject.Length - 1; i >= 0; i--)
			{
				pos.x = startPos + textObject[i].size * spacing * 0.5f;
				textObject[i].transform.localPosition = pos;
				startPos += textObject[i].size * spacing;
			}
			break;
		}
	}
}
