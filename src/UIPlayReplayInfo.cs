/*
 * Shows the short date of the replay being played in replay mode and hides itself in every other
 * mode.
 */
using UnityEngine;
using PriveRen;

/// <summary>
/// 재생중인 리플레이 정보.
/// </summary>
public class UIPlayReplayInfo : MonoBehaviour {

    public TextMesh replayDate;

    void Start()
    {
        if (PlayInfo.gameMode == GameMode.REPLAY)
            replayDate.text = PlayInfo.replayData.playDate.ToShortDateString();
        else
            gameObject.SetActive(false);
    }
}
