/*
 * Runs the popup in which the local player (1P) challenges another player (2P) to a battle.
 * OpenChallege fills both profiles and activates the panel, and OnEnable then hooks the network
 * events and loads the battle stone slots. The player may pick a song through the linked
 * UIChallengeSelectMusic and change stones. OnButtonChallenge then sends requestChallenge and
 * waits, with a timeout counted down in Update. m_status moves from None to Request to Waiting,
 * then to Starting when a match event arrives, or to Closing on refusal, error, timeout or close;
 * most buttons act only in one status.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using PriveRen;
using PriveRen.Network;

/*
 1P 자신
 2P 대전목표
 */

public class UIChallengeRequest : UIPopupPanel
{
    /// <summary>
    /// Album art, title and level label of the chosen song; set to a Random entry when no song is
    /// picked.
    /// </summary>
    [System.Serializable]
    public class MusicInfo
    {
        public UITexture musicAlbum;
        public UILabel musicTitle;
        public UILabel musicLevel;
    }
    /// <summary>
    /// Widgets for the local player, including the battle stone slots that OnEnable loads and
    /// OnButtonChallenge reads.
    /// </summary>
    [System.Serializable]
    public class User1P
    {
        public UIUserPhoto userPhoto;
        public UILabel userName;
        public UILabel userLevel;
        public UISprite userNation;
        public UISprite userGrade;
        public UISprite userGradeLevel;
        public UIStone[] stoneSlot = new UIStone[3];
    }
    [System.Serializable]
    public class User2P
    {
        public UIUserPhoto userPhoto;
        public UILabel userName;
        public UILabel userLevel;
        public UISprite userNation;
        public UISprite userGrade;
        public UISprite userGradeLevel;
    }

    /// <summary>
    /// Request means a requestChallenge or cancel reply is pending; Waiting means the request was
    /// accepted and the timeout runs; Starting means a match event arrived; Closing keeps the
    /// timeout from firing again while the panel closes.
    /// </summary>
    private enum Status
    {
        None = 0,
        Request,
        Waiting,
        Starting,
        Closing,
    }

    public bool isOpened
    {
        get { return gameObject.activeSelf; }
    }

    public MusicInfo musicInfo;
    public User1P user1P;
    public User2P user2P;
    /// <summary>
    /// Song picker whose onSelected event this panel handles only while enabled.
    /// </summary>
    public UIChallengeSelectMusic selectMusic;

    public GameObject challengeButtonObject;
    public GameObject waitingObject;

    public GameObject msgboxEmptyStone;             //  스톤이 하나도 없을 때.
    public GameObject msgboxRefuse;                 //  거절 당햇을 때
    public GameObject msgboxRefusePlaying;          //  누군가와 게임중이면.
    public GameObject msgboxRefuseBusy;             //  상대가 상태가 비지 상태일때.
    public GameObject msgboxChallengeError;         //  매칭에러
    public GameObject msgboxMatchUserLeave;         //  매칭된 상대가 떠났을때

    public AudioClip startSound;

    /// <summary>
    /// Uid of the challenged player, set by OpenChallege and sent with every request and cancel.
    /// </summary>
    private int m_targetuid;
    /// <summary>
    /// 1-based number of the stone slot being edited; 0 means none, and then OnStoneChanged does
    /// nothing.
    /// </summary>
    private int m_selectedSlot;
    /// <summary>
    /// Song and note ids sent with the request; 0 for both means a random song.
    /// </summary>
    private int m_selectMusic;
    private int m_selectNote;

    /// <summary>
    /// Caller's callback, run once when the panel is disabled and then cleared.
    /// </summary>
    private System.Action m_onCallback = null;
    private Status m_status = Status.None;
    /// <summary>
    /// Seconds left before an unanswered request is cancelled; it counts down only in Waiting.
    /// </summary>
    private float m_timeOut = 0;

    void Awake()
    {
    }

