/*
 * Single-play ranking, global or regional depending on singleMode, built on UIRankingList. When
 * the base list asks for a rank range, this class sends getSingleRanking and updates the player's
 * rank and score labels on success. It then returns the reply's uid and score pairs to the base
 * list, whose rows are bound to UIRankingListItem in OnIndexChanged.
 */
using UnityEngine;
using Prime31;
using System;

public class UIRankingSingle : UIRankingList
{
    public enum SingleMode
    {
        ALL, REGION
    }

    public SingleMode singleMode;
    public UILabel labelRanking;
    public UILabel labelScore;

    /// <summary>
    /// True until the first load. ClearRanking sets it again, so reopening the list fetches page 1
    /// anew.
    /// </summary>
    private bool m_bRefresh = true;

	private void Awake()
	{
        labelRanking.text = EmptyValue;
        labelScore.text = EmptyValue;
	}

    public void ClearRanking()
    {
        ClearList();
        labelRanking.text = EmptyValue;
        labelScore.text = EmptyValue;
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
        var param = new PriveRen.Network.NetGetSingleRanking.Param();
        // ALL is sent as 0 and REGION as 1.
        param.region = (int)singleMode;
        param.rankingStart = start;
        param.rankingEnd = end;

        PriveRen.Network.GameNet.Request<PriveRen.Network.NetGetSingleRanking>("getSingleRanking", param, (error, data) =>
        {
            if (error == 0)
            {
                var intRank = data.GetRanking();
                // A rank of 0 or less means the player is not ranked, so EmptyValue is shown.
                labelRanking.text = (intRank > 0) ? (string.Format("[i]{0:N0}", intRank)) : EmptyValue;

                // The score shown comes from the locally held player data, not from the reply.
                labelScore.text = (PriveRen.Me.singlePoint > 0) ? (string.Format("[i]{0:N0}", PriveRen.Me.singlePoint)) : EmptyValue;
            }

            // Called on error as well, so the base list can release its input wait and restore the
            // page buttons.
            callback(error, data.users);
        }, false);
    }

    protected override void OnIndexChanged(GameObject item, int index)
    {
        // Nothing is bound while the list is empty; indices past its end hide the recycled row.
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
            if (item.activeSelf)
            {
                item.SetActive(false);
            }
        }
    }
}
