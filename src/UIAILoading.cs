/*
 * Drives the loading screen for AI battles: StartLoad turns away other game modes, fills in the
 * song labels and both players' cards, starts the note loader and then polls in a coroutine until
 * the notes are done. The loader's progress callback feeds the local player's bar, and its
 * completion callback sets the two flags that the polling loop reads. The caller's callback
 * finally receives whether loading succeeded.
 */
using UnityEngine;
using System.Collections;
using PriveRen;
using System;

public class UIAILoading : UILoading
{
    #region Struct

    [Serializable]
    public class MusicInfo
    {
        public UILabel musicTitle;
        public UILabel musicArtist;
        public UILabel musicLevel;
        public UILabel musicDifficulty;
    }

    [Serializable]
    public class BattleUser
    {
        public UIUserPhoto userPhoto;
        public UISprite userGrade;
        public UISprite userGradeLevel;
        public UISprite userNation;
        public UILabel userName;
        public UILabel userLevel;
        public UILoadingBar loadProgress;

        public bool isLoadStart { get; set; }
        public bool isLoadComplete { get; set; }
    }

    #endregion

    #region Variables
    //곡 정보
    public MusicInfo musicInfo;

    //유저 정보
    public BattleUser user1P;
    public BattleUser user2P;
    
    public UINoteLoader noteLoader;
    public GameObject freeMusic;

    /// <summary>
    /// m_noteComplete and m_noteFailed are set only by OnNoteComplete, read by WaitForComplete, and
    /// cleared at each StartLoad.
    /// </summary>
    private bool m_noteComplete;
    private bool m_noteFailed;
    #endregion

    #region Methods
    public override void StartLoad(Action<bool> callback)
    {
        // Outside AI mode the callback gets false at once, and no UI or loader work starts.
        if (PlayInfo.gameMode != GameMode.AI)
        {
            callback(false);
            return;
        }

        // Reset before the loader starts so a previous run's result can't end the new wait early.
        m_noteComplete = false;
        m_noteFailed = false;

        SetMusicInfo();
        SetUserInfo();
        noteLoader.Load(OnProgress, OnNoteComplete);
        // StartCoroutine runs WaitForComplete up to its first yield right away, so the opponent
        // bar is set full here, just after SetUserInfo zeroed it.
        StartCoroutine(WaitForComplete(callback));
    }

    IEnumerator WaitForComplete(Action<bool> callback)
    {
        var wait = new WaitForSeconds(0.1f);

        user2P.loadProgress.value = 1.0f;

        // Exits only when the notes report done and the local bar has reached 1, or on failure,
        // checking every 0.1 s; a loader that never calls back keeps this waiting.
        while(m_noteComplete == false || user1P.loadProgress.value < 1.0f)
        {
            if (m_noteFailed == true)
                break;
            yield return wait;
        }

        // Passes true on success and false if the loop broke on failure.
        if (callback != null)
            callback(!m_noteFailed);
    }

    void OnProgress(float value)
    {
        user1P.loadProgress.value = value;
    }

    void OnNoteComplete(bool success)
    {
        if (success == true)
        {
            // Forces the bar to 1 so the wait condition can pass even if the last progress value
            // was below 1.
            user1P.loadProgress.value = 1.0f;
            m_noteComplete = true;
        }
        else
        {
            Debug.LogError("note load failed !!");
            m_noteFailed = true;
        }
    }

    /// <summary>
    /// 선곡창에서 선택한 곡의 정보와 난이도
    /// </summary>
    void SetMusicInfo()
    {
        // Both the song and its chart must be present; otherwise every label is blanked rather
        // than left with old text.
        if (PlayInfo.curMusic.music != null && PlayInfo.curMusic.note != null)
        {
            musicInfo.musicTitle.text = PlayInfo.curMusic.music.title;
            musicInfo.musicArtist.text = PlayInfo.curMusic.music.artist;
            musicInfo.musicLevel.text = PlayInfo.curMusic.note.level.ToString();
            musicInfo.musicDifficulty.text = PlayInfo.curMusic.note.ToString();
        }
        else
        {
            musicInfo.musicTitle.text = string.Empty;
            musicInfo.musicArtist.text = string.Empty;
            musicInfo.musicLevel.text = string.Empty;
            musicInfo.musicDifficulty.text = string.Empty;
        }

        // The free-music marker shows only when a chart exists and its isLock flag is set.
        freeMusic.SetActive(PlayInfo.curMusic.note != null && PlayInfo.curMusic.note.isLock);
    }

    /// <summary>
    /// 유저(나)와 상대정보
    /// </summary>
    void SetUserInfo()
    {
        user1P.userName.text = Me.name;
        user1P.userLevel.text = Me.level.ToString();
        user1P.userNation.spriteName = Me.nation;
        // Resizes the sprite to the newly assigned nation image.
        user1P.userNation.MakePixelPerfect();
        user1P.userPhoto.SetImage(Me.image, Me.name);

        // Grade and grade-level sprites both come from one BattleGrade built on battle points.
        BattleGrade grade = new BattleGrade(Me.battlePoint);
        user1P.userGrade.spriteName = grade.ToGradeSprite();
        user1P.userGradeLevel.spriteName = grade.ToLevelSprite();
        user1P.loadProgress.value = 0.0f;
        user1P.isLoadStart = false;
        user1P.isLoadComplete = false;

        user2P.userName.text = PlayInfo.matchUser.name;
        // The opponent's level is derived from singlePoint through the level table, while the
        // local player's level is read directly.
        user2P.userLevel.text = GameApp.levelTable.GetLevel(PlayInfo.matchUser.singlePoint).ToString();
        user2P.userNation.spriteName = PlayInfo.matchUser.nation;
        user2P.userNation.MakePixelPerfect();
        user2P.userPhoto.SetImage(PlayInfo.matchUser.image, PlayInfo.matchUser.name);

        BattleGrade anotherGrade = new BattleGrade(PlayInfo.matchUser.battlePoint);
        user2P.userGrade.spriteName = anotherGrade.ToGradeSprite();
        user2P.userGradeLevel.spriteName = anotherGrade.ToLevelSprite();
        user2P.loadProgress.value = 0.0f;
        user2P.isLoadStart = false;
        user2P.isLoadComplete = false;
    }
    #endregion
}
