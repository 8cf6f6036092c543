// Stand-in for NGUI's UITexture (NGUI not available here): keeps the texture it shows.
using UnityEngine;

public class UITexture : UIBasicSprite
{
	[SerializeField] private Texture mTexture;

	public Texture mainTexture
	{
		get { return mTexture; }
		set { mTexture = value; }
	}

	/// <summary>
	/// Takes the texture's size.
	/// </summary>
	public override void MakePixelPerfect()
	{
		base.MakePixelPerfect();
		if (mTexture != null)
		{
			SetDimensions(mTexture.width, mTexture.height);
		}
	}
}
