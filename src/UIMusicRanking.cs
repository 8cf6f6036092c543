/*
 * Shows a popup with one song's ranking for a chosen difficulty, the player's own score for it,
 * and replay downloads from the player's own record or from any ranking row. OpenMusicRanking
 * stores the song and difficulty index, fills the info panel and switches on the matching mode
 * toggle. OnToggleButton maps the toggle that turned on to an index from 0 to 4. UpdateToggleList
 * then closes the previous ranking list, opens that mode's list and refreshes the info panel.
 * Replay requests build a file name from user id, song id and the current index, download it in
 * DownloadReplay, and after a short delay load the play scene in replay mode. Static event
 * handlers are attached in OnEnable and detached in OnDisable, which also resets the toggle and
 * closes the open list.
 */
using System;
using System.IO;
using System.Collections;
using UnityEngine;
using PriveRen;
using PriveRen.Replay;

//---------------------------------------------------
//
// Single Mode Music Ranking Popup Controll.
//
//---------------------------------------------------
public class UIMusicRanking : UIPopupPanel
{
    //-------------------------------------------------
    //
    // Music Information Element.
    //
    //-------------------------------------------------
    [System.Serializable]
    public class MusicInfo
    {
        /// <summary>
        /// UpdateMusicInfo rewrites every one of these whenever the song or difficulty index
        /// changes.
        /// </summary>
        public UILabel          musicTitle;
        public UILabel          musicLevel;
        public UILabel          myScore;
        public GameObject       myReplayButton;

        /// <summary>
        /// Repositioned after the labels change so its children are laid out again for their new
        /// text.
        /// </summary>
        public UITable          myTable;
    }

    //-------------------------------------------------
    //
    // Mode Button Element
    //
    //-------------------------------------------------
    [System.Serializable]
    public class ModeButton
    {
        /// <summary>
        /// Each mode has a toggle that selects it, a button whose isEnabled says whether the song
        /// has a note chart for that mode, and the ranking list opened when it is selected.
        /// </summary>
        public UIToggle             toggle;
        public UIButton             button;
        public UIRankingMusic       rankList;
    }

    //---------------------------------------------------
    //
    // Inspector variables.
    //
    //---------------------------------------------------
    public MusicInfo            musicInfo;

    /// <summary>
    /// The five buttons stand for difficulty indexes 0 to 4 in the order easy, normal, hard,
    /// extreme, another, and every switch in this class uses that order.
    /// </summary>
    public ModeButton           easyButton;
    public ModeButton           normalButton;
    public ModeButton           hardButton;
    public ModeButton           extremeButton;
    public ModeButton           anotherButton;

    /// <summary>
    /// Prefab instantiated by OpenMessageBox when a replay download fails or its bytes cannot be
    /// read as replay data.
    /// </summary>
    public GameObject 	        msgboxReplayError;

    public AudioClip	        closeSound;
    public AudioClip	        startSound;


    //---------------------------------------------------
    //
    // Member variables.
    //
    //---------------------------------------------------
    Music                       m_music;
    /// <summary>
    /// Difficulty index from 0 to 4; it selects the note chart, the ranking list, the replay file
    /// name and the toggle reset on disable.
    /// </summary>
    int                         m_noteID;

    bool                        m_bDragEvent;
    /// <summary>
    /// The ranking list currently open, or null; it is closed before another is opened and when the
    /// popup is disabled.
    /// </summary>
    UIRankingMusic              m_curList;

    //---------------------------------------------------
    //
    // OnEnable, OnDisable
    //
    //---------------------------------------------------
    void OnEnable()
    {
        // The back button closes the popup the same way as the close button, with its sound and
        // tween.
        UISceneManager.onBackButton += OnClose;

        // Ranking rows raise these static events, and the handlers are attached only while this
        // popup is enabled.
        UIRankingListItem.onUserInfo += OnUserClick;
        UIMusicRankingItem.onReplay += OnItemReplay;

        OpenTween(null);
    }

    void OnDisable()
    {
        UISceneManager.onBackButton -= OnClose;

        UIRankingListItem.onUserInfo -= OnUserClick;
        UIMusicRankingItem.onReplay -= OnItemReplay;

        // Turns the selected toggle off without notification, so every toggle is off when the
        // popup is next opened and switching one on is a real change.
        switch(m_noteID)
        {
        case 0: easyButton.toggle.Set(false, false); break;
        case 1: normalButton.toggle.Set(false, false); break;
        case 2: hardButton.toggle.Set(false, false); break;
        case 3: extremeButton.toggle.Set(false, false); break;
        case 4: anotherButton.toggle.Set(false, false); break;
        }

        if(m_curList != null)
        {
            m_curList.CloseList();
            m_curList = null;
        }
    }