    /// <summary>
    /// Runs when OpenChallege activates the panel, after the target and status are stored. The
    /// player is marked Busy here, and OnDisable undoes this.
    /// </summary>
    void OnEnable()
    {
        GameNet.onEventRefuseChallenge += OnNetEventRefuseChallenge;
        GameNet.onEventMatch += OnNetEventMatch;
        GameNet.onAppNetPause += OnAppNetPause;
        BattleNet.onOtherLeave += OnBattleNetUserLeave;
        selectMusic.onSelected += OnMusicSelected;

        OpenTween(null);

        // The loop is fixed at three, so the inspector array must hold at least three slots.
        for (int i = 0; i < 3; i++)
        {
            user1P.stoneSlot[i].stone = Me.GetStoneSlot("battle", i);
        }

        Me.status = UserStatus.Busy;
    }

    void OnDisable()
    {
        GameNet.onEventRefuseChallenge -= OnNetEventRefuseChallenge;
        GameNet.onEventMatch -= OnNetEventMatch;
        GameNet.onAppNetPause -= OnAppNetPause;
        BattleNet.onOtherLeave -= OnBattleNetUserLeave;
        selectMusic.onSelected -= OnMusicSelected;

        // The callback is cleared after the call, so a later disable without a new OpenChallege
        // does not repeat it.
        if (m_onCallback != null)
        {
            m_onCallback();
            m_onCallback = null;
        }

        // When the panel closes to enter a battle, the game mode is BATTLE and the player stays
        // Busy, as set in the match handler.
        if (PlayInfo.gameMode != GameMode.BATTLE)
        {
            Me.status = UserStatus.StandBy;
        }
    }

    void Update()
    {
        if (m_status == Status.Waiting)
        {
            m_timeOut -= Time.deltaTime;

            if (m_timeOut <= 0.0f)
            {
                // Switching to Closing before sending the cancel makes this branch run only once,
                // because Update no longer enters it.
                m_status = Status.Closing;
                m_timeOut = 0.0f;

                //  취소 요청
                NetCancelChallenge.Param param = new NetCancelChallenge.Param();
                param.uid = m_targetuid;
                // There is no reply handler; the panel closes when the error box is dismissed,
                // whatever the server answers.
                GameNet.Request<NetCancelChallenge>("cancelChallenge", param, null);

                //  메시지 표시.
                OpenMessageBox(msgboxChallengeError, (bool bOK) =>
                {
                    CloseTween();
                });
            }
        }
    }

    /// <summary>
    /// Entry point for the panel. It resets the selection to Random and the status to None, fills
    /// both profiles, and activates the object last so OnEnable runs with these values. sp is
    /// turned into the opponent's level through the level table, and bp into the grade sprites.
    /// </summary>
    public void OpenChallege(int useruid, string name, string nation, int sp, int bp, string image, System.Action callback)
    {
        m_targetuid = useruid;
        m_status = Status.None;
        m_onCallback = callback;
        m_selectMusic = 0;
        m_selectNote = 0;
        m_timeOut = 0.0f;

        musicInfo.musicAlbum.mainTexture = null;
        musicInfo.musicTitle.text = "Random";
        musicInfo.musicLevel.text = string.Empty;

        BattleGrade user1Grade = new BattleGrade(Me.battlePoint);
        user1P.userPhoto.SetImage(Me.image, Me.name);
        user1P.userName.text = Me.name;
        user1P.userLevel.text = Me.level.ToString();
        user1P.userNation.spriteName = Me.nation;
        user1P.userNation.MakePixelPerfect();
        user1P.userGrade.spriteName = user1Grade.ToGradeSprite();
        user1P.userGradeLevel.spriteName = user1Grade.ToLevelSprite();

        BattleGrade user2Grade = new BattleGrade(bp);
        user2P.userPhoto.SetImage(image, name);
        user2P.userName.text = name;
        user2P.userLevel.text = (GameApp.levelTable.GetLevel(sp)).ToString();
        user2P.userNation.spriteName = nation;
        user2P.userNation.MakePixelPerfect();
        user2P.userGrade.spriteName = user2Grade.ToGradeSprite();
        user2P.userGradeLevel.spriteName = user2Grade.ToLevelSprite();

        // Challenge button shown and waiting indicator hidden, the layout for status None.
        challengeButtonObject.SetActive(true);
        waitingObject.SetActive(false);

        gameObject.SetActive(true);
    }

