/*
 * Popup holding the single, battle and nation ranking views, each shown or hidden by its own
 * UIToggle handler. While enabled, it closes on the back button and opens a player's profile when
 * a ranking row is clicked. Closing clears every view, so each one fetches fresh data the next
 * time it is shown.
 */
using UnityEngine;

public class UIRankingPanel : UIPopupPanel
{
    public UIRankingSingle singleAll;
    public UIRankingSingle singleRegion;
    public UIRankingBattle battleAll;
    public UIRankingBattle battleRegion;
    public UIRankingNation nationRank;
    public GameObject country;

    public UIToggle toggleSingle;
    public UIToggle toggleBattle;

    private bool m_isFirst = true;

    private void Awake()
    {
    }

	public void OnEnable()
	{
        UISceneManager.onBackButton += OnButtonClose;

		UIRankingListItem.onUserInfo += OnItemClick;

		// Cleared on every enable, so the first branch of OpenBattleRanking runs only if it is
		// called before the panel has ever been enabled.
		m_isFirst = false;
		OpenTween(null);
	}

	public void OnDisable()
	{
        UISceneManager.onBackButton -= OnButtonClose;

		UIRankingListItem.onUserInfo -= OnItemClick;
	}

	public void OpenBattleRanking()
	{
		if (m_isFirst)
		{
			// Keeps the single ranking from starting active on the first opening; later openings
			// hide the other views directly instead.
			toggleSingle.startsActive = false;
			m_isFirst = false;
		}
		else
		{
			singleAll.gameObject.SetActive(false);
			singleRegion.gameObject.SetActive(false);
			battleRegion.gameObject.SetActive(false);
			country.SetActive(false);
		}

        base.gameObject.SetActive(true);

		//存在自动开启的情况，所以强制开启
		toggleBattle.Set(true, true);
	}

	public void OnButtonClose()
	{
		// Each ClearRanking flags its view for a reload rather than fetching now.
		singleAll.ClearRanking();
		singleRegion.ClearRanking();
		battleAll.ClearRanking();
		battleRegion.ClearRanking();
		nationRank.ClearRanking();
		CloseTween();
	}

	public void OnToggleSingleAll()
	{
		// Activating a list runs its OnEnable, which loads data if the list was cleared.
		singleAll.gameObject.SetActive(UIToggle.current.value);
	}

	public void OnToggleSingleRegion()
	{
		singleRegion.gameObject.SetActive(UIToggle.current.value);
	}

	public void OnToggleBattleAll()
	{
		battleAll.gameObject.SetActive(UIToggle.current.value);
	}

	public void OnToggleBattleRegion()
	{
		battleRegion.gameObject.SetActive(UIToggle.current.value);
	}

	public void OnToggleCountry()
	{
		country.SetActive(UIToggle.current.value);
	}

	private void OnItemClick(int uid)
	{
        // Without a popup manager, the click has no effect.
        if(UISceneManager.popMgr != null)
        {
            UISceneManager.popMgr.OpenProfile(uid);
        }
	}
}