    //---------------------------------------------------
    //
    // Open Music Ranking Popup.
    //
    //---------------------------------------------------
    public void OpenMusicRanking(Music musicData, int noteID)
    {
        // Activated first so OnEnable subscribes the handlers and starts the open tween before the
        // content is filled.
        gameObject.SetActive(true);

        m_music = musicData;
        m_noteID = noteID;

        // Fills the info panel at once for the requested index; UpdateToggleList refreshes it
        // again when a mode is selected.
        UpdateMusicInfo();

        // A mode with no note chart for this song gets a disabled button, so it cannot be picked.
        easyButton.button.isEnabled = (musicData.GetNote(MusicMode.EASY) != null);
        normalButton.button.isEnabled = (musicData.GetNote(MusicMode.NORMAL) != null);
        hardButton.button.isEnabled = (musicData.GetNote(MusicMode.HARD) != null);
        extremeButton.button.isEnabled = (musicData.GetNote(MusicMode.EXTREME) != null);
        anotherButton.button.isEnabled = (musicData.GetNote(MusicMode.ANOTHER) != null);

        // The ranking list is opened by UpdateToggleList, through OnToggleButton, when a toggle
        // turns on; an index outside 0 to 4 turns no toggle on.
        switch(m_noteID)
        {
        case 0: easyButton.toggle.value = true; break;
        case 1: normalButton.toggle.value = true; break;
        case 2: hardButton.toggle.value = true; break;
        case 3: extremeButton.toggle.value = true; break;
        case 4: anotherButton.toggle.value = true; break;
        }
    }

    //---------------------------------------------------
    //
    // Close Music Ranking Popup.
    //
    //---------------------------------------------------
    public void OnClose()
    {
        NGUITools.PlaySound(closeSound);

        CloseTween();
    }

    //---------------------------------------------------
    //
    // ToggleButton 1~5 의 Event - ON/OFF.
    //
    //---------------------------------------------------
    public void OnToggleButton()
    {
        // Toggles also report turning off, so only the toggle turning on picks the mode, and each
        // switch opens a single list.
        if(UIToggle.current.value)
        {
            if(UIToggle.current == easyButton.toggle)
                UpdateToggleList(0);
            else if(UIToggle.current == normalButton.toggle)
                UpdateToggleList(1);
            else if(UIToggle.current == hardButton.toggle)
                UpdateToggleList(2);
            else if(UIToggle.current == extremeButton.toggle)
                UpdateToggleList(3);
            else if(UIToggle.current == anotherButton.toggle)
                UpdateToggleList(4);
        }
    }

    //---------------------------------------------------
    //
    // Update Toggle List.
    //
    //---------------------------------------------------
    private void UpdateToggleList(int noteID)
    {
        m_noteID = noteID;

        // Closing the old list before replacing it keeps only one ranking list open; with index 2
        // the hard button's list is then opened for the song's id.
        if(m_curList != null)
        {
            m_curList.CloseList();
            m_curList = null;
        }

        switch(m_noteID)
        {
        case 0: m_curList = easyButton.rankList; break;
        case 1: m_curList = normalButton.rankList; break;
        case 2: m_curList = hardButton.rankList; break;
        case 3: m_curList = extremeButton.rankList; break;
        case 4: m_curList = anotherButton.rankList; break;
        }

        if(m_curList != null)
            m_curList.OpenList(m_music.id);

        UpdateMusicInfo();
    }

    //---------------------------------------------------
    //
    // 현재 선택된 곡과 난이도에 맞게 Music Info 를 갱신.
    //
    //---------------------------------------------------
    private void UpdateMusicInfo()
    {
        // The index is cast straight to MusicMode, so the enum's order has to match the button
        // order; ToString gives the mode's name, so a mode named HARD at level 12 shows "HARD
        // Lv.12".
        MusicMode   mode = (MusicMode)m_noteID;
        Note        note = m_music.GetNote(m_noteID);

        musicInfo.musicTitle.text = m_music.titleOnly;
        musicInfo.musicLevel.text = string.Format("{0} Lv.{1}", mode.ToString(), note.level);

        // N0 groups thousands and drops decimals, so 1234567 becomes 1,234,567 under an English
        // culture.
        musicInfo.myScore.text = note.score.ToString("N0");
        // The own-replay button shows only when the player's score is above zero and the record
        // for this song and difficulty is not locked.
        musicInfo.myReplayButton.SetActive(note.score > 0 && !PriveRen.Me.musicRecord.IsLock(m_music.id, m_noteID));
        musicInfo.myTable.Reposition();
    }

