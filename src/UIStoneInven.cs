/*
 * Shows the player's gems in a grid of slot objects, filtered by attribute kind through four
 * toggles, and passes each slot selection to the detail panel, which calls back here for refine,
 * equip and discard. Opening with a slot list and a callback puts the screen in equip mode. In
 * equip mode, gems whose attribute already fills a slot are drawn disabled, and picking one hands
 * it to the callback and closes the screen. Gems with the Friendly attribute first need a bound
 * and logged-in Facebook link. UpdateList copies Me.stones into m_userStone only when that copy is
 * null, and OnDisable drops it, so each opening reads the inventory afresh. Discarding asks for
 * confirmation, sends removeStone, updates refine points and rebuilds the list.
 */
using System.Collections.Generic;
using UnityEngine;
using PriveRen;
using PriveRen.Network;
using PriveRen.SocialPlatforms;
using PriveRen.SocialPlatforms.Facebook;


public class UIStoneInven : UIPopupPanel
{
	// 인벤토리 Open Type
	private enum InvenType
	{
		None	= 0,
		All		= 1,
		Self	= 2,
		Damage	= 3,
		Disturb	= 4,
	}

	public GameObject		itemPrefab;
	public UIGrid			itemGrid;
	public UILabel			labelGold;
	public UILabel			labelRefine;
	public UITable			topTable;
	public UIStoneInvenInfo	stoneInfo;		
	// 정련
	public UIStoneInvenRefine	stoneRefine;
	public GameObject			invenObject;

	public GameObject		openRewardPrefab;

	// 보석 삭제
	public UIMessageBox msgboxRequestItemDestroy;
	public UIMessageBox msgboxRequestStoneDestroy;

	public UIMessageBox msgboxRequestFacebook;
	public UIMessageBox msgboxNeedFacebook;

	// 초기 Grid 열과 행을 개수
	public int					itemLines = 4;
	/// <summary>
	/// Slot components in grid order; UpdateList fills them from index 0 and clears the rest, and
	/// the list only ever grows.
	/// </summary>
	private List<UIStoneInvenSlot>	m_items = new List<UIStoneInvenSlot>();

	// 선택시 처리 (장착시책 상용)
	private System.Action<Stone>	m_onSelected;

	/// <summary>
	/// Equipped gems given to the two-argument OpenPanel; together with m_onSelected being set,
	/// this is what makes isEquipMode true.
	/// </summary>
	private List<Stone>			m_userSlot;
	private List<Stone>			m_userStone;
	public bool			isRefineMode	{	get { return stoneRefine.gameObject.activeSelf; }	}
	public bool			isEquipMode		{	get { return m_userSlot != null && m_onSelected != null; }	}
	/// <summary>
	/// Set by OnSelectedStone for the selected gem and reset on every list refresh;
	/// UIStoneInvenInfo reads it to enable its equip button.
	/// </summary>
	public bool			isCanEquip	{	get; private set; 	}
	// 인벤토리 타입
	private InvenType		m_type;

	private void Awake()
	{
		stoneRefine.onRefineComplete = OnRefineComplete;
		stoneRefine.onRefineCancel = OnRefineClose;

		stoneInfo.onRefine = OnStoneRefine;
		stoneInfo.onEquip = OnStoneEquip;
		stoneInfo.onDestroy = OnStoneDestroy;
		
		// With no slots yet, itemLines 4 and maxPerLine 5 give (20 - 0) / 5 + 1 = 5 rows, so 25
		// slots are created, one row more than the minimum.
		ResizeSlot(itemLines * itemGrid.maxPerLine);
	}

	private void OnEnable()
	{
		// BACK KEY
		UISceneManager.onBackButton += OnButtonClose;
		// 이벤트 처리
		Me.onChangeGold += OnChangeGold;
		Me.onChangeRefine += OnChangeRefine;
		// The slot callbacks are static and shared by every slot, so they are hooked here and
		// nulled in OnDisable.
		UIStoneInvenSlot.onSelected = OnSelectedStone;
		UIStoneInvenSlot.onDoubleClick = OnStoneDoubleClick;

		// The list is filled only after the open tween finishes.
		OpenTween(()=> StartCoroutine(UpdateList(m_type)));
			
		OnChangeGold();
		OnChangeRefine();
	}

	private void OnDisable()
	{
		// BACK KEY
		UISceneManager.onBackButton -= OnButtonClose;
		// 이벤트 제거
		Me.onChangeGold -= OnChangeGold;
		Me.onChangeRefine -= OnChangeRefine;
		UIStoneInvenSlot.onSelected = null;
		UIStoneInvenSlot.onDoubleClick = null;
		// Clearing these ends equip mode, and a null m_userStone makes the next UpdateList take a
		// new copy of Me.stones.
		m_onSelected = null;
		m_userSlot = null;
		m_userStone = null;
		// 슬롯정리
		for (int i = 0; i < m_items.Count; ++i)
			m_items[i].ClearSlot();

		// If the screen closes mid-refine, the grid is restored so the next opening does not start
		// on the refine panel.
		if (isRefineMode)
		{
			stoneRefine.gameObject.SetActive(false);
			invenObject.SetActive(true);
		}
	}

