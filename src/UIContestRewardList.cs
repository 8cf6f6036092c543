/*
 * Runs the contest reward popup. OnEnable subscribes to the back button, reward-click and festival
 * events. After the open tween finishes, it builds the reward rows once and then applies the
 * current festival status. Each status change switches between the countdown and the ended view
 * and calls UpdateItem, which resets the rows, fetches the player's rank and marks the player's
 * tier as claimable or taken. OnDisable must remove every handler that OnEnable adds.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using PriveRen;

public class UIContestRewardList : UIPopupPanel
{
	/// <summary>
	/// Serializable so the rank block's object and label can be assigned in the inspector.
	/// </summary>
	[Serializable]
	public class MyRanking
	{
		public GameObject gameObject;
		public UILabel ranking;
	}

	public GameObject			itemPrefab;
	public UIScrollView					scrollView;
	public UIGrid						itemGrid;

	public AudioClip					stoneSound;

	public GameObject		endObject;
	public GameObject		timeObject;
	public UILabel			labelLeftTime;
	public MyRanking		myRanking;
	

	public UIContestRewardPanel			rewardPanel;

	/// <summary>
	/// Stays null until the first open tween completes, and the rows are then kept for later opens.
	/// </summary>
	List<UIContestRewardItem>	m_itemList = null;

	void OnEnable ()
	{
		UISceneManager.onBackButton += OnButtonClose;

		UIContestRewardItem.onRewardClick += OnRewardClick;

		FestivalManager.onChangeStatus += OnFestivalChange;
		FestivalManager.onContestEndTimeLeft += OnContestEndTimeLeft;

		FestivalManager.onChangeContestReward += OnChangeContestReward;

		timeObject.SetActive(false);
		endObject.SetActive(false);
		myRanking.gameObject.SetActive (false);

		// On a reopen the rows already exist, so only the scroll position is reset; the first open
		// lays out and resets inside the tween callback instead.
		if( m_itemList != null )
			scrollView.verticalScrollBar.value = 0;

		OpenTween (() => {
			if( m_itemList == null )
			{
				m_itemList = new List<UIContestRewardItem>();
				List<PriveRen.Festival.RewardData>.Enumerator it = FestivalManager.GetRewardEnumerator();
				while( it.MoveNext() )
				{
					GameObject itemInst = NGUITools.AddChild(itemGrid.gameObject, itemPrefab);
					UIContestRewardItem item = itemInst.GetComponent<UIContestRewardItem>();
					item.rewardStone.onStoneClick = OnStoneClick;
					item.SetItem( it.Current );

					m_itemList.Add( item );
				}

				// Reposition runs before ResetPosition so the scroll view measures the laid-out
				// rows.
				itemGrid.Reposition();
				scrollView.ResetPosition();
			}

			OnFestivalChange( FestivalManager.status );
		});
	}

	void OnDisable ()
	{
		UISceneManager.onBackButton -= OnButtonClose;
		
		UIContestRewardItem.onRewardClick -= OnRewardClick;

		FestivalManager.onChangeStatus -= OnFestivalChange;
		FestivalManager.onContestEndTimeLeft -= OnContestEndTimeLeft;
		FestivalManager.onChangeContestReward -= OnChangeContestReward;
	}

	public void Open()
	{
		gameObject.SetActive (true);
	}
	
	public void OnButtonClose()
	{
		CloseTween ();
	}

	void UpdateItem()
	{
		// Clears every row first, so no rank or claim marker from an earlier status is left over.
		for( int i = 0; i < m_itemList.Count; ++i )
		{
			m_itemList[i].UpdateRanking(0);
			m_itemList[i].UpdateStatus(UIContestRewardItem.Status.None);
		}
		
		// A rank is only requested once the contest has started; None and Coming skip the request.
		if( FestivalManager.status != FestivalManager.Status.None
		    && FestivalManager.status != FestivalManager.Status.Coming )
		{
			PriveRen.Network.NetGetFestivalRanking.Param param = new PriveRen.Network.NetGetFestivalRanking.Param(1, 1);

			PriveRen.Network.GameNet.Request<PriveRen.Network.NetGetFestivalRanking>("getFestivalRanking", param, (error, data) => {
				if(error == 0)
				{
					int ranking = data.GetRanking();
					// A rank of zero or less shows "-". Rows receive the rank only while Playing,
					// but the label shows it after the end too.
					if( ranking > 0)
					{
						if(FestivalManager.status == FestivalManager.Status.Playing)
						{
							for( int i = 0; i < m_itemList.Count; ++i )
							{
								m_itemList[i].UpdateRanking(ranking);
							}
						}
						
						myRanking.gameObject.SetActive (true);
						// "N0" adds digit grouping, for example 12345 becomes 12,345 under a
						// culture that uses commas.
						myRanking.ranking.text = ranking.ToString("N0");
					}
					else
					{
						myRanking.gameObject.SetActive (true);
						myRanking.ranking.text = "-";
					}
				}
			}, true);
		}

		if( FestivalManager.status == FestivalManager.Status.Ended
		   || FestivalManager.status == FestivalManager.Status.Closed )
		{
			// Only the first row whose rewardID matches the player's reward is marked.
			UIContestRewardItem.Status status = FestivalManager.isRewardTaken ? UIContestRewardItem.Status.RewardTaken : UIContestRewardItem.Status.RewardReady;
			
			for( int i = 0; i < m_itemList.Count; ++i )
			{
				if( m_itemList[i].rewardID == FestivalManager.rewardID )
				{
					m_itemList[i].UpdateStatus(status);
					break;
				}
			}
		}
	}

	void OnStoneClick( Stone stone )
	{
		// Both the popup manager and the stone must be non-null before the sound plays.
		if( UISceneManager.popMgr != null )
		if( stone != null )
		{
			NGUITools.PlaySound(stoneSound);
			
			UISceneManager.popMgr.OpenStoneInfo(stone);
		}
	}

	void OnRewardClick( UIContestRewardItem item )
	{
		PriveRen.Network.GameNet.Request<PriveRen.Network.NetSetFestivalReward>("setFestivalReward", null, (error, data) => {
			if(error == 0)
			{
				int addCrystal = 0;
				int addDiamond = 0;
				Stone rewardStone = null;

				// Only an increase counts as a gain. For example, 100 diamonds becoming 150 gives
				// addDiamond 50. A decrease still overwrites the balance but reports 0.
				if(Me.diamond != data.diamond)
				{
					if(data.diamond > Me.diamond) addDiamond = data.diamond - Me.diamond;
					Me.diamond = data.diamond;
				}
				
				if(Me.crystal != data.crystal)
				{
					if(data.crystal > Me.crystal) addCrystal = data.crystal - Me.crystal;
					Me.crystal = data.crystal;
				}
				
				if(data.stone != null && data.stone.Length > 0)
				{
					rewardStone = new Stone(data.stone);
					Me.AddUserStone(data.stone);
				}

				
				// Records the claim under FestivalManager.rewardID, which is not the clicked row's
				// id.
				FestivalManager.SetContestReward(FestivalManager.rewardID, true);

				rewardPanel.Open(addCrystal, addDiamond, rewardStone);

				item.UpdateStatus(UIContestRewardItem.Status.RewardTaken);
			}
		}, true);
	}

	void OnChangeContestReward()
	{
		UpdateItem();
	}

	void OnFestivalChange( FestivalManager.Status status )
	{
		if (status == FestivalManager.Status.Playing) {

			timeObject.SetActive(true);
			endObject.SetActive (false);

			// Fills the label at once instead of waiting for the next tick; timeObject was just
			// activated, so the guard passes.
			OnContestEndTimeLeft (FestivalManager.endLeftTime);

		}else{

			timeObject.SetActive(false);
			endObject.SetActive (true);
		} 

		UpdateItem ();
	}

	void OnContestEndTimeLeft( TimeSpan ts )
	{
		// Ticks are ignored unless the countdown view is active. For example, 1 day 2 h 3 m 4 s
		// shows as "1d 02:03:04".
		if( timeObject.activeSelf )
			labelLeftTime.text = string.Format("{0}d {1:D2}:{2:D2}:{3:D2}", ts.Days, ts.Hours, ts.Minutes, ts.Seconds);
	}
}