    //-------------------------------------------------
    //
    // User's Name Click Event
    //
    //-------------------------------------------------
    private void OnUserClick(int uid)
    {
        // Opens the clicked user's profile through the shared popup manager, and does nothing when
        // there is none.
        if(UISceneManager.popMgr != null)
        {
            UISceneManager.popMgr.OpenProfile(uid);
        }
    }

    //-------------------------------------------------
    //
    // My Replay Button
    //
    //-------------------------------------------------
    public void OnButtonMyReplay()
    {
        // The file name joins uid, song id and difficulty index with dashes: uid 10, song 5 and
        // index 2 give "10-5-2", which is appended to the replay base address.
        string  replayName = string.Format("{0}-{1}-{2}", PriveRen.Me.uid, m_music.id, m_noteID);
        string  replayPath = Path.Combine(GameApp.replayURL, replayName);

        // Input stays blocked under the "DownloadReplay" key until DownloadReplay removes it after
        // the request finishes.
        UIInputWait.Add("DownloadReplay", false);
        StartCoroutine(DownloadReplay(null, replayPath));
    }

    //-------------------------------------------------
    //
    // Replay Click Event
    //
    //-------------------------------------------------
    private void OnItemReplay(UIRankingList.ItemInfo info)
    {
        // Same naming as the own replay but with the clicked row's uid; the row's info is passed
        // on so the replay shows that player.
        string  replayName = string.Format("{0}-{1}-{2}", info.uid, m_music.id, m_noteID);
        string  replayPath = Path.Combine(GameApp.replayURL, replayName);

        UIInputWait.Add("DownloadReplay", false);
        StartCoroutine(DownloadReplay(info, replayPath));
    }

    //-------------------------------------------------
    //
    // Coroutine for download replay file.
    //
    //-------------------------------------------------
    IEnumerator DownloadReplay(UIRankingList.ItemInfo info, string url)
    {
        // Yielding the WWW object suspends the coroutine until the download completes or fails.
        WWW     www = new WWW(url);

        yield return www;

        // The input block is lifted on every outcome before the result is checked.
        UIInputWait.Remove("DownloadReplay");

        if(string.IsNullOrEmpty(www.error))
        {
            // 파일을 리플레이 데이터로 변환.
            ReplayData  replay = ReplayData.FromBytes(www.bytes);
            // A null result means the bytes could not be read as replay data, which shows the same
            // error box as a failed download.
            if(replay != null)
            {
                PlayUser    playUser;
                // The replayed player is the ranking row's user when info is given, and the local
                // player for their own replay otherwise.
                if(info != null) playUser = new PlayUser(info.uid, info.name, info.nation, info.sp, info.bp, info.image);
                else             playUser = new PlayUser(Me.uid, Me.name, Me.nation, Me.singlePoint, Me.battlePoint, Me.image);

                // 리플레이 모드로 초기화.
                PlayInfo.InitReplay(playUser, replay);

                NGUITools.PlaySound(startSound);

                // Input stays blocked through the 1.3 second delay until ReplayStart loads the
                // play scene; Invoke finds that method by its name string.
                UIInputWait.Add("ReplayStart", false);
                Invoke("ReplayStart", 1.3f);
            }
            else
            {
                OpenMessageBox(msgboxReplayError);
            }
        }
        else
        {
            Debug.Log(url);
            Debug.Log(www.error);
            OpenMessageBox(msgboxReplayError);
        }

        // Disposed only after either branch has finished reading its error and bytes.
        www.Dispose();
    }

    //-------------------------------------------------
    //
    // Replay 게임 시작.
    //
    //-------------------------------------------------
    private void ReplayStart()
    {
        UIInputWait.Remove("ReplayStart");

        UISceneManager.LoadLevel("PlayScene", false);
    }

    //-------------------------------------------------
    //
    // Create MessageBox.
    //
    //-------------------------------------------------
    private void OpenMessageBox(GameObject prefab)
    {
        // The box is created as a child of this popup and destroyed when it closes with either
        // answer; a prefab without a UIMessageBox is destroyed at once.
        GameObject      obj = NGUITools.AddChild(gameObject, prefab);
        UIMessageBox    msgbox = obj.GetComponent<UIMessageBox>();

        if(msgbox != null)
            msgbox.OpenBox((bool bOK) => { Destroy(obj); });
        else
            Destroy(obj);
    }
}
