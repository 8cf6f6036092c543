/*
 * Shows the play-failed panel in the modes that use it and reveals its buttons after the panel's
 * tween finishes. Open does nothing in battle, AI and mission modes; festival mode also hides the
 * retry button and repositions the button grid.
 */
using UnityEngine;

public class UIPlayFailed : MonoBehaviour
{
    public GameObject singleObject;
    public UITweener singleTween;
    public GameObject singleButtons;

    public GameObject retryButton;
    public GameObject exitButton;

    public UIGrid buttonGrid;

    public AudioClip failedSound;

    void Awake()
    {
        singleObject.SetActive(false);
    }

    /// <summary>
    /// The panel is hidden on disable, so each Open starts from a hidden panel.
    /// </summary>
    void OnDisable()
    {
        singleObject.SetActive(false);
    }

    public void Open()
    {
        switch (PriveRen.PlayInfo.gameMode)
        {
            case PriveRen.GameMode.BATTLE:
                break;

            case PriveRen.GameMode.AI:
                break;

            case PriveRen.GameMode.MISSION:
                break;

            case PriveRen.GameMode.FESTIVAL:
                gameObject.SetActive(true);
                singleButtons.SetActive(false);
                singleObject.SetActive(true);
                retryButton.SetActive(false);

                buttonGrid.Reposition();
                // Rewinding before playing replays the tween from its start on every Open, while
                // the buttons stay hidden until OnSingleTweenComplete.
                singleTween.ResetToBeginning();
                singleTween.PlayForward();
                NGUITools.PlaySound(failedSound);
                break;

            default:
                gameObject.SetActive(true);
                singleButtons.SetActive(false);
                singleObject.SetActive(true);
                singleTween.ResetToBeginning();
                singleTween.PlayForward();
                NGUITools.PlaySound(failedSound);
                break;
        }
    }

    /// <summary>
    /// Shows the buttons that Open hid, once this is called at the end of the tween.
    /// </summary>
    public void OnSingleTweenComplete()
    {
        singleButtons.SetActive(true);
    }
}