    /// <summary>
    /// On an app network pause, a pending request is cancelled without waiting for a reply. The
    /// panel is then hidden at once, with no close tween, and OnDisable runs the caller's callback.
    /// </summary>
    void OnAppNetPause()
    {
        if (m_status == Status.Waiting)
        {
            m_status = Status.None;

            //  취소 요청
            NetCancelChallenge.Param param = new NetCancelChallenge.Param();
            param.uid = m_targetuid;
            GameNet.Request<NetCancelChallenge>("cancelChallenge", param, null);
        }

        gameObject.SetActive(false);
    }

    /// <summary>
    /// Closing while Waiting first cancels the request and closes only when the cancel reply
    /// arrives, whether or not it failed. In any other status the panel closes at once.
    /// </summary>
    public void OnButtonClose()
    {
        //  요청중이면.
        if (m_status == Status.Waiting)
        {
            m_status = Status.Closing;

            NetCancelChallenge.Param param = new NetCancelChallenge.Param();
            param.uid = m_targetuid;
            GameNet.Request<NetCancelChallenge>("cancelChallenge", param, (int error, NetCancelChallenge data) =>
            {
                CloseTween();
            }, true);
        }
        else
        {
            m_status = Status.Closing;
            CloseTween();
        }
    }

    /// <summary>
    /// Acts only in status None, so taps while a request is pending are ignored. Empty slots are
    /// skipped, so one filled slot of three gives a one-element list.
    /// </summary>
    public void OnButtonChallenge()
    {
        if (isClosing) return;

        if (m_status == Status.None)
        {
            List<int> stoneList = new List<int>(user1P.stoneSlot.Length);

            for (int i = 0; i < user1P.stoneSlot.Length; i++)
            {
                if (user1P.stoneSlot[i].stone != null)
                {
                    stoneList.Add(user1P.stoneSlot[i].stone.uid);
                }
            }

            // With no stones the player is asked first. The request goes out only if the box
            // returns true; a prefab without a message box component counts as false.
            if (stoneList.Count == 0)
            {
                OpenMessageBox(msgboxEmptyStone, (bool bOK) =>
                {
                    if (bOK)
                        RequestChallenge(stoneList);
                });
            }
            else
            {
                //  요청
                RequestChallenge(stoneList);
            }
        }
    }

    void RequestChallenge(List<int> stones)
    {
        // Setting Request before sending blocks the challenge, song and stone buttons until the
        // reply arrives.
        m_status = Status.Request;

        NetRequestChallenge.Param param = new NetRequestChallenge.Param();
        param.uid = m_targetuid;
        param.musicid = m_selectMusic;
        param.noteid = m_selectNote;
        param.stoneslot = stones;
        GameNet.Request<NetRequestChallenge>("requestChallenge", param, (int error, NetRequestChallenge data) =>
        {
            if (error == 0)
            {
                //  응답을 기다린다.
                m_status = Status.Waiting;
                // The wait is the server expiry minus server time, clamped to 20–60 seconds. 90
                // seconds left gives 60, 5 gives 20, and an expiry already past also gives 20.
                m_timeOut = (float)(ServerTime.ToDateTime(data.expire) - ServerTime.Now).TotalSeconds;
                m_timeOut = Mathf.Clamp(m_timeOut, 20.0f, 60.0f);

                challengeButtonObject.SetActive(false);
                waitingObject.SetActive(true);
            }
            else
            {
                // Any nonzero error returns to None and shows the opponent-is-playing box, without
                // telling errors apart.
                m_status = Status.None;

                challengeButtonObject.SetActive(true);
                waitingObject.SetActive(false);

                OpenMessageBox(msgboxRefusePlaying, null);
            }
        }, true);
    }

    /// <summary>
    /// Cancels while waiting. The status is Request while the reply is pending, then returns to
    /// None in either outcome. On failure the buttons are restored only after the error box is
    /// dismissed.
    /// </summary>
    public void OnButtonCancelChallenge()
    {
        if (isClosing) return;

        if (m_status == Status.Waiting)
        {
            m_status = Status.Request;

            NetCancelChallenge.Param param = new NetCancelChallenge.Param();
            param.uid = m_targetuid;
            GameNet.Request<NetCancelChallenge>("cancelChallenge", param, (int error, NetCancelChallenge data) =>
            {
                m_status = Status.None;

                if (error == 0)
                {
                    challengeButtonObject.SetActive(true);
                    waitingObject.SetActive(false);
                }
                else
                {
                    OpenMessageBox(msgboxChallengeError, (bool bOK) =>
                    {
                        challengeButtonObject.SetActive(true);
                        waitingObject.SetActive(false);
                    });
                }
            }, true);
        }
    }

