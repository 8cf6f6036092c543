/*
 * Test panel that fills a grid with one item per shop stone when the note manager raises onInit.
 * Double-clicking an item opens a stone-info window for that stone. Both handlers are attached in
 * OnEnable and removed in OnDisable, and Start hides the panel when no shop table is loaded.
 */
using UnityEngine;
using System.Collections.Generic;

using PriveRen;

public class UISkillTest : MonoBehaviour
{
	public GameObject itemPrefab;
	public GameObject stoneInfoPrefab;

	public UIGrid itemGrid;

	private bool m_bInite = false;
	private UIStoneInfo m_stoneInfo;

	// Use this for initialization
	void Start ()
	{	
		if(GameApp.shopTable == null)
		{
			Debug.Log("stoneTable is  null");
			gameObject.SetActive(false);
		}
	}
	
	void OnEnable()
	{
		UINoteManager.onInit += OnInit;
		UISkillTestItem.onDoubleClick += OnDoubleClick;
	}

	void OnDisable()
	{
		UINoteManager.onInit -= OnInit;
		UISkillTestItem.onDoubleClick -= OnDoubleClick;
	}

	void OnDoubleClick(Stone stone)
	{
		// The info window is created once under the play scene manager and reused for every later
		// double-click.
		if ( m_stoneInfo == null)
		{
			var obj = NGUITools.AddChild(UIPlaySceneManager.instance.gameObject, stoneInfoPrefab);

			m_stoneInfo = obj.GetComponent<UIStoneInfo>();
		}

		if (m_stoneInfo != null)
			m_stoneInfo.OpenStone(stone);
	}

	void OnInit()
	{
		// m_bInite keeps the grid from being filled a second time if onInit fires again.
		if ( !m_bInite && GameApp.shopTable != null)
		{
			List<Stone> list = GameApp.shopTable.GetStones();
			
			for(int i = 0; i < list.Count; i++)
			{
				GameObject obj = NGUITools.AddChild(itemGrid.gameObject, itemPrefab);
				var item = obj.GetComponent<UISkillTestItem>();
				if(item != null)
				{
					item.stone.stone = list[i];
				}
			}
			itemGrid.Reposition();
			m_bInite = true;
		}
	}

}
