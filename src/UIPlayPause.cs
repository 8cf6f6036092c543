/*
 * Opens the pause screen with the panel that matches the current game mode. The last opened mode
 * is remembered, so a later open in a different mode first hides the panel left on from before.
 * Several modes share one panel.
 */
using UnityEngine;
using PriveRen;

/// <summary>
/// 일시정지 화면
/// </summary>
public class UIPlayPause : MonoBehaviour {

    public GameObject singleObject;
    public GameObject battleObject;
    public GameObject replayObject;
    public GameObject festivalObject;
    public GameObject othersObject;

    /// <summary>
    /// Mode whose panel was last switched on; compared on each Open so only one mode panel stays
    /// on.
    /// </summary>
    GameMode m_mode;

    /// <summary>
    /// 연출 시작
    /// </summary>
    public void Open()
    {
        // Runs only on a mode change and not when m_mode is INVALID.
        if (m_mode != GameMode.INVALID && m_mode != PlayInfo.gameMode)
        {
            SetPauseMode(m_mode, false);
        }
        m_mode = PlayInfo.gameMode;
        SetPauseMode(PlayInfo.gameMode, true);

        gameObject.SetActive(true);
    }

    /// <summary>
    /// 게임모드 설정
    /// </summary>
    private void SetPauseMode(GameMode mode, bool value)
    {
        switch (mode)
        {
            // Campaign, single and mission modes share one pause layout.
            case GameMode.CAMPAIGN:
            case GameMode.SINGLE:
            case GameMode.MISSION:
                singleObject.SetActive(value);
                break;

            case GameMode.BATTLE:
                battleObject.SetActive(value);
                break;

            // AI mode reuses the battle layout.
            case GameMode.AI:
                battleObject.SetActive(value);
                break;

            case GameMode.REPLAY:
                replayObject.SetActive(value);
                break;

            case GameMode.FESTIVAL:
                festivalObject.SetActive(value);
                break;

            default:
                othersObject.SetActive(value);
                break;
        }
    }
}
