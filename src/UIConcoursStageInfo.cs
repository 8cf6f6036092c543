/*
 * Shows one contest stage's details: music title, difficulty and level, the stage's play record
 * counts, and its top three rankers. SetStage fills every label from a stage, or blanks them when
 * given null. With a stage, SetRanker either reuses the top-3 list cached for that stage id or
 * requests it from the server. A reply is cached under its stage id but shown only if the panel
 * still shows that stage (m_stageID). The cache is emptied on disable and the panel is blanked on
 * enable. The three rank buttons forward to the matching slot, which opens a profile only while it
 * holds a ranker.
 */
using System.Collections.Generic;
using UnityEngine;
using PriveRen;
using PriveRen.Network;

public class UIConcoursStageInfo : MonoBehaviour
{
	[System.Serializable]
	public class UIRecord
	{
		public UILabel played;
		public UILabel passed;
		public UILabel failed;
		public UILabel avg;
		public UILabel score;
	}

	[System.Serializable]
	public class UIRanker
	{
		public int uid { get; private set; }
		public UIUserPhoto photo;
		public UILabel name;
		public UILabel level;
		public UILabel score;
		public UISprite nation;

		/// <summary>
		/// Whether the slot holds a ranker; Clear resets the widgets only once until the next Set
		/// turns it back on.
		/// </summary>
		private bool enable = true;

		public void Set(NetGetContestStageTop3.Ranker data)
		{
			enable = true;
			this.uid = data.uid;
			this.photo.SetImage(data.image, data.name);
			this.name.text = data.name;
			// The level is derived from the ranker's sp through the level table, not sent
			// directly.
			this.level.text = GameApp.levelTable.GetLevel(data.sp).ToString();
			// N0 adds group separators with no decimals, e.g. 1234567 shows as 1,234,567 in an
			// English culture.
			this.score.text = data.score.ToString("N0");
			this.nation.spriteName = data.nation;
			// Resizes the flag sprite to the native size of the sprite just assigned.
			this.nation.MakePixelPerfect();
		}

		public void Clear()
		{
			if (this.enable == true) {
				this.uid = 0;
				this.enable = false;
				this.photo.SetImage(null, null);
				this.name.text = "-";
				this.level.text = "-";
				this.score.text = "-";
				this.nation.spriteName = string.Empty;
			}
		}

		public void OnClick()
		{
			// A uid of 0 marks a cleared slot, so clicking it opens nothing.
			if (this.enable == true && this.uid != 0 && UISceneManager.popMgr != null) {
				UISceneManager.popMgr.OpenProfile(this.uid);
			}
		}
	}

	public UILabel musicTitle;
	public UILabel musicDifficulty;
	public UILabel musicLevel;
	public UIRecord uiRecord;
	public UIRanker[] uiRanker;

	/// <summary>
	/// Top-3 lists cached by stage id, so reselecting a stage needs no new request while the panel
	/// stays enabled.
	/// </summary>
	private Dictionary<int, NetGetContestStageTop3.Ranker[]> m_ranker = new Dictionary<int, NetGetContestStageTop3.Ranker[]>();

	/// <summary>
	/// Stage id currently on display, 0 when none; replies for any other id are cached but not
	/// drawn.
	/// </summary>
	private int m_stageID;

	void Awake()
	{
	}

	void OnEnable()
	{
		SetStage(null);
	}

	void OnDisable()
	{
		m_ranker.Clear();
	}

	public void SetStage(UIConcoursStage stage)
	{
		if (stage != null) {
			musicLevel.text = string.Format("Lv.{0}", stage.noteData.level);
			musicTitle.text = stage.musicData.title;
			musicDifficulty.text = stage.noteData.musicMode.ToString();
			musicDifficulty.color = stage.noteData.musicMode.ToColor();
			uiRecord.played.text = stage.stageData.playedCount.ToString("N0");
			uiRecord.passed.text = stage.stageData.passCount.ToString("N0");
			uiRecord.failed.text = stage.stageData.failCount.ToString("N0");
			uiRecord.avg.text = stage.stageData.average.ToString("N0");
			uiRecord.score.text = stage.stageData.score.ToString("N0");
			SetRanker(stage.stageData.id);
		} else {
			musicLevel.text = string.Empty;
			musicTitle.text = string.Empty;
			musicDifficulty.text = string.Empty;
			uiRecord.played.text = "-";
			uiRecord.passed.text = "-";
			uiRecord.failed.text = "-";
			uiRecord.avg.text = "-";
			uiRecord.score.text = "-";
			// Resetting to 0 also stops a reply still in flight from drawing rankers onto the
			// blank panel.
			m_stageID = 0;
			UpdateTop3(null);
		}
	}

	public void OnButtonRank1()
	{
		// The three buttons index fixed slots, so uiRanker needs at least three entries.
		uiRanker[0].OnClick();
	}
	public void OnButtonRank2()
	{
		uiRanker[1].OnClick();
	}
	public void OnButtonRank3()
	{
		uiRanker[2].OnClick();
	}

	private void SetRanker(int stage)
	{
		m_stageID = stage;
		if (m_ranker.ContainsKey(stage) == true) {
			UpdateTop3(m_ranker[stage]);
		} else {
			NetGetContestStageTop3.Param param = new NetGetContestStageTop3.Param();
			param.stage = stage;
			GameNet.Request<NetGetContestStageTop3>("getContestStageTop3", param, (error, data) =>
			{
				if (error == 0) {
					for (int i = 0; i < data.top3.Length; i++) {
						GameUser.Add(data.top3[i].uid, data.top3[i].name, data.top3[i].nation, data.top3[i].sp, data.top3[i].bp, data.top3[i].image);
					}
					m_ranker[stage] = data.top3;
					// The user may have picked another stage while waiting; this check keeps a
					// late reply from overwriting the newer stage's rankers.
					if (m_stageID == stage)
						UpdateTop3(data.top3);
				} else {
					// A failed request leaves no cache entry, so the next selection of this stage
					// asks the server again.
					if (m_ranker.ContainsKey(stage) == true) {
						m_ranker.Remove(stage);
					}
					if (m_stageID == stage)
						UpdateTop3(null);
				}
			}, true);
		}
	}

	/// <summary>
	/// Null clears every slot; otherwise the first data.Length slots are filled and the rest
	/// cleared, e.g. two rankers with three slots fill slots 0 and 1 and clear slot 2. Entries
	/// beyond the slot count are ignored.
	/// </summary>
	private void UpdateTop3(NetGetContestStageTop3.Ranker[] data)
	{
		if (data == null) {
			for (int i = 0; i < uiRanker.Length; i++) {
				uiRanker[i].Clear();
			}
		} else {
			for (int i = 0; i < uiRanker.Length; i++) {
				if (i < data.Length) {
					uiRanker[i].Set(data[i]);
				} else {
					uiRanker[i].Clear();
				}
			}
		}
	}
}
