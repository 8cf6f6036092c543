/*
 * Shows the player's Facebook friends who also have game accounts in a paged scroll list, with
 * follow and gift actions on each row. On the first enable it checks that the logged-in Facebook
 * id matches the link stored on the server. If it matches, it loads friends; otherwise it shows
 * the login button. Friend data moves from RequestFacebookFriends (the social friend list goes
 * into m_fbFriends) to RequestFriends (up to MaxLoadCount Facebook ids are mapped to game user
 * ids) to RequestFriendUser (those users are fetched, appended to m_viewList and removed from
 * m_fbFriends). Dragging past the end loads the next page through the handlers that SetDragEvent
 * adds. Item events are static, so OnEnable subscribes them and OnDisable removes them.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using PriveRen;
using PriveRen.Network;
using PriveRen.SocialPlatforms;

public class UIFriendFacebookList : MonoBehaviour
{
	private struct FbUser
	{
		public string fuid;
		public int uid;
		public string fname;
	}

	/// <summary>
	/// Page size: the number of Facebook ids sent in one findUserByLink request, and the number
	/// removed from the front of m_fbFriends after each getFriends reply.
	/// </summary>
	private const int		MaxLoadCount	= 15;

	public UIScrollView2	scrollView;
	public GameObject		loginButton;		// 로그인 버튼.(로그인후 리스트는 Clear됨.)
	public GameObject		msgboxRequestBindFB;// 연동 요청.
	public GameObject		msgboxNoMatchBindFB;// 로그인된 SNS ID가 유저의 정보와 다른경우..
	public GameObject		msgboxAlreadyBindFB;// 이미 연동된 계정인 경우.
	public GameObject		msgboxBindError;	// 연동 실패시.
	public GameObject		msgboxSendGiftError;// 선물보내기 실패.
	public GameObject		msgboxGetGiftError;	// 선물받기 실패.
	/// <summary>
	/// Set by the owner and called with a game user id and a completion callback that gets whether
	/// the follow succeeded; if it is null, follow clicks do nothing.
	/// </summary>
	public Action<int, Action<bool>>	onReqFollow;

	#region class Variable
	/// <summary>
	/// Whether OnDragFinished is currently subscribed to the scroll view; SetDragEvent compares
	/// against it so the handlers are never added twice.
	/// </summary>
	private bool					m_bDragEvent	= false;
	/// <summary>
	/// Facebook friends not yet paged in; the first MaxLoadCount entries form the next page. Null
	/// before the first load and after Clear.
	/// </summary>
	private List<ISocialFriend> 	m_fbFriends		= null;
	/// <summary>
	/// Rows the scroll view shows through OnIndexChanged; grows by one page per getFriends reply.
	/// </summary>
	private FastList<UIFriendFacebookItem.ItemData>	m_viewList		= new FastList<UIFriendFacebookItem.ItemData>(20);
	/// <summary>
	/// True until the first OnEnable runs the login check; Clear sets it again so the next enable
	/// reloads everything.
	/// </summary>
	private bool					m_bRefresh		= true;
	#endregion

	void Awake()
	{
	}

	void OnEnable()
	{
		Me.onReceiveGift	+= OnReceiveGift;

		UIFriendFacebookItem.onClick			+= OnItemClick;
		UIFriendFacebookItem.onFollow			+= OnItemFollow;
		UIFriendFacebookItem.onSendGift			+= OnItemSendGift;
		UIFriendFacebookItem.onReceiveGift		+= OnItemReceiveGift;

		if(m_bRefresh == false)
		{
			// On later enables, paging is restored only if rows are loaded and Facebook friends
			// remain to be paged.
			SetDragEvent(m_fbFriends != null && m_fbFriends.Count > 0 && m_viewList.Count > 0);
		}

		if(m_bRefresh == true)
		{
			// 최초입장.
			ISocialConnect conn = SocialConnect.GetConnect(LinkCode.FB);
			if(conn.IsLoggedIn == true)
			{
				// Friends load only when the server's bound Facebook id equals the logged-in id;
				// any other session is logged out, so the user has to go through
				// OnButtonFacebookLogin again.
				if(Me.links.isBindLink(LinkCode.FB) == true && Me.links.GetLinkID(LinkCode.FB) == conn.localUser.id)
				{
					// 서버에서도 연동상태, 현재 로그인한 페이스북 ID도 같다.
					loginButton.SetActive(false);
					RequestFacebookFriends(conn);
				}
				else
				{
					// 서버에 ID가 없거나, 로그인 ID가 다르다.
					conn.Logout();
					loginButton.SetActive(true);
				}
			}
			else
			{
				loginButton.SetActive(true);
			}
			m_bRefresh = false;
		}
		else if(Me.community.newSenderCount > 0)
		{
			// Returning to an already loaded list only marks new gift senders and does not reload
			// anything.
			UpdateNewGift();
		}
	}

	void OnDisable()
	{
		Me.onReceiveGift		-= OnReceiveGift;

		UIFriendFacebookItem.onClick			-= OnItemClick;
		UIFriendFacebookItem.onFollow			-= OnItemFollow;
		UIFriendFacebookItem.onSendGift			-= OnItemSendGift;
		UIFriendFacebookItem.onReceiveGift		-= OnItemReceiveGift;

		// Leaving the list clears the community's new-sender markers and stops paging until the
		// next enable.
		Me.community.ClearSenderNewComers();
		SetDragEvent(false);
	}

	/// <summary>
	/// Drops the Facebook friends and rows and sets m_bRefresh, so the next OnEnable repeats the
	/// login check and reloads from scratch.
	/// </summary>
	public void Clear()
	{
		if(m_fbFriends != null)
		{
			m_fbFriends.Clear();
			m_fbFriends = null;
		}
		if(m_viewList.Count > 0)
		{
			m_viewList.Clear();
			scrollView.Clear();
		}
		m_bRefresh = true;
	}

	void OnReceiveGift(int count)
	{
		// 선물 받기에 왔다면, 새 친구 목록을 가져온다.
		if(count > 0)
		{
			UpdateNewGift();
		}
	}

	/// <summary>
	/// Marks each row whose game uid is in the new-sender list as having a gift and redraws only
	/// those rows; other rows keep their current gift flag.
	/// </summary>
	void UpdateNewGift()
	{
		// 새로 온 친구를 갱신한다.
		// 데이터 갱신은... 너무 자원 낭비이므로.. 그냥 UI만 갱신한다.
		List<int> newlist = Me.community.ToNewSenderList();
		for(int n=0; n<m_viewList.Count; n++)
		{
			if(newlist.Contains(m_viewList[n].uid) == true)
			{
				m_viewList[n].hasGift = true;
				m_viewList[n].Update();
			}
		}
	}

	public void OnButtonFacebookLogin()
	{
		// 메세지박스. 페이스북 연동. !!
		ISocialConnect conn = SocialConnect.GetConnect(LinkCode.FB);
		// With a server link already present, the button only logs in and checks the id; without
		// one, it asks for consent, then logs in and binds through RequestAddLink.
		if(Me.links.isBindLink(LinkCode.FB) == true)
		{
			// 로그인만 진행.
			UIInputWait.Add("FacebookLogin", false);
			conn.Login((success) =>
				{
					UIInputWait.Remove("FacebookLogin");
					if(success == true)
					{
						if(Me.links.GetLinkID(LinkCode.FB) == conn.localUser.id)
						{
							// 이미 연동된 ID와 같다.
							if(Me.links.GetLinkName(LinkCode.FB) != conn.localUser.name || Me.links.GetLinkImage(LinkCode.FB) != conn.localUser.linkData)
							{
								// A stale stored name or image is sent with setLink; the local
								// link record updates only on success, and the friend load below
								// does not wait for it.
								NetSetLink.Param param = new NetSetLink.Param();
								param.linkcode	= conn.localUser.linkCode.ToString();
								param.linkid	= conn.localUser.id;
								param.linkdata	= conn.localUser.linkData;
								GameNet.Request<NetSetLink>("setLink", param, (error, data) =>
									{
										if(error == 0)
										{
											Me.links.SetLink(conn.localUser.linkCode, conn.localUser.id, conn.localUser.name, conn.localUser.image);
										}
									});
							}

							loginButton.SetActive(false);
							RequestFacebookFriends(conn);
						}
						else
						{
							// 다른 Facebook ID로 로그인했다.
							conn.Logout();
							// A mismatched account is logged out right away and again when the
							// message box closes.
							OpenMessageBox(msgboxNoMatchBindFB, (yes) => {conn.Logout();});
						}
					}
				});
		}
		else
		{
			// 연동 요청.
			OpenMessageBox(msgboxRequestBindFB, (bOK) =>
				{
					if(bOK == true)
					{
						UIInputWait.Add("FacebookLogin", false);
						conn.Login((success) =>
							{
								UIInputWait.Remove("FacebookLogin");
								if(success == true)
								{
									RequestAddLink(conn);
								}
							});
					}
				});
		}
	}

	/// <summary>
	/// A getUserByLink success (error 0) means the Facebook id already belongs to an account, so
	/// binding is refused; any error is taken as "unbound" and addLink is sent. After binding, it
	/// stores the link, fills an empty profile image from Facebook, and loads friends.
	/// </summary>
	void RequestAddLink(ISocialConnect conn)
	{
		// 이미 연동 됐는지 체크한다.
		NetGetUserByLink.Param param = new NetGetUserByLink.Param();
		param.linkcode	= conn.localUser.linkCode.ToString();
		param.linkid	= conn.localUser.id;
		GameNet.Request<NetGetUserByLink>("getUserByLink", param, (error, data) =>
			{
				if(error == 0)
				{
					conn.Logout();
					// 이미 다른 사람의 Facebook ID로 연동이 되어 있다.
					OpenMessageBox(msgboxAlreadyBindFB, null);
				}
				else
				{
					// 연동을 요청한다.
					NetAddLink.Param param2 = new NetAddLink.Param();
					param2.linkcode	= conn.localUser.linkCode.ToString();
					param2.linkid	= conn.localUser.id;
					param2.linkdata	= conn.localUser.linkData;
					GameNet.Request<NetAddLink>("addLink", param2, (error2, data2) =>
						{
							if(error2 == 0)
							{
								Me.links.SetLink(conn.localUser.linkCode, conn.localUser.id, conn.localUser.name, conn.localUser.image);
								loginButton.SetActive(false);

								// 이미지가 없으면, 서버에 셋팅한다.
								if(string.IsNullOrEmpty(Me.image) == true)
								{
									NetSetProfile.Param paramProfile = new NetSetProfile.Param();
									paramProfile.profile	= "image";
									paramProfile.value		= conn.localUser.image;
									GameNet.Request<NetSetProfile>("setProfile", paramProfile, (error3, data3) =>
										{
											if(error3 == 0)
											{
												Me.SetImage(conn.localUser.image);
											}
										});
								}

								// Runs without waiting for the setProfile reply above.
								RequestFacebookFriends(conn);
							}
							else
							{
								OpenMessageBox(msgboxBindError, null);
							}
						});
				}
			});
	}

	void OnItemClick(int uid)
	{
		if(UISceneManager.popMgr != null)
		{
			UISceneManager.popMgr.OpenProfile(uid);
		}
	}

	/// <summary>
	/// Only a successful follow marks the row as following and redraws it.
	/// </summary>
	void OnItemFollow(UIFriendFacebookItem item)
	{
		if(onReqFollow != null)
		{
			onReqFollow(item.itemData.uid,
				(success) =>
				{
					if(success == true)
					{
						item.itemData.isFollowing = true;
						item.itemData.Update();
					}
				});
		}
	}

	/// <summary>
	/// Gifts are sent by Facebook id (fuid), while OnItemReceiveGift uses the game uid; a
	/// successful send leaves the row unchanged.
	/// </summary>
	public void OnItemSendGift(UIFriendFacebookItem item)
	{
		// 선물 보내기.
		NetSendStamp.Param param = new NetSendStamp.Param();
		param.fuid		= item.itemData.fuid;
		GameNet.Request<NetSendStamp>("sendStamp", param, (error, data) =>
			{
				if(error == 0)
				{
				}
				else
				{
					OpenMessageBox(msgboxSendGiftError, null);
				}
			});
	}

	public void OnItemReceiveGift(UIFriendFacebookItem item)
	{
		// 선물 받기.
		NetGetStamp.Param param = new NetGetStamp.Param();
		param.uid		= item.itemData.uid;
		GameNet.Request<NetGetStamp>("getStamp", param, (error, data) =>
			{
				if(error == 0)
				{
					// The reply's stamp total replaces the local one, and the row's gift flag is
					// cleared.
					Me.stamp = data.stamp;
					item.itemData.hasGift = false;
					item.itemData.Update();
				}
				else
				{
					OpenMessageBox(msgboxGetGiftError, null);
				}
			});
	}

	/// <summary>
	/// Resets friends, rows and paging first, so this also serves as a full reload. Input is
	/// blocked under the "FacebookFriends" key until LoadFriends answers. A failed or empty load
	/// leaves the list empty.
	/// </summary>
	public void RequestFacebookFriends(ISocialConnect conn)
	{
		if(m_fbFriends != null)
		{
			m_fbFriends.Clear();
			m_fbFriends = null;
		}
		if(m_viewList.Count > 0)
		{
			m_viewList.Clear();
			scrollView.Clear();
			SetDragEvent(false);
		}

		UIInputWait.Add("FacebookFriends", false);
		conn.LoadFriends((success, friends) =>
			{
				UIInputWait.Remove("FacebookFriends");
				if(success == true)
				{
					// Copied into a new list, so the later RemoveRange calls never alter the
					// collection passed in.
					m_fbFriends = new List<ISocialFriend>(friends);
					if(m_fbFriends.Count > 0)
					{
						RequestFriends();
					}
				}
			});
	}

	/// <summary>
	/// Sends the ids of the first loadCount friends; with 40 friends, loadCount is 15 and entries 0
	/// to 14 are sent. Friends without a game account do not come back and are dropped.
	/// </summary>
	void RequestFriends()
	{
		// 로드된 친구 목록을 서버 요청.
		int loadCount = (m_fbFriends.Count > MaxLoadCount) ? MaxLoadCount : m_fbFriends.Count;

		// Facebook ID를 Game Server User ID로 변환 - 호출부하량이 많기 때문에 한꺼번에 처리한다. (1회 100개 제한)
		NetFindUserbyLink.Param param = new NetFindUserbyLink.Param();
		param.linkcode	= LinkCode.FB.ToString();
		param.linkids	= new List<string>(loadCount);
		for(int n=0; n<loadCount; n++)
		{
			param.linkids.Add(m_fbFriends[n].id);
		}
		GameNet.Request<NetFindUserbyLink>("findUserByLink", param, (error, data) =>
			{
				if(error == 0)
				{
					// Game Server User ID와 Facebook ID를 Dictionary에 연동시킴.
					Dictionary<int, ISocialFriend> fbuser = new Dictionary<int, ISocialFriend>();
					for(int n=0; n<data.users.Count; n++)
					{
						// Each returned link id is matched back to its Facebook friend by linear
						// search; the dictionary is keyed by game uid for the getFriends reply.
						ISocialFriend fuser = m_fbFriends.Find(item => item.id == data.users[n].linkid);
						if(fuser != null)
						{
							fbuser.Add(data.users[n].uid, fuser);
						}
					}
					RequestFriendUser(fbuser);
				}
			});
	}

	/// <summary>
	/// loadCount is recomputed from m_fbFriends, which is unchanged since RequestFriends, so the
	/// same front range is removed at the end. With 40 friends, 25 remain and paging stays on (40
	/// &gt; 15); with 10 friends, all are removed and paging turns off (10 &gt; 10 is false).
	/// </summary>
	void RequestFriendUser(Dictionary<int, ISocialFriend> fbuser)
	{
		// 로드된 친구 목록을 서버 요청.
		int loadCount = (m_fbFriends.Count > MaxLoadCount) ? MaxLoadCount : m_fbFriends.Count;

		NetGetFrinends.Param param = new NetGetFrinends.Param();
		param.uids = new List<int>(fbuser.Keys);
		GameNet.Request<NetGetFrinends>("getFriends", param, (error, data) =>
			{
				// On error, nothing is removed and paging is re-enabled while friends remain, so
				// the next drag retries the same page.
				if(error != 0)
				{
					SetDragEvent(m_fbFriends.Count > 0);
					return;
				}

				// list에 추가..
				for(int n=0; n<data.users.Count; n++)
				{
					ISocialFriend	facebook = null;
					// Returned users whose uid is not in fbuser produce no row.
					if(fbuser.TryGetValue(data.users[n].uid, out facebook) == true)
					{
						UIFriendFacebookItem.ItemData item = new UIFriendFacebookItem.ItemData();
						item.fuid			= facebook.id;
						item.fname			= facebook.name;
						item.uid			= data.users[n].uid;
						item.name			= data.users[n].name;
						item.level			= GameApp.levelTable.GetLevel(data.users[n].sp).ToString();
						item.nation			= data.users[n].nation;
						item.image			= data.users[n].image;
						item.sp				= data.users[n].sp;
						item.bp				= data.users[n].bp;
						item.hasGift		= data.users[n].received;
						item.status			= data.users[n].status;
						item.remainTime		= ServerTime.ToDateTime(data.users[n].remaintime);
						item.isFollowing	= Me.community.isFollowing(data.users[n].uid);
						m_viewList.Add(item);
					}
				}

				// The view is rebuilt with the full row count; an empty reply stops paging even if
				// friends remain.
				if(data.users.Count > 0)
				{
					scrollView.Init(m_viewList.Count, OnIndexChanged);
					SetDragEvent(m_fbFriends.Count > loadCount);
				}
				else
				{
					SetDragEvent(false);
				}

				// Done last because the SetDragEvent check above needs the count before this page
				// is removed.
				m_fbFriends.RemoveRange(0, loadCount);
			});
	}

	/// <summary>
	/// Adds or removes OnDragFinished on both the drag-finished and stopped-moving events, and acts
	/// only when the state actually changes.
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
	/// Called by the scroll view for each recycled slot; a slot whose index is past the last row is
	/// hidden instead of bound.
	/// </summary>
	void OnIndexChanged(GameObject item, int index)
	{
		if(m_viewList.Count == 0)
		{
			return;
		}

		if(index < m_viewList.Count)
		{
			item.GetComponent<UIFriendFacebookItem>().SetUser(m_viewList[index]);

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
		// A negative y constrain offset triggers the next page; paging is switched off first, so
		// the second of the two subscribed events cannot request the same page again.
		Vector3	offset	= scrollView.panel.CalculateConstrainOffset(scrollView.bounds.min, scrollView.bounds.max);
		if(offset.y < 0.0f)
		{
			SetDragEvent(false);
			RequestFriends();
		}
	}

	/// <summary>
	/// 테스트 코드. 임시로 ItemData를 만든다.
	/// </summary>
	IEnumerator TestRequestUser()
	{
		yield return null;

		// Fills MaxLoadCount rows with random values and enables paging without contacting the
		// server.
		for(int n=0; n<MaxLoadCount; n++)
		{
			UIFriendFacebookItem.ItemData item = new UIFriendFacebookItem.ItemData();
			item.fuid			= string.Empty;
			item.fname			= "Facebook Username";
			item.uid			= 0;
			item.name			= "UserName";
			item.nation			= "KR";
			item.image			= string.Empty;
			item.sp				= UnityEngine.Random.Range(0, 1000000);
			item.bp				= UnityEngine.Random.Range(0, 100000);
			item.level			= GameApp.levelTable.GetLevel(item.sp).ToString();
			item.hasGift		= UnityEngine.Random.Range(0, 7) == 0;
			item.status			= UnityEngine.Random.Range(0, 4);
			item.remainTime		= ServerTime.Now.AddSeconds(UnityEngine.Random.Range(-1000, 1000));
			item.isFollowing	= UnityEngine.Random.Range(0, 2) > 0;
			m_viewList.Add(item);
		}

		scrollView.Init(m_viewList.Count, OnIndexChanged);
		SetDragEvent(true);
	}

	/// <summary>
	/// Creates the prefab as a child, destroys it when the box closes and passes on the answer; if
	/// it has no UIMessageBox, it is destroyed at once and false is reported. The callback may be
	/// null.
	/// </summary>
	void OpenMessageBox(GameObject prefab, Action<bool> callback)
	{
		GameObject obj = NGUITools.AddChild(gameObject, prefab);
		UIMessageBox uiMsgBox = obj.GetComponent<UIMessageBox>();
		if(uiMsgBox != null)
		{
			uiMsgBox.OpenBox((bOK) =>
				{
					GameObject.Destroy(obj);
					if(callback != null)
					{
						callback(bOK);
					}
				});
		}
		else
		{
			GameObject.Destroy(obj);
			if(callback != null)
			{
				callback(false);
			}
		}
	}
}
