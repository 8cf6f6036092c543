/*
 * Shows the battle-point ranking, either global or regional depending on battleMode, on top of the
 * paging list in UIRankingList. The base list works out the rank range of a page and calls
 * RequestRanking. This class sends getBattleRanking, fills the player's own rank and battle-point
 * labels from the reply, and passes the reply's flat uid and score array back. OnIndexChanged then
 * binds each visible row to a UIRankingListItem.
 */
using UnityEngine;
using Prime31;
using System;

public class UIRankingBattle : UIRankingList
{
    public enum BattleMode
    {
        ALL, REGION
    }

    public BattleMode battleMode;
	public UILabel labelRanking;
    public UILabel labelBP;

    /// <summary>
    /// True until the first load. ClearRanking sets it again, so the next time the list is enabled
    /// OnOpenList fetches page 1 afresh instead of keeping the old rows.
    /// </summary>
    private bool m_bRefresh = true;

	private void Awake()
	{
        labelRanking.text = EmptyValue;
        labelBP.text = EmptyValue;
	}

    public void ClearRanking()
    {
        ClearList();
        labelRanking.text = EmptyValue;
        labelBP.text = EmptyValue;
        m_bRefresh = true;
    }

    protected override void OnOpenList()
    {
        if (m_bRefresh)
        {
            m_bRefresh = false;
            RequestFirstRanking();
        }
    }

    protected override void RequestRanking(int start, int end, Action<int, string[]> callback)
    {
        var param = new PriveRen.Network.NetGetBattleRanking.Param();
        // The enum value is sent as is: ALL gives 0 and REGION gives 1.
        param.region = (int)battleMode;
        param.rankingStart = start;
        param.rankingEnd = end;

        PriveRen.Network.GameNet.Request<PriveRen.Network.NetGetBattleRanking>("getBattleRanking", param, (error, data) =>
        {
            if (error == 0)
            {
                var intRank = data.GetRanking();
                // A rank of 0 or less means the player is not ranked, so EmptyValue is shown
                // instead.
                labelRanking.text = (intRank > 0) ? (string.Format("[i]{0:N0}", intRank)) : EmptyValue;
                // The battle points come from the locally held player data, not from this reply.
                labelBP.text = (PriveRen.Me.battlePoint > 0) ? (string.Format("[i]{0:N0}", PriveRen.Me.battlePoint)) : EmptyValue;
            }

            // The callback runs on error too, so the base list can release its input wait and
            // restore the page buttons.
            callback(error, data.users);
        }, false);
    }

    protected override void OnIndexChanged(GameObject item, int index)
    {
        // Nothing is bound while the list is empty.
        if (viewList.Count == 0)
        {
            return;
        }

        if (index < viewList.Count)
        {
            item.GetComponent<UIRankingListItem>().SetUser(viewList[index]);
            if (item.activeSelf == false)
            {
                item.SetActive(true);
            }
        }
        else
        {
            // Indices past the end of the list belong to recycled rows that are not needed, so
            // those rows are hidden.
            if (item.activeSelf)
            {
                item.SetActive(false);
            }
        }
    }
}
