/*
 * One grid cell. It shows a gem's icon, type, rank, count and a disabled overlay, and reports
 * toggle selection and double clicks through static callbacks that all slots share.
 */
using UnityEngine;
using PriveRen;
using System;


public class UIStoneInvenSlot : MonoBehaviour
{
	public UIToggle		toggle;
	public UISprite		stoneIcon;
	public UISprite		stoneType;
	public UISprite		stoneRank;

	public UILabel		itemCount;
	public UISprite		stoneDisable;
	public GameObject	stoneObject;

	public static System.Action<Stone>	onSelected;
 	public static System.Action<Stone>	onDoubleClick;

 	private Stone	m_stone;

	public Stone	stone {		get { return m_stone; }		}

	private void Awake()
	{
		if (m_stone == null)
			stoneObject.SetActive(false);
	}

	private void OnDoubleClick()
	{
		if (onDoubleClick != null)
			onDoubleClick(m_stone);
	}

	/// <summary>
	/// 스톤을 슬롯의 할당합니다.
	/// </summary>
	/// <param name="newStone">New stone.</param>
	/// <param name="enableStone">Enable stone.</param>
	public void SetStone(Stone newStone, bool enableStone)
	{
		// toggle이 활성화 되어 있을경우
		// OnToggle이 불러지니깐 해당 버튼을 누른걸로 처리 해주어야 한다.
		// 안그러면 처리가 진행이 안됨.
		if (toggle.value == true && (m_stone == null || newStone == null || m_stone.uid != newStone.uid))
			toggle.Set(false, true);

		// The same instance returns early, so a changed enableStone for an unchanged gem is not
		// redrawn.
		if (m_stone == newStone)
			return;

		
		m_stone = newStone;
		if (m_stone != null)
		{
			stoneIcon.spriteName	= m_stone.spriteName;
			stoneType.spriteName	= m_stone.typeSpriteName;
			stoneRank.spriteName	= m_stone.rankSpriteName;

			// 장착여부 설정
			stoneDisable.enabled	= !enableStone;

			//슬롯에 들은 보석수를 표시해준다
			itemCount.text = m_stone.amount > 0 ? m_stone.amount.ToString() : string.Empty;
			
			stoneObject.SetActive(true);
		}
		else
		{
			stoneObject.SetActive(false);
		}
	}

	public void ClearSlot()
	{
		if (m_stone != null)
		{
			stoneObject.SetActive(false);
			m_stone = null;
		}

		// Cleared slots are also deselected, so a stale selection does not stay on an empty cell.
		if (toggle.value == true)
			toggle.Set(false, true);
	}

	public void OnToggle()
	{
		// Fires only when the toggle becomes checked, not when it is unchecked.
		if (UIToggle.current.value == true)
		{
			if (onSelected != null)
				onSelected(m_stone);
		}
	}
}
