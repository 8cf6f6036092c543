/*
 * Runs the popup shown when another user challenges this player to a battle. It shows the
 * challenger's profile, song and stones, lets the local player fill up to three battle stone
 * slots, and then accept or refuse. m_status goes from None (waiting for a decision) to Starting
 * or Closing, and only None accepts button input or runs the countdown in Update. Network events
 * subscribed while the panel is enabled (cancel, match, app pause, opponent leave) either close
 * the panel or start the battle. A static refuse list shared by all instances remembers refused
 * challengers for BlockTime seconds, so a second refusal offers to block that user.
 */
using UnityEngine;
using UnityEngine.Purchasing;
using PriveRen;
using PriveRen.Network;
using System.Collections;
using System.Collections.Generic;
using System;

public class UIChallengeNew : UIPopupPanel
{
#region INTERNAL_CLASS
    [System.Serializable]
    public class MusicInfo
    {
        public UITexture        musicAlbum;
        public UILabel          musicTitle;
        public UILabel          musicLevel;
    }
    [System.Serializable]
    public class User1P
    {
        public UIUserPhoto      userPhoto;
        public UILabel          userName;
        public UILabel          userLevel;
        public UISprite         userNation;
        public UISprite         userGrade;
        public UISprite         userGradeLevel;
        public UIStone[]        stone = new UIStone[3];
        public UISprite[]       qmark = new UISprite[3];
    }
    [System.Serializable]
    public class User2P
    {
        public UIStone[]        stoneSlot = new UIStone[3];
    }
#endregion


    /// <summary>
    /// Remembers one refused challenger uid and the Time.time of the refusal. The time is reset
    /// when the player declines to block, which restarts the window.
    /// </summary>
    private class BlockUser
    {
        public int      uid;
        public float    time;

        public BlockUser(int uid)
        {
            this.uid = uid;
            this.time = Time.time;
        }
    }
    /// <summary>
    /// Seconds an entry stays in s_refuseList. OpenChallege purges older entries, so a repeat
    /// refusal only triggers the block prompt inside this window.
    /// </summary>
    private const float                     BlockTime = 30f;
    /// <summary>
    /// Static, so entries persist when the panel is closed and reopened for a new challenge.
    /// </summary>
    private static List<BlockUser>          s_refuseList = new List<BlockUser>();
    public UIChallengeNew.MusicInfo         musicInfo;
    public UIChallengeNew.User1P            user1P;
    public UIChallengeNew.User2P            user2P;
    public UnityEngine.GameObject           waitingObject;
    public UnityEngine.GameObject           msgboxEmptyStone;
    public UnityEngine.GameObject           msgboxCanceled;
    public UnityEngine.GameObject           msgboxChallengeError;
    public UnityEngine.GameObject           msgboxMatchUserLeave;
    public UnityEngine.GameObject           msgboxMatchUserBlock;
    public AudioClip                        openSound;
    public AudioClip                        startSound;
    /// <summary>
    /// None means waiting for the player's decision, Starting means an accept was sent or a match
    /// arrived, and Closing means teardown is in progress.
    /// </summary>
    private Status                          m_status;
    /// <summary>
    /// Holds a 1-based slot number, and 0 means no slot was picked; OnSkillChanged subtracts one
    /// before indexing.
    /// </summary>
    private int                             m_selectedSlot;
    private int                             m_useruid;
    /// <summary>
    /// OnDisable invokes this once and then clears it, so the caller is told the panel closed,
    /// whatever the reason.
    /// </summary>
    private System.Action                   m_onCallback;
    private bool                            m_hasMusic;
    /// <summary>
    /// Seconds left before an automatic cancel. Update only counts this down while m_status is
    /// None.
    /// </summary>
    private float                           m_timeOut;
    /// <summary>
    /// Picks the branch in OnNetEventMatch: hand off from the running play scene, or connect to
    /// BattleNet from here.
    /// </summary>
    private bool                            m_isPlaying;

#region COMMON

    public bool isOpened
    {
        get { return this.gameObject.activeSelf; }
    }

    void Awake()
    {
    }

