/*
 * Refine panel for one gem. It lists the secondary attributes the gem does not yet have and shows
 * their count against the maximum, offering Refine until the maximum is reached and Reset after.
 * Refining uses a refine point if the player has any, otherwise it asks to pay the gold cost from
 * the common table. The request runs alongside UpdateRefine, which fills a progress bar for about
 * a second and then waits until the network callback stores the new gem in
 * refineProgress.refineStone. That field is how the callback and the coroutine meet. On completion
 * the panel shows the first new attribute, reloads itself with the new gem and reports it through
 * onRefineComplete.
 */
using UnityEngine;
using UnityEngine.Analytics;
using System.Collections;
using System.Collections.Generic;
using PriveRen;
using PriveRen.SocialPlatforms.Facebook;
using PriveRen.Network;


public class UIStoneInvenRefine : MonoBehaviour
{	
	// 정련 시도
	[System.Serializable]
	public class RefineProgress
	{
		public GameObject	gameObject;
		public UIProgressBar	progress;

		// 진행 상황
		public Stone	refineStone	{	get; set;	}
	}

	// 정련 완료
	[System.Serializable]
	public class RefineComplete
	{
		public UIStone		uiStone;
		public UISprite		spriteAttr;
		public UILabel		labelDesc;
	}

	// 정련 비용
	[System.Serializable]
	public class RefineRequest
	{
		public UITable		table;
		public UILabel		labelCost;
	}

	// 정련 및 보석 리셋 버튼
	[System.Serializable]
	public struct RefineButton
	{
		public GameObject	refineButton;
		public GameObject	resetButton;

		public UIGrid		buttonGrid;
	}

	public GameObject		itemPrefab;
	public UIScrollView		scrollView;
	public UILabel			labelCount;
	public UILabel			labelRank;
	public UITable			itemTable;

	public RefineProgress	refineProgress;
	public RefineComplete	refineComplete;

	public RefineButton		refineButton;

	// 정련 비용
	public RefineRequest	refineRequest;

	// 정련 메세지 박스
	public UIMessageBox		msgboxRefineComplete;
	public UIMessageBox		msgboxRefineError;
		// 금화 부족
	public UIMessageBox		msgboxNotEnoughGold;
	// 보석 초기화 요청
	public UIMessageBox		msgboxRequestReset;
	// 정련 요청
	public UIMessageBox		msgboxRequestRefine;
	// 정련 완료
	public System.Action<Stone>		onRefineComplete;
	public System.Action			onRefineCancel;
	// 현재 정련된 Stone
	private Stone			m_stone;


	/// <summary>
	/// Pooled attribute rows reused by each SetStone call; unused rows are hidden, not destroyed.
	/// </summary>
	private List<UIStoneAttributeItem>	m_items = new List<UIStoneAttributeItem>();

	private void Awake()
	{
		itemTable.onReposition = ()=>
		{
			scrollView.ResetPosition();
		};
	}

	private void OnDisable()
	{
		// When the panel closes mid-refine, this removes the back-button handler UpdateRefine
		// added and drops the pending result; the disabled object stops the coroutine.
		if (refineProgress.gameObject.activeSelf)
		{
			UISceneManager.onBackButton -= OnClose;

			refineProgress.gameObject.SetActive(false);
			refineProgress.refineStone = null;
		}

		m_stone = null;
	}

	public void Open(Stone stone)
	{
		SetStone(stone);
		gameObject.SetActive(true);
	}

	/// <summary>
	/// 현재 스톤 설정
	/// </summary>
	private void SetStone(Stone stone)
	{
		m_stone = stone;
		// A null secondary list counts as zero. Example: 2 of 3 gives "2 / 3" and shows Refine,
		// while 3 of 3 shows Reset.
		labelCount.text = string.Format("{0} / {1}", m_stone.secondary !=null ? m_stone.secondary.Count : 0, m_stone.refineMaxCount);
		labelRank.text	= m_stone.rankText;

		if (m_stone.secondary == null || m_stone.secondary.Count < m_stone.refineMaxCount)
		{
			refineButton.refineButton.SetActive(true);
			refineButton.resetButton.SetActive(false);
		}
		else
		{
			refineButton.refineButton.SetActive(false);
			refineButton.resetButton.SetActive(true);
		}
		
		// Attribute 세팅 해주기.. 공격타입에 따라서 속성이 아마도 다른듯하다
		List<PriveRen.Table.AttributeInfo> infos = GameApp.skillTable.GetAttachableAttributs(m_stone);

		int slot = 0;
		for (int i = 0; i < infos.Count; i++)
		{
			// 보옥의 속성 때문에 이부분을 확인해주어야 한다

			// 포함된 속성들은 패스
			if (m_stone.Contains(infos[i].attr))
				continue;
	
			// Existing rows are reused before new ones are created.
			if (slot < m_items.Count)
			{
				m_items[slot].sprite.spriteName = infos[i].attr.ToSprite();
				m_items[slot].label.text = infos[i].descText;
				m_items[slot].gameObject.SetActive(true);
			}
			else
			{
				GameObject go = NGUITools.AddChild(itemTable.gameObject, itemPrefab);
				UIStoneAttributeItem item = go.GetComponent<UIStoneAttributeItem>();
				item.sprite.spriteName = infos[i].attr.ToSprite();
				item.label.text = infos[i].descText;
				m_items.Add(item);
			}

			++slot;
		}

		// Hides rows left over from a gem with more missing attributes.
		while (slot < m_items.Count)
			m_items[slot++].gameObject.SetActive(false);

		itemTable.repositionNow = true;
	}

