/*
 * Shows the reward that a finished mission grants, in a popup panel. Open hides all four reward
 * groups, turns the panel on, then fills in and shows only the group that matches the mission's
 * reward type. Turning the panel on hooks the back button to close it and starts the open tween,
 * and turning it off unhooks the button. A stone reward can be tapped to open that stone's detail
 * popup.
 */
using UnityEngine;
using PriveRen;
using PriveRen.Tween;

//미션 상태에 따른 보상 상지
public class UIResultMissionReward : UIPopupPanel
{
    /// <summary>
    /// Each struct groups the scene objects for one kind of reward, so each can be assigned in the
    /// inspector as one unit.
    /// </summary>
    [System.Serializable]
    public struct RewardGold
    {
        public GameObject gameObject;
        public UILabel labelGold;
    }

    [System.Serializable]
    public struct RewardStone
    {
        public GameObject gameObject;
        public UIStone uiStone;
    }

    [System.Serializable]
    public struct RewardMusic
    {
        public GameObject gameObject;
        public UITexture musicTexture;
        public UILabel musicTitle;
        public UILabel musicLevel;
    }

    [System.Serializable]
    public struct RewardRefine
    {
        public GameObject gameObject;
        public UILabel labelRefine;
    }

    public RewardGold rewardGold;
    public RewardRefine rewardRefine;
    public RewardStone rewardStone;
    public RewardMusic rewardMusic;

    void OnEnable()
    {
        UISceneManager.onBackButton += OnButtonClose;
        base.OpenTween(null);
    }

    void OnDisable()
    {
        UISceneManager.onBackButton -= OnButtonClose;
    }

    public void OnButtonClose()
    {
        base.CloseTween();
    }

    /// <summary>
    /// Every group is hidden first. A reward type with no case here, or a hidden-note reward whose
    /// music or ANOTHER note can't be found, leaves the popup open with no reward shown.
    /// </summary>
    public void Open(Mission mission)
    {
        rewardGold.gameObject.SetActive(false);
        rewardRefine.gameObject.SetActive(false);
        rewardStone.gameObject.SetActive(false);
        rewardMusic.gameObject.SetActive(false);
        gameObject.SetActive(true);

        switch(mission.rewardType)
        {
        case Mission.RewardType.Gold:
            // N0 gives digit grouping with no decimals, so 12345 shows as something like "12,345",
            // depending on the current culture.
            rewardGold.labelGold.text = mission.rewardGold.ToString("N0");
            rewardGold.gameObject.SetActive(true);
            break;
        case Mission.RewardType.HiddenNote:
            Music music = Music.Find(mission.rewardMusicID);
            if( music != null )
            {
                Note note = music.GetNote(MusicMode.ANOTHER);
                if( note != null )
                {
                    rewardMusic.musicTitle.text = music.titleOnly;
                    rewardMusic.musicLevel.text = string.Format("{0} Lv.{1}", MusicMode.ANOTHER.ToString(), note.level);
                    rewardMusic.musicTexture.mainTexture = music.texture;
                    rewardMusic.gameObject.SetActive(true);
                }
            }
            break;
        case Mission.RewardType.Stone:
            rewardStone.uiStone.stone = mission.GetRewardStone();
            rewardStone.gameObject.SetActive(true);
            break;
        case Mission.RewardType.Refine:
            rewardRefine.labelRefine.text = mission.rewardRefine.ToString();
            rewardRefine.gameObject.SetActive(true);
            break;
        }


    }

    /// <summary>
    /// Does nothing until a stone has been assigned by Open and while the popup manager is
    /// unavailable.
    /// </summary>
    public void OnButtonStone()
    {
        if( rewardStone.uiStone.stone != null && UISceneManager.popMgr != null )
        {
            UISceneManager.popMgr.OpenStoneInfo(rewardStone.uiStone.stone);
        }

    }
}
