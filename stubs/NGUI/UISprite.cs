// Stand-in for NGUI's UISprite (NGUI not available here): keeps the name of the atlas sprite it shows.
using UnityEngine;

public class UISprite : UIBasicSprite
{
	[SerializeField] private string mSpriteName;

	public string spriteName
	{
		get { return mSpriteName; }
		set { mSpriteName = value; }
	}
}