    /// <summary>
    /// Subscriptions here are paired with the unsubscribes in OnDisable, so handlers only fire
    /// while the panel is visible. It also loads the player's saved "battle" stones into user2P and
    /// marks the player Busy.
    /// </summary>
    void OnEnable ()
    {
        GameNet.onEventCancelChallenge += OnEventCancelChallenge;
        GameNet.onEventMatch += OnNetEventMatch;
        GameNet.onAppNetPause += OnAppNetPause;

        BattleNet.onOtherLeave += OnBattleNetUserLeave;

        OpenTween(null);

        for ( int ix=0; ix<3; ++ix )
        {
            this.user2P.stoneSlot[ix].stone = Me.GetStoneSlot("battle", ix);
        }

        Me.status = UserStatus.Busy;
    }

    void OnDisable()
    {
        GameNet.onEventCancelChallenge -= OnEventCancelChallenge;
        GameNet.onEventMatch -= OnNetEventMatch;
        GameNet.onAppNetPause -= OnAppNetPause;
        
        BattleNet.onOtherLeave -= OnBattleNetUserLeave;

        if ( m_onCallback != null )
        {
            this.m_onCallback();
            this.m_onCallback = null;
        }

        // A battle starting from here leaves gameMode at BATTLE, so StandBy is only restored when
        // no battle is under way.
        if ( PlayInfo.gameMode != GameMode.BATTLE )
        {
            Me.status = UserStatus.StandBy;
        }
    }

    void Update()
    {
        if ( this.m_status == Status.None )
        {
            this.m_timeOut -= Time.deltaTime;
            if ( this.m_timeOut <= 0f )
            {
                // Setting Closing before the request stops later frames from sending the cancel
                // again. The panel closes whatever error the reply carries.
                this.m_status = Status.Closing;

                var param = new PriveRen.Network.NetRefuseChallenge.Param();
                param.status = PriveRen.Network.CHALLENGE_STATUS.CANCEL;

                GameNet.Request<NetRefuseChallenge>("refuseChallenge", param, (int error, NetRefuseChallenge data)=>{
                    this.CloseTween();
                }, true);
            }
        }

    }

    public void OpenChallege(NetEventRequestChallenge data, Action callback, bool isPlaying)
    {
        m_useruid = data.user.uid;
        m_status = Status.None;
        m_onCallback = callback;
        m_isPlaying = isPlaying;

        // Timeout is the server expiry minus server now, clamped to 20–60 seconds. For example, an
        // expiry 5 s away gives 20, and one 90 s away gives 60.
        m_timeOut = (float)(ServerTime.ToDateTime(data.expire) - ServerTime.Now).TotalSeconds;
        m_timeOut = Mathf.Clamp(m_timeOut, 20f, 60f);
        
        SetMusic(data.user.musicid, data.user.noteid);

        BattleGrade grade = new BattleGrade(data.user.bp);

        user1P.userPhoto.SetImage(data.user.image, data.user.name);
        user1P.userName.text = data.user.name;
        user1P.userLevel.text = GameApp.levelTable.GetLevel(data.user.sp).ToString();
        user1P.userNation.spriteName = data.user.nation;
        user1P.userNation.MakePixelPerfect();
        user1P.userGrade.spriteName = grade.ToGradeSprite();
        user1P.userGradeLevel.spriteName = grade.ToLevelSprite();

        // ix is shared by both loops. The first loop fills the challenger's stones and shows their
        // markers, and the second clears the rest; two stones fill slots 0–1 and empty slot 2. The
        // data is expected to hold at most three entries, the array length.
        int ix=0;
        for( ix=0; ix<data.user.stoneslot.Count; ++ix )
        {
            this.user1P.stone[ix].stone = new Stone(data.user.stoneslot[ix]);
            this.user1P.qmark[ix].enabled = true;
        }

        for( ; ix<this.user1P.stone.Length; ++ix )
        {
            this.user1P.stone[ix].stone = null;
            this.user1P.qmark[ix].enabled = false;
        }

        NGUITools.PlaySound(this.openSound);

        waitingObject.SetActive(false);

        // Stale refusals are purged before the player can press Refuse, so OnButtonRefuse only
        // sees entries younger than BlockTime.
        s_refuseList.RemoveAll(
            (item)=>{
                return Time.time - item.time > BlockTime;
            }
        );
        

        // Activating the object runs OnEnable, which subscribes to events and loads the player's
        // own stones.
        base.gameObject.SetActive( true );
    }

