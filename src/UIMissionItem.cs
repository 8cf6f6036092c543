/*
 * Displays one mission row and forwards clicks on it. SetMission stores the row's ItemData and
 * passes it to four nested inspector groups, which switch child objects on and off for the status
 * medal, the required songs, the clear conditions and the reward. SetUnlock later edits that same
 * ItemData object in place, so the change survives when the scroll view rebinds the row. Row
 * clicks and reward-song clicks go out through static events shared by all rows.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using PriveRen;

public class UIMissionItem : MonoBehaviour
{
    #region [[ Class ]]

    /// <summary>
    /// Status medal: exactly one of the four objects is left active, chosen from status 2 clear, 1
    /// opened, or, for a closed mission, whether the player's stars cover the cost.
    /// </summary>
    [Serializable]
    public class MissionInfo
    {
        public GameObject medalEnableObject;
        public GameObject medalDisableObject;
        public GameObject clearObject;
        public GameObject openedObject;

        public UILabel medalEnableCost;
        public UILabel medalDisableCost;

        public void SetData(UIMissionList.ItemData data)
        {
            if (data.status == 2)   // Clear
            {
                clearObject.SetActive(true);
                openedObject.SetActive(false);
                medalEnableObject.SetActive(false);
                medalDisableObject.SetActive(false);
            }
            else if (data.status == 1)  // Opened
            {
                clearObject.SetActive(false);
                openedObject.SetActive(true);
                medalEnableObject.SetActive(false);
                medalDisableObject.SetActive(false);
            }
            else
            {
                // The check uses the mission's numeric cost while the label shows the preformatted
                // starCost string; with a cost of 5, having 5 or more stars shows the enabled
                // medal.
                if (Me.star >= data.mission.starCost)   // Openable
                {
                    clearObject.SetActive(false);
                    openedObject.SetActive(false);
                    medalEnableObject.SetActive(true);
                    medalDisableObject.SetActive(false);
                    medalEnableCost.text = data.starCost;
                }
                else    // Not enough stars
                {
                    clearObject.SetActive(false);
                    openedObject.SetActive(false);
                    medalEnableObject.SetActive(false);
                    medalDisableObject.SetActive(true);
                    medalDisableCost.text = data.starCost;
                }
            }
        }
    }

    /// <summary>
    /// One required-song slot; SetMusic with a null music only logs a warning and leaves the slot
    /// as it was.
    /// </summary>
    [Serializable]
    public class MusicInfo
    {
        public UITexture musicTexture;
        public UILabel musicLevel;

        public void SetMusic(Music music, Note note)
        {
            if (music != null)
            {
                musicTexture.gameObject.SetActive(true);
                musicTexture.mainTexture = music.texture;

                if (note != null)
                {
                    // Level 7 shows as Lv.7; a missing note blanks the label but keeps the cover
                    // shown.
                    musicLevel.text = string.Format("Lv.{0}", note.level);
                }
                else
                {
                    Debug.LogWarning("Invalid note id");
                    musicLevel.text = string.Empty;
                }
            }
            else
            {
                Debug.LogWarning("Invalid music id");
            }
        }

        public void Clear()
        {
            musicTexture.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Clear conditions: every condition row is hidden first, then each key in the mission's
    /// condition set switches its own row on and fills its label.
    /// </summary>
    [Serializable]
    public class Objective
    {
        public UIGrid grid;
        public GameObject scoreObject;
        public GameObject maxComboObject;
        public GameObject allComboObject;
        public GameObject missObject;
        public GameObject speedObject;
        public GameObject healthObject;
        public GameObject justGreatObject;
        public GameObject npcObject;
        public UILabel score;
        public UILabel maxCombo;
        public UILabel missCount;
        public UILabel speed;
        public UILabel health;
        public UISprite[] npcSkill;

        public void SetData(UIMissionList.ItemData data)
        {
            scoreObject.SetActive(false);
            maxComboObject.SetActive(false);
            allComboObject.SetActive(false);
            missObject.SetActive(false);
            speedObject.SetActive(false);
            healthObject.SetActive(false);
            justGreatObject.SetActive(false);
            npcObject.SetActive(false);

            // Conditions is walked as an enumerator of key and value pairs; keys with no case here
            // show nothing.
            var conditions = data.mission.Conditions;

            while (conditions.MoveNext())
            {
                var condition = conditions.Current;

                switch (condition.Key)
                {
                    case Mission.Condition.Score:
                        // [i] is NGUI label markup for italics; a score of 150000 shows as
                        // [i]150,000, and the row's UITable is repositioned after its text
                        // changes.
                        score.text = string.Format("[i]{0:N0}", condition.Value);
                        scoreObject.SetActive(true);
                        scoreObject.GetComponent<UITable>().Reposition();
                        break;
                    case Mission.Condition.MaxCombo:
                        maxCombo.text = string.Format("[i]{0:N0}", condition.Value);
                        maxComboObject.SetActive(true);
                        maxComboObject.GetComponent<UITable>().Reposition();
                        break;
                    case Mission.Condition.AllCombo:
                        allComboObject.SetActive(true);
                        break;
                    case Mission.Condition.MissCount:
                        missCount.text = string.Format("[i]{0}", condition.Value);
                        missObject.SetActive(true);
                        missObject.GetComponent<UITable>().Reposition();
                        break;
                    case Mission.Condition.Speed:
                        // The value is read as a SpeedMode and shown through ToText with an x
                        // prefix.
                        speed.text = string.Format("[i]x{0}", ((SpeedMode)condition.Value).ToText());
                        speedObject.SetActive(true);
                        speedObject.GetComponent<UITable>().Reposition();
                        break;
                    case Mission.Condition.Health:
                        // Health is shown as a percent, so 80 gives [i]80%.
                        health.text = string.Format("[i]{0}%", condition.Value);
                        healthObject.SetActive(true);
                        healthObject.GetComponent<UITable>().Reposition();
                        break;
                    case Mission.Condition.JustGreat:
                        justGreatObject.SetActive(true);
                        break;
                    case Mission.Condition.Npc:
                        npcObject.SetActive(true);
                        List<Stone> list = data.mission.GetNpcStones();

                        // NPC stones fill the skill sprites in order; spare sprites are hidden and
                        // stones beyond the sprite count are not shown.
                        for (int i = 0; i < npcSkill.Length; i++)
                        {
                            if (i < list.Count)
                            {
                                npcSkill[i].spriteName = list[i].spriteName;
                                npcSkill[i].gameObject.SetActive(true);
                            }
                            else
                            {
                                npcSkill[i].gameObject.SetActive(false);
                            }
                        }

                        npcObject.GetComponent<UITable>().Reposition();
                        break;
                }
            }

            // The grid is laid out once, after every row's visibility is final.
            grid.Reposition();
        }
    }

    /// <summary>
    /// Reward: all four reward objects are hidden and music and note reset first, then only the
    /// object for the mission's reward type is shown.
    /// </summary>
    [Serializable]
    public class RewardInfo
    {
        public GameObject goldObject;
        public GameObject stoneObject;
        public GameObject refineObject;
        public GameObject musicObject;

        public UILabel gold;
        public UIStone stone;
        public UILabel refine;
        public UITexture musicTex;
        public UILabel musicLevel;

        public Music music { get; private set; }

        public Note note { get; private set; }

        public void SetData(UIMissionList.ItemData data)
        {
            stoneObject.SetActive(false);
            refineObject.SetActive(false);
            musicObject.SetActive(false);
            goldObject.SetActive(false);
            // Resetting these keeps OnClickMusicInfo from opening a song left over from a row this
            // object showed before.
            music = null;
            note = null;

            switch (data.mission.rewardType)
            {
                case Mission.RewardType.Gold:
                    gold.text = data.rewardCount;
                    goldObject.SetActive(true);
                    break;
                // A hidden-note reward shows nothing when rewardMusic is null; otherwise it shows
                // the cover and the level of the song's ANOTHER note.
                case Mission.RewardType.HiddenNote:
                    if (data.rewardMusic != null)
                    {
                        music = data.rewardMusic;
                        musicTex.mainTexture = music.texture;
                        note = music.GetNote(MusicMode.ANOTHER);

                        if (note != null)
                        {
                            musicLevel.text = string.Format("Lv.{0}", note.level);
                        }
                        else
                        {
                            Debug.LogWarning("Invalid note id");
                            musicLevel.text = string.Empty;
                        }

                        musicObject.SetActive(true);
                    }
                    break;
                case Mission.RewardType.Stone:
                    stone.stone = data.rewardStons;
                    stoneObject.SetActive(true);
                    break;
                case Mission.RewardType.Refine:
                    refine.text = data.rewardCount;
                    refineObject.SetActive(true);
                    break;
            }
        }
    }

    #endregion

    /// <summary>
    /// Alpha given to the back frame of rows that are not the current stage.
    /// </summary>
    private const float backAlpha = 0.2941f;

    public UIWidget widget;
    public MissionInfo missionInfo;
    public MusicInfo[] musicInfo;
    public Objective objective;
    public RewardInfo rewardInfo;
    public GameObject lockObject;
    public UISprite backFrame;
    public UITweener selectTween;

    // Data
    private UIMissionList.ItemData m_data;

    /// <summary>
    /// Reads the stored ItemData, so it needs SetMission to have run first.
    /// </summary>
    public Mission mission
    {
        get { return m_data.mission; }
    }

    /// <summary>
    /// Static events: every row raises the same two events, so a listener hears all rows and tells
    /// them apart by the argument.
    /// </summary>
    public static event Action<UIMissionItem> onClick;
    public static event Action<Music, Note> onClickRewardMusic;

    //------------------------------------------------
    private void Awake()
    {
        // Clicks on the reward stone open its info popup.
        rewardInfo.stone.onStoneClick = OnStoneInfo;
    }

    //------------------------------------------------
    public void SetMission(UIMissionList.ItemData data)
    {
        m_data = data;

        // Required songs fill the slots in order; slots past the end of musicList are cleared.
        for(int i = 0; i < musicInfo.Length; i++)
        {
            if (i < data.musicList.Count)
            {
                musicInfo[i].SetMusic(data.musicList[i].music, data.musicList[i].note);
            }
            else
            {
                musicInfo[i].Clear();
            }
        }

        missionInfo.SetData(data);
        objective.SetData(data);
        rewardInfo.SetData(data);
        // Locked only when this is not the current stage and it is still closed.
        lockObject.SetActive(data.isCurStage == false && data.status == 0);
    
        // The current stage runs the select tween; other rows stop it and get the dimmed back
        // frame.
        if (data.isCurStage == true)
        {
            selectTween.enabled = true;
        }
        else
        {
            selectTween.enabled = false;
            backFrame.alpha = backAlpha;
        }
    }

    public void SetUnlock()
    {
        // Writes through to the shared ItemData, making this row the current, opened stage for any
        // later rebind.
        m_data.isCurStage = true;
        m_data.status = 1;
        // Same object states that MissionInfo.SetData gives status 1.
        missionInfo.clearObject.SetActive(false);
        missionInfo.openedObject.SetActive(true);
        missionInfo.medalEnableObject.SetActive(false);
        missionInfo.medalDisableObject.SetActive(false);
        lockObject.SetActive(m_data.status == 0);

        if (m_data.isCurStage == true)
        {
            selectTween.enabled = true;
        }
        else
        {
            selectTween.enabled = false;
            backFrame.alpha = backAlpha;
        }
    }

    //------------------------------------------------
    private void OnStoneInfo(Stone stone)
    {
        // Nothing opens without a popup manager or a stone.
        if (UISceneManager.popMgr != null && stone != null)
        {
            UISceneManager.popMgr.OpenStoneInfo(stone);
        }
    }

    //------------------------------------------------
    public void OnClickMusicInfo()
    {
        // Fires only for a hidden-note reward whose song and note were both found, and only when
        // something listens.
        if (rewardInfo.music != null && rewardInfo.note != null && onClickRewardMusic != null)
        {
            onClickRewardMusic(rewardInfo.music, rewardInfo.note);
        }
    }

    //------------------------------------------------
    private void OnClick()
    {
        // Passes the row itself so the listener can read its mission.
        if (onClick != null)
        {
            onClick(this);
        }
    }

    //------------------------------------------------
}
