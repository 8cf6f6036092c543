/*
 * Tints a background texture by game mode with a colour tween. The static SetMode and SetColor
 * reach the last instance to run Awake and do nothing when there is none.
 */
using UnityEngine;

public class UIMainBG : MonoBehaviour
{
	/// <summary>
	/// Set by each Awake; OnDestroy clears it only if it still points at the instance being
	/// destroyed.
	/// </summary>
	static UIMainBG s_instance;

	public enum ColorMode
	{
		MAIN,
		BATTLE,
		MISSION,
		EASY,
		NORMAL,
		HARD,
		EXTREME,
		HIDDEN
	}


	public UITexture texture;
	public float duration = 0.2f;

	// 색상 변화
	public Color mainColor		= Color.white;
	public Color battleColor	= Color.white;
	public Color missionColor	= Color.white;
	public Color easyColor		= Color.white;
	public Color normalColor	= Color.white;
	public Color hardColor		= Color.white;
	public Color extraColor		= Color.white;
	public Color anotherColor	= Color.white;

	public static void SetMode(ColorMode colorMode)
	{
		if (s_instance != null)
			s_instance.ChangeMode(colorMode);
	}

	public static void SetColor(Color color)
	{
		if (s_instance != null)
			s_instance.ChangeColor(color);
	}

	void Awake()
	{
		s_instance = this;
	}

	void OnDestroy()
	{
		if (s_instance == this)
			s_instance = null;
	}

	public void ChangeMode(ColorMode colorMode)
	{
		if (texture != null)
		{
			// Black is kept only for a value outside the listed cases.
			Color color = Color.black;
			switch (colorMode)
			{
			case ColorMode.MAIN:	color = mainColor;		break;
			case ColorMode.BATTLE:	color = battleColor;	break;
			case ColorMode.MISSION:	color = missionColor;	break;
			case ColorMode.EASY:	color = easyColor;		break;
			case ColorMode.NORMAL:	color = normalColor;	break;
			case ColorMode.HARD:	color = hardColor;		break;
			case ColorMode.EXTREME:	color = extraColor;		break;
			case ColorMode.HIDDEN:	color = anotherColor;	break;
			}

			// Starts a colour tween on the texture's object lasting duration seconds, 0.2 by
			// default.
			TweenColor.Begin(texture.gameObject, duration, color);
		}
	}

	void ChangeColor(Color color)
	{
		if (texture != null)
		{
			TweenColor.Begin(texture.gameObject, duration, color);
		}
	}
}