    /// <summary>
    /// Falls back to a "Random" title with no texture when musicid is 0, or when the music or note
    /// cannot be found.
    /// </summary>
    void SetMusic(int musicid, int noteid)
    {
        if ( musicid != 0 )
        {
            Music music = Music.Find(musicid);

            if ( music != null )
            {
                Note note = music.GetNote(noteid);
                if ( note != null )
                {
                    this.musicInfo.musicAlbum.mainTexture = music.texture;
                    this.musicInfo.musicTitle.text = music.titleOnly;
                    // Produces the note's mode followed by " Lv." and its level.
                    this.musicInfo.musicLevel.text = string.Format("{0} Lv.{1}", note.musicMode, note.level);

                    return;
                }
            }
        }

        this.musicInfo.musicAlbum.mainTexture = null;
        this.musicInfo.musicTitle.text = "Random";
        this.musicInfo.musicLevel.text = string.Empty;
    }

    /// <summary>
    /// Sends a cancel without waiting for the reply, and only if the player has not yet decided.
    /// The panel is hidden either way, which runs OnDisable.
    /// </summary>
    void OnAppNetPause()
    {
        if ( this.m_status == Status.None )
        {
            this.m_status = Status.Closing;

            var param = new PriveRen.Network.NetRefuseChallenge.Param();
            param.status = PriveRen.Network.CHALLENGE_STATUS.CANCEL;

            GameNet.Request<NetRefuseChallenge>("refuseChallenge", param, null, true);
        }
        base.gameObject.SetActive( false );
    }

#endregion

    /// <summary>
    /// Ignored once Starting. There is no Closing check, so pressing during teardown sends another
    /// cancel.
    /// </summary>
    public void OnButtonClose()
    {
        if ( this.m_status == Status.Starting )
        {
            return;
        }

        this.m_status = Status.Closing;

        var param = new PriveRen.Network.NetRefuseChallenge.Param();
        param.status = PriveRen.Network.CHALLENGE_STATUS.CANCEL;
		
        GameNet.Request<NetRefuseChallenge>("refuseChallenge", param, (int error, NetRefuseChallenge data)=>{
            CloseTween();
        }, true);
    }

    public void OnButtonAccept()
    {
        if ( this.isClosing )
            return;

        if ( this.m_status != Status.None )
            return;

        // Only the uids of filled slots are sent, so the list holds between zero and three
        // entries.
        var stoneList = new List<int>(this.user2P.stoneSlot.Length);

        for ( int ix=0; ix<this.user2P.stoneSlot.Length; ++ix )
        {
            if ( this.user2P.stoneSlot[ix].stone != null )
            {
                stoneList.Add(this.user2P.stoneSlot[ix].stone.uid);
            }
        }

        // With no stones equipped the player must confirm first. Declining leaves status None, so
        // they can still equip stones or refuse.
        if ( stoneList.Count == 0 )
        {
            OpenMessageBox(msgboxEmptyStone, (bool bOK)=>{
                if ( bOK )
                {
                    RequestAccept(stoneList);
                }
            });            
        }
        else
        {
            RequestAccept(stoneList);
        }
    }

    /// <summary>
    /// Starting blocks further buttons and the timeout. On success the challenger's refuse entry is
    /// dropped and the waiting indicator stays on until a network event, such as a match or cancel,
    /// moves the panel on.
    /// </summary>
    private void RequestAccept(List<int> stones)
    {
        m_status = Status.Starting;
        waitingObject.SetActive(true);
                        
        NetAcceptChallenge.Param param = new NetAcceptChallenge.Param();
        param.stoneslot = stones;
        GameNet.Request<NetAcceptChallenge>("acceptChallenge", param, (int error, NetAcceptChallenge data)=>{
            if ( error == 0 )
            {
                s_refuseList.RemoveAll((item)=>{
                    return item.uid == m_useruid;
                });

                waitingObject.SetActive(true);
            }
            else
            {
                // On failure the panel shows the error box and closes once it is dismissed.
                m_status = Status.Closing;
                waitingObject.SetActive(false);

                OpenMessageBox(msgboxChallengeError, (bool bOK)=>{
                    CloseTween();
                });

            }
        }, true);
    }