    public void OnButtonSelectMusic()
    {
        // A song can be chosen only in None, so it cannot change a request already sent.
        if (m_status != Status.None) return;
        selectMusic.gameObject.SetActive(true);
    }

    void OnMusicSelected(int musicid, int noteid)
    {
        // musicid 0 is the Random choice from the picker. For any other id, the selection is
        // stored only when both the music and the note are found.
        if (musicid != 0)
        {
            Music music = Music.Find(musicid);
            Note note = music.GetNote(noteid);

            if (music != null && note != null)
            {
                m_selectMusic = musicid;
                m_selectNote = noteid;

                musicInfo.musicAlbum.mainTexture = music.texture;
                musicInfo.musicTitle.text = music.titleOnly;
                // Shows the note's mode name and level, as "<mode> Lv.<level>".
                musicInfo.musicLevel.text = string.Format("{0} Lv.{1}", note.musicMode.ToString(), note.level);
            }
        }
        else
        {
            //  Random
            m_selectMusic = 0;
            m_selectNote = 0;

            musicInfo.musicAlbum.mainTexture = null;
            musicInfo.musicTitle.text = "Random";
            musicInfo.musicLevel.text = string.Empty;
        }
    }

    public void OnStoneSlot1()
    {
        // The three slot buttons pass 1-based slot numbers. They are ignored while closing or
        // unless the status is None.
        if (isClosing) return;
        if (m_status != Status.None) return;
        OpenSelectStone(1);
    }

    public void OnStoneSlot2()
    {
        if (isClosing) return;
        if (m_status != Status.None) return;
        OpenSelectStone(2);
    }

    public void OnStoneSlot3()
    {
        if (isClosing) return;
        if (m_status != Status.None) return;
        OpenSelectStone(3);
    }

    void OpenSelectStone(int slot)
    {
        // Does nothing without a popup manager. A filled slot opens the unequip popup, which
        // clears the widget and the saved battle slot when confirmed. An empty slot opens the
        // stone list with the stones already equipped, and the pick comes back through
        // OnStoneChanged.
        if (UISceneManager.popMgr == null) return;

        //  배틀 슬롯번호
        m_selectedSlot = slot;
        // The index is 0-based: slot 1 maps to stoneSlot[0].
        int index = slot - 1;

        //  장착된 스톤은 해제.
        if (user1P.stoneSlot[index].stone != null)
        {
            UISceneManager.popMgr.OpenUnequipStone(user1P.stoneSlot[index].stone, () =>
            {
                user1P.stoneSlot[index].stone = null;
                Me.SetStoneSlot("battle", index, null);
            });
        }
        //  장착 화면 열기.
        else
        {
            List<Stone> equipStones = new List<Stone>();

            for (int i = 0; i < user1P.stoneSlot.Length; i++)
            {
                if (user1P.stoneSlot[i].stone != null)
                {
                    equipStones.Add(user1P.stoneSlot[i].stone);
                }
            }

            UISceneManager.popMgr.OpenSelectStone(equipStones, OnStoneChanged);
        }
    }

    //  스톤이 장착 혹은 해제됨.
    void OnStoneChanged(Stone stone)
    {
        // Writes the pick to the widget and to the player's saved battle slot, using the slot
        // remembered by OpenSelectStone; m_selectedSlot is not reset here.
        if (m_selectedSlot != 0)
        {
            user1P.stoneSlot[m_selectedSlot - 1].stone = stone;
            Me.SetStoneSlot("battle", m_selectedSlot - 1, stone);
        }
    }

