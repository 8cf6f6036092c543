/*
 * Fills one battle-history row from UIBattleHistory.ItemData, showing the result, the music, and
 * for each side the photo, level, nation, grade, BP, stones and score. The left side (1P) is
 * filled from Me, while the right side (2P) comes from the log's opponent. Clicking a side's
 * button opens that user's profile, and clicking a stone opens its details.
 */
using PriveRen;
using System;
using PriveRen.Network;
using UnityEngine;

public class UIBattleHistoryItem : MonoBehaviour 
{
	[Serializable]
	public class WinInfo
	{
		public GameObject win;
		public GameObject lose;
		public GameObject draw;

		private GameObject m_cur;

		/// <summary>
		/// winpoint 2 shows win, 1 shows draw, and any other value shows lose.
		/// </summary>
		public void Set(int winpoint)
		{
			GameObject go = null;

			switch (winpoint) {
				case 2: go = this.win; break;
				case 1: go = this.draw; break;
				default: go = this.lose; break;
			}

			// The object shown before is hidden before the new one is shown; when the result
			// repeats, nothing is touched.
			if (m_cur != go) {
				if (m_cur != null && m_cur.activeSelf)
					m_cur.SetActive(false);

				m_cur = go;
				m_cur.SetActive(true);
			}
		}
	}

	[Serializable]
	public class UserInfo
	{
		public UIUserPhoto photo;
		public UILabel name;
		public UILabel level;
		public UISprite nation;
		public UISprite grade;
		public UISprite gradeLevel;
		public UILabel gradeName;
		public UILabel bp;
		public UIStone[] stones;
		public UILabel score;

		public void SetStone(Stone[] data)
		{
			for (int i = 0; i < stones.Length; i++) {
				// Slots beyond the given stones are set to null; for example, three slots and two
				// stones leave the third slot empty.
				stones[i].stone = (i < data.Length) ? data[i] : null;
			}
		}
	}

	public UILabel labelDate;
	public UILabel musicTitle;
	public UILabel musicLevel;
	public WinInfo winInfo;
	public UserInfo user1P;
	public UserInfo user2P;
	public GameObject npcObject;

	private UIBattleHistory.ItemData m_data;
	private int m_level;

	void Start()
	{
		// Every stone slot on both sides opens the stone info popup when clicked.
		for (int i = 0; i < user1P.stones.Length; i++)
			user1P.stones[i].onStoneClick = OnStoneClick;

		for (int i = 0; i < user2P.stones.Length; i++)
			user2P.stones[i].onStoneClick = OnStoneClick;
	}

	public void UpdateMe()
	{
		user1P.photo.SetImage(Me.image, Me.name);
		user1P.name.text = Me.name;
		user1P.level.text = Me.level.ToString();
		user1P.nation.spriteName = Me.nation;
		user1P.nation.MakePixelPerfect();
	}

	public void SetData(UIBattleHistory.ItemData data)
	{
		m_data = data;

		labelDate.text = data.playTime;
		musicTitle.text = data.musicTitle;
		musicLevel.text = data.musicLevel;

		winInfo.Set(data.winpoint);

		// Rows are recycled, so the player's own fields are rewritten only when they differ from
		// what the row already shows.
		if (user1P.photo.image != Me.image)
			user1P.photo.SetImage(Me.image, Me.name);

		if (user1P.name.text != Me.name)
			user1P.name.text = Me.name;

		if (m_level != Me.level) {
			m_level = Me.level;
		    user1P.level.text = Me.level.ToString();
		}

		if (user1P.nation.spriteName != Me.nation) {
			user1P.nation.spriteName = Me.nation;
			user1P.nation.MakePixelPerfect();
		}

		user1P.grade.spriteName = data.grade1P.ToGradeSprite();
		user1P.gradeLevel.spriteName = data.grade1P.ToLevelSprite();
		user1P.gradeName.text = data.grade1P.ToString();
		user1P.bp.text = data.bp1P.ToString("N0");
		user1P.SetStone(data.stone1P);
	    user1P.score.text = data.score1P;

		// Opponent fields are rewritten on every call because each row holds a different opponent.
		user2P.photo.SetImage(data.image, data.name);
		user2P.name.text = data.name;
		user2P.level.text = data.level;
		user2P.nation.spriteName = data.nation;
		user2P.nation.MakePixelPerfect();
		user2P.grade.spriteName = data.grade2P.ToGradeSprite();
		user2P.gradeLevel.spriteName = data.grade2P.ToLevelSprite();
		user2P.gradeName.text = data.grade2P.ToString();
		user2P.bp.text = data.bp2P.ToString("N0");
		user2P.SetStone(data.stone2P);
		user2P.score.text = data.score2P;

		npcObject.SetActive(data.uid == 0);
	}

	public void OnButtonUser1P()
	{
		UISceneManager.popMgr.OpenProfile(Me.uid);
	}

	public void OnButtonUser2P()
	{
		// Uses the uid stored by the last SetData, which is the opponent of this row.
		UISceneManager.popMgr.OpenProfile(m_data.uid);
	}

	void OnStoneClick(Stone stone)
	{
		UISceneManager.popMgr.OpenStoneInfo(stone);
	}
}
