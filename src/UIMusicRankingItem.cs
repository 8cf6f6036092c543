/*
 * A ranking row that adds a replay button to the base row and raises the static onReplay event
 * with the row's info when that button is pressed; UIMusicRanking listens to the event while it is
 * enabled.
 */
using System;
using UnityEngine;
using PriveRen;

public class UIMusicRankingItem : UIRankingListItem
{
    //-------------------------------------------------
    //
    // Event Replay
    //
    //-------------------------------------------------
    public static event Action<UIRankingList.ItemInfo> onReplay;

    //-------------------------------------------------
    //
    // Inspector Variables.
    //
    //-------------------------------------------------
    public UIButton         replayButton;

    //-------------------------------------------------
    //
    // Set User Data.
    //
    //-------------------------------------------------
    public void SetUser(UIRankingList.ItemInfo info, bool unlock)
    {
        SetUser(info);

        // The unlock flag sets the replay button only for rows whose info has no page; other rows
        // keep the button's current state.
        if(info.page == null)
        {
            replayButton.isEnabled = unlock;
        }
    }

    //-------------------------------------------------
    //
    // Replay Click Event.
    //
    //-------------------------------------------------
    public void OnButtonReplay()
    {
        if(onReplay != null)
            onReplay(iteminfo);
    }
}
