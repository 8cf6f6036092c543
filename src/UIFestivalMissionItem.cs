/*
 * A single mission row: it shows the localized mission text, the diamond reward and a reward-count
 * badge, and it picks one of four state objects. The reward button reports the row through a
 * static event, whose handler can read missionID.
 */
using UnityEngine;
using PriveRen;

public class UIFestivalMissionItem: MonoBehaviour
{
    public UILabel labelMission;
    public UILabel labelReward;
    public GameObject rewardCountObject;
    public UILabel rewardCount;
    public GameObject progressObj;
    public GameObject buttonObj;
    public GameObject completeObj;
    public GameObject endedObj;

    /// <summary>
    /// Static and shared by every row, so one subscriber handles clicks from all rows.
    /// </summary>
    public static System.Action<UIFestivalMissionItem> onRewardClick;

    public int missionID {
        get; private set;
    }

    public void SetMission(PriveRen.Festival.Quest mission)
    {
        missionID = mission.id;

        System.DateTime now = ServerTime.Now;

        string missionKey = string.Format("fmt_festival_quest_{0}", mission.id);
        // After the contest end, the progress suffix is left off; otherwise "(current/target)" is
        // appended.
        if(now >= PriveRen.FestivalManager.curContest.end) {
            labelMission.text = string.Format(Localization.Get(missionKey), mission.tarCount);
        }
        else {
            labelMission.text = string.Format(Localization.Get(missionKey), mission.tarCount) + string.Format(" [44ffff]({0}/{1})", mission.curCount, mission.tarCount);
        }

        labelReward.text = mission.rewardDiamond.ToString();
        // The count badge appears only for two or more pending rewards; a single reward shows just
        // the button.
        if(mission.rewardCount > 1) {
            rewardCountObject.SetActive(true);
            rewardCount.text = mission.rewardCount.ToString();
        }
        else {
            rewardCountObject.SetActive(false);
        }

        // A pending reward takes priority: the claim button shows whatever the time. Otherwise,
        // before the end the row shows complete when current equals target and progress when it
        // does not, and after the end it shows ended.
        if(mission.rewardCount > 0) {
            buttonObj.SetActive(true);
            progressObj.SetActive(false);
            endedObj.SetActive(false);
            completeObj.SetActive(false);
        }
        else {
            buttonObj.SetActive(false);
            if(now < PriveRen.FestivalManager.curContest.end) {
                if(mission.curCount == mission.tarCount) {
                    progressObj.SetActive(false);
                    completeObj.SetActive(true);
                }
                else {
                    progressObj.SetActive(true);
                    completeObj.SetActive(false);
                }
                endedObj.SetActive(false);
            }
            else {
                progressObj.SetActive(false);
                completeObj.SetActive(false);
                endedObj.SetActive(true);
            }
        }
    }

    public void OnButtonReward()
    {
        if(onRewardClick != null) {
            onRewardClick(this);
        }
    }
}
