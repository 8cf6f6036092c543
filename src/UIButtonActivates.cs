/*
 * On click, activates each object in activate, then deactivates each object in deactivate, so an
 * object listed in both ends up inactive.
 */
using UnityEngine;

[AddComponentMenu("MIDALIX/Button Activates")]
public class UIButtonActivates : MonoBehaviour
{
	public GameObject[]	activate;
	public GameObject[]	deactivate;

	void OnClick()
	{
		for(int i = 0; i < activate.Length; i++)
			NGUITools.SetActive(activate[i], true);

		for(int i = 0; i < deactivate.Length; i++)
			NGUITools.SetActive(deactivate[i], false);
	}
}