    public void OnButtonRefuse()
    {
        if ( this.isClosing )
            return;

        if ( this.m_status != Status.None )
            return;
        
        // A hit means this uid was already refused within BlockTime.
        BlockUser blockUser = s_refuseList.Find((item)=>{
            return item.uid == m_useruid;
        });

        // OK blocks the user through Me.AddBlockUser and drops the entry, while Cancel restarts
        // the window by refreshing the time. The refusal is sent in both cases.
        if ( blockUser != null )
        {
            OpenMessageBox(msgboxMatchUserBlock, (bool bOK)=>{
                if ( bOK )
                {
                    PriveRen.Me.AddBlockUser(m_useruid);

                    s_refuseList.RemoveAll((item)=>{
                        return item.uid == m_useruid;
                    });
                }
                else
                {
                    blockUser.time = Time.time;
                }

                RequestRefuse();
            });
        }
        else
        {
            // First refusal: record the uid so a repeat challenge soon after can offer blocking.
            s_refuseList.Add(new BlockUser(m_useruid));
            RequestRefuse();
        }
    }

    void RequestRefuse()
    {
        m_status = Status.Closing;

        this.waitingObject.SetActive(true);

        var param = new PriveRen.Network.NetRefuseChallenge.Param();
        param.status = PriveRen.Network.CHALLENGE_STATUS.CANCEL;

        // The panel closes in every outcome; an error only adds a message box before closing.
        GameNet.Request<NetRefuseChallenge>("refuseChallenge", param, (int error, NetRefuseChallenge data)=>{
            m_status = Status.Closing;
            waitingObject.SetActive(false);

            if ( error == 0 )
            {
                CloseTween();
            }
            else
            {
                m_status = Status.Closing;

                OpenMessageBox(msgboxChallengeError, (bool bOK)=>{
                    CloseTween();
                });
            }

        }, true);
    }



    /// <summary>
    /// The slot handlers pass 1-based numbers, and OpenSelectStone converts them to indices.
    /// </summary>
    public void OnStoneSlot1()
    {
        if ( this.isClosing )
            return;

        if ( this.m_status != Status.None )
            return;

        this.OpenSelectStone(1);
    }

    public void OnStoneSlot2()
    {
        if ( this.isClosing )
            return;

        if ( this.m_status != Status.None )
            return;

        this.OpenSelectStone(2);
    }

    public void OnStoneSlot3()
    {
        if ( this.isClosing )
            return;

        if ( this.m_status != Status.None )
            return;

        this.OpenSelectStone(3);
    }

    /// <summary>
    /// A filled slot opens an unequip popup that clears both the UI and the saved "battle" slot. An
    /// empty slot opens a picker that excludes stones already equipped in the other slots.
    /// </summary>
    private void OpenSelectStone(int slot)
    {
        if ( UISceneManager.popMgr == null )
            return;

        m_selectedSlot = slot;

        var slotix = slot - 1;
        if ( this.user2P.stoneSlot[slotix].stone != null )
        {
            UISceneManager.popMgr.OpenUnequipStone(this.user2P.stoneSlot[slotix].stone, ()=>{
                this.user2P.stoneSlot[slotix].stone = null;
                Me.SetStoneSlot("battle", slotix, null);
            });
        }
        else
        {
            var exceptStones = new List<Stone>();
            for ( int ix=0; ix<this.user2P.stoneSlot.Length; ++ix )
            {
                if ( this.user2P.stoneSlot[ix].stone != null )
                {
                    exceptStones.Add(this.user2P.stoneSlot[ix].stone);
                }
            }

            UISceneManager.popMgr.OpenSelectStone(exceptStones, this.OnSkillChanged);
        }
    }

    /// <summary>
    /// The chosen stone is written to both the UI slot and the saved "battle" slot, keeping the
    /// next OnEnable consistent with this selection.
    /// </summary>
    private void OnSkillChanged(Stone stone)
    {
        if ( m_selectedSlot != 0 )
        {
            this.user2P.stoneSlot[m_selectedSlot-1].stone = stone;
            Me.SetStoneSlot("battle", m_selectedSlot-1, stone);
        }
    }

    /// <summary>
    /// The challenger withdrew: status goes to Closing so input stops, then the panel closes after
    /// the message box.
    /// </summary>
    void OnEventCancelChallenge()
    {
        m_status = Status.Closing;

        OpenMessageBox(msgboxCanceled, (bool bOK)=>{
            CloseTween();        
        });
    }