	/// <summary>
	/// 정련 시도
	/// </summary>
	public void OnButtonRefine()
	{
		// A full gem is ignored even if the refine button is pressed.
		if (m_stone.secondary != null && m_stone.secondary.Count >= m_stone.refineMaxCount)
			return;

		// Refine points take precedence, and no gold check is made on that path.
		if (Me.refine > 0)
		{
			RefineStone();
		}
		else
		{
			string value = GameApp.commonTable.StoneRefineCost.ToString("N0");
			// The cost label is set, and the table laid out again, only when the text changes.
			if (refineRequest.labelCost.text != value)
			{
				refineRequest.labelCost.text = value;
				refineRequest.table.repositionNow = true;
			}

			msgboxRequestRefine.OpenBox((bool bOK)=>
			{
				if (bOK)
				{
					// Gold is checked here before sending; the request itself carries only the gem
					// id.
					if (Me.gold >= GameApp.commonTable.StoneRefineCost)
					{
						RefineStone();
					}
					else
					{
						msgboxNotEnoughGold.OpenBox();
					}
				}
			});
		}
	}

	private void RefineStone()
	{
		// Cleared before the coroutine starts so it cannot pick up a stale result.
		refineProgress.refineStone = null;
		// 진행된 상황을 보여줌
		StartCoroutine(UpdateRefine());

		Stone stone = m_stone;
		NetRefineStone.Param param = new NetRefineStone.Param();
		param.stoneid = m_stone.uid;
		
		GameNet.Request<NetRefineStone>("refineStone", param, (int error, NetRefineStone data)=>
		{
			if (error == 0)
			{
				// Setting this ends UpdateRefine's wait loop.
				refineProgress.refineStone = new Stone(data.stone);

				// 재화 및 인벤토리 갱신
				Me.gold		= data.gold;
				Me.refine	= data.refine;
				Me.AddUserStone(refineProgress.refineStone);
                Analytics.CustomEvent("stone_refine", new Dictionary<string, object>
                {
                    { "stonid", stone.id },
                });
            }
			else
			{
				// On error the progress coroutine is stopped, because otherwise it would wait
				// forever for a result.
				StopAllCoroutines();
				refineProgress.gameObject.SetActive(false);
				refineProgress.refineStone = null;
				msgboxRefineError.OpenBox();
			}
		}, false);
	}

	/// <summary>
	/// 보석 초기화
	/// </summary>
	public void OnButtonReset()
	{
		msgboxRequestReset.OpenBox((bool bOK)=>
		{
			if (bOK == true)
			{
				NetResetStone.Param param = new NetResetStone.Param();
				param.stoneid = m_stone.uid;

				GameNet.Request<NetResetStone>("resetStone", param, (int error, NetResetStone data)=>
				{
					if (error == 0)
					{
						// Reset reloads the panel and reports the gem at once, with no progress
						// bar or result display.
						Stone stone = new Stone(data.stone);
						SetStone(stone);
 						Me.AddUserStone(stone);

						if (onRefineComplete != null)
							onRefineComplete(stone);
					}
					else
					{
						msgboxRefineError.OpenBox();
					}
				}, true);
			}
		});
	}

	public void OnButtonCancel()
	{
		// Hiding the panel and then calling onRefineCancel makes UIStoneInven show the grid again.
		gameObject.SetActive(false);

		if (onRefineCancel != null)
			onRefineCancel();
	}

	/// <summary>
	/// Has no effect; UpdateRefine registers it on the back button for the length of a refine.
	/// </summary>
	private void OnClose()
	{
	}

	private IEnumerator UpdateRefine()
	{
		UISceneManager.onBackButton += OnClose;

		refineProgress.gameObject.SetActive(true);
		refineProgress.progress.value = 0f;

		// UIProgressBar 로는 DOTween 처리가 불가능해서 수동으로 처리한다
		// 정련 결과 받을때까지 프로그래스바 돌림

		float t = 0f;
		// t accumulates frame time, so the bar fills in about one second whether or not the
		// response has arrived.
		while (t < 1f)
		{
			t += Time.deltaTime;

			refineProgress.progress.value = t;
			yield return null;
		}

		refineProgress.progress.value = 1f;

		yield return null;

		// 정련 결과를 얻기전까지 대기
		while (refineProgress.refineStone == null)
			yield return null;

		// Compares the old gem in m_stone with the result, which must happen before SetStone
		// replaces m_stone.
		Dictionary<SecondaryAttribute, int>	newAttr = m_stone.GetNewAttributes(refineProgress.refineStone);

		// UIStone 갱신
		refineComplete.uiStone.stone = refineProgress.refineStone;

		// 한번만 출력
		IEnumerator<KeyValuePair<SecondaryAttribute, int>> it = newAttr.GetEnumerator();
		// Only the first new attribute is shown.
		if (it.MoveNext())
		{
			refineComplete.spriteAttr.spriteName = it.Current.Key.ToSprite();
			refineComplete.labelDesc.text	= it.Current.Key.ToDescription(it.Current.Value);
		}

		// 보석 설정
		SetStone(refineProgress.refineStone);
		
		if (onRefineComplete != null)
			onRefineComplete(refineProgress.refineStone);

		// 정련 완료
		msgboxRefineComplete.OpenBox();

		UISceneManager.onBackButton -= OnClose;
		refineProgress.gameObject.SetActive(false);
		refineProgress.refineStone = null;
	}

}
