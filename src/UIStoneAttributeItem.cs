/*
 * Holds one sprite and one label reference, with no behavior.
 */
using UnityEngine;

public class UIStoneAttributeItem : MonoBehaviour
{
	public UISprite sprite;
	public UILabel label;
}
