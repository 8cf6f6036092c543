/*
 * On click, opens the grade info popup when a scene popup manager exists.
 */
using UnityEngine;


public class UIBattleGradeButton : MonoBehaviour
{
	void OnClick()
	{
		if(UISceneManager.instance != null && UISceneManager.popMgr != null)
		{
			UISceneManager.popMgr.OpenGradeInfo();
		}
	}
}
