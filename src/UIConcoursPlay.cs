/*
 * Popup for one stage. Open fills in the music details and result markers, and every enable loads
 * the three stones saved under "contest". Play and Retry recheck the festival status and the
 * contest times before passing the stage id and equipped stones to onPlay; Retry first asks the
 * player to confirm a gold cost. Slot changes are saved back immediately.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIConcoursPlay : UIPopupPanel
{
	[Serializable]
	public class RetryMsgBox
	{
		public UITable table;

		public UILabel labelRetryConst;

		public UILabel labelMyGold;

		public UIButton button;

		public UIMessageBox msgbox;
	}

	[Serializable]
	public class PlayButtons
	{
		public enum State
		{
			None,
			Play,
			Retry,
			Ended
		}

		private State m_state;

		public GameObject playButton;

		public GameObject retryButton;

		public GameObject endedButton;

		public void SetState(State value)
		{
			if (m_state != value)
			{
				playButton.SetActive(value == State.Play);
				retryButton.SetActive(value == State.Retry);
				endedButton.SetActive(value == State.Ended);
				m_state = value;
			}
		}
	}

	public UILabel musicTitle;

	public UILabel musicArtist;

	public UILabel musicBPM;

	public UILabel musicLevel;

	public UILabel musicNotes;

	public UILabel musicDifficult;

	public UITexture texture;

	public GameObject passObject;

	public GameObject failObject;

	public GameObject justGreatObject;

	public PlayButtons buttons;

	public RetryMsgBox retryMsgBox;

	public UIMessageBox closingBox;

	/// <summary>
	/// OnEnable fills indices 0 to 2.
	/// </summary>
	public UIStone[] stoneSlot = new UIStone[3];

	public Action<int, List<PriveRen.Stone>> onPlay;

	private int m_stageID;

	/// <summary>
	/// The 1-based slot last opened for stone selection, or 0 until one is opened.
	/// </summary>
	private int m_selectedSlot;

	private PriveRen.Festival.Stage.Status m_stageStatus;

	private void OnEnable()
	{
		UISceneManager.onBackButton += OnButtonClose;
		PriveRen.FestivalManager.onChangeStatus += OnFestivalChangeStatus;
		OpenTween();
		for (int i = 0; i < 3; i++)
		{
			stoneSlot[i].stone = PriveRen.Me.GetStoneSlot("contest", i);
		}
	}

	private void OnDisable()
	{
		UISceneManager.onBackButton -= OnButtonClose;
		PriveRen.FestivalManager.onChangeStatus -= OnFestivalChangeStatus;
	}

	/// <summary>
	/// If the music or its note is not found, the popup returns without activating, although
	/// m_stageStatus has already been updated.
	/// </summary>
	public void Open(int stageID)
	{
		m_stageID = stageID;
		PriveRen.Festival.Stage stageData = PriveRen.FestivalManager.stage.Find(stageID);
		m_stageStatus = stageData.status;
		PriveRen.Music music = PriveRen.Music.Find(stageData.musicid);
		if (music == null)
		{
			return;
		}
		PriveRen.Note note = music.GetNote(stageData.noteid);
		if (note == null)
		{
			return;
		}
		musicTitle.text = music.titleOnly;
		musicArtist.text = music.artist;
		musicBPM.text = music.bpm;
		musicLevel.text = note.level.ToString();
		musicNotes.text = note.noteCount.ToString();
		musicDifficult.text = note.musicMode.ToString();
		musicDifficult.color = PriveRen.MusicModeExtensions.ToColor(note.musicMode);
		texture.mainTexture = music.texture;
		passObject.SetActive(stageData.status == PriveRen.Festival.Stage.Status.Success);
		failObject.SetActive(stageData.status == PriveRen.Festival.Stage.Status.Failed);
		justGreatObject.SetActive(stageData.justGreat);
		UpdateButton();
		base.gameObject.SetActive(value: true);
	}

	/// <summary>
	/// Coming is not handled, so the buttons stay as they were.
	/// </summary>
	private void UpdateButton()
	{
		switch (PriveRen.FestivalManager.status)
		{
		case PriveRen.FestivalManager.Status.None:
		case PriveRen.FestivalManager.Status.Ended:
		case PriveRen.FestivalManager.Status.Closed:
			buttons.SetState(PlayButtons.State.Ended);
			break;
		case PriveRen.FestivalManager.Status.Playing:
			if (m_stageStatus == PriveRen.Festival.Stage.Status.None)
			{
				buttons.SetState(PlayButtons.State.Play);
			}
			else
			{
				buttons.SetState(PlayButtons.State.Retry);
			}
			break;
		}
	}

	public void OnButtonClose()
	{
		CloseTween();
	}

	/// <summary>
	/// Plays only while the festival is playing and the server time is before the contest end; in
	/// every other case it just refreshes the buttons. Empty slots are skipped, so the list holds
	/// zero to three stones. The popup closes before onPlay runs.
	/// </summary>
	public void OnButtonPlay()
	{
		if (PriveRen.FestivalManager.status != PriveRen.FestivalManager.Status.Playing)
		{
			UpdateButton();
		}
		else if (PriveRen.ServerTime.Now > PriveRen.FestivalManager.curContest.ending)
		{
			UpdateButton();
		}
		else if (PriveRen.ServerTime.Now < PriveRen.FestivalManager.curContest.end)
		{
			List<PriveRen.Stone> list = new List<PriveRen.Stone>(stoneSlot.Length);
			for (int i = 0; i < stoneSlot.Length; i++)
			{
				if (stoneSlot[i].stone != null)
				{
					list.Add(stoneSlot[i].stone);
				}
			}
			CloseTween();
			if (onPlay != null)
			{
				onPlay(m_stageID, list);
			}
		}
		else
		{
			UpdateButton();
		}
	}

	public void OnButtonRetry()
	{
		if (PriveRen.FestivalManager.status != PriveRen.FestivalManager.Status.Playing)
		{
			UpdateButton();
		}
		else if (PriveRen.ServerTime.Now > PriveRen.FestivalManager.curContest.ending)
		{
			closingBox.OpenBox();
		}
		else
		{
			// N0 adds group separators and no decimals, so 1500 shows as 1,500 in an English
			// culture. The confirm button is enabled only when gold is at least the cost.
			retryMsgBox.labelRetryConst.text = PriveRen.GameApp.commonTable.FestivalRetryCost.ToString("N0");
			retryMsgBox.labelMyGold.text = PriveRen.Me.gold.ToString("N0");
			retryMsgBox.button.isEnabled = PriveRen.Me.gold >= PriveRen.GameApp.commonTable.FestivalRetryCost;
			retryMsgBox.table.repositionNow = true;
			// Confirming goes through OnButtonPlay, so its status and time checks run again.
			retryMsgBox.msgbox.OpenBox(delegate(bool bOK)
			{
				if (bOK)
				{
					OnButtonPlay();
				}
				else
				{
					UpdateButton();
				}
			});
		}
	}

	private void OnFestivalChangeStatus(PriveRen.FestivalManager.Status status)
	{
		switch (status)
		{
		case PriveRen.FestivalManager.Status.Playing:
			break;
		case PriveRen.FestivalManager.Status.Ended:
			break;
		case PriveRen.FestivalManager.Status.Closed:
			break;
		}
	}

	public void OnStoneSlot1()
	{
		OpenSelectStone(1);
	}

	public void OnStoneSlot2()
	{
		OpenSelectStone(2);
	}

	public void OnStoneSlot3()
	{
		OpenSelectStone(3);
	}

	/// <summary>
	/// slot is 1-based. A filled slot opens the unequip popup, whose callback empties both the
	/// shown slot and the saved slot. An empty slot opens the selector with the currently equipped
	/// stones and uses OnSkillChanged as the result handler.
	/// </summary>
	private void OpenSelectStone(int slot)
	{
		if (!(UISceneManager.popMgr == null))
		{
			m_selectedSlot = slot;
			int index = slot - 1;
			if (stoneSlot[index].stone != null)
			{
				UISceneManager.popMgr.OpenUnequipStone(stoneSlot[index].stone, delegate
				{
					stoneSlot[index].stone = null;
					PriveRen.Me.SetStoneSlot("contest", index, null);
				});
				return;
			}
			List<PriveRen.Stone> list = new List<PriveRen.Stone>();
			for (int i = 0; i < stoneSlot.Length; i++)
			{
				if (stoneSlot[i].stone != null)
				{
					list.Add(stoneSlot[i].stone);
				}
			}
			UISceneManager.popMgr.OpenSelectStone(list, OnSkillChanged);
		}
	}

	/// <summary>
	/// Puts the picked stone in the slot remembered by OpenSelectStone, both on screen and in the
	/// saved contest slots.
	/// </summary>
	private void OnSkillChanged(PriveRen.Stone stone)
	{
		if (m_selectedSlot != 0)
		{
			stoneSlot[m_selectedSlot - 1].stone = stone;
			PriveRen.Me.SetStoneSlot("contest", m_selectedSlot - 1, stone);
		}
	}
}
