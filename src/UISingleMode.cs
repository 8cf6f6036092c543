/*
 * Runs the single-play song selection screen: difficulty, category, sort, favourite, preview
 * playback, and starting a single or mission play. OpenMode fetches the hot-music ranking once,
 * then activates the object. Start restores the last selection from static fields and plays the
 * opening tween, while OnEnable and OnDisable pair up event subscriptions, console commands and
 * background music. Picking a song in musicList sets m_selectedMusic and starts a delayed preview
 * in Update. RequestPlay either opens an unlock flow for a locked note or asks the server for a
 * play key, then saves the selection to the statics and loads the play scene after a short delay.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

using PriveRen;
using PriveRen.Network;


public class UISingleMode : MonoBehaviour
{
    /// <summary>
    /// These statics keep the last selection across scene loads, so coming back to this screen
    /// restores it. They are written only when a play is about to start.
    /// </summary>
    private static int lastMusicID = 0;
    private static int lastNoteID;
    private static UISingleMusicList.MusicCategory lastCategory;
    private static UISingleMusicList.MusicSort lastSort;


    [Serializable]
    public struct NewComers
    {
        public GameObject gameObject;
        public UILabel newsCount;
    }
    public NewComers missionStar;
    public UILabel[] couponCount;
    public UISingleMusicList musicList;
    public UISingleMusicInfo musicInfo;
    public UISingleMusicDifficulty musicDifficulty;
    public UISingleMusicCategory musicCategory;
    public UISingleMusicSort musicSort;

    public GameObject musicSpectrum;
    public STweenPlayer tweenPlayer;

    public AudioClip startSound;
    public AudioClip warningSound;
    public GameObject musicUnlockPrefab;
    public GameObject gameHelpPrefab;

    public UIMessageBox msgboxLockAnother;


    private UIMainSound m_mainSound = null;
    private PriveRen.Music m_selectedMusic;
    /// <summary>
    /// Current difficulty as an int. It is cast to and from MusicMode, so note IDs and difficulty
    /// values share one numbering.
    /// </summary>
    private int m_noteID;
    private UISingleMusicList.MusicCategory m_categoty;
    private UISingleMusicList.MusicSort m_sort;
    /// <summary>
    /// Seconds left before the preview of a newly selected song starts; it is positive only after a
    /// new selection.
    /// </summary>
    private float m_soundWaitTime;
    /// <summary>
    /// Callback given to OpenMode; OnDisable runs it once and clears it.
    /// </summary>
    private Action m_onBack;
    /// <summary>
    /// Set at the end of Start, so OnEnable can tell the first enable, whose tween Start plays,
    /// from later re-enables.
    /// </summary>
    private bool m_bStarted;
    private bool m_bHotMusic = false;
    private bool m_bNeedOpenMission = false;
    /// <summary>
    /// Unlock panel, created the first time a locked note is played and reused afterwards.
    /// </summary>
    private UISingleMusicUnlock m_musicUnlock;

    

    void Awake()
    {
        musicSpectrum.SetActive(false);
    }


    void Start()
    {
        // Without the main scene manager there is no main sound to use, so the screen hides itself
        // and skips setup.
        if (UIMainSceneManager.instance == null) {
            gameObject.SetActive(false);
            return;
        }

        m_noteID = lastNoteID;
        m_categoty = UISingleMode.lastCategory;
        m_sort = UISingleMode.lastSort;
        m_mainSound = UIMainSceneManager.instance.mainSound;
        ChangeModeBG(m_noteID);

        musicDifficulty.SetDifficulty((MusicMode)m_noteID);
        musicCategory.SetCategory(UISingleMode.lastCategory);
        musicSort.SetMusicSort(UISingleMode.lastSort);
        m_bStarted = true;
        StartCoroutine(PlayOpenTween());
    }


    IEnumerator PlayOpenTween()
    {
        // Short wait before the opening tween starts.
        yield return new WaitForSeconds(0.1f);

        tweenPlayer.PlayForward(() =>
            {
                musicList.SelectMusic(lastMusicID, m_noteID, m_categoty, m_sort);
                musicSpectrum.SetActive(true);

                // After returning from a mission play, this flags Update to open the mission panel
                // on the next frame.
                if (PlayInfo.lastInfo.gameMode == GameMode.MISSION) {
                    m_bNeedOpenMission = true;
                }
            });
    }


    void OnDestroy()
    {
        m_mainSound = null;
        m_selectedMusic = null;
    }


    void OnEnable()
    {
        UISceneManager.onBackButton += OnButtonBack;
        Me.onChangeCoupons += OnChangeCoupon;
        Me.onChangeStar += OnChangeStar;

        musicList.onSelectedMusic += OnSelectedMusic;
        musicList.onChangeList += OnChangeMusicList;

        CC.Add("clear", OnCommandClear);
        CC.Add("mission", OnCommandTestMission);
            
		// Label i shows the coupons for MusicMode value i; OnChangeCoupon indexes the array the
		// same way.
		for (int i = 0; i < couponCount.Length; i++){
			couponCount[i].text = Me.GetCoupons((MusicMode)i).ToString();
		}

        OnChangeStar();


        ChangeModeBG(m_noteID);


        // Resumes the preview of the kept selection when the screen is shown again; on the first
        // enable no song is selected yet.
        if (m_selectedMusic != null && m_mainSound != null) {
            m_mainSound.Play(m_selectedMusic);
        }

        // OnEnable runs before Start on first activation, so m_bStarted is still false and Start
        // plays the tween instead. Later enables replay it here.
        if (m_bStarted) {
            tweenPlayer.PlayForward(() => musicSpectrum.SetActive(true));
        }
    }


    void OnDisable()
    {
        UISceneManager.onBackButton -= OnButtonBack;
        Me.onChangeCoupons -= OnChangeCoupon;
        Me.onChangeStar -= OnChangeStar;

        musicList.onSelectedMusic -= OnSelectedMusic;
        musicList.onChangeList -= OnChangeMusicList;

        /// test code
        CC.Remove("play");
        CC.Remove("unlock");
        CC.Remove("clear");
        CC.Remove("mission");

        // Leaving the screen switches the main sound back to background music.
        if (m_mainSound != null) {
            m_mainSound.PlayBGM();
        }
        // Cleared after the call so each OpenMode callback runs only once.
        if (m_onBack != null) {
            m_onBack();
            m_onBack = null;
        }
    }


    public void OpenMode(Action callback)
    {
        m_onBack = callback;

        // The hot list is fetched only on the first open of this instance.
        if (m_bHotMusic)
        {
            gameObject.SetActive(true);
        }
        else
        {

            NetGetLikeMusic.Param param = new NetGetLikeMusic.Param();
            param.rankingStart = 1;
            param.rankingEnd = 20;

            // On an error the hot table is not initialised. The flag is still set and the screen
            // still opens, so later opens do not retry.
            GameNet.Request<NetGetLikeMusic>("getLikeMusic", param, delegate(int error, NetGetLikeMusic data)
            {
                if (error == 0)
                {
                    GameApp.musicTable.InitHotMusic(data.music);
                }

                m_bHotMusic = true;
                gameObject.SetActive(true);
            }, true);
        }
    }


    /// <summary>
    /// Note IDs 0 to 4 map to EASY through HIDDEN; any other value leaves the background unchanged.
    /// </summary>
    private void ChangeModeBG(int noteID)
    {
        switch (noteID)
        {
            case 0: UIMainBG.SetMode(UIMainBG.ColorMode.EASY); break;
            case 1: UIMainBG.SetMode(UIMainBG.ColorMode.NORMAL); break;
            case 2: UIMainBG.SetMode(UIMainBG.ColorMode.HARD); break;
            case 3: UIMainBG.SetMode(UIMainBG.ColorMode.EXTREME); break;
            case 4: UIMainBG.SetMode(UIMainBG.ColorMode.HIDDEN); break;
        }
    }


    void Update()
    {
        if (m_soundWaitTime > 0.0f)
        {
            // The preview starts on the frame the countdown crosses zero, and only if a song is
            // still selected. For example, 0.5 seconds at 60 fps is about 30 frames.
            m_soundWaitTime -= Time.deltaTime;
            if (m_soundWaitTime <= 0.0f && m_selectedMusic != null) {
                m_mainSound.Play(m_selectedMusic);
            }
        }

        if (m_bNeedOpenMission)
        {
            // The flag is cleared first, so the mission popup opens once.
            m_bNeedOpenMission = false;
            OnButtonMission();
        }
    }


    public void OnButtonBack()
    {
        musicSpectrum.SetActive(false);

        // The reverse tween runs before deactivating; deactivation triggers OnDisable, which
        // restores music and runs m_onBack.
        tweenPlayer.PlayReverse(
            delegate()
            {
                Me.status = UserStatus.StandBy;
                gameObject.SetActive(false);
            }
        );
    }

    public void OnButtonHelp()
    {
        GameObject go = NGUITools.AddChild(gameObject, gameHelpPrefab);
        var gameHelp = go.GetComponent<UIGameHelp>();

        gameHelp.OpenHelp();
    }


    public void OnButtonPlayOption()
    {
        if (UISceneManager.popMgr != null) {
            UISceneManager.popMgr.OpenPlayMode();
        }
    }


    /// <summary>
    /// Indexes couponCount by the MusicMode value, matching how OnEnable filled it.
    /// </summary>
    private void OnChangeCoupon(MusicMode mode, int count)
    {
        couponCount[(int)mode].text = count.ToString();
    }


    private void OnChangeStar()
    {
        if (Me.star > 0)
        {
            missionStar.newsCount.text = Me.star.ToString();
            missionStar.gameObject.SetActive(true);
        }
        else
        {
            missionStar.gameObject.SetActive(false);
        }
    }


    public void OnChangeDifficulty(MusicMode mode)
    {
        // Keeps the difficulty but not the selection. OnSelectedMusic later decides whether the
        // song still has a note at this level.
        m_noteID = (int)mode;
        musicList.ChangeNote(m_noteID);
        ChangeModeBG(m_noteID);
    }


    public void OnChangeCategory(UISingleMusicList.MusicCategory category)
    {
        m_categoty = category;

        // Changing category or sort drops the current selection and stops its preview before the
        // list is rebuilt.
        ClearMusic();
        musicList.ChangeCategory(category);
    }


    public void OnChangeSort(UISingleMusicList.MusicSort sort)
    {
        m_sort = sort;

        ClearMusic();
        musicList.ChangeSort(sort);
    }


    public void OnButtonMission()
    {
        if (UISceneManager.popMgr != null) {
            UISceneManager.popMgr.OpenMission();
        }
    }


    public void OnButtonRanking()
    {
        if (m_selectedMusic != null && UISceneManager.popMgr != null) {
            UISceneManager.popMgr.OpenMusicRanking(m_selectedMusic, m_noteID);
        }
    }


    public void OnToggleFavorite()
    {
        if (m_selectedMusic == null) {
            return;
        }

        int id = m_selectedMusic.id;
        bool bLike = UIToggle.current.value; 
        // Skips the server call when the toggle already matches the song's stored like state.
        if (m_selectedMusic.isLike != bLike)
        {
            // Kept because UIToggle.current refers only to the toggle firing the current callback,
            // not to the one that was clicked once the server answers.
            var toggle = UIToggle.current;
            Me.SetLikeMusic(id, bLike, delegate(bool success)
                {
                    if (success)
                    {
                        musicInfo.UpdateMusicLikeCount(m_selectedMusic);
                        musicList.UpdateMusicLike();
                    }
                    else
                    {
                        // On failure, the toggle goes back to its previous state.
                        toggle.Set(!bLike, false);
                    }
                });
        }
    }


    public void OnButtonUnlock()
    {
    }


    public void OnButtonPlay()
    {
        // Play is ignored while the list is in unlock mode or when no song is selected.
        if (musicList.isUnlockMode) {
            return;
        }

        if (m_selectedMusic == null) {
                return;
        }

        RequestPlay(m_selectedMusic, m_noteID);
    }


    public void RequestPlay(PriveRen.Music music, int noteid)
    {
        // Plays a warning and refuses when the request does not match the current selection and
        // difficulty, so a different song cannot start.
        if (music == null || m_selectedMusic == null || m_selectedMusic != music || m_noteID != noteid) {
            NGUITools.PlaySound(warningSound);
            return;
        }

        PriveRen.Note note = music.GetNote(noteid);
        if (note == null) {
            return;
        }

        if (note.isLock)
        {
            // Locked notes in the ANOTHER mode only show a message box; other locked notes open
            // the unlock panel.
            if (note.musicMode == MusicMode.ANOTHER) {
                msgboxLockAnother.OpenBox();
            } else {
                if (m_musicUnlock == null)
                {
                    GameObject go = NGUITools.AddChild(gameObject, musicUnlockPrefab);
                    m_musicUnlock = go.GetComponent<UISingleMusicUnlock>();
                }

                m_musicUnlock.OpenUnlock(music, note, delegate(bool bOK)
                {
                    if (bOK)
                    {
                        // The selection is saved to the statics only after the unlock is
                        // confirmed, just before the game starts.
                        UISingleMode.lastMusicID = music.id;
                        UISingleMode.lastNoteID = noteid;
                        UISingleMode.lastCategory = m_categoty;
                        UISingleMode.lastSort = m_sort;

                        Me.status = UserStatus.Busy;
                        UIInputWait.Add("StartGame");
                        // Starts with an empty play key and no rankers; the final true differs
                        // from the server path below, which passes false.
                        PlayInfo.InitSingle(string.Empty, null, m_selectedMusic, m_selectedMusic.GetNote(m_noteID), true);
                        NGUITools.PlaySound(startSound);
                        Invoke("StartGame", 1.3f);
                    }
                });
            }
        }
        else
        {
            // The user is set Busy and an input wait is added before the request. The error branch
            // undoes both.
            Me.status = UserStatus.Busy;
            UIInputWait.Add("StartGame");

            NetPlaySingle.Param param = new NetPlaySingle.Param();
            param.musicid = music.id;
            param.noteid = noteid;
            param.ranker = Me.gameOption.singleRanker;

            GameNet.Request<NetPlaySingle>("playSingle",
                                            param,
                                            delegate(int error, NetPlaySingle data)
            {
                if (error != 0)
                {
                    Me.status = UserStatus.StandBy;
                    UIInputWait.Remove("StartGame");
                    return;
                }

                // On success, the selection is saved for the next visit, and the server's play key
                // and rankers go into PlayInfo.
                UISingleMode.lastMusicID = music.id;
                UISingleMode.lastNoteID = noteid;
                UISingleMode.lastCategory = m_categoty;
                UISingleMode.lastSort = m_sort;

                PlayInfo.InitSingle(data.playkey, data.rankers, music, note, false);
                NGUITools.PlaySound(startSound);
                Invoke("StartGame", 1.3f);
            },
                true);
        }
    }


    private void StartGame()
    {
        UISceneManager.LoadLevel("PlayScene", false);
    }


    /// <summary>
    /// Stops the preview, then clears both the selection and the info panel.
    /// </summary>
    private void ClearMusic()
    {
        m_mainSound.Stop();

        m_selectedMusic = null;
        musicInfo.ClearMusic();
    }


    private void OnSelectedMusic(PriveRen.Music music)
    {
        // A song with no note at the current difficulty counts as no selection. Re-selecting the
        // same song keeps its preview running without restarting it.
        if (music != null && music.GetNote(m_noteID) != null)
        {
            if (m_selectedMusic != music)
            {
                m_selectedMusic = music;
                musicInfo.SetMusic(music, m_noteID);
                m_soundWaitTime = 0.5f;
            }
        }
        else
        {
            ClearMusic();
        }
    }

    private void OnChangeMusicList()
    {
        if (m_selectedMusic != null) {
            musicInfo.ClearRanker();
        }
    }


    /// <summary>
    /// Console command "clear": starts a play for the selected song and immediately saves a fixed
    /// finished result. On success, it stores the returned star count and writes the local record
    /// when the fixed score beats the note's current score.
    /// </summary>
    private void OnCommandClear(string[] args, Action<string> output)
    {
        if (m_selectedMusic == null) {
            if (output != null) {
                output("error - no music selected");
            }
            return;
        }

        NetPlaySingle.Param paramPlay = new NetPlaySingle.Param();
        paramPlay.musicid = m_selectedMusic.id;
        paramPlay.noteid = m_noteID;
        paramPlay.ranker = false;

        GameNet.Request<NetPlaySingle>("playSingle", paramPlay, delegate(int playError, NetPlaySingle playData)
        {
            if (playError == 0)
            {
                NetSaveSingle.SuccessParam param = new NetSaveSingle.SuccessParam();
                param.playkey = playData.playkey;
                param.result.finish = 1;
                param.result.score = 280000;
                param.result.combo = 100;
                param.result.accuracy = 0.6f;
                param.result.rank = 6;
                param.result.great = 50;
                param.result.cool = 50;
                param.result.good = 50;
                param.result.bad = 50;
                param.result.miss = 50;

                GameNet.Request<NetSaveSingle>("saveSingle", delegate(int error, NetSaveSingle data)
                {
                    if (error == 0)
                    {
                        Me.star = data.star;

                        if (280000 > m_selectedMusic.GetNote(m_noteID).score)
                        {
                            Me.musicRecord.SetRecord(m_selectedMusic.id, m_noteID, 280000, MusicRank.RANK_S, false);
                        }

                        if (output != null)
                            output("success");
                    }
                }, param, null);
            }
        }, true);
    }


    /// <summary>
    /// Console command "mission": the argument "test" turns on mission test mode, and a numeric ID
    /// starts that mission with an empty stone list after the usual start delay. An ID that matches
    /// no mission prints nothing.
    /// </summary>
    public void OnCommandTestMission(string[] args, Action<string> output)
    {
        if (args.Length < 2) {
            if (output != null) {
                output("error - !mission {id}");
            }

            return;
        }

        if (args[1] == "test")
        {
            UIMissionPanel.isMissionTest = true;
            if (output != null) {
                output("success - mission test mode on");
            }
            return;
        }

        int missionID;
        if (!Int32.TryParse(args[1], out missionID)) {
            if (output != null) {
                output("error - !mission {id}");
            }
            return;
        }
        Mission mission = GameApp.missionTable.Find(missionID);
        if (mission != null)
        {
            UIInputWait.Add("StartGame");
            Me.status = UserStatus.Busy;
            PlayInfo.InitMission(string.Empty, mission, false, new List<Stone>());
            NGUITools.PlaySound(startSound);
            Invoke("StartGame", 1.3f);

            if (output != null) {
                output("success");
            }
        }
    }
}
