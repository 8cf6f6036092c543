/*
 * Shows the player's followers in a recycling scroll view, loading them from the server in pages
 * of up to fifteen. OnEnable subscribes to the item click event and requests the first page. Each
 * response is appended to m_viewList, and the scroll view is re-initialised so OnIndexChanged
 * binds rows by index. A full page attaches drag handlers; dragging past the end detaches them and
 * starts a coroutine that appends another batch. Clicking an online follower opens a challenge
 * request and reloads the list from the start.
 */
using PriveRen;
using PriveRen.Network;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class UIBattleFriendList : MonoBehaviour
{
	public class ItemData
	{
		public int uid;
		public string name;
		public string image;
		public string nation;
		public int sp;
		public int bp;
		public string grade;
		public int status;
	}

	/// <summary>
	/// Page size for each request; the list's initial capacity is this plus five.
	/// </summary>
	private const int MaxLoadCount = 15;
	public UIScrollView2 scrollView;
	public GameObject noUserObject;

	private bool m_bDragEvent;
	public int itemsPerPage = 6;
	/// <summary>
	/// Rows held so far, in server order; their count is also the offset for the next request.
	/// </summary>
	private FastList<ItemData> m_viewList = new FastList<ItemData>(MaxLoadCount + 5);

	void Awake()
	{
		
	}

	void OnEnable()
	{
		// Item rows raise a static event, so this handler is attached only while the list is
		// enabled and removed in OnDisable to avoid duplicate calls.
		UIBattleFriendListItem.onClick += OnItemClick;
		noUserObject.SetActive(false);

		RequestFriends();
	}

	void OnDisable()
	{
		UIBattleFriendListItem.onClick -= OnItemClick;
		SetDragEvent(false);
	}

	public void OnButtonRefresh()
	{
		// Clearing first makes RequestFriends ask again from offset zero.
		m_viewList.Clear();

		RequestFriends();
	}

	void RequestFriends()
	{
		var param = new NetGetFollowers.Param();
		// Offsets continue from the rows already held: with none the request is start 0, end 14;
		// with 15 rows it is start 15, end 29.
		param.start = m_viewList.Count;
		param.end = m_viewList.Count + MaxLoadCount - 1;

		GameNet.Request<NetGetFollowers>("getFollowers", param, delegate (int error, NetGetFollowers data)
		{
			// On failure the list, the view and the drag state are left as they were.
			if (error != 0)
			{
				// 통신 실패!!
				return;
			}

			for (int i = 0; i < data.users.Count; i++)
			{
			    ItemData item = new ItemData();
			    item.uid = data.users[i].uid;
			    item.name = data.users[i].name;
			    item.image = data.users[i].image;
			    item.nation = data.users[i].nation;
			    item.sp = data.users[i].sp;
			    item.bp = data.users[i].bp;
			    item.status = data.users[i].status;

			    BattleGrade grade = new BattleGrade(data.users[i].bp);
			    item.grade = grade.ToString();

			    m_viewList.Add(item);
			}

		    // An empty later page leaves the view as is, but an empty first page still resets it
		    // to zero rows.
		    if(data.users.Count > 0 || m_viewList.Count == 0)
		        scrollView.Init(m_viewList.Count, OnIndexChanged);

            noUserObject.SetActive(data.users.Count == 0);
			// A page shorter than MaxLoadCount is treated as the last one, so further drags stop
			// loading.
			SetDragEvent(data.users.Count >= MaxLoadCount);
		});
	}

	void SetDragEvent(bool bEnable)
	{
		// The flag keeps each handler subscribed at most once; repeated enables would otherwise
		// make OnDragFinished run twice per drag.
		if (m_bDragEvent != bEnable) {
			m_bDragEvent = bEnable;

			if (m_bDragEvent) {
				scrollView.onDragFinished += OnDragFinished;
				scrollView.onStoppedMoving += OnDragFinished;
			}
			else {
				scrollView.onDragFinished -= OnDragFinished;
				scrollView.onStoppedMoving -= OnDragFinished;
			}
		}
	}

	void OnIndexChanged(GameObject item, int index)
	{
		// With no rows loaded, recycled items keep whatever state they already had.
		if (0 == m_viewList.Count)
			return;

		if (index < m_viewList.Count) {
			item.GetComponent<UIBattleFriendListItem>().SetUser(m_viewList[index]);

			if (false == item.activeSelf)
				item.SetActive(true);
		}
		else {
			if (item.activeSelf)
				item.SetActive(false);
		}
	}

	void OnItemClick(ItemData data)
	{
		if (UISceneManager.popMgr != null) {
			UISceneManager.popMgr.OpenChallengeRequest(data.uid, data.name, data.nation, data.sp, data.bp, data.image);

			// 음색결투를 신청하면 친구 목록도 갱신 시켜준다. 서로 온라인 상태가 바뀌게 된다.
			OnButtonRefresh();
		}
	}

	void OnDragFinished()
	{
		Vector3 contraint = scrollView.panel.CalculateConstrainOffset((Vector2)scrollView.bounds.min, (Vector2)scrollView.bounds.max);
		
		// A negative y constrain offset is taken as the content being pulled past its end; paging
		// is switched off before loading so the following stop-moving event cannot start a second
		// load.
		if (contraint.y < 0f) {
			SetDragEvent(false);

			StartCoroutine(RequestTest());
		}
	}

	IEnumerator RequestTest()
	{
		yield return null;

		for (int i = 0; i < MaxLoadCount; i++) {
			ItemData item = new ItemData();
			item.uid = 12345;
			item.name = "TestUserName";
			item.image = string.Empty;
			item.grade = "Master";
			item.nation = "KR";
			item.bp = UnityEngine.Random.Range(0, 100000);
			item.status = UnityEngine.Random.Range(0, 4);

			m_viewList.Add(item);
		}

		scrollView.Init(m_viewList.Count, OnIndexChanged);
		SetDragEvent(true);
	}
}
