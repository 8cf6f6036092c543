/*
 * Popup that shows a reward amount with a sound. Open fills it and activates it, then OnEnable
 * runs the open tween and hooks the back button to close it.
 */
using UnityEngine;
using PriveRen.Network;

public class UIFestivalMissionReward : UIPopupPanel
{
    public UILabel labelPoint;
    public AudioClip rewardSound;

    void OnEnable()
    {
        UISceneManager.onBackButton += OnButtonClose;
        OpenTween(null);
    }

    void OnDisable()
    {
        UISceneManager.onBackButton -= OnButtonClose;
    }

    public void OnButtonClose()
    {
        CloseTween();
    }

    public void Open(int point)
    {
        labelPoint.text = point.ToString();
        NGUITools.PlaySound(rewardSound);

        gameObject.SetActive(true);
    }
}
