/*
 * Opens play-time popup panels by instantiating prefabs as children of this object, keeping one
 * reusable instance each for profile, inventory and the two stone info layouts. It registers
 * itself with the play scene manager on Start. While enabled in replay, tutorial or preview mode,
 * it listens for incoming challenge requests and either refuses them or opens a challenge panel.
 * Disabling destroys the cached panels and clears their references, so the next open builds fresh
 * ones.
 */
using UnityEngine;
using System.Collections.Generic;

using PriveRen;
using PriveRen.Network;

public class UIPlayPopup : MonoBehaviour, IPopupManager
{
	public GameObject profilePrefab;
	public GameObject inventoryPrefab;
	public GameObject stoneInfoPrefab;
	public GameObject stoneInfoPrefab2;
	public GameObject musicInfoPrefab;
	public GameObject gradeInfoPrefab;
	public GameObject challengeNewPrefab;

	private UIUserInfoPanel m_profile;
	private UIStoneInven m_inventory;
	private UIStoneInfo m_stoneInfo;
	private UIStoneInfo m_stoneInfo2;
	private GameObject m_challenge;


	void Start()
	{
		if(UIPlaySceneManager.instance != null)
		{
			UIPlaySceneManager.instance.SetPopupManager(this);
		}
	}

	void OnEnable()
	{
		// The handler is attached only in these modes, while OnDisable removes it every time;
		// removing a handler that was never added does nothing.
		if(PlayInfo.gameMode == GameMode.REPLAY || PlayInfo.gameMode == GameMode.TUTORIAL
		   || PlayInfo.isPreview)
		{
			GameNet.onEventChallenge += OnNetEventChallenge;
		}
	}

	void OnDisable()
	{
		GameNet.onEventChallenge -= OnNetEventChallenge;

		if(m_profile != null)
		{
			// The reference is cleared at once even though destruction waits 0.1 seconds, so a
			// later open creates a new instance instead of reusing the dying one.
			Destroy(m_profile.gameObject, 0.1f);
			m_profile = null;
		}

		if(m_inventory != null)
		{
			Destroy(m_inventory.gameObject, 0.1f);
			m_inventory = null;
		}

		if(m_stoneInfo != null)
		{
			Destroy(m_stoneInfo.gameObject, 0.1f);
			m_stoneInfo = null;
		}

		if(m_stoneInfo2 != null)
		{
			Destroy(m_stoneInfo2.gameObject, 0.1f);
			m_stoneInfo2 = null;
		}
	}


	/// <summary>
	/// 프로필
	/// </summary>
	public void OpenProfile(int uid)
	{
		// A uid of 0 returns before any panel is created.
		if(uid == 0)
			return;

		// Created on first use and reused; if OpenPanel returns null, the next call tries again.
		if(m_profile == null)
			m_profile = OpenPanel<UIUserInfoPanel>(profilePrefab);

		if(m_profile != null)
		{
			m_profile.OpenUser(uid);
		}
	}

	/// <summary>
	/// 실시간 랭킹
	/// </summary>
	public void OpenRanking()
	{
	}

	/// <summary>
	/// 배틀 랭킹
	/// </summary>
	public void OpenBattleRanking()
	{
	}

	/// <summary>
	/// 친구목록
	/// </summary>
	public void OpenFriends()
	{
	}

	/// <summary>
	/// 스톤인벤
	/// </summary>
	public void OpenInventory()
	{
		if(m_inventory == null)
			m_inventory = OpenPanel<UIStoneInven>(inventoryPrefab);

		if(m_inventory != null)
		{
			m_inventory.OpenPanel();
		}
	}

	/// <summary>
	/// 스톤인벤
	/// </summary>
	public void OpenSelectStone(List<Stone> slot, System.Action<Stone> callback)
	{
		// Shares the same inventory instance as OpenInventory, so the browse and select modes
		// reuse one panel.
		if(m_inventory == null)
			m_inventory = OpenPanel<UIStoneInven>(inventoryPrefab);
		
		if(m_inventory != null)
		{
			m_inventory.OpenPanel(slot, callback);
		}
	}

	public void OpenShop()
	{
	}

	public void OpenShopCrystal()
	{
	}

	public void OpenShopGold()
	{
	}

	public void OpenShopCoupon()
	{
	}


	public void OpenDailyReward()
	{
	}

	public void OpenChatBox()
	{
		
	}