    void OnNetEventMatch(NetEventMatch data)
    {
    	// Starting is set first so buttons and the Update timeout ignore input while the battle is
    	// set up.
    	m_status = Status.Starting;

	    var matchtype = data.matchtype;

		switch ( matchtype )
        {
			case (int)PriveRen.Network.MusicMatchType.UserRequest:
				{
                    // From inside the play scene, the match and the equipped stones are handed to
                    // UIChallengeScene, and the current play is exited instead of connecting here.
                    if ( m_isPlaying )
                    {
                        if ( UIPlaySceneManager.instance != null )
                        {
                            var stoneList = new List<Stone>(this.user2P.stoneSlot.Length);
                            for ( int ix=0; ix<this.user2P.stoneSlot.Length; ++ix )
                            {
                                if ( this.user2P.stoneSlot[ix].stone != null )
                                {
                                    stoneList.Add(this.user2P.stoneSlot[ix].stone);
                                }
                            }

                            UIChallengeScene.SetChallenge( data, stoneList);
                            UIPlaySceneManager.instance.ExitForChallenge();
                        }
                    }
                    else
                    {
                        // The input wait added here is removed on connection failure, and
                        // StartGame clears all waits before loading the scene.
                        UIInputWait.Add("BattleNet.Enter", false);

                        BattleNet.Connect(data, (bool success)=>{
                            if ( success ) 
                            {
                                var stoneList = new List<Stone>(this.user2P.stoneSlot.Length);
                                for ( int ix=0; ix<this.user2P.stoneSlot.Length; ++ix )
                                {
                                    if ( this.user2P.stoneSlot[ix].stone != null )
                                    {
                                        stoneList.Add(this.user2P.stoneSlot[ix].stone);
                                    }
                                }

                                PriveRen.PlayInfo.InitBattle(true, data, stoneList);

                                StartCoroutine(StartGame());
                            }
                            else
                            {
                                m_status = Status.Closing;
                                UIInputWait.Remove("BattleNet.Enter");
                                // A failed connection also sends "leave" to GameNet before the
                                // error box closes the panel.
                                GameNet.Request("leave", null, null, true);
                                OpenMessageBox(msgboxChallengeError, (bool bOK)=>{
                                    CloseTween();
                                });
                            }
                            
                        });
                    }
                }
				break;

			// Any other match type is treated as an error and closes the panel.
			default:
                m_status = Status.Closing;
                
                OpenMessageBox(msgboxChallengeError, (bool bOK)=>{
                    CloseTween();
                });
				break;
		}

    }

    /// <summary>
    /// The opponent left during setup. Stopping coroutines cancels a pending StartGame, so
    /// PlayScene is not loaded; the player then leaves both GameNet and BattleNet.
    /// </summary>
    void OnBattleNetUserLeave()
    {
        m_status = Status.Closing;
        
        StopAllCoroutines();

        GameNet.Request("leave", null, null, true);

        BattleNet.Leave();

        OpenMessageBox(msgboxMatchUserLeave, (bool bOK)=>{
            CloseTween();
        });
    }

    /// <summary>
    /// Waits the start sound's full length before clearing input waits and loading PlayScene.
    /// </summary>
    IEnumerator StartGame()
    {
        NGUITools.PlaySound(this.startSound);

        yield return new WaitForSeconds(startSound.length);

        UIInputWait.Clear();

        UISceneManager.LoadLevel("PlayScene", false);
    }

    /// <summary>
    /// Instantiates the prefab as a child of this panel and passes the box's OK result to callback
    /// after destroying it. A prefab without UIMessageBox is destroyed at once and reports false.
    /// </summary>
    void OpenMessageBox( UnityEngine.GameObject prefab, Action<bool> callback )
    {
        GameObject go = NGUITools.AddChild( this.gameObject, prefab );
        UIMessageBox uiMessageBox = go.GetComponent<UIMessageBox>();
        if ( uiMessageBox != null )
        {
            uiMessageBox.OpenBox(bOK=>{
                GameObject.Destroy( go );
                if ( callback != null )
                {
                    callback( bOK );
                }
            });
        }
        else
        {
            GameObject.Destroy( go );
            if ( callback != null )
            {
                callback( false );
            }
        }
    }

    private enum Status
    {
        None,
        Starting,
        Closing,
    }
}
