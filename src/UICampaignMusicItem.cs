/*
 * Shows one campaign music tile in one of three states: locked when the note level is above the
 * campaign level, cleared when a clear is recorded, or otherwise showing its coupon reward.
 * Selecting a tile enlarges and brightens it and raises its widget depths. The static s_selectItem
 * lets one selection deselect the tile selected before it.
 */
using UnityEngine;
using PriveRen;

public class UICampaignMusicItem : MonoBehaviour
{


	public Transform itemTrans;
	public UIWidget buttonWidget;
	public UITexture musicTexture;
	public GameObject lockObject;
	public UISprite lockBackground;
	public UISprite lockIcon;
	public GameObject couponObject;
	public UISprite couponIcon;
	public UILabel couponCount;

	public GameObject clearObject;

	public GameObject selectObject;
	public UILabel clearLabel;

	public Music musicData { get; private set; }
	public Note noteData { get; private set; }

	bool m_bSelected = false;
	/// <summary>
	/// Tile selected last, shared by all tiles; OnDestroy clears it so that no destroyed tile is
	/// kept.
	/// </summary>
	static UICampaignMusicItem s_selectItem = null;

	void OnDestroy()
	{
		if (s_selectItem == this)
		{
			s_selectItem = null;
		}
	}

	public void SetMusic(Music music, Note note)
	{
		musicData = music;
		noteData = note;

		musicTexture.mainTexture = music.texture;

		if (note.level > Me.campaign.currentLevel)
		{
			couponObject.SetActive(false);
			clearObject.SetActive(false);
			lockObject.SetActive(true);
		}
		else
		{
			lockObject.SetActive(false);
			if (Me.campaign.Contains(music.id, note.level))
			{
				couponObject.SetActive(false);
				clearObject.SetActive(true);
			}
			else
			{
				clearObject.SetActive(false);
				couponObject.SetActive(true);
				couponIcon.spriteName = note.musicMode.ToCouponSprite();
				couponCount.text = GameApp.commonTable.GetCampaignRewardCouponCount(note.musicMode).ToString();
			}
		}
		// Every refill leaves the tile unselected.
		SetSelect(false);
	}

	public void SetSelect(bool selected)
	{
		// This guard makes repeated calls do nothing, and it also ends the call in which the
		// previous tile is deselected.
		if (m_bSelected != selected)
		{
			m_bSelected = selected;
			selectObject.SetActive(m_bSelected);
			if (selected)
			{
				itemTrans.localScale = new Vector3(1.9f, 1.9f, 1f);
				itemTrans.localPosition = new Vector3(0f, -65f, 0f);
				if (s_selectItem != null)
				{
					s_selectItem.SetSelect(false);
				}
				musicTexture.color = Color.white;
				buttonWidget.depth = 5;
				musicTexture.depth = 40;
				lockBackground.depth = 41;
				lockIcon.depth = 45;
				couponIcon.depth = 42;
				couponCount.depth = 43;

				clearLabel.depth = 49;
				s_selectItem = this;
			}
			else
			{
				itemTrans.localScale = Vector3.one;
				itemTrans.localPosition = Vector3.zero;
				if (s_selectItem == this)
				{
					s_selectItem = null;
				}
				musicTexture.color = new Color32(132, 132, 132, 255);
				buttonWidget.depth = 1;
				musicTexture.depth = 30;
				lockBackground.depth = 31;
				lockIcon.depth = 35;
				couponIcon.depth = 32;
				couponCount.depth = 33;
				clearLabel.depth = 39;
			}
			
			// Coupon and clear labels take the texture's tint, so they dim and brighten with it.
			if (couponObject.activeSelf)
			{
				Color color = musicTexture.color;
				couponCount.color = couponIcon.color = color;
			}
			if (clearObject.activeSelf)
			{
				clearLabel.color = musicTexture.color;
			}
			
		}
	}

}
