/*
 * Searches users by name and shows the results in a paged scroll list with profile, follow,
 * unfollow, challenge and chat actions. OnButtonFind clears earlier results and calls RequestFind,
 * which asks for the next MaxLoadCount results starting at the current row count. Dragging past
 * the end calls RequestFind again through the handlers that SetDragEvent adds. Rows survive
 * disable and enable: they are redrawn on enable, and static item events are subscribed only while
 * enabled.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using PriveRen;
using PriveRen.Network;

public class UIFriendFindList : MonoBehaviour
{
	/// <summary>
	/// Results requested per findUserByName call; a reply this size means more may follow.
	/// </summary>
	private const int		MaxLoadCount	= 15;
	public UIScrollView2	scrollView;
	public UIInput			inputName;
	public GameObject		notFoundObject;
	public Action<int, Action<bool>>	onReqFollow;

	#region class Variable
	private bool					m_bDragEvent	= false;
	private List<int>						m_users			= new List<int>();
	private FastList<UIFriendListItem.ItemData>	m_viewList		= new FastList<UIFriendListItem.ItemData>(20);
	#endregion

	void Awake()
	{
		notFoundObject.SetActive(false);
	}

	void OnEnable()
	{
		UIFriendListItem.onClick		+= OnItemClick;
		UIFriendListItem.onFollow		+= OnItemFollow;
		UIFriendListItem.onUnfollow		+= OnItemUnfollow;
		UIFriendListItem.onChallenge	+= OnItemChallenge;
		UIFriendListItem.onChat			+= OnItemChat;

		// Rows kept while hidden are redrawn so follow changes made elsewhere show up, and paging
		// resumes if any rows exist.
		for(int n=0; n<m_viewList.Count; n++)
		{
			m_viewList[n].Update();
		}
		SetDragEvent(m_viewList.Count > 0);
	}

	void OnDisable()
	{
		UIFriendListItem.onClick		-= OnItemClick;
		UIFriendListItem.onFollow		-= OnItemFollow;
		UIFriendListItem.onUnfollow		-= OnItemUnfollow;
		UIFriendListItem.onChallenge	-= OnItemChallenge;
		UIFriendListItem.onChat			-= OnItemChat;

		SetDragEvent(false);
	}

	public void Clear()
	{
		m_users.Clear();
		m_viewList.Clear();
		scrollView.Clear();

		inputName.value = string.Empty;
		notFoundObject.SetActive(false);
	}

	public void OnButtonFind()
	{
		// Empty input is ignored and keeps the current results.
		if(string.IsNullOrEmpty(inputName.value) == false)
		{
			m_users.Clear();
			m_viewList.Clear();
			scrollView.Clear();
			notFoundObject.SetActive(false);

			RequestFind();
		}
	}

	public void OnButtonClear()
	{
		// Rows are cleared only when present; the input and the not-found marker are always reset.
		if(m_viewList.Count > 0)
		{
			m_users.Clear();
			m_viewList.Clear();
			scrollView.Clear();
		}

		inputName.value = string.Empty;
		notFoundObject.SetActive(false);
	}

	void OnItemClick(int uid)
	{
		if(UISceneManager.popMgr != null)
		{
			UISceneManager.popMgr.OpenProfile(uid);
		}
	}

	void OnItemFollow(UIFriendListItem.ItemData data)
	{
		if(onReqFollow != null)
		{
			onReqFollow(data.uid,
				(success) =>
				{
					if(success == true)
					{
						data.isFollowing = true;
						data.Update();
					}
				});
		}
	}

	/// <summary>
	/// Unfollow goes straight to Me.community, while follow goes through onReqFollow; the row
	/// changes only on success.
	/// </summary>
	void OnItemUnfollow(UIFriendListItem.ItemData data)
	{
		Me.community.Unfollow(data.uid,
			(success) =>
			{
				if(success == true)
				{
					data.isFollowing = false;
					data.Update();
				}
			});
	}

	void OnItemChallenge(UIFriendListItem.ItemData data)
	{
		if(UISceneManager.popMgr != null)
		{
			UISceneManager.popMgr.OpenChallengeRequest(data.uid, data.name, data.nation, data.sp, data.bp, data.image);
		}
	}

	void OnItemChat(UIFriendListItem.ItemData data)
	{
		if(UISceneManager.popMgr != null)
		{
			UISceneManager.popMgr.OpenChatWhisper(data.uid, data.name);
		}
	}

	void RequestFind()
	{
		NetFindUserByName.Param param = new NetFindUserByName.Param();
		param.name	= inputName.value;
		// Inclusive range continuing after the loaded rows: with 30 rows, it requests 30 to 44.
		param.start	= m_viewList.Count;
		param.end	= m_viewList.Count + MaxLoadCount - 1;
		GameNet.Request<NetFindUserByName>("findUserByName", param, (error, data) =>
			{
				if(error != 0)
				{
					SetDragEvent(m_viewList.Count > 0);
					return;
				}

				// list에 추가..
				for(int n=0; n<data.users.Count; n++)
				{
					UIFriendListItem.ItemData item = new UIFriendListItem.ItemData();
					item.uid			= data.users[n].uid;
					// Each row shows the typed search text as its name.
					item.name			= inputName.value;
					item.level			= GameApp.levelTable.GetLevel(data.users[n].sp).ToString();
					item.nation			= data.users[n].nation;
					item.image			= data.users[n].image;
					item.sp				= data.users[n].sp;
					item.bp				= data.users[n].bp;
					item.status			= UIFriendListItem.Status.Unknown;
					item.isFollowing	= Me.community.isFollowing(data.users[n].uid);
					item.isFollower		= false;
					item.isNewComer		= false;
					item.logouttime		= 0;
					m_viewList.Add(item);
				}

				if(data.users.Count > 0)
				{
					scrollView.Init(m_viewList.Count, OnIndexChanged);
				}
				// Not-found shows only when no rows exist at all; paging continues only after a
				// full page, so 15 results keep it on and 7 turn it off.
				notFoundObject.SetActive(m_viewList.Count == 0);
				SetDragEvent(data.users.Count >= MaxLoadCount);
			});
	}

	/// <summary>
	/// Subscribes or unsubscribes OnDragFinished on both scroll events, and only when the state
	/// changes.
	/// </summary>
	void SetDragEvent(bool bEnable)
	{
		if(m_bDragEvent != bEnable)
		{
			m_bDragEvent = bEnable;
			if(m_bDragEvent == true)
			{
				scrollView.onDragFinished		+= OnDragFinished;
				scrollView.onStoppedMoving		+= OnDragFinished;
			}
			else
			{
				scrollView.onDragFinished		-= OnDragFinished;
				scrollView.onStoppedMoving		-= OnDragFinished;
			}
		}
	}
	
	/// <summary>
	/// Binds a recycled slot to its row, or hides the slot when its index is past the last row.
	/// </summary>
	void OnIndexChanged(GameObject item, int index)
	{
		if(m_viewList.Count == 0)
		{
			return;
		}

		if(index < m_viewList.Count)
		{
			item.GetComponent<UIFriendListItem>().SetUser(m_viewList[index]);

			if(item.activeSelf == false)
			{
				item.SetActive(true);
			}
		}
		else if(item.activeSelf == true)
		{
			item.SetActive(false);
		}
	}

	void OnDragFinished()
	{
		// A negative y offset requests the next page; paging is turned off first, so both events
		// cannot request it twice.
		Vector3	offset	= scrollView.panel.CalculateConstrainOffset(scrollView.bounds.min, scrollView.bounds.max);
		if(offset.y < 0.0f)
		{
			SetDragEvent(false);
			RequestFind();
		}
	}

	/// <summary>
	/// 테스트 코드. 임시로 ItemData를 만든다.
	/// </summary>
	IEnumerator RequestTest()
	{
		yield return null;

		// Fills MaxLoadCount rows with random values and enables paging without contacting the
		// server.
		for(int n=0; n<MaxLoadCount; n++)
		{
			UIFriendListItem.ItemData item = new UIFriendListItem.ItemData();
			item.uid			= 1234;
			item.name			= "TestUserName";
			item.nation			= "KR";
			item.image			= string.Empty;
			item.sp				= UnityEngine.Random.Range(0, 1000000);
			item.bp				= UnityEngine.Random.Range(0, 100000);
			item.level			= GameApp.levelTable.GetLevel(item.sp).ToString();
			item.status			= UIFriendListItem.Status.Unknown;
			item.isFollowing	= UnityEngine.Random.Range(0, 2) > 0;
			item.isFollower		= false;
			item.isNewComer		= false;
			item.logouttime		= 0;
			m_viewList.Add(item);
		}

		scrollView.Init(m_viewList.Count, OnIndexChanged);
		SetDragEvent(true);
	}
}