	public void OpenPanel()
	{
		m_onSelected = null;
 		gameObject.SetActive(true);
	}

	public void OpenPanel(List<Stone> slot, System.Action<Stone> callback)
	{
		m_userSlot	 = slot;
		m_onSelected = callback;
		gameObject.SetActive(true);
	}

	public void OnButtonClose()
	{
		CloseTween();
	}

	public void OnToggleAll()
	{
		// Toggles fire on both check and uncheck; only the newly checked one rebuilds the list.
		if (UIToggle.current.value == true)
			StartCoroutine(UpdateList(InvenType.All));
	}

	public void OnToggleSelf()
	{
		if (UIToggle.current.value == true)
			StartCoroutine(UpdateList(InvenType.Self));
	}

	public void OnToggleDamage()
	{
		if (UIToggle.current.value == true)
			StartCoroutine(UpdateList(InvenType.Damage));
	}

	public void OnToggleDisturb()
	{
		if (UIToggle.current.value == true)
			StartCoroutine(UpdateList(InvenType.Disturb));
	}

	/// <summary>
	/// In equip mode the loop runs to the end only when no equipped gem shares the attribute.
	/// Example: equipped attributes A, B and a gem with B stop at i = 1, and 1 != 2 gives false.
	/// Outside equip mode any non-null gem counts as equippable, so all slots are drawn enabled.
	/// </summary>
	private bool CanEquipStone(Stone stone)
	{
		if (m_userSlot != null && stone != null)
		{
			int i = 0;
			for (i = 0; i < m_userSlot.Count; ++i)
			{
				if (m_userSlot[i].attribute == stone.attribute)
					break;
			}
			return i == m_userSlot.Count;
		}
		else
		{
			return !(stone == null);
		}
	}

	// 리스트 갱신
	private System.Collections.IEnumerator UpdateList(InvenType type)
	{
		// The selection is dropped and the info panel hidden first, because slot contents are
		// about to change under it.
		isCanEquip = false;
		stoneInfo.SetStone(null);

		yield return null;

		if (m_userStone == null)
			m_userStone = new List<Stone>(Me.stones);

		yield return null;

		m_type = type;

		// Grows the grid when gems outnumber slots or fewer than the minimum rows exist;
		// ResizeSlot adds slots on top of the existing ones.
		if (m_userStone.Count > m_items.Count || m_items.Count < itemLines * itemGrid.maxPerLine)
		{
			ResizeSlot(m_userStone.Count);
			
			yield return null;
			
			itemGrid.Reposition();
		}
		
		int	slot = 0;
		// Shown gems are packed into consecutive slots, since the slot index advances only for
		// gems that pass the filter.
		for (int i = 0; i < m_userStone.Count; ++i)
		{
			if (m_type == InvenType.Damage)
			{
				if (m_userStone[i].attribute.IsDamage() == false)
					continue;
			}
			else if (m_type == InvenType.Self)
			{
				if (m_userStone[i].attribute.IsSelf() == false)
					continue;
			}
			else if (m_type == InvenType.Disturb)
			{
				if (m_userStone[i].attribute.IsDisturb() == false)
					continue;
			}
 
		 	m_items[slot++].SetStone(m_userStone[i], CanEquipStone(m_userStone[i]));
		}
		// Clears slots left over from a longer previous list.
		while (slot < m_items.Count)
			m_items[slot++].ClearSlot();
	}

	// Slot 확장
	private void ResizeSlot(int totalSize)
	{
		// Rows needed beyond the current slots, plus one, but never fewer than itemLines rows.
		// Example: 25 slots, 31 gems, maxPerLine 5 give (31 - 25) / 5 + 1 = 2 rows, raised to 4,
		// so 20 slots are added for 45 in all.
		int i = (totalSize - m_items.Count) / itemGrid.maxPerLine + 1;
		int size = Mathf.Max(i, itemLines) * itemGrid.maxPerLine;

		Transform parent = itemGrid.transform;
		for (i = 0; i < size; i++)
		{
			GameObject item = Instantiate(itemPrefab, Vector3.zero, Quaternion.identity) as GameObject;
			Transform t		= item.transform;
			// Local position and scale are reset after reparenting so that the grid alone places
			// the slot.
			t.parent = parent;
			t.localPosition = Vector3.zero;
			t.localScale	= Vector3.one;

			UIStoneInvenSlot slot = item.GetComponent<UIStoneInvenSlot>();
			m_items.Add(slot);
		}
	}

	private void OnChangeGold()
	{
		// "N0" formats the gold amount with group separators and no decimals.
		labelGold.text = Me.gold.ToString("N0");
		topTable.repositionNow = true;
	}

	private void OnChangeRefine()
	{
		labelRefine.text = Me.refine.ToString();
		topTable.repositionNow = true;
	}

	private void OnSelectedStone(Stone stone)
	{
 		if (stone != null)
			isCanEquip = CanEquipStone(stone);
		else
			isCanEquip = false;

		stoneInfo.SetStone(stone);
	}

