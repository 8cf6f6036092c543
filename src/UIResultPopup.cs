/*
 * Acts as the popup manager on the result screen, creating popup panels as children of this
 * object. It registers itself with the play scene manager at Start; only the profile, inventory,
 * stone, music and grade popups do anything, and the other interface methods are empty. Profile,
 * inventory and the two stone info panels are created on first use, cached, reused and destroyed
 * in OnDisable, while music and grade info panels are created per call and destroyed by their own
 * close callback.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using PriveRen;
using PriveRen.Network;

public class UIResultPopup : MonoBehaviour, IPopupManager
{
    public GameObject profilePrefab;
    public GameObject inventoryPrefab;
    public GameObject stoneInfoPrefab;
    public GameObject stoneInfoPrefab2;
    public GameObject musicInfoPrefab;
    public GameObject gradeInfoPrefab;

    UIUserInfoPanel m_profile;
    UIStoneInven m_inventory;

    UIStoneInfo m_stoneInfo;
    UIStoneInfo m_stoneInfo2;

    void Start()
    {
        // Registration is skipped when no play scene manager exists, leaving this popup manager
        // unregistered.
        if (UIPlaySceneManager.instance != null)
        {
            UIPlaySceneManager.instance.SetPopupManager(this);
        }
    }

    void OnDisable()
    {
        // Each cached panel is destroyed after 0.1 seconds and its field cleared, so opening it
        // again after re-enable instantiates a new panel.
        if (m_profile != null)
        {
            Destroy(m_profile.gameObject, 0.1f);
            m_profile = null;
        }

        if (m_inventory != null)
        {
            Destroy(m_inventory.gameObject, 0.1f);
            m_inventory = null;
        }

        if (m_stoneInfo != null)
        {
            Destroy(m_stoneInfo.gameObject, 0.1f);
            m_stoneInfo = null;
        }

        if (m_stoneInfo2 != null)
        {
            Destroy(m_stoneInfo2.gameObject, 0.1f);
            m_stoneInfo2 = null;
        }
    }
    
    public void OpenProfile(int uid)
    {
        // A uid of 0 opens nothing.
        if (uid == 0)
        {
            return;
        }

        if (m_profile == null)
        {
            m_profile = OpenPanel<UIUserInfoPanel>(profilePrefab);
        }

        // OpenPanel returns null when the prefab lacks the component, hence the second check.
        if (m_profile != null)
        {
            m_profile.OpenUser(uid);
        }
    }

    public void OpenRanking() { }

    public void OpenBattleRanking() { }

    public void OpenFriends() { }

    public void OpenInventory()
    {
        if (m_inventory == null)
        {
            m_inventory = OpenPanel<UIStoneInven>(inventoryPrefab);
        }

        if (m_inventory != null)
        {
            m_inventory.OpenPanel();
        }
    }

    public void OpenSelectStone(List<Stone> slot, System.Action<Stone> callback)
    {
        if (m_inventory == null)
        {
            m_inventory = OpenPanel<UIStoneInven>(inventoryPrefab);
        }

        if (m_inventory != null)
        {
            m_inventory.OpenPanel(slot, callback);
        }
    }

    public void OpenShop() { }
    public void OpenShopCrystal() { }
    public void OpenShopGold() { }
    public void OpenShopCoupon() { }

    public void OpenDailyReward() { }

    public void OpenChatBox() { }
    public void OpenChatWhisper(int useruid, string name) { }

    public void OpenPlayMode() { }
    public void OpenOption() { }

    public void OpenMusicRanking(PriveRen.Music music, int noteid) { }

    public void OpenMission() { }
    
    public void OpenStoneInfo(PriveRen.Stone stone) 
    {
        UIStoneInfo stoneInfo = GetStoneInfo(stone);

        if (stoneInfo != null)
        {
            stoneInfo.OpenStone(stone);
        }
    }

    public void OpenMusicInfo(PriveRen.Music music, PriveRen.Note note)
    {
        UIMusicInfo comp = OpenPanel<UIMusicInfo>(musicInfoPrefab);
        if (comp != null)
        {
            // The panel is destroyed when its close callback fires, so each call works on a fresh
            // instance.
            comp.OpenMusic(music, note, () =>
            {
                Destroy(comp.gameObject);
            });
        }
    }

    public void OpenGradeInfo()
    {
        UIBattleGradeInfo comp = OpenPanel<UIBattleGradeInfo>(gradeInfoPrefab);
        if (comp != null)
        {
            comp.OpenInfo(() =>
            {
                Destroy(comp.gameObject);
            });
        }
    }

    public void OpenBuyStone(Stone stone, UIStoneInfo.PriceType type, int price, System.Action onBuyStone)
    {
        if (m_stoneInfo == null)
        {
            m_stoneInfo = OpenPanel<UIStoneInfo>(stoneInfoPrefab);
        }

        // Buy and unequip always use the first stone info prefab, whatever the stone's secondary
        // count.
        if (m_stoneInfo != null)
        {
            m_stoneInfo.OpenBuyStone(stone, type, price, onBuyStone);
        }
    }

    public void OpenUnequipStone(Stone stone, System.Action onUnequip)
    {
        if (m_stoneInfo == null)
        {
            m_stoneInfo = OpenPanel<UIStoneInfo>(stoneInfoPrefab);
        }

        if (m_stoneInfo != null)
        {
            m_stoneInfo.OpenUnequip(stone, onUnequip);
        }
    }

    public void OpenChallengeRequest(int useruid, string name, string nation, int sp, int bp, string image) { }
    public void OpenChallengeNew(NetEventRequestChallenge data) { }
    public void OpenVisualizerOption() { }
    public void OpenSoundSync() { }
	public void OpenCredits() { }

    T OpenPanel<T>(GameObject prefab) where T : Component
    {
        GameObject container = NGUITools.AddChild(gameObject, prefab);
        T component = container.GetComponent<T>();

        // An instance without the requested component is destroyed at once and null is returned.
        if (component == null)
        {
            Destroy(container);
        }

        return component;
    }

    UIStoneInfo GetStoneInfo(Stone stone)
    {
        // Example: in English a stone with 2 secondaries uses stoneInfoPrefab and one with 3 uses
        // stoneInfoPrefab2; in Russian a single secondary already selects the second. A null
        // secondary list selects the first.
        int showCount = (Localization.language == "Russian") ? 1 : 3;

        if (stone.secondary != null && stone.secondary.Count >= showCount)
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
