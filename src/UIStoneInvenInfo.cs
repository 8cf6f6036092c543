/*
 * Shows the selected gem's name, rank and attributes, plus either its item count or its stone
 * view. It offers Equip, or Discard and Refine, depending on the inventory's mode, and forwards
 * each press with the stored gem to callbacks set by UIStoneInven. Because the attribute list
 * varies in height, SetStone hides the button grid, and LateUpdate places it below the content
 * once a reposition is requested. Passing null hides the panel.
 */
using UnityEngine;
using PriveRen;
using System;


public class UIStoneInvenInfo : MonoBehaviour
{
	// 아이템 정보
	[System.Serializable]
	public class ItemInfo
	{
		public GameObject	stoneObject;
		public GameObject	itemObject;
		public UILabel		itemCount;
	}

	public UIStoneInven		inventory;
	// Stone
	public UIStone			stoneUI;
	public UILabel			stoneName;
	public UILabel			stoneRank;
	// 스톤 속성
	public UIStoneInfoAttribute		attrInfo;

	public ItemInfo			itemInfo;


	public UIScrollView		scrollView;

	public UIGrid			buttonGrid;
	public UIButton			equipButton;
	public UIButton			destroyButton;
	public UIButton			refineButton;
	public UILocalizeLabels	localLabels;
	// 정련 실행
	public System.Action<Stone>		onRefine;
	public System.Action<Stone>		onDestroy;
	public System.Action<Stone>		onEquip;

	private Stone			m_stone;
	/// <summary>
	/// Set by OnReposition or ResetButtons and consumed once by the next LateUpdate.
	/// </summary>
	private bool			m_buttonReposition;

	private void Awake()
	{
		attrInfo.onReposition = OnReposition;
	}

	private void OnEnable()
	{
		// The panel does not stay open without a gem.
		if (stoneUI.stone == null)
			gameObject.SetActive(false);
	}

	private void OnDisable()
	{
		m_stone = null;
		stoneUI.stone = null;
	}

	private void OnReposition()
	{
		scrollView.ResetPosition();
		m_buttonReposition = true;
	}
	
	private void LateUpdate()
	{
		if (m_buttonReposition == true)
		{
			m_buttonReposition = false;

			// In refine mode the buttons stay hidden.
			if (inventory.isRefineMode == false)
			{
				// 버튼 위치 재조정 해준다
				Transform t = buttonGrid.transform;
				Vector3 v  = t.localPosition;
				// Puts the buttons below the content, no lower than -250. Example: content 200
				// high gives y = -80; content 400 high gives -280, clamped to -250.
				v.y = Mathf.Max(-250f, 120f - scrollView.bounds.size.y);
				t.localPosition = v;

				buttonGrid.gameObject.SetActive(true);
				buttonGrid.Reposition();
			}
		}
	}
	// 버튼 UI 리포지션 해주도록 설정
 	public void ResetButtons()
	{
        m_buttonReposition = true;
 	}

	public void OnButtonRefine()
	{
		// The buttons stay hidden during refining until ResetButtons is called on refine close.
		buttonGrid.gameObject.SetActive(false);

		if (onRefine != null)
			onRefine(m_stone);
	}

	public void OnButtonDestroy()
	{
		if (onDestroy != null)
			onDestroy(m_stone);
	}

	public void OnButtonEquip()
	{
		if (onEquip != null)
			onEquip(m_stone);
	}

	public void SetStone(Stone stone)
	{
		m_stone = stone;
		// Cancels any pending reposition, so the buttons reappear only after the next OnReposition
		// or ResetButtons.
		m_buttonReposition = false;
		buttonGrid.gameObject.SetActive(false);

		if (stone != null)
		{
			stoneUI.stone	= stone;
			stoneName.text	= stone.name;
			stoneName.color	= stone.typeColor;
			stoneRank.text	= stone.rankText;

			if (stone.type == StoneType.Item)
			{
				itemInfo.itemCount.text = stone.amount.ToString();

				itemInfo.itemObject.SetActive(true);
				itemInfo.stoneObject.SetActive(false);
			}
			else
			{
				itemInfo.itemObject.SetActive(false);
				itemInfo.stoneObject.SetActive(true);
			}

			attrInfo.SetStone(stone);

			if (inventory.isRefineMode == true)
			{
				buttonGrid.gameObject.SetActive(false);
			}
			else if (inventory.isEquipMode == true)
			{
				refineButton.gameObject.SetActive(false);
				destroyButton.gameObject.SetActive(false);
				equipButton.gameObject.SetActive(true);
				// isCanEquip has already been set by OnSelectedStone for this gem before this
				// runs.
				equipButton.isEnabled = inventory.isCanEquip;
			}
			else
			{
				equipButton.gameObject.SetActive(false);
				destroyButton.gameObject.SetActive(true);
				// Item-type gems can be discarded but never refined.
				refineButton.gameObject.SetActive(stone.type != StoneType.Item);
			}

			// Starts the details scrolled to the top.
			scrollView.verticalScrollBar.value = 0f;

			if (gameObject.activeSelf == false)
				gameObject.SetActive(true);
		}
		else 
		{
			gameObject.SetActive(false);
		}
	}
}
