/*
 * Shows the festival mission popup. While enabled, it listens to back-button and festival events
 * and stops listening on disable. On the first open it creates one row per mission after the open
 * tween; every refresh then binds rows to missions by index. Reward claims go to the server only
 * while the festival is playing, and the reply updates diamonds, mission data and the claimed row.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using PriveRen;
using PriveRen.Network;

public class UIFestivalMission : UIPopupPanel {
	
	public UILabel				labelTimeLeft;
	public GameObject			itemPrefab;
	public UIScrollView			scrollView;
	public UIGrid				itemGrid;
	public UIFestivalMissionReward	rewardPanel;

	private List<UIFestivalMissionItem> m_itemList;


    void Awake() {
		// The static callback is assigned rather than added, so each Awake replaces any earlier
		// handler.
		UIFestivalMissionItem.onRewardClick = OnMissionRewardClick;
    }
    
	void OnEnable() {

	    UISceneManager.onBackButton		+= OnButtonClose;
		FestivalManager.onChangeStatus  += OnFestivalChange;
		FestivalManager.onChageDate		+= OnChangeDate;
		FestivalManager.onTodayTimeLeft	+= OnTodayTimeLeft;
		
		OnTodayTimeLeft(FestivalManager.todayLeftTime);

		// Only a reopen rewinds the scroll bar, because on the first open the rows don't exist
		// yet.
		if (null != m_itemList) {
			scrollView.verticalScrollBar.value = 0.0f;
		}

		OpenTween(() => {
			// Rows are first built here; later refreshes add or hide rows as the mission count
			// changes.
			if (null == m_itemList) {
				var missions = FestivalManager.GetMissions();

				m_itemList = new List<UIFestivalMissionItem>(missions.Count);

				for (int i = 0; i < missions.Count; ++i) {
					var itemObj	 = NGUITools.AddChild(itemGrid.gameObject, itemPrefab);
					var item	 = itemObj.GetComponent<UIFestivalMissionItem>();

					m_itemList.Add(item);
				}

				itemGrid.Reposition();
				scrollView.ResetPosition();
			}

			UpdateList();
		});
	}

	void OnDisable() {
	    UISceneManager.onBackButton			-= OnButtonClose;
	    FestivalManager.onChangeStatus		-= OnFestivalChange;
	    FestivalManager.onChageDate			-= OnChangeDate;
	    FestivalManager.onTodayTimeLeft 	-= OnTodayTimeLeft;
	}

	public void Open() {
		gameObject.SetActive(true);
	}

	public void OnButtonClose() {
		CloseTween();
	}

	void UpdateList() {
		if (null == m_itemList) {
			return;
		}

		var missions = FestivalManager.GetMissions();
		bool changed = m_itemList.Count != missions.Count;

		while (m_itemList.Count < missions.Count) {
			var itemObj	 = NGUITools.AddChild(itemGrid.gameObject, itemPrefab);
			m_itemList.Add(itemObj.GetComponent<UIFestivalMissionItem>());
		}

		for (int i = 0; i < m_itemList.Count; ++i) {
			// Rows beyond the mission count are hidden.
			bool used = i < missions.Count;
			m_itemList[i].gameObject.SetActive(used);
			if (used) {
				m_itemList[i].SetMission(missions[i]);
			}
		}

		if (changed) {
			itemGrid.Reposition();
		}
	}

	private void OnChangeDate(DateTime dt) {
		UpdateList();
	}

	void OnTodayTimeLeft(TimeSpan ts) {
		// Days are dropped, so 1 day 2 hours shows as 02:00:00.
		labelTimeLeft.text = String.Format("{0:D2}:{1:D2}:{2:D2}", ts.Hours, ts.Minutes, ts.Seconds);
	}

	void OnFestivalChange(FestivalManager.Status status) {
		UpdateList();
	}

	void OnMissionRewardClick(UIFestivalMissionItem item) {
		if (FestivalManager.status != FestivalManager.Status.Playing) {
			UpdateList();
			return ;
		}

		var param   = new NetSetFestivalQuestReward.Param();
		param.mission = item.missionID;

		GameNet.Request<NetSetFestivalQuestReward>("setFestivalQuestReward", param, (int error, NetSetFestivalQuestReward data) => {
			if (0 == error) {
				// If the server returns 150 and the old balance was 100, the reward panel is
				// opened with 50.
				int diff = data.diamond - Me.diamond;
				Me.diamond = data.diamond;

				FestivalManager.SetMission(data.quest.day, data.quest.missions);

				var missions = FestivalManager.GetMissions();
				for (int i = 0; i < missions.Count; ++i) {
					if (missions[i].id == item.missionID) {
						item.SetMission(missions[i]);
						break;
					}
				}

				rewardPanel.Open(diff);
			}
		}, true);
	}
}
