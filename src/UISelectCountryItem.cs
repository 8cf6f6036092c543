/*
 * One row of the country list. The name lives in the label text and the code is the flag sprite
 * name, so each code needs a matching sprite.
 */
using UnityEngine;
using System;

public class UISelectCountryItem : MonoBehaviour
{
    public UILabel labelName;
    public UISprite spriteFlag;

	public string countryName
    {
        get
        {
            return labelName.text;
        }

        set
        {
            labelName.text = value;
        }
    }

    public string countryCode
    {
        get
        {
            return spriteFlag.spriteName;
        }

        set
        {
            spriteFlag.spriteName = value;
            // Resizes the flag to the new sprite's native pixel size.
            spriteFlag.MakePixelPerfect();
        }
    }

    /// <summary>
    /// Static and shared by every row, so a subscriber hears clicks from all rows.
    /// </summary>
    public static Action<UISelectCountryItem> onClick;

	void Awake ()
    {
	
	}

    void OnClick()
    {
        if (onClick != null)
        {
            onClick(this);
        }
    }
}
