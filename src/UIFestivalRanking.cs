/*
 * Shows a paged festival leaderboard in a popup whose rows are recycled by a virtual scroll view.
 * Opening the panel requests page 1. The ranking response is decoded into m_rankList, user
 * profiles not yet cached in GameUser are fetched in batches, and AddUserList turns each cached
 * entry into an ItemInfo appended to m_viewList. Once every entry of the page has been processed,
 * a shared footer row is appended whose PageInfo drives the prev and next buttons. Further batches
 * load when a drag or scroll ends at the limit, and the UIInputWait key "RequestRanking" is held
 * from a page request until its first batch settles.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using PriveRen.Network;
using PriveRen;

public class UIFestivalRanking : UIPopupPanel
{
	/// <summary>
	/// Ranking entries per page; page p covers ranks (p-1)*50+1 through p*50.
	/// </summary>
	public const int LoadPageCount = 50;
	/// <summary>
	/// Largest number of uncached users requested in one profile batch, and the initial capacity of
	/// the lists.
	/// </summary>
	public const int LoadUserCount = 50;

	public UIScrollView2 scrollView;
	public UILabel labelRanking;
	public UILabel labelScore;
	public GameObject stageObject;

	private bool m_bDragEvent = false;
	/// <summary>
	/// Decoded entries of the current page in rank order; m_loadIndex counts how many have already
	/// been turned into rows.
	/// </summary>
	private List<RankData> m_rankList = new List<RankData>(LoadUserCount);
	/// <summary>
	/// Pool of ItemInfo objects reused by view position across pages; it is not cleared on disable,
	/// so rows are rewritten rather than reallocated.
	/// </summary>
	private List<ItemInfo> m_itemList = new List<ItemInfo>(LoadUserCount);
	private FastList<ItemInfo> m_viewList = new FastList<ItemInfo>(LoadUserCount);
	/// <summary>
	/// Single footer row; its PageInfo is the same object pageInfo returns, so flag changes reach a
	/// visible footer without rebinding it.
	/// </summary>
	private ItemInfo m_pageItem = new ItemInfo(new PageInfo());
	private int m_loadIndex = 0;

	protected FastList<ItemInfo> viewList { get { return m_viewList; } }
	public PageInfo pageInfo { get { return m_pageItem.page; } }

	void Awake()
	{
		labelRanking.text = "-";
		labelScore.text = "-";
	}

	void OnEnable()
	{
		UISceneManager.onBackButton += OnButtonClose;

		UIFestivalRankingItem.onPrev += OnPrevPage;
		UIFestivalRankingItem.onNext += OnNextPage;
		UIFestivalRankingItem.onFirst += OnFirstPage;
		UIFestivalRankingItem.onTop += OnTopPage;
		UIFestivalRankingItem.onUserInfo += OnUserPhoto;

		stageObject.SetActive(FestivalManager.contestType == ContestType.Survival);

		// The first page is requested only after the open tween has finished.
		OpenTween(() =>
		{
			RequestRanking(1);
		});
	}

	void OnDisable()
	{
		UISceneManager.onBackButton -= OnButtonClose;

		UIFestivalRankingItem.onPrev -= OnPrevPage;
		UIFestivalRankingItem.onNext -= OnNextPage;
		UIFestivalRankingItem.onFirst -= OnFirstPage;
		UIFestivalRankingItem.onTop -= OnTopPage;
		UIFestivalRankingItem.onUserInfo -= OnUserPhoto;

		// Everything shown is reset so that reopening starts empty at page 1, and drag loading is
		// detached as well.
		m_rankList.Clear();
		m_loadIndex = 0;
		m_viewList.Clear();

		pageInfo.Clear();
		scrollView.Clear();
		labelRanking.text = "-";
		labelScore.text = "-";

		SetDragEvent(false);
	}

	public void OpenRanking()
	{
		gameObject.SetActive(true);
	}

	public void OnButtonClose()
	{
		CloseTween();
	}

	void OnIndexChanged(GameObject item, int index)
	{
		// Nothing to bind while the list is empty, for example between a page clear and the
		// arrival of its data.
		if (viewList.Count == 0)
			return;

		// Indexes past the last entry hide the recycled row instead of binding it.
		if (index < viewList.Count)
		{
			item.GetComponent<UIFestivalRankingItem>().SetUser(viewList[index]);

			if (!item.activeSelf)
				item.SetActive(true);
		}
		else
		{
			if (item.activeSelf)
				item.SetActive(false);
		}
	}

	void OnPrevPage()
	{
		// Old rows are cleared before the request so they are not shown during the load; page 1
		// has no previous page.
		if (pageInfo.page > 1)
		{
			m_viewList.Clear();
			scrollView.Clear();
			RequestRanking(pageInfo.page - 1);
		}
	}

	void OnNextPage()
	{
		RequestRanking(pageInfo.page + 1);
	}

	void OnFirstPage()
	{
		if (pageInfo.page > 1)
		{
			m_viewList.Clear();
			scrollView.Clear();
			RequestRanking(1);
		}
		else
		{
			// Already on page 1, so the list is only scrolled back to the top instead of
			// reloading.
			scrollView.verticalScrollBar.value = 0f;
		}
	}

	void OnTopPage()
	{
		scrollView.verticalScrollBar.value = 0f;
	}

	void OnUserPhoto(int uid)
	{
		UISceneManager.popMgr.OpenProfile(uid);
	}

	/// <summary>
	/// Fetches the ranks of one page. For example, page 2 gives start 51, end 100 and count 50, and
	/// the request asks up to 101 so that one extra entry reveals whether a next page exists.
	/// </summary>
	void RequestRanking(int page)
	{
		int start = ((page - 1) * LoadPageCount) + 1;
		int end = ((page - 1) * LoadPageCount) + LoadPageCount;
		int count = end - start + 1;

		// Both buttons stay disabled while the request is in flight, which blocks repeated paging.
		pageInfo.prevEnable = false;
		pageInfo.nextEnable = false;

		UIInputWait.Add("RequestRanking", true);

		NetGetFestivalRanking.Param param = new NetGetFestivalRanking.Param(start, end + 1);
		GameNet.Request<NetGetFestivalRanking>("getFestivalRanking", param, (err, data) =>
		{
			if (err == 0)
			{
				int ranking = data.GetRanking();
				labelRanking.text = (ranking > 0) ? string.Format("[i]{0:N0}", ranking) : "-";
				labelScore.text = (data.score > 0) ? string.Format("[i]{0:N0}", data.score) : "-";

				if (data.users.Length > 0)
				{
					m_viewList.Clear();
					scrollView.Clear();

					m_rankList.Clear();
					m_loadIndex = 0;

					pageInfo.page = page;
					pageInfo.start = start.ToString();
					pageInfo.end = end.ToString();
					pageInfo.prevEnable = page > 1;
					// users is a flat array of uid/value pairs, so Length/2 is the entry count; 51
					// pairs for a 50-entry page means the look-ahead entry came back and a next
					// page exists.
					pageInfo.nextEnable = data.users.Length / 2 > count;

					// Decoding is capped at count pairs so the look-ahead entry is not shown as a
					// row.
					int stop = Mathf.Min(data.users.Length, count * 2);
					for (int i = 0; i < stop; i+=2)
					{
						long value = long.Parse(data.users[i + 1]);
						RankData rankData = new RankData();
						rankData.uid = int.Parse(data.users[i]);

						// The packed value holds the score in its low 32 bits and, for Survival,
						// the reached stage in its high 32 bits.
						rankData.score = string.Format("[i]{0:N0}", (int)(value & 0xFFFFFFFF));

						if (FestivalManager.contestType == ContestType.Survival)
							rankData.stage = string.Format("[i]{0}/{1}", (int)(value >> 32), GameApp.commonTable.FestivalSurvivalStage);
						else rankData.stage = string.Empty;

						m_rankList.Add(rankData);
					}

					RequestUser();
					return;
				}
			}

			// Reached on an error or an empty page: rows from the previous page stay in place, and
			// only the prev button can become usable.
			UIInputWait.Remove("RequestRanking");

			pageInfo.prevEnable = page > 1;
			pageInfo.nextEnable = false;
		}, true);
	}

	/// <summary>
	/// Converts the next slice of m_rankList into rows. It scans from m_loadIndex and collects uids
	/// missing from GameUser until 50 are found; end is one past the last scanned entry, so when
	/// users are already cached, one pass can cover the rest of the page.
	/// </summary>
	void RequestUser()
	{
		if (m_loadIndex >= m_rankList.Count)
		{
			UIInputWait.Remove("RequestRanking");
			return;
		}

		int start = m_loadIndex;
		int end = start;
		List<int> newUserList = new List<int>();
		for (int i = start; i < m_rankList.Count; i++)
		{
			if (!GameUser.Contains(m_rankList[i].uid))
				newUserList.Add(m_rankList[i].uid);

			++end;
			if (newUserList.Count >= LoadUserCount)
				break;
		}

		if (newUserList.Count > 0)
		{
			NetGetUserByUID.Param param = new NetGetUserByUID.Param();
			param.uids = newUserList;

			GameNet.Request<NetGetUserByUID>("getUserByUID", param, (err, data) =>
			{
				UIInputWait.Remove("RequestRanking");

				if (err == 0)
				{
					GameUser.Add(data.users);

					AddUserList(start, end);
				}
				else
				{
					// On failure drag loading is detached, so no further batch is fetched for this
					// page until it is requested again.
					SetDragEvent(false);
				}
			}, false);
		}
		else
		{
			UIInputWait.Remove("RequestRanking");

			AddUserList(start, end);
		}
	}

	/// <summary>
	/// Keeps OnDragFinished subscribed at most once; the flag prevents a double subscription or a
	/// double removal.
	/// </summary>
	void SetDragEvent(bool bEnable)
	{
		if (m_bDragEvent != bEnable)
		{
			m_bDragEvent = bEnable;

			if (m_bDragEvent)
			{
				scrollView.onDragFinished += OnDragFinished;
				scrollView.onStoppedMoving += OnDragFinished;
			}
			else
			{
				scrollView.onDragFinished -= OnDragFinished;
				scrollView.onStoppedMoving -= OnDragFinished;
			}
		}
	}

	/// <summary>
	/// Appends rows for m_rankList[start..end). Rank numbers come from the page base plus the list
	/// index, so page 3 with i = 4 gives 105. Entries whose user is still not in GameUser are
	/// skipped; later ranks keep their own numbers.
	/// </summary>
	void AddUserList(int start, int end)
	{
		int ranking = ((pageInfo.page - 1) * LoadPageCount) + 1;
		int viewIndex = m_viewList.Count;
		for (int i = start; i < end; i++)
		{
			GameUser.User user = GameUser.GetUser(m_rankList[i].uid);
			if (user != null)
			{
				ItemInfo item = new ItemInfo();
				// Reuses the pooled ItemInfo at this view position, or grows the pool.
				if (viewIndex < m_itemList.Count)
				{
					item = m_itemList[viewIndex];
				}
				else
				{
					item = new ItemInfo();
					m_itemList.Add(item);
				}

				item.Set(ranking + i, m_rankList[i], user);
				m_viewList.Add(item);
				++viewIndex;
			}
		}
		m_loadIndex = end;

		// add page
		if (m_loadIndex >= m_rankList.Count)
		{
			m_viewList.Add(m_pageItem);
		}

		// Drag loading stays attached only while entries remain to load.
		SetDragEvent(m_loadIndex < m_rankList.Count);

		// Reinitialises the scroll view with the new count so the appended rows become reachable.
		scrollView.Init(m_viewList.Count, OnIndexChanged);
	}

	void OnDragFinished()
	{
		// A negative vertical constrain offset is treated as reaching the end of the list. The
		// handler detaches before loading, so only one batch request runs at a time.
		Vector3 co = scrollView.panel.CalculateConstrainOffset(scrollView.bounds.min, scrollView.bounds.max);
		if (co.y < 0f)
		{
			SetDragEvent(false);
			if (m_loadIndex < m_rankList.Count)
			{
				RequestUser();
			}
		}
	}

	/// <summary>
	/// Footer state shared by the panel and the footer row; start and end hold the shown rank range
	/// as text.
	/// </summary>
	public class PageInfo
	{
		public int page = 0;
		public bool prevEnable = false;
		public bool nextEnable = false;
		public string start = string.Empty;
		public string end = string.Empty;

		public void Clear()
		{
			this.page = 0;
			start = string.Empty;
			end = string.Empty;
			prevEnable = nextEnable = false;
		}
	}

	/// <summary>
	/// Row data: a footer when page is set, otherwise a user row filled by Set.
	/// </summary>
	public class ItemInfo
	{
		public PageInfo page;
		public ItemInfo() { this.page = null; }
		public ItemInfo(PageInfo pageInfo) { this.page = pageInfo; }
		public string ranking { get; private set; }
		public int uid { get; private set; }
		public string stage { get; private set; }
		public string score { get; private set; }
		public string name { get; private set; }
		public string image { get; private set; }
		public string nation { get; private set; }
		public int sp { get; private set; }
		public int bp { get; private set; }
		public string level { get; private set; }
		public BattleGrade grade { get; private set; }

		public void Set(int ranking, RankData rankData, GameUser.User userData)
		{
			this.ranking = string.Format("[i]{0}", ranking);
			this.uid = rankData.uid;
			this.stage = rankData.stage;
			this.score = rankData.score;
			this.name = userData.name;
			this.image = userData.image;
			this.nation = userData.nation;
			this.sp = userData.sp;
			this.bp = userData.bp;
			// Level is derived from sp through the level table, and grade from bp.
			this.level = GameApp.levelTable.GetLevel(sp).ToString();
			this.grade = new BattleGrade(bp);
		}
	}

	public struct RankData
	{
		public int uid;
		public string stage;
		public string score;
	}
}