    //  거절 이벤트
    void OnNetEventRefuseChallenge(NetEventRefuseChallenge data)
    {
        // Any refusal returns to None with the challenge button shown again, so the player can
        // retry.
        m_status = Status.None;

        challengeButtonObject.SetActive(true);
        waitingObject.SetActive(false);

        // The opponent's status picks the box: Refuse and Playing have their own, and any other
        // value uses the busy box.
        switch ((UserStatus)data.status)
        {
            case UserStatus.Refuse:
                OpenMessageBox(msgboxRefuse, null);
                break;

            case UserStatus.Playing:
                OpenMessageBox(msgboxRefusePlaying, null);
                break;
            default:
                OpenMessageBox(msgboxRefuseBusy, null);
                break;
        }
    }

    //  배틀 매칭 완료
    void OnNetEventMatch(NetEventMatch data)
    {
        // Starting stops the timeout, because Update counts down only in Waiting.
        m_status = Status.Starting;

        switch ((MusicMatchType)data.matchtype)
        {
            case MusicMatchType.UserRequest:
                {
                    //  네트워크 통신중이므로 입력 대기.
                    UIInputWait.Add("BattleNet.Enter", false);

                    //  배틀 네트워크 접속.
                    BattleNet.Connect(data, (bool success) =>
                    {
                        // Input is held under the BattleNet.Enter key while connecting. On success
                        // it stays held until StartGame clears all waits; on failure the key is
                        // removed below.
                        if (success)
                        {
                            // Only filled slots go to the battle, matching the list sent with the
                            // request.
                            List<Stone> stones = new List<Stone>(user1P.stoneSlot.Length);

                            for (int i = 0; i < user1P.stoneSlot.Length; i++)
                            {
                                if (user1P.stoneSlot[i].stone != null)
                                {
                                    stones.Add(user1P.stoneSlot[i].stone);
                                }
                            }

                            Me.status = UserStatus.Busy;

                            //  게임 시작.
                            PlayInfo.InitBattle(true, data, stones);
                            StartCoroutine(StartGame());
                        }
                        else
                        {
                            // On a failed connection, the server room is left before the error
                            // box, and the panel closes when the box is dismissed.
                            m_status = Status.Closing;

                            UIInputWait.Remove("BattleNet.Enter");

                            //  방나가기.
                            GameNet.Request("leave");

                            OpenMessageBox(msgboxChallengeError, (bool bOK) =>
                            {
                                CloseTween();
                            });
                        }
                    });
                }
                break;

            // Any match type other than UserRequest ends the challenge with the error box.
            default: // 거부
                {
                    m_status = Status.Closing;

                    OpenMessageBox(msgboxChallengeError, (bool bOK) =>
                    {
                        CloseTween();
                    });
                }
                break;
        }
    }

    void OnBattleNetUserLeave()
    {
        // If the opponent leaves after the match, StopAllCoroutines stops a running StartGame
        // before it loads the play scene. Both the server room and the battle connection are then
        // left.
        m_status = Status.Closing;

        StopAllCoroutines();

        //  방나가기.
        GameNet.Request("leave");

        //  배틀 네트워크 해제.
        BattleNet.Leave();

        OpenMessageBox(msgboxMatchUserLeave, (bool bOK) =>
        {
            CloseTween();
        });
    }

    /// <summary>
    /// Waits for the length of the start sound so it finishes before the scene loads, then clears
    /// every input wait, including BattleNet.Enter.
    /// </summary>
    IEnumerator StartGame()
    {
        NGUITools.PlaySound(startSound);
        yield return new WaitForSeconds(startSound.length);
        UIInputWait.Clear();
        UISceneManager.LoadLevel("PlayScene", false);
    }

    /// <summary>
    /// Adds the prefab as a child of this panel and opens it; the box object is destroyed before
    /// the callback runs. Without a UIMessageBox component the box is destroyed at once and the
    /// callback gets false, so callers that close on any answer still close.
    /// </summary>
    void OpenMessageBox(GameObject prefab, System.Action<bool> callback)
    {
        GameObject boxObject = NGUITools.AddChild(gameObject, prefab);
        UIMessageBox msgbox = boxObject.GetComponent<UIMessageBox>();

        if (msgbox != null)
        {
            msgbox.OpenBox((bool bOK) =>
            {
                Destroy(boxObject);

                if (callback != null)
                {
                    callback(bOK);
                }
            });
        }
        else
        {
            Destroy(boxObject);

            if (callback != null)
            {
                callback(false);
            }
        }
    }
}
