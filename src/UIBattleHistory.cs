/*
 * Popup listing the player's past battles, loaded from the server six logs at a time into a
 * recycling scroll view. Start requests the first page. Each response is converted into ItemData
 * with formatted date, music, scores and grades and appended, then the scroll view is
 * re-initialised so OnIndexChanged binds rows by index. Dragging past the end requests the next
 * page, as long as the last page was full and fewer than 30 rows are held. The back button and the
 * close button both play the closing tween.
 */
using PriveRen;
using PriveRen.Network;
using System;
using UnityEngine;

public class UIBattleHistory : UIPopupPanel
{
	public class ItemData
	{
		public int winpoint;
		public string playTime;
		public string musicTitle;
		public string musicLevel;
		public string score1P;
		public string score2P;
		public Stone[] stone1P;
		public Stone[] stone2P;
		public int bp1P;
		public int bp2P;

		public BattleGrade grade1P;
		public BattleGrade grade2P;

		public int uid;
		public string name;
		public string nation;
		public string image;
		public string level;
	}

	private const int LoadCount = 6;
	public UIScrollView2 scrollView;

	private bool m_bDragEvent;
	private FastList<ItemData> m_viewList = new FastList<ItemData>(50);
	/// <summary>
	/// Counts logs received from the server, including those skipped for unknown music or notes, so
	/// it can differ from m_viewList.Count and keeps request ranges aligned with server rows.
	/// </summary>
	private int m_loadedCount;

	void Start()
	{
		// Requested in Start rather than OnEnable, so re-enabling an existing instance does not
		// reload or duplicate rows.
		RequestHistory();
	}

	void OnEnable()
	{
		UISceneManager.onBackButton += OnButtonClose;

		OpenTween();
	}

	void OnDisable()
	{
		UISceneManager.onBackButton -= OnButtonClose;
	}

	public void OnButtonClose()
	{
		CloseTween();
	}

	void RequestHistory()
	{
		NetGetMatchLog.Param param = new NetGetMatchLog.Param();
		// Ranges start at one: with 0 loaded the request asks for 1 to 6, with 6 loaded for 7 to
		// 12.
		param.rankingStart = m_loadedCount + 1;
		param.rankingEnd = m_loadedCount + LoadCount;

		GameNet.Request<NetGetMatchLog>("getMatchLog", param, delegate (int error, NetGetMatchLog data)
		{
			if (error == 0) {
				if (data.logs.Length > 0) {
					m_loadedCount += data.logs.Length;
					for (int i = 0; i < data.logs.Length; i++) {
						var music = Music.Find(data.logs[i].musicid);
						// Logs whose music or note can't be resolved locally are dropped but are
						// still counted in m_loadedCount.
						if (music == null)
							continue;

						Note note = music.GetNote(data.logs[i].noteid);
						if (note == null)
							continue;

						DateTime date = ServerTime.ToDateTime(data.logs[i].playtime);

						ItemData item = new ItemData();
						item.winpoint = data.logs[i].winpoint;
						item.playTime = string.Format("{0} {1}", date.ToShortDateString(), date.ToShortTimeString());
						item.musicTitle = music.titleOnly;
						item.musicLevel = string.Format("{0} Lv.{1}", note.musicMode.ToString(), note.level);
						item.score1P = data.logs[i].score.ToString("N0");
						// 1P is the player, read from the log itself and its me entry; 2P is the
						// opponent, read from the user entry.
						item.score2P = data.logs[i].user.score.ToString("N0");
						item.stone1P = data.logs[i].me.stone;
						item.stone2P = data.logs[i].user.stone;
						item.bp1P = data.logs[i].me.bp;
						item.bp2P = data.logs[i].user.bp;
						item.grade1P = new BattleGrade(data.logs[i].me.bp);
						item.grade2P = new BattleGrade(data.logs[i].user.bp);
						item.uid = data.logs[i].user.uid;
						item.name = data.logs[i].user.name;
						item.nation = data.logs[i].user.nation;
						item.image = data.logs[i].user.image;
						item.level = GameApp.levelTable.GetLevel(data.logs[i].user.sp).ToString();

						m_viewList.Add(item);
					}

					// Paging continues only after a full page and while fewer than 30 rows are
					// held; for example, five full pages of six stop it.
					SetDragEvent(data.logs.Length >= LoadCount && m_viewList.Count < 30);
					scrollView.Init(m_viewList.Count, OnIndexChanged);
				}
				else {
					// An empty page or a failed request ends paging, and the rows already shown
					// stay.
					SetDragEvent(false);
				}
			}
			else {
				SetDragEvent(false);
			}
		});
	}

	void OnIndexChanged(GameObject item, int index)
	{
		if (index < m_viewList.Count) {
			if (!item.activeSelf)
				item.SetActive(true);

			item.GetComponent<UIBattleHistoryItem>().SetData(m_viewList[index]);
		}
		else {
			if (item.activeSelf)
				item.SetActive(false);
		}
	}

	void SetDragEvent(bool bEnable)
	{
		// The flag keeps each handler subscribed at most once, so one drag never triggers two
		// requests.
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

	void OnDragFinished()
	{
		Vector3 contraint = scrollView.panel.CalculateConstrainOffset((Vector2)scrollView.bounds.min, (Vector2)scrollView.bounds.max);

		// Paging is switched off before requesting; the response turns it back on only if another
		// page may follow.
		if (contraint.y < 0f) {
			SetDragEvent(false);

			RequestHistory();
		}
	}
}
