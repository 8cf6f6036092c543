/*
 * Popup that shows one gem: Open sets it on the UIStone view, and enabling plays the open tween.
 */
using UnityEngine;


public class UIStoneInvenRefineComplete : UIPopupPanel
{
	public UIStone		stoneUI;

	void OnEnable()
	{
		OpenTween(null);
	}

	public void OnButtonClose()
	{
		CloseTween();
	}

	public void Open(PriveRen.Stone stone)
	{
		stoneUI.stone = stone;
		gameObject.SetActive(true);
	}
}
