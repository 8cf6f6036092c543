/*
 * Cycles random localized tips: every localization key with the prefix is a candidate, and a new
 * one is picked every duration seconds; modes without tips just clear the label.
 */
using UnityEngine;
using System.Collections;
using System.Linq;
using PriveRen;

public class UIGameTips : MonoBehaviour
{
	public UILabel labelTip;
	public string localKeyPrefix = "gametip_";
	public float duration = 5f;

	void Awake()
	{

	}

	void OnEnable()
	{
		switch (PlayInfo.gameMode)
		{
		case GameMode.NONE
		:case GameMode.TUTORIAL
		:case GameMode.TOOL
			:
			labelTip.text = string.Empty;
			break;
		default:
			StartCoroutine(UpdateTip());
			break;
		}
	}

	IEnumerator UpdateTip()
	{
		var keys = from key in Localization.dictionary.Keys
				   where key.StartsWith(localKeyPrefix)
				   select key;

		var keyList = keys.ToList();
		if (keyList.Count > 0)
		{
			while (true)
			{
				// Picks are independent, so the same tip can show twice in a row; the int Range
				// upper bound is exclusive.
				int index = UnityEngine.Random.Range(0, keyList.Count);
				labelTip.text = Localization.Get(keyList[index]);
				
				yield return new WaitForSeconds(duration);
			}
		}
		else
		{
			labelTip.text = string.Empty;
		}
	}
}
