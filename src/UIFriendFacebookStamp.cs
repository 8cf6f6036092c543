/*
 * Shows the stamp count and progress toward the next stamp reward, and exchanges stamps for that
 * reward. OnChangeStamp runs on enable and on Me.onChangeStamp. It looks up the reward that
 * follows Me.stampstone, shows either a stone or a refine count, and shows either a progress bar
 * or the claim button. OnButtonReceive sends changeStamp for m_curid and writes the returned
 * stone, refine and stamp values back to Me.
 */
using UnityEngine;
using System;

using PriveRen;
using PriveRen.Network;
using PriveRen.Table;

public class UIFriendFacebookStamp : MonoBehaviour
{
	[Serializable]
	public struct RewardStone
	{
		public GameObject	gameObject;
		public UIStone		uiStone;
	}

	[Serializable]
	public struct RewardRefine
	{
		public GameObject	gameObject;
		public UILabel		labelCount;
	}

	[Serializable]
	public struct MsgBoxStone
	{
		public UILabel			labelName;
		public UIStone			uiStone;
		public UIMessageBox		msgbox;
	}

	public UILabel			labelStamp;
	public RewardStone		rewardStone;
	public RewardRefine		rewardRefine;
	public GameObject		buttonObject;
	public GameObject		progressObject;
	public UILabel			labelProgress;
	public UIProgressBar	uiProgress;
	public MsgBoxStone		msgboxStone;

	#region class Variable
	private int		m_curid;
	/// <summary>
	/// Last stamp value drawn; OnChangeStamp skips work while Me.stamp equals it, and setting it to
	/// -1 forces a redraw.
	/// </summary>
	private int		m_stamp		= -1;
	#endregion

	void Start()
	{
		rewardStone.uiStone.onStoneClick = OnStoneClick;
		msgboxStone.uiStone.onStoneClick = OnStoneClick;
	}

	void OnEnable()
	{
		Me.onChangeStamp	+= OnChangeStamp;
		OnChangeStamp();
	}

	void OnDisable()
	{
		Me.onChangeStamp	-= OnChangeStamp;
	}

	public void OnButtonReceive()
	{
		if(m_curid > 0)
		{
			NetChangeStamp.Param param = new NetChangeStamp.Param();
			param.productid = m_curid;
			GameNet.Request<NetChangeStamp>("changeStamp", param,
				(error, data) =>
					{
						// The button is hidden whatever the result; on error, the forced redraw
						// shows it again if stamps still meet the requirement.
						buttonObject.SetActive(false);
						if(error == 0)
						{
							if(data.stone != null)
							{
								Me.AddUserStone(data.stone);
								Me.stampstone = data.stampstone;

								Stone	stone = new Stone(data.stone);
								msgboxStone.labelName.text = stone.name;
								msgboxStone.uiStone.stone  = stone;
								msgboxStone.msgbox.OpenBox();	// 팝업 오픈.
							}
							Me.refine	= data.refine;
							Me.stamp	= data.stamp;
						}
						else
						{
							m_stamp = -1;
							OnChangeStamp();
						}
					});
		}
	}

	void OnStoneClick(Stone stone)
	{
		UISceneManager.popMgr.OpenStoneInfo(stone);
	}

	void OnChangeStamp()
	{
		if(m_stamp == Me.stamp)
		{
			return;
		}
		m_stamp = Me.stamp;

		labelStamp.text = Me.stamp.ToString("N0");
		StampTable.StampData stamp = GameApp.stampTable.FindStoneNext(Me.stampstone);
		if(stamp != null)
		{
			// Remembered as the product that OnButtonReceive exchanges.
			m_curid = stamp.id;
			if(stamp.stone > 0)
			{
				rewardStone.uiStone.stone = new Stone(stamp.stone);
				rewardStone.gameObject.SetActive(true);
				rewardRefine.gameObject.SetActive(false);
			}
			else if(stamp.refine > 0)
			{
				rewardRefine.labelCount.text	= stamp.refine.ToString();
				rewardRefine.gameObject.SetActive(true);
				rewardStone.gameObject.SetActive(false);
			}
			else
			{
				Debug.LogError("invalid stamp data");
			}

			// With 30 stamps and a requirement of 50, the label reads "30/50" and the bar is 0.6;
			// at 50 or more, the claim button replaces the bar.
			if(Me.stamp < stamp.stamp)
			{
				labelProgress.text	= string.Format("{0}/{1}", Me.stamp, stamp.stamp);
				uiProgress.value	= (float)Me.stamp / (float)stamp.stamp;
				progressObject.SetActive(true);
				buttonObject.SetActive(false);
			}
			else
			{
				progressObject.SetActive(false);
				buttonObject.SetActive(true);
			}
		}
		else
		{
			Debug.LogError("Invalid stamp");
		}
	}
}
