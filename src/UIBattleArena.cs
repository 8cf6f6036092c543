/*
 * Shows a popup of four arena difficulties with each one's music level range and winner reward,
 * and marks the arenas the player has not yet unlocked. OpenArena stores a select callback and a
 * close callback, then activates the object. OnEnable then refreshes lock states, hooks the back
 * button and plays the open tween, while Start fills the fixed labels once. An arena button goes
 * through SelectArena, which either reports the mode as an int and closes, or fills a message box
 * with the unlock requirements. Every button handler returns early while isClosing is set, so taps
 * during the close tween are ignored.
 */
using UnityEngine;
using System;

using PriveRen;
using PriveRen.Table;

public class UIBattleArena : UIPopupPanel 
{
    [Serializable]
    public class ArenaInfo
    {
        /// <summary>
        /// Shown over an arena entry while the player has not reached that mode.
        /// </summary>
        public GameObject  lockObject;

        public UILabel musicLevel;
        public UILabel winnerReward;
    }

    [Serializable]
    public class GoldReward
    {
        public UILabel labelCount;
    }

    [Serializable]
    public class LockArenaMsgBox
    {
        public UIMessageBox msgbox;
        public UILocalizeLabels labels;

        public UILabel labelArena;
        public GameObject arenaPass;
        public GameObject arenaNoPass;

        public UILabel labelClear;
        public GameObject clearPass;
        public GameObject clearNoPass;
    }

    public ArenaInfo easyArena;
    public ArenaInfo normalArena;
    public ArenaInfo hardArena;
    public ArenaInfo extremeArena;

    /// <summary>
    /// Label showing how many arena gold rewards have been used out of the allowed maximum.
    /// </summary>
    public GoldReward goldReward;

    /// <summary>
    /// Message box parts filled by SelectArena when a locked arena is pressed: the clear-count line
    /// and the previous-arena line each have a pass and a no-pass marker.
    /// </summary>
    public LockArenaMsgBox lockMsgBox;

    private Action<int>     m_onSelectArena     = null;
    private Action          m_onClose           = null;



    /// <summary>
    /// Unity calls Start only once, so these labels are built on the first activation and are not
    /// refreshed on later opens.
    /// </summary>
    void Start()
    {
        CampaignTable.MusicModeLevel modeLevel = GameApp.campaignTable.GetMusicModeLevel(MusicMode.EASY);
        easyArena.musicLevel.text = string.Format("[i]MUSIC LEVEL : {0} ~ {1}", modeLevel.minLevel, modeLevel.maxLevel);

        ArenaTable.ArenaData data = GameApp.arenaTable.Find(MusicMode.EASY);
        easyArena.winnerReward.text = string.Format("[i]WINNER : BP +{0}, GOLD +{1}", data.rewardBP, data.rewardGold);


        modeLevel = GameApp.campaignTable.GetMusicModeLevel(MusicMode.NORMAL);
        normalArena.musicLevel.text = string.Format("[i]MUSIC LEVEL : {0} ~ {1}", modeLevel.minLevel, modeLevel.maxLevel);

        data = GameApp.arenaTable.Find(MusicMode.NORMAL);
        normalArena.winnerReward.text = string.Format("[i]WINNER : BP +{0}, GOLD +{1}", data.rewardBP, data.rewardGold);


        modeLevel = GameApp.campaignTable.GetMusicModeLevel(MusicMode.HARD);
        hardArena.musicLevel.text = string.Format("[i]MUSIC LEVEL : {0} ~ {1}", modeLevel.minLevel, modeLevel.maxLevel);

        data = GameApp.arenaTable.Find(MusicMode.HARD);
        hardArena.winnerReward.text = string.Format("[i]WINNER : BP +{0}, GOLD +{1}", data.rewardBP, data.rewardGold);


        modeLevel = GameApp.campaignTable.GetMusicModeLevel(MusicMode.EXTREME);
        extremeArena.musicLevel.text = string.Format("[i]MUSIC LEVEL : {0} ~ {1}", modeLevel.minLevel, modeLevel.maxLevel);

        data = GameApp.arenaTable.Find(MusicMode.EXTREME);
        extremeArena.winnerReward.text = string.Format("[i]WINNER : BP +{0}, GOLD +{1}", data.rewardBP, data.rewardGold);

        // Shows used rewards over the maximum; for example, a maximum of 10 with remainGold 3
        // displays "7/10".
        goldReward.labelCount.text = string.Format("{0}/{1}", GameApp.commonTable.ArenaRewardMaxCount - Me.battleRecord.remainGold, GameApp.commonTable.ArenaRewardMaxCount);
    }

