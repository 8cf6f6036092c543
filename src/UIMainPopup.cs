/*
 * Creates, caches and opens the main scene's popup panels, each instantiated as a child of this
 * object from a prefab set in the inspector. Long-lived panels such as profile, ranking, shop or
 * inventory are built through OpenPanel on first request, kept in a field and reused. One-shot
 * panels such as music info, credits or challenges are built on every call and destroyed by the
 * close callback handed to them. The settings sub-panels hide the options panel while they are up
 * and show it again on close. m_challenge is shared between the outgoing challenge request and the
 * network challenge handler, and while it is non-null every incoming challenge is refused.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using PriveRen;
using PriveRen.Network;

public class UIMainPopup : MonoBehaviour, IPopupManager
{
	//--------------------------------------------------------------------------------
	// Define
	public GameObject profilePrefab = null;
	public GameObject rankingPrefab = null;
	public GameObject friendsPrefab = null;
	public GameObject inventoryPrefab = null;
	public GameObject shopPrefab = null;
	public GameObject dailyPrefab = null;
	public GameObject chattingPrefab = null;
	public GameObject optionsPrefab = null;
    public GameObject musicRankingPrefab = null;
    public GameObject missionPrefab = null;
    public GameObject challengeRequestPrefab = null;
    public GameObject challengeNewPrefab = null;
    public GameObject visOptionPrefab = null;
    public GameObject soundSyncPrefab = null;
    public GameObject creditsPrefab = null;
    public GameObject stoneInfoPrefab = null;
    /// <summary>
    /// Second stone-info layout, which GetStoneInfo picks for stones with many secondary
    /// attributes.
    /// </summary>
    public GameObject stoneInfoPrefab2 = null;
    public GameObject musicInfoPrefab = null;
    public GameObject gradeInfoPrefab = null;
    public GameObject playModePrefab = null;

    //--------------------------------------------------------------------------------
    // Private
    private UIUserInfoPanel			m_profile;
	private UIRankingPanel			m_ranking;
	private UIFriendsPanel			m_friends;
	private UIStoneInven			m_inventory;
	private UIShopPanel				m_shop;
	private UIDailyReward			m_daily;
    private UIChatting              m_chatting;
	private UIMissionPanel			m_mission;
    private UIGameOptions           m_options;
    private UIMusicRanking          m_musicRanking;
	private UIStoneInfo				m_stoneInfo;
	private UIStoneInfo				m_stoneInfo2;
	private UIPlayMode				m_playMode;
    /// <summary>
    /// Root object of the challenge panel now shown, or null. It is set when a challenge panel
    /// opens, cleared by that panel's close callback, and checked by OnNetEventChallenge to refuse
    /// further challenges.
    /// </summary>
    private GameObject              m_challenge;

	//--------------------------------------------------------------------------------
	// etc.
	private void Start()
	{
		if (UIMainSceneManager.instance != null)
		{
			// Hands this component to the scene manager as its popup manager. This is skipped when
			// no scene manager instance exists.
			UIMainSceneManager.instance.SetPopupManager(this);
		}
	}

    // EventListeners

    void OnEnable()
    {
        // The handler is subscribed only while this object is enabled and is removed in OnDisable,
        // so challenges are not handled while it is inactive and the handler does not stack across
        // enable cycles.
        GameNet.onEventChallenge += OnNetEventChallenge;
    }

    void OnDisable()
    {
        GameNet.onEventChallenge -= OnNetEventChallenge;
    }

    //--------------------------------------------------------------------------------
    // OpenUI

	public void OpenProfile(int uid)
	{
        // A uid of 0 opens nothing.
        if(uid == 0)
        {
            return;
        }

        if(m_profile == null)
        {
            // The panel is built once on first use; later calls reuse it and only load it for the
            // given user.
            m_profile = OpenPanel<UIUserInfoPanel>(profilePrefab);
        }

        if(m_profile != null)
        {
            m_profile.OpenUser(uid);
        }
	}

    public void OpenRanking()
	{
        if(m_ranking == null)
        {
            m_ranking = OpenPanel<UIRankingPanel>(rankingPrefab);
        }

        if(m_ranking != null)
        {
            // The plain ranking view only reactivates the panel. OpenBattleRanking below uses the
            // same cached instance.
            m_ranking.gameObject.SetActive(true);
        }
	}

    public void OpenBattleRanking()
    {
        if (m_ranking == null)
        {
            m_ranking = OpenPanel<UIRankingPanel>(rankingPrefab);
        }

        if (m_ranking != null)
        {
            m_ranking.OpenBattleRanking();
        }
    }

    public void OpenFriends()
	{
        if(m_friends == null)
        {
            m_friends = OpenPanel<UIFriendsPanel>(friendsPrefab);
        }

        if(m_friends != null)
        {
            m_friends.gameObject.SetActive(true);
        }
	}

    public void OpenInventory()
	{
        if(m_inventory == null)
        {
            m_inventory = OpenPanel<UIStoneInven>(inventoryPrefab);
        }

        if(m_inventory != null)
        {
            // This is the same inventory instance that OpenSelectStone uses, opened here without a
            // slot list or callback.
            m_inventory.OpenPanel();
        }
	}

	public void OpenSelectStone(List<Stone> slot, Action<Stone> callback)
	{
		if(m_inventory == null)
		{
			m_inventory = OpenPanel<UIStoneInven>(inventoryPrefab);
		}
		
		if(m_inventory != null)
		{
			// Opens the inventory with the given slot list and a callback that takes a Stone.
			m_inventory.OpenPanel(slot, callback);
		}
	}

	public void OpenShop()
	{
        if(m_shop == null)
        {
            // One shop panel serves OpenShop, OpenShopCrystal, OpenShopGold and OpenShopCoupon,
            // and the four differ only in the call they make on it.
            m_shop = OpenPanel<UIShopPanel>(shopPrefab);
        }

        if(m_shop != null)
        {
            m_shop.OpenPanel();
        }
	}

    public void OpenShopCrystal()
    {
        if (m_shop == null)
        {
            m_shop = OpenPanel<UIShopPanel>(shopPrefab);
        }

        if (m_shop != null)
        {
            m_shop.OpenCrystal();
        }
    }

    public void OpenShopGold()
    {
        if (m_shop == null)
        {
            m_shop = OpenPanel<UIShopPanel>(shopPrefab);
        }

        if (m_shop != null)
        {
            m_shop.OpenGold();
        }
    }

    public void OpenShopCoupon()
    {
        if (m_shop == null)
        {
            m_shop = OpenPanel<UIShopPanel>(shopPrefab);
        }

        if (m_shop != null)
        {
            m_shop.OpenCoupon();
        }
    }

	public void OpenDailyReward()
	{	
        if(m_daily == null)
        {
            m_daily = OpenPanel<UIDailyReward>(dailyPrefab);
        }

        if(m_daily != null)
        {
            m_daily.gameObject.SetActive(true);
        }
	}

    public void OpenChatBox()
    {
        if (m_chatting == null)
        {
            m_chatting = OpenPanel<UIChatting>(chattingPrefab);
        }

        if (m_chatting != null)
        {
            m_chatting.OpenChat();
        }
    }

	public void OpenChatWhisper(int useruid, string name)
	{
		if (m_chatting == null)
		{
			m_chatting = OpenPanel<UIChatting>(chattingPrefab);
		}
		
		if (m_chatting != null)
		{
			// Uses the same chat panel as OpenChatBox, opened with a user uid and name.
			m_chatting.OpenChat(useruid, name);
		}
	}

	public void OpenPlayMode()
	{
		if (m_playMode == null)
		{
			m_playMode = OpenPanel<UIPlayMode>(playModePrefab);
		}
		
		if (m_playMode != null)
		{
			m_playMode.OpenPanel();
		}
	}

	public void OpenOption()
	{
        if(m_options == null)
        {
            m_options = OpenPanel<UIGameOptions>(optionsPrefab);
        }

        if(m_options != null)
        {
            m_options.gameObject.SetActive(true);
        }
	}

    public void OpenMusicRanking(Music music, int noteid)
    {
        if(m_musicRanking == null)
        {
            m_musicRanking = OpenPanel<UIMusicRanking>(musicRankingPrefab);
        }

        if(m_musicRanking != null)
        {
            m_musicRanking.OpenMusicRanking(music, noteid);
        }
    }

    public void OpenMission()
    {
        if(m_mission == null)
        {
            m_mission = OpenPanel<UIMissionPanel>(missionPrefab);
        }

        if(m_mission != null)
        {
            m_mission.OpenMission();
        }
    }

	public void OpenStoneInfo(Stone stone)
	{
		// GetStoneInfo picks one of two cached stone panels from the stone's secondary count. A
		// null result means the prefab lacked UIStoneInfo.
		UIStoneInfo stoneInfo = GetStoneInfo(stone);
		if (stoneInfo != null)
		{
			stoneInfo.OpenStone(stone);
		}
	}

	public void OpenMusicInfo(Music music, Note note)
	{
		// This panel is not cached: each call makes a new one, and its close callback destroys
		// that object, so repeated calls give separate panels until each is closed.
		UIMusicInfo panel = OpenPanel<UIMusicInfo>(musicInfoPrefab);
		if (panel != null)
		{
			panel.OpenMusic(music, note, () => {
				GameObject.Destroy(panel.gameObject);
			});
		}
	}

	public void OpenGradeInfo()
	{
		UIBattleGradeInfo panel = OpenPanel<UIBattleGradeInfo>(gradeInfoPrefab);
		if (panel != null)
		{
			panel.OpenInfo(() => {
				GameObject.Destroy(panel.gameObject);
			});
		}
	}

	public void OpenBuyStone(Stone stone, UIStoneInfo.PriceType type, int price, Action onBuyStone)
	{
		UIStoneInfo stoneInfo = GetStoneInfo(stone);
		if (stoneInfo != null)
		{
			// The buy and unequip views use the same panel choice as OpenStoneInfo.
			stoneInfo.OpenBuyStone(stone, type, price, onBuyStone);
		}
	}

	public void OpenUnequipStone(Stone stone, Action onUnequip)
	{
		UIStoneInfo stoneInfo = GetStoneInfo(stone);
		if (stoneInfo != null)
		{
			stoneInfo.OpenUnequip(stone, onUnequip);
		}
	}

    public void OpenChallengeRequest(int useruid, string name, string nation, int sp, int bp, string image)
    {
        UIChallengeRequest panel = OpenPanel<UIChallengeRequest>(challengeRequestPrefab);
        if(panel != null)
        {
            // Recorded before the panel opens, so OnNetEventChallenge refuses incoming challenges
            // while this request panel is up. The close callback destroys the panel and clears the
            // field.
            m_challenge = panel.gameObject;
            panel.OpenChallege(useruid, name, nation, sp, bp, image, ()=>{
                GameObject.Destroy(m_challenge);
                m_challenge = null;
            });
        }
    }

    public void OpenVisualizerOption()
    {
        if(m_options != null)
        {
            // The options panel is hidden while the visualizer settings are shown, and the close
            // callback shows it again before destroying the sub-panel. OpenSoundSync and
            // OpenCredits follow the same pattern.
            m_options.gameObject.SetActive(false);
        }

        UISettingVisualizer panel = OpenPanel<UISettingVisualizer>(visOptionPrefab);
        if(panel != null)
        {
            panel.OpenOption(()=>{
                if(m_options != null)
                {
                    m_options.gameObject.SetActive(true);
                }
                GameObject.Destroy(panel.gameObject);
            });
        }
    }

    public void OpenSoundSync()
    {
        if(m_options != null)
        {
            m_options.gameObject.SetActive(false);
        }

        UISoundSync panel = OpenPanel<UISoundSync>(soundSyncPrefab);
        if(panel != null)
        {
            panel.OpenOption(()=>{
                if(m_options != null)
                {
                    m_options.gameObject.SetActive(true);
                }
                GameObject.Destroy(panel.gameObject);
            });
        }
    }

    public void OpenCredits()
    {
        if(m_options != null)
        {
            m_options.gameObject.SetActive(false);
        }

        UICredit panel = OpenPanel<UICredit>(creditsPrefab);
        if(panel != null)
        {
            panel.Open(()=>{
                if(m_options != null)
                {
                    m_options.gameObject.SetActive(true);
                }
                GameObject.Destroy(panel.gameObject);
            });
        }
    }

    void OnNetEventChallenge(NetEventRequestChallenge data)
    {
        // A challenge is refused when the user is not in StandBy, when a challenge panel is
        // already open, or when the challenger is blocked. For example, a challenge that arrives
        // while an OpenChallengeRequest panel is shown is refused because m_challenge is non-null.
        bool refuse = Me.status != UserStatus.StandBy || m_challenge != null || Me.isBlockUser(data.user.uid);
        if(refuse == true)
        {
            NetRefuseChallenge.Param param = new NetRefuseChallenge.Param();
            // The refusal carries the current status as an int and passes no response callback.
            param.status = (int)Me.status;
            GameNet.Request<NetRefuseChallenge>("refuseChallenge", param, null, true);
        }
        else
        {
            UIChallengeNew panel = OpenPanel<UIChallengeNew>(challengeNewPrefab);
            if(panel != null)
            {
                // Stored so that later challenges are refused until this panel's close callback
                // destroys it and resets the field.
                m_challenge = panel.gameObject;
                panel.OpenChallege(data, ()=>{
                    GameObject.Destroy(m_challenge);
                    m_challenge = null;
                }, false);
            }
        }
    }

    //--------------------------------------------------------------------------------
    // UI Helper
    private T OpenPanel<T>(GameObject prefab) where T : Component
	{
		// NGUITools.AddChild instantiates the prefab under this object. If the instance has no T
		// component, it is destroyed and null is returned, which is why every caller null-checks
		// the result.
		GameObject obj = NGUITools.AddChild(gameObject, prefab);
        T t = obj.GetComponent<T>();
        if(t == null)
        {
            GameObject.Destroy(obj);
        }

        return t;
	}

	private UIStoneInfo GetStoneInfo(Stone stone)
	{
		// This is the secondary-attribute count at which the second layout is used: 3 normally,
		// and 1 when the localization language is Russian.
		int maxCount = 3;
		if (Localization.language == "Russian")
		{
			maxCount = 1;
		}

		// Example: a stone with 2 secondary attributes uses stoneInfoPrefab in the default
		// language but stoneInfoPrefab2 in Russian. A stone with a null secondary list uses the
		// first layout. Each layout is cached in its own field.
		if (stone.secondary != null && stone.secondary.Count >= maxCount)
		{
			if (m_stoneInfo2 == null)
			{
				m_stoneInfo2 = OpenPanel<UIStoneInfo>(stoneInfoPrefab2);
			}
			return m_stoneInfo2;
		}
		else
		{
			if (m_stoneInfo == null)
			{
				m_stoneInfo = OpenPanel<UIStoneInfo>(stoneInfoPrefab);
			}
			return m_stoneInfo;
		}
	}
}
