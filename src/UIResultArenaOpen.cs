/*
 * Shows an arena popup for one music mode. InitPanel fills the description, level range and winner
 * reward labels from the localized text, the campaign table and the arena table, and shows the
 * object that matches the mode. Enabling the panel plays the open sound and tween and hooks the
 * back button. Closing runs the close tween and then hands the panel's GameObject to the callback
 * stored by InitPanel.
 */
using UnityEngine;
using PriveRen;
using PriveRen.Table;

public class UIResultArenaOpen : UIPopupPanel
{
    public UILabel          labelMusicLevel;
    public UILabel          labelWinner;
    public UILabel          labelDesc;
    public GameObject       easyObject;
    public GameObject       normalObject;
    public GameObject       hardObject;
    public GameObject       extremeObject;
    public AudioClip        openSound;
    public UILocalizeLabels labels;

    private System.Action<GameObject> m_onClose;

    void OnEnable()
    {
        // The back button leads to the same close handler, and OnDisable removes it again so that
        // a hidden panel no longer reacts.
        UISceneManager.onBackButton += OnButtonClose;

        NGUITools.PlaySound(openSound);
        OpenTween(null);
    }

    void OnDisable()
    {
        UISceneManager.onBackButton -= OnButtonClose;
    }

    public void InitPanel(MusicMode mode, System.Action<GameObject> onClose)
    {
        m_onClose = onClose;

        var desc = labels.GetText(0);
        // The localized format string receives the mode name twice, as both {0} and {1}.
        labelDesc.text = string.Format(desc, mode.ToString(), mode.ToString());

        var modeLevel = GameApp.campaignTable.GetMusicModeLevel(mode);
        labelMusicLevel.text = string.Format("[i]MUSIC LEVEL : {0} ~ {1}", modeLevel.minLevel, modeLevel.maxLevel);

        var arenaData = GameApp.arenaTable.Find(mode);
        labelWinner.text = string.Format("[i]WINNER : BP +{0}, GOLD +{1}", arenaData.rewardBP, arenaData.rewardGold);

        // Each of the four listed modes activates exactly one object. Any other mode value leaves
        // all four hidden.
        easyObject.SetActive(mode == MusicMode.EASY);
        normalObject.SetActive(mode == MusicMode.NORMAL);
        hardObject.SetActive(mode == MusicMode.HARD);
        extremeObject.SetActive(mode == MusicMode.EXTREME);
    }

    public void OnButtonClose()
    {
        CloseTween();
        // If InitPanel was never called, the callback is null and closing only plays the tween.
        if (m_onClose != null)
        {
            m_onClose(this.gameObject);
        }
    }
}