    void OnEnable()
    {
        // OnEnable runs on every activation, so the back-button hook and the lock states are
        // refreshed each time the popup opens.
        UISceneManager.onBackButton += OnButtonClose;

        // Relies on the MusicMode ordering; for example, with arenaMode NORMAL, easy and normal
        // are unlocked and hard and extreme show their lock.
        easyArena.lockObject.SetActive(Me.arenaMode < MusicMode.EASY);
        normalArena.lockObject.SetActive(Me.arenaMode < MusicMode.NORMAL);
        hardArena.lockObject.SetActive(Me.arenaMode < MusicMode.HARD);
        extremeArena.lockObject.SetActive(Me.arenaMode < MusicMode.EXTREME);

        OpenTween();
    }

    void OnDisable()
    {
        UISceneManager.onBackButton -= OnButtonClose;
    }

    public void OpenArena(Action<int> onSelect, Action onClose)
    {
        // Calling OpenArena again replaces both callbacks, so only the latest caller is notified.
        m_onSelectArena = onSelect;
        m_onClose = onClose;
        this.gameObject.SetActive(true);
    }

    public void OnButtonClose()
    {
        if (isClosing) return;

        if (m_onClose != null)
        {
            // The close callback runs before the tween starts, so the caller is told while the
            // panel is still visible.
            m_onClose();
        }
        CloseTween();
    }

    public void OnButtonEasy()
    {
        if (isClosing) return;

        SelectArena(MusicMode.EASY);
    }

    public void OnButtonNormal()
    {
        if (isClosing) return;

        SelectArena(MusicMode.NORMAL);
    }

    public void OnButtonHard()
    {
        if (isClosing) return;

        SelectArena(MusicMode.HARD);
    }

    public void OnButtonExtreme()
    {
        if (isClosing) return;

        SelectArena(MusicMode.EXTREME);
    }


    private void SelectArena(MusicMode mode)
    {
        // A mode is playable when the player's arenaMode is at or above it.
        if (Me.arenaMode >= mode)
        {
            if (m_onSelectArena != null)
            {
                m_onSelectArena((int)mode);
            }
            CloseTween();
        }
        else
        {
            int clearCount = Me.musicRecord.GetClearCount(mode);
            ArenaTable.ArenaData data = GameApp.arenaTable.Find((int)mode);

            // For example, HARD with 3 of 5 required clears shows "HARD 3/5", with the no-pass
            // marker active.
            lockMsgBox.labelClear.text = string.Format("{0} {1}/{2}", mode, clearCount, data.needClearCount);
            lockMsgBox.clearPass.SetActive(clearCount >= data.needClearCount);
            lockMsgBox.clearNoPass.SetActive(clearCount < data.needClearCount);

            // The requirement also names the mode one step below; for HARD this is NORMAL, and it
            // passes when arenaMode has reached it.
            MusicMode prev = mode - 1;
            lockMsgBox.labelArena.text = string.Format("{0} ARENA", prev);
            lockMsgBox.arenaPass.SetActive(Me.arenaMode >= prev);
            lockMsgBox.arenaNoPass.SetActive(Me.arenaMode < prev);

            // Localized text 0 is used as a format string that gets {0} the mode, {1} the previous
            // mode and {2} the required clear count.
            string format = lockMsgBox.labels.GetText(0);
            string msg = string.Format(format, mode, prev, data.needClearCount);

            // A null callback is passed because the box only informs; the arena popup stays open
            // underneath.
            lockMsgBox.msgbox.OpenBox(msg, null);
        }
    }
}
