/*
 * Maps an index to a localized string through keys; an out-of-range index or empty key returns an
 * error text naming the index.
 */
using UnityEngine;

[AddComponentMenu("MIDALIX/UILocalize Labels")]
public class UILocalizeLabels : MonoBehaviour
{
	public string[] keys = new string[1];

	public string GetText(int id)
	{
		if(id >= 0 && id < keys.Length && string.IsNullOrEmpty(keys[id]) == false)
		{
			return Localization.Get(keys[id]);
		}
		
		return string.Format("invalid label keyID ({0})", id);
	}
}
