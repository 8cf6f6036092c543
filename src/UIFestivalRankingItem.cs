/*
 * Binds one recycled row of the festival ranking list, showing either a user entry or the paging
 * footer, depending on whether the bound ItemInfo carries a PageInfo. Clicks and button presses
 * are raised as static events, which UIFestivalRanking subscribes to while it is enabled, so the
 * row holds no reference to the panel. LateUpdate keeps the footer buttons in step with the shared
 * PageInfo, whose flags change while a page request is pending.
 */
using System;
using UnityEngine;
using PriveRen;

public class UIFestivalRankingItem : MonoBehaviour
{
	public static event Action<int> onUserInfo;
	public static event Action onPrev;
	public static event Action onNext;
	public static event Action onFirst;
	public static event Action onTop;

	[Serializable]
	public class UserInfo
	{
		public GameObject gameObject;
		public UILabel userRanking;
		public UIUserPhoto userPhoto;
		public UILabel userName;
		public UILabel userLevel;
		public UILabel userStage;
		public UILabel userScore;
		public UISprite userNation;
		public UISprite userRank;
		public UISprite userRankLevel;
		public Color defaultColor = new Color32(150, 150, 150, 30);
		public Color highlightColor = new Color32(150, 150, 150, 120);
		public UISprite background;

		public bool enabled { get { return gameObject.activeSelf; } set { gameObject.SetActive(value); } }
		/// <summary>
		/// Highlights the row of the local player by switching the background color.
		/// </summary>
		public bool isMe { set { background.color = (value ? highlightColor : defaultColor); } }
	}

	[Serializable]
	public class PageInfo
	{
		public GameObject gameObject;
		public UILabel labelPage;
		public UIButton prevButton;
		public UIButton nextButton;

		public bool enabled { get { return gameObject.activeSelf; } set { gameObject.SetActive(value); } }
	}

	public UserInfo userInfo;
	public PageInfo pageInfo;
	public UIFestivalRanking.ItemInfo iteminfo { get; private set; }

	private Collider m_collider;

	void Awake()
	{
		m_collider = gameObject.GetComponent<Collider>();
	}

	void LateUpdate()
	{
		// Only footer rows follow the flags; user rows ignore them.
		if (iteminfo.page != null)
		{
			if (pageInfo.prevButton.isEnabled != iteminfo.page.prevEnable)
				pageInfo.prevButton.isEnabled = iteminfo.page.prevEnable;

			if (pageInfo.nextButton.isEnabled != iteminfo.page.nextEnable)
				pageInfo.nextButton.isEnabled = iteminfo.page.nextEnable;
		}
	}

	public void SetUser(UIFestivalRanking.ItemInfo info)
	{
		this.iteminfo = info;

		if (info.page != null)
		{
			userInfo.enabled = false;
			pageInfo.enabled = true;
			// The collider is turned off for the footer so a click on it does not raise onUserInfo
			// for a row that has no user.
			m_collider.enabled = false;

			pageInfo.labelPage.text = string.Format("{0} ~ {1}", info.page.start, info.page.end);
			pageInfo.prevButton.isEnabled = info.page.prevEnable;
			pageInfo.nextButton.isEnabled = info.page.nextEnable;
		}
		else
		{
			userInfo.enabled = true;
			pageInfo.enabled = false;
			m_collider.enabled = true;

			userInfo.userRanking.text = info.ranking;
			userInfo.userPhoto.SetImage(info.image, info.name);
			userInfo.userName.text = info.name;
			userInfo.userLevel.text = info.level;
			userInfo.userStage.text = info.stage;
			userInfo.userScore.text = info.score;
			userInfo.userNation.spriteName = info.nation;
			// Resizes the flag sprite to its native size after its sprite name changes.
			userInfo.userNation.MakePixelPerfect();
			userInfo.userRank.spriteName = info.grade.ToGradeSprite();
			userInfo.userRankLevel.spriteName = info.grade.ToLevelSprite();
			// Compared with the local player's uid to choose the background color.
			userInfo.isMe = (info.uid == Me.uid);
		}
	}

	/// <summary>
	/// Runs on a click on this row's collider and forwards the bound uid.
	/// </summary>
	void OnClick()
	{
		if (onUserInfo != null)
			onUserInfo(iteminfo.uid);
	}

	public void OnButtonPrev()
	{
		if (onPrev != null)
			onPrev();
	}

	public void OnButtonNext()
	{
		if (onNext != null)
			onNext();
	}

	public void OnButtonFirst()
	{
		if (onFirst != null)
			onFirst();
	}

	public void OnButtonTop()
	{
		if (onTop != null)
			onTop();
	}
}
