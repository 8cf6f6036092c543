/*
 * Popup that unlocks one music note for coupons of that note's mode. OpenUnlock stores the music,
 * note and preview callback and fills the cost display. It activates the panel only after that
 * setup, so OnEnable's back-button and coupon subscriptions and its open tween run after it.
 * OnButtonUnlock checks the balance locally, sends an "unlockMusic" request and reports the result
 * in a message box. Only the preview button passes true to the callback before the close tween;
 * the other close paths pass false.
 */
using UnityEngine;
using System;

using PriveRen;
using PriveRen.Tween;
using PriveRen.Network;

public class UISingleMusicUnlock : UIPopupPanel
{
	public UILabel labelCoupon;
	public UISprite spriteCounponBack;
	public UISprite spriteCounpon;
	public UILabel labelCount;
	public UIButton buttonUnlock;
	public MusicInfo musicInfo;
	public UITweener couponTween;

	public UIMessageBox msgboxUnlock;
	public UIMessageBox msgboxUnlockError;
	public UIMessageBox msgboxUnlockNoCoupon;

	[System.Serializable]
	public class MusicInfo{
		public UITexture musicTex;
		public UILabel musicTitle;
		public UILabel musicLevel;
	}

	Music m_music;
	Note m_note;
	Action<bool> m_onPreview;

	void OnEnable()
	{
		UISceneManager.onBackButton += OnButtonClose;
		Me.onChangeCoupons += OnChangeCoupons;
		OpenTween(null);
	}

	void OnDisable()
	{
		UISceneManager.onBackButton -= OnButtonClose;
		Me.onChangeCoupons -= OnChangeCoupons;
		// Cleared so a later opening cannot act on the previous note; OpenUnlock must set these
		// again before any button is used.
		m_music = null;
		m_note = null;
		m_onPreview = null;
	}

	public void OpenUnlock(Music music, Note note, Action<bool> onPreview)
	{
		m_music = music;
		m_note = note;
		m_onPreview = onPreview;

		labelCoupon.text = note.musicMode.ToShortString();
		labelCoupon.color = note.musicMode.ToCouponColor();
		labelCount.text = GameApp.commonTable.MusicUnlockCost.ToString();
		spriteCounponBack.spriteName = spriteCounpon.spriteName = note.musicMode.ToCouponSprite();
		// The coupon tween runs only while the player holds fewer coupons of this mode than the
		// unlock cost.
		if(Me.GetCoupons(m_note.musicMode) >= GameApp.commonTable.MusicUnlockCost){
			labelCount.color = Color.white;
			couponTween.enabled = false;	
		}else{
			couponTween.enabled = true;
		}

		gameObject.SetActive(true);
	}

	public void OnButtonUnlock()
	{
		if(Me.GetCoupons(m_note.musicMode) >= GameApp.commonTable.MusicUnlockCost){
			NetUnlockMusic.Param param = new NetUnlockMusic.Param(1);
			param.music = new System.Collections.Generic.List<NetUnlockMusic.UnlockMusic>(1);
			param.Add(m_music.id, m_note.noteid);

			GameNet.Request<NetUnlockMusic>("unlockMusic", (object)param, (int error, NetUnlockMusic data)=>
			{
				if(error == 0){
					Me.musicRecord.SetUnlock(m_music.id, m_note.noteid);
					// The coupon balance is taken from the server reply rather than subtracted
					// locally.
					Me.SetCoupons(data.coupons);

					musicInfo.musicTex.mainTexture = m_music.texture;
					musicInfo.musicTitle.text = m_music.titleOnly;
					musicInfo.musicLevel.text = string.Format("Level {0}", m_note.level);

					msgboxUnlock.OpenBox((bool bOK)=>{
						if(m_onPreview != null)
							m_onPreview(false);
						CloseTween();
					});
				}else{
					msgboxUnlockError.OpenBox((bool bOK)=>{
						if(m_onPreview != null)
							m_onPreview(false);
						CloseTween();
					});		
				}
			}, true);
		}else{
			// Without enough coupons nothing is sent; confirming this box opens the coupon shop
			// instead.
			msgboxUnlockNoCoupon.OpenBox((bool bOK)=>{
				if(bOK)
					UISceneManager.popMgr.OpenShopCoupon();
			});
		}
	}

	public void OnButtonPreview()
	{
		if(m_onPreview != null)
			m_onPreview(true);
		CloseTween();
	}


	public void OnButtonClose()
	{
		if(m_onPreview != null)
			m_onPreview(false);
		CloseTween();
	}

	/// <summary>
	/// The event's own mode and count are ignored; the balance is re-read for the stored note's
	/// mode, so a purchase made from the shop updates this popup.
	/// </summary>
	void OnChangeCoupons(MusicMode mode, int coupon)
	{
		if(Me.GetCoupons(m_note.musicMode) >= GameApp.commonTable.MusicUnlockCost){
			labelCount.color = Color.white;
			couponTween.enabled = false;	
		}else{
			couponTween.enabled = true;
		}
	}

}
