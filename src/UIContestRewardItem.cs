/*
 * Shows one row of a contest reward table: the localized rank range, the stone, crystal and point
 * rewards it grants, and which of the progress object, claim button or completed marker fits the
 * festival's current phase. SetItem fills the row from reward data and then reapplies the stored
 * status. UpdateRanking records whether the player's rank falls in this row's range, and
 * UpdateStatus combines that flag with the FestivalManager phase. A click on the claim button is
 * passed out through the static onRewardClick event, with the row itself as the argument.
 */
using UnityEngine;
using System;
using PriveRen;

public class UIContestRewardItem : MonoBehaviour
{
    [Serializable]
    public class Reward
    {
        public GameObject gameObject;
        public UILabel label;
    }

    public enum Status
    {
        None,
        RewardReady,
        RewardTaken,
    }

    public UILabel labelText;
    public UIStone rewardStone;
    public Reward rewardCrystal;
    public Reward rewardDiamond;
    public UIGrid itemGrid;

    public GameObject progressObj;
    public GameObject buttonObj;
    public GameObject completeObj;

    public GameObject myRankingObj;
    
    public int rewardID { get; private set; }
    public int rankStart { get; private set; }
    public int rankEnd { get; private set; }

    Status m_status;
    bool m_bMyRanking;

    public static event Action<UIContestRewardItem> onRewardClick;

    public void SetItem(PriveRen.Festival.RewardData data)
    {
        rewardID = data.id;
        rankStart = data.start;
        // An end of zero or less means an open-ended range, so it becomes int.MaxValue and
        // UpdateRanking accepts every rank from rankStart upward; for start 11 and end 0, the
        // label is the 11th-place text followed by " ~ ".
        rankEnd = data.end > 0 ? data.end : int.MaxValue;

        string start = null;
        // Ranks 1 to 3 have their own localized labels; any other rank is formatted into the
        // fmt_contest_ranking pattern.
        switch (data.start)
        {
        case 1:
            start = Localization.Get("label_contest_ranking_1");
            break;
        case 2:
            start = Localization.Get("label_contest_ranking_2");
            break;
        case 3:
            start = Localization.Get("label_contest_ranking_3");
            break;
        default:
            {
                string fmt = Localization.Get("fmt_contest_ranking");
                start = string.Format(fmt, data.start);
            }
            break;
        }


        // A single-rank row, where start equals end, shows only the start label.
        if(data.start != data.end)
        {
            switch (data.end)
            {
            case 0:
                labelText.text = start + " ~ ";
                break;
            case 1:
                labelText.text = start + " ~ " + Localization.Get("label_contest_ranking_1");
                break;
            case 2:
                labelText.text = start + " ~ "+ Localization.Get("label_contest_ranking_2");
                break;
            case 3:
                labelText.text = start + " ~ " + Localization.Get("label_contest_ranking_3");
                break;
            default:
                {
                    string fmt = Localization.Get("fmt_contest_ranking");
                    labelText.text = start + " ~ " + string.Format(fmt, data.end);
                }
                break;
            }
        }
        else
        {
            labelText.text = start;
        }

        rewardStone.stone = data.stone;

        // Labels are written only for positive amounts, and the objects of zero amounts are hidden
        // below.
        if(data.crystal > 0)
        {
            rewardCrystal.label.text = data.crystal.ToString("N0");
        }

        if(data.point > 0)
        {
            rewardDiamond.label.text = data.point.ToString();
        }

        rewardStone.gameObject.SetActive(data.stone != null);
        rewardCrystal.gameObject.SetActive(data.crystal > 0);
        rewardDiamond.gameObject.SetActive(data.point > 0);

        // The set of visible reward objects may have changed, so the grid is asked to lay them out
        // again.
        itemGrid.repositionNow = true;

        // The marker is hidden here, but UpdateStatus shows it again in the Ended or Closed phase
        // when the status is RewardReady.
        myRankingObj.SetActive(false);

        UpdateStatus(m_status);

        gameObject.SetActive(true);
    }

    public void UpdateStatus(Status status)
    {
        m_status = status;
        
        // While the festival is playing, only the progress object can show, and only on the row
        // holding the player's rank. After Ended or Closed, the claim button and my-ranking marker
        // show for RewardReady and the completed marker for RewardTaken. In any other phase, all
        // three objects are hidden.
        if (FestivalManager.status == FestivalManager.Status.Playing)
        {
            progressObj.SetActive(m_bMyRanking);
            buttonObj.SetActive(false);
            completeObj.SetActive(false);
        }
        else if(FestivalManager.status == FestivalManager.Status.Ended || FestivalManager.status == FestivalManager.Status.Closed)
        {
            progressObj.SetActive(false);
            buttonObj.SetActive(status == Status.RewardReady);
            myRankingObj.SetActive(status == Status.RewardReady); 
            completeObj.SetActive(status == Status.RewardTaken);
        }
        else
        {
            progressObj.SetActive(false);
            buttonObj.SetActive(false);
            completeObj.SetActive(false);
        }
    }

    public void UpdateRanking(int myRanking)
    {
        // Inclusive range check: with rankStart 4 and rankEnd 10, ranks 4 through 10 set the flag.
        m_bMyRanking = myRanking >= rankStart && myRanking <= rankEnd;

        myRankingObj.SetActive(m_bMyRanking);

        UpdateStatus(m_status);
    }

    public void OnButtonReward()
    {
        // The event is raised only when it has at least one subscriber.
        if(onRewardClick != null)
        {
            onRewardClick(this);
        }
    }

}