	private void OnStoneDoubleClick(Stone stone)
	{
		// A double click equips only in equip mode and only gems that pass CanEquipStone, then
		// takes the same path as the equip button.
		if (isEquipMode == true && stone != null && CanEquipStone(stone) == true)
		{
			if (m_onSelected != null)
			{
				// For Friendly gems, RequestFacebook calls the callback and closes the screen only
				// after the link check and login succeed.
				if (stone.attribute == PrimaryAttribute.Friendly)
					RequestFacebook(stone);
				else
				{
					m_onSelected(stone);
					CloseTween();
				}
			}
			else
			{
				CloseTween();
			}
		}
	}

	// 리스트 처리
	private void OnRefineComplete(Stone stone)
	{
		// The detail panel and the grid slot with the same uid get the refined gem; the slot is
		// drawn enabled only when the gem can be equipped.
		stoneInfo.SetStone(stone);

		for (int i = 0; i < m_items.Count; ++i)
		{
			// UIDialogue 때문에 참조가 여러번 될경우 문제가 발생하기 때문에
			// context 값으로 처리한다
			if (m_items[i].stone.uid == stone.uid)
		 	{
 				m_items[i].SetStone(stone, CanEquipStone(stone));
				break;
			}
		}
 	}

	private void OnRefineClose()
	{
		// Shows the grid again and has the info panel lay out its buttons again, since they were
		// hidden when refining began.
		invenObject.SetActive(true);
		stoneInfo.ResetButtons();
	}

	/// <summary>
	/// Reached from the info panel's equip button, which is enabled only when isCanEquip is true.
	/// </summary>
	private void OnStoneEquip(Stone stone)
	{ 
		if (stone == null)
			return;

		if (m_onSelected != null)
		{
			if (stone.attribute == PrimaryAttribute.Friendly)
				RequestFacebook(stone);
			else
			{
				m_onSelected(stone);
				CloseTween();
			}
		}
		else
		{
			CloseTween();
		}
	}

	private void OnStoneRefine(Stone stone)
	{
		if (stone == null)
			return;

		// The grid stays hidden while the refine panel is open; OnRefineClose brings it back.
		invenObject.SetActive(false);
		stoneRefine.Open(stone);
	}

	private void OnStoneDestroy(Stone stone)
	{
		if (stone == null)
			return;

		// Item-type gems use their own confirmation box; both boxes lead to the same request.
		if (stone.type == StoneType.Item)
		{
			msgboxRequestItemDestroy.OpenBox((bool bOK)=>
			{
				if (bOK)
					RequestRemoveStone(stone);
			});
		}
		else
		{
			msgboxRequestStoneDestroy.OpenBox((bool bOK)=>
			{
				if (bOK)
					RequestRemoveStone(stone);
			});
		}
	}

	/// <summary>
	/// 선택된 Stone 삭제
	/// </summary>
	private void RequestRemoveStone(Stone stone)
	{
		NetRemoveStone.Param param = new NetRemoveStone.Param();
		param.stoneid = stone.uid;

		GameNet.Request<NetRemoveStone>("removeStone", param, (int error, NetRemoveStone data)=>
		{
			if (error == 0)
			{
				// The reward popup shows only when refine points rose, and it must read Me.refine
				// before the assignment below. Example: Me.refine 3 and data.refine 5 show a gain
				// of 2.
				if (data.refine > Me.refine)
				{
					GameObject ro = NGUITools.AddChild(this.gameObject, openRewardPrefab);
					UIOpenReward rewardOpen = ro.GetComponent<UIOpenReward>();
					rewardOpen.OpenRefine(data.refine - Me.refine, ()=>
					{
						// The popup object is destroyed when the reward display finishes.
						Destroy(ro);
					});
				}

				Me.refine = data.refine;
				Me.RemoveUserStone(param.stoneid);

				// m_userStone is a copy, so it is taken again after the gem leaves Me.stones.
				m_userStone = new List<Stone>(Me.stones);

				StartCoroutine(UpdateList(m_type));
			}
		}, true);
	}

	private void RequestFacebook(Stone stone)
	{
		// Without a bound Facebook link, only an explanatory box opens and nothing is equipped.
		if (Me.links.isBindLink(LinkCode.FB) == false)
		{
			msgboxNeedFacebook.OpenBox();
		}
		else
		{
			// After Init, a logged-in account equips at once. Otherwise the player is asked to log
			// in, and the gem is equipped only if the login succeeds; declining or failing leaves
			// the screen open.
			FacebookConnect.Init(()=>
			{
				ISocialConnect conn = SocialConnect.GetConnect(LinkCode.FB);
				if (conn.IsLoggedIn == true)
				{
					m_onSelected(stone);
					CloseTween();
				}
				else
				{
					msgboxRequestFacebook.OpenBox((bool bOK)=>
					{
						if (bOK == true)
						{
							conn.Login((bool success)=>
							{
								if (success == true)
								{
									m_onSelected(stone);
									CloseTween();
								}
							});
						}
					});
				}
			});
		}
	}
}
