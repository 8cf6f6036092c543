/*
 * Batch-unlock panel over a list of items for one music mode. OpenUnlockMode stores the close
 * callback, resets the selection display through ChangeList and activates the panel, whose frame
 * tween then plays forward. Items signal selection changes through the static ItemSelectChanged
 * flag, and LateUpdate polls it to recount and reprice the selection. OnButtonUnlock asks for
 * confirmation, and RequestUnlock then sends every selected item in one "unlockMusic" request. The
 * button handlers return early while the frame tween is playing.
 */
using UnityEngine;
using System;
using PriveRen;
using PriveRen.Network;
using PriveRen.Tween;

public class UISingleUnlockMode : MonoBehaviour
{
	public UITween frameTween;

	public UILabel labelSelected;
	public UISprite spriteCoupon;
	public UILabel labelCouponCount;

	public UIButton unlockButton;
	public UIToggle toggleAll;
	public GameObject toggleBox;

	public UnlockMsgBox unlockMsgBox;
	public UIMessageBox msgboxUnlockCompete;
	public UIMessageBox msgboxUnlockError;

	[Serializable]
	public class UnlockMsgBox{
		public UIMessageBox msgbox;
		public UILabel labelCoupon;
		public UISprite spriteCoupon;
		public UILabel labelCouponCount;
	}

	int m_selectCount;
	int m_totalCount;
	MusicMode m_musicMode;
	FastList<UISingleMusicList.ItemData> m_itemList;
	Action m_onClose;

	void LateUpdate ()
	{
		// The flag is shared through ItemData and cleared here, so the recount runs at most once
		// per frame however many items changed.
		if(UISingleMusicList.ItemData.ItemSelectChanged){
			UISingleMusicList.ItemData.ItemSelectChanged = false;

			m_selectCount = 0;
			for(int i=0;i<m_itemList.Count;++i){
				if(m_itemList[i].buySelect)
					m_selectCount ++;
			}

			labelSelected.text = m_selectCount.ToString();

			int cost = m_selectCount * GameApp.commonTable.MusicUnlockCost;
			int max = Me.GetCoupons(m_musicMode);
			// The unlock button is enabled only when 0 < cost <= coupons. For example, with a
			// per-unlock cost of 2, three selected items cost 6, so a balance of 5 disables the
			// button and shows "6 / 5" with the cost wrapped in a color tag.
			if(cost == 0 || cost > max){
				unlockButton.isEnabled = false;

				if(cost == 0){
					labelCouponCount.text = string.Format("{0} / {1}", cost, max);
				}else{
					labelCouponCount.text = string.Format("[ff2222]{0}[-] / {1}", cost, max);	
				}
			}else{
				unlockButton.isEnabled = true;

				labelCouponCount.text = string.Format("{0} / {1}", cost, max);
			}

			// The extra box shows only while some items are selected and select-all is off.
			toggleBox.SetActive(m_selectCount > 0 && !toggleAll.value);
		}
	}

	void OnEnable()
	{
		UISceneManager.onBackButton += OnButtonClose;
		frameTween.isBackward = false;
		frameTween.Play();
	}

	void OnDisable()
	{
		UISceneManager.onBackButton -= OnButtonClose;
		// Resetting here lets the next OnEnable play the frame forward from its start.
		frameTween.Reset();
	}

	public void OpenUnlockMode(MusicMode mode, FastList<UISingleMusicList.ItemData> itemList, Action onClose)
	{
		m_onClose = onClose;
		ChangeList(mode, itemList);

		gameObject.SetActive(true);
	}

	public void ChangeList(MusicMode mode, FastList<UISingleMusicList.ItemData> itemList)
	{
		m_musicMode = mode;
		m_itemList = itemList;

		unlockButton.isEnabled = false;
		toggleAll.Set(false, true);
		toggleBox.SetActive(false);

		m_totalCount = 0;
		for(int i=0;i<m_itemList.Count;++i){
			if(m_itemList[i].isLock)
				++m_totalCount;
		}

		int max = Me.GetCoupons(m_musicMode);
		spriteCoupon.spriteName = mode.ToCouponSprite();
		labelSelected.text = "0";
		labelCouponCount.text = string.Format("{0} / {1}", 0, max);	
	}


	public void OnButtonClose()
	{
		if(frameTween.isPlaying)
			return;

		// The callback runs before the backward close tween starts, not after the panel is hidden.
		if(m_onClose != null)
			m_onClose();

		frameTween.isBackward = true;
		frameTween.Play(()=>{
			gameObject.SetActive(false);
		});
	}

	public void OnToggleAll()
	{
		if(frameTween.isPlaying)
			return;

		// In ANOTHER mode select-all is refused: turning it on flips the toggle straight back off.
		if(m_musicMode == MusicMode.ANOTHER){
			if(UIToggle.current.value)
				toggleAll.value = false;
			return;
		}

		for(int i=0;i<m_itemList.Count;++i){
			if(m_itemList[i].isLock){
				// Only locked items are touched, and onUpdate is called only for items whose
				// selection actually changes.
				if(m_itemList[i].buySelect != UIToggle.current.value){
					m_itemList[i].buySelect = UIToggle.current.value;
					if(m_itemList[i].onUpdate != null)
						m_itemList[i].onUpdate();
				}
			}
		}
		UISingleMusicList.ItemData.ItemSelectChanged = true;
	}

	public void OnButtonUnlock()
	{
		if(frameTween.isPlaying)
			return;

		unlockMsgBox.labelCoupon.text = m_musicMode.ToShortString();
		unlockMsgBox.labelCoupon.color = m_musicMode.ToCouponColor();
		unlockMsgBox.spriteCoupon.spriteName = m_musicMode.ToCouponSprite();
		unlockMsgBox.labelCouponCount.text = (m_selectCount * GameApp.commonTable.MusicUnlockCost).ToString();

		unlockMsgBox.msgbox.OpenBox((bool bOK)=>{
			if(bOK)
				RequestUnlock();
		});
	}

	void RequestUnlock()
	{
		NetUnlockMusic.Param param = new NetUnlockMusic.Param(m_selectCount);
		for(int i=0;i<m_itemList.Count;++i){
			if(m_itemList[i].buySelect){
				param.Add(m_itemList[i].music.id, m_itemList[i].noteid);
			}
		}

		GameNet.Request<NetUnlockMusic>("unlockMusic", (object)param, (int error, NetUnlockMusic data)=>{
			if(error == 0){
				// Unlocks are recorded from the request's own list, so they match exactly what was
				// sent.
				for(int i=0;i<param.music.Count;++i){
					Me.musicRecord.SetUnlock(param.music[i].musicid, param.music[i].noteid);
				}
				Me.SetCoupons(data.coupons);

				for(int i=0;i<m_itemList.Count;++i){
					if(m_itemList[i].buySelect){
						// Each sent item is flagged as newly unlocked and deselected so its row
						// refreshes.
						m_itemList[i].isNewUnlock = true;
						m_itemList[i].buySelect = false;
						if(m_itemList[i].onUpdate != null)
							m_itemList[i].onUpdate();
					}
				}

				msgboxUnlockCompete.OpenBox((bool bOK)=>{
					OnButtonClose();
				});
			}else{
				msgboxUnlockError.OpenBox((bool bOK)=>{
					OnButtonClose();
				});		
			}
		}, true);
	}
}