	public void OpenChatWhisper(int useruid, string name)
	{
	}

	public void OpenPlayMode()
	{
	}
	
	public void OpenOption()
	{
	}
		
	public void OpenMusicRanking(Music music, int noteid)
	{
	}

	public void OpenMission()
	{
	}

	public void OpenStoneInfo(Stone stone)
	{
		UIStoneInfo info = GetStoneInfo(stone);
		if(info != null)
		{
			info.OpenStone(stone);
		}
	}

	public void OpenMusicInfo(Music music, Note note)
	{
		UIMusicInfo comp = OpenPanel<UIMusicInfo>(musicInfoPrefab);

		if(comp != null)
		{
			// Each call creates a new uncached panel that destroys itself through this close
			// callback.
			comp.OpenMusic(music, note, delegate{ Destroy(comp.gameObject); });
		}
	}

	public void OpenGradeInfo()
	{
		UIBattleGradeInfo comp = OpenPanel<UIBattleGradeInfo>(gradeInfoPrefab);
		
		if(comp != null)
		{
			comp.OpenInfo(delegate{ Destroy(comp.gameObject); });
		}
	}

	/// <summary>
	/// Buy and unequip share m_stoneInfo with the first layout chosen by GetStoneInfo.
	/// </summary>
	public void OpenBuyStone(Stone stone, UIStoneInfo.PriceType type, int price, System.Action onBuyStone)
	{
		if(m_stoneInfo == null)
			m_stoneInfo = OpenPanel<UIStoneInfo>(stoneInfoPrefab);

		if(m_stoneInfo != null)
		{
			m_stoneInfo.OpenBuyStone(stone, type, price, onBuyStone);
		}
	}

	public void OpenUnequipStone(Stone stone, System.Action onUnequip)
	{
		if(m_stoneInfo == null)
			m_stoneInfo = OpenPanel<UIStoneInfo>(stoneInfoPrefab);
		
		if(m_stoneInfo != null)
		{
			m_stoneInfo.OpenUnequip(stone, onUnequip);
		}
	}

	public void OpenChallengeRequest(int useruid, string name, string nation, int sp, int bp, string image)
	{
	}

	public void OpenVisualizerOption()
	{
	}

	public void OpenSoundSync()
	{
	}

	public void OpenCredits()
	{
	}

	void OnNetEventChallenge(NetEventRequestChallenge data)
	{
		// Refuses when a challenge panel is already open or the sender is blocked, sending only
		// the current status.
		bool doRefuse = m_challenge != null || Me.isBlockUser(data.user.uid);

		if(doRefuse)
		{
			NetRefuseChallenge.Param param = new NetRefuseChallenge.Param();
			param.status = (int)Me.status;
			GameNet.Request<NetRefuseChallenge>("refuseChallenge", param, null, true);
		}
		else
		{
			UIChallengeNew challengeNew = OpenPanel<UIChallengeNew>(challengeNewPrefab);
			if(challengeNew != null)
			{
				m_challenge = challengeNew.gameObject;
				challengeNew.OpenChallege(data, delegate{
					// Clearing the field lets the next request open a panel instead of being
					// refused.
					Destroy(m_challenge);
					m_challenge = null;
				}, true);
			}
		}
	}

	T OpenPanel<T>(GameObject prefab) where T : Component
	{
		// If the prefab lacks T, the new instance is destroyed and null is returned, which is why
		// every caller checks for null.
		GameObject obj = NGUITools.AddChild(gameObject, prefab);
		T component = obj.GetComponent<T>();
		
		if(component == null)
			Destroy(obj);

		return component;
	}

	UIStoneInfo GetStoneInfo(Stone stone)
	{
		// A stone with 3 secondaries uses the second prefab; in Russian, 1 is enough. A null or
		// empty list uses the first.
		int maxCount = 3;
		if(Localization.language == "Russian") maxCount = 1;

		if(stone.secondary != null && stone.secondary.Count >= maxCount)
		{
			if(m_stoneInfo2 == null)
				m_stoneInfo2 = OpenPanel<UIStoneInfo>(stoneInfoPrefab2);

			return m_stoneInfo2;
		}
		else
		{
			if(m_stoneInfo == null)
				m_stoneInfo = OpenPanel<UIStoneInfo>(stoneInfoPrefab);

			return m_stoneInfo;
		}
	}
}
