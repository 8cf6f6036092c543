/*
 * Moves each item to the ring's key position for its index, on Awake or through the context menu.
 */
using UnityEngine;

public class UITutorialDecide : MonoBehaviour {

	public Transform[]	items;

	void Awake()
	{
		Reposition();
	}

	[ContextMenu("Execute Reposition")]
	void Reposition()
	{
		if(UIDecideRing.Instance != null)
		{
			for(int i=0; i<items.Length; ++i )
			{
				items[i].localPosition = UIDecideRing.Instance.GetKeyPos(i);
			}
		}

	}
}
