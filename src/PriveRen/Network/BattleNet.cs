/*
 * Runs a two-player match session over a Socket.IO socket. Connect opens the socket and subscribes
 * to game-server and PlayScore events, local play events go out as "sync" messages, and
 * OnEventSync applies the opponent's messages to the shared BattleRoom. One hidden MonoBehaviour
 * steps LateUpdate through RoomStatus (Connecting, Loading, WaitReady, Playing, WaitResult,
 * Result), and each step advances once the flags it checks in both players' UserStatus are set.
 * Timeouts run from the opponent's last received message, or from the moment the local socket
 * dropped. All state is static, so one session exists at a time, and Leave tears down the socket,
 * handlers and room together.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using PlatformSupport.Collections.ObjectModel;
using BestHTTP.SocketIO;
using BestHTTP.SocketIO.Events;
using BestHTTP.SocketIO.Transports;

namespace PriveRen.Network
{
    /// <summary>
    /// Callers use only the static members. The component instance exists so that the engine calls
    /// LateUpdate and OnApplicationQuit on it.
    /// </summary>
    public class BattleNet : MonoBehaviour
    {
        /// <summary>
        /// LateUpdate handles every value except None, so setting None stops all per-frame room
        /// logic.
        /// </summary>
        public enum RoomStatus : int
        {
            None, Connecting, Loading, WaitReady, Playing, WaitResult, Result
        }

        /// <summary>
        /// Reconnecting makes LateUpdate skip the room steps and run only the reconnect timer.
        /// Clear marks a room the server has finished, so the next disconnect leaves instead of
        /// reconnecting.
        /// </summary>
        public enum NetStatus : int
        {
            Closed, Connecting, Connect, Reconnecting, Clear
        }

        /// <summary>
        /// There is one instance for the local user and one for the opponent. disconnectTime is in
        /// Time.time seconds. For the opponent it is also refreshed on every received sync message,
        /// so there it is effectively the time of last contact.
        /// </summary>
        public class UserStatus
        {
            public float disconnectTime = 0f;
            public bool isConnect = false;
            public bool isDie = false;
            public bool isOnline = false;
            public bool isLeave = false;
            public bool isLoadComplete = false;
            public bool isReady = false;
            public bool isWaitResult = false;
            public bool isSendResult = false;
            public bool isResult = false;
            public bool isVampire = false;
            public PlayResult result = new PlayResult();
        }

        /// <summary>
        /// OnEventSync converts the first argument back to an int and casts it to this enum, so the
        /// declaration order sets the message codes and must be the same on both peers.
        /// </summary>
        private enum SyncMethod : int
        {
            ReqConnect, AckConnect, Loading, LoadImage, LoadComplete, LoadTimeOut, Ready,
            Score, UseStone, Damage, Miss, ActivePassive, RemovePassive, PlayEnd, PlayComplete, PlayFailed, PlayLeave,
            Result, AckResult
        }

        /// <summary>
        /// Holds both players' status, the local PlayScore, and the last snapshot of score, HP and
        /// MP that was sent.
        /// </summary>
        private class BattleRoom
        {
            /// <summary>
            /// Set by LoadReady. Until it is true, ReqConnect is neither sent by
            /// UpdateWaitForStartLoad nor answered in OnEventSync.
            /// </summary>
            public bool isLoadReady = false;

            public UserStatus user = new UserStatus();
            public UserStatus other = new UserStatus();

            /// <summary>
            /// Time.time of the last send. It serves both as the load-progress throttle in
            /// SendLoadProgress and as the score-sync interval in needSync.
            /// </summary>
            private float m_syncTime = 0f;

            private float m_syncHP = 0f;
            private float m_syncMP = 0f;

            /// <summary>
            /// Reusable argument buffers, overwritten before each send. Their lengths match the
            /// counts that GetSyncValues demands on the receiving side.
            /// </summary>
            public object[] param3 = new object[3];
            public object[] param4 = new object[4];
            public object[] param5 = new object[5];

            /// <summary>
            /// Wall-clock time at which the socket dropped. OnConnect compares it with DateTime.Now
            /// to decide whether a reconnect came too late.
            /// </summary>
            public DateTime disconnectTime
            {
                get;
                set;
            }

            /// <summary>
            /// Arrives through PlayScore.onCreate. The sync methods read it, so PlayScore must be
            /// created before any score event is sent.
            /// </summary>
            public PlayScore playScore
            {
                get;
                private set;
            }

            /// <summary>
            /// The score from the last snapshot. needSync compares it with the live score.
            /// </summary>
            public int syncScore
            {
                get;
                private set;
            }

            public float syncHP
            {
                get { return m_syncHP; }
            }

            public float syncMP
            {
                get { return m_syncMP; }
            }

            /// <summary>
            /// True only when more than PlaySyncTime has passed and the score has changed. Example:
            /// last sync at 10.0 s with score 500; at 12.5 s with score 620 this gives true, and at
            /// 12.5 s with score 500 it gives false.
            /// </summary>
            public bool needSync
            {
                get
                {
                    return ((Time.time - m_syncTime) > PlaySyncTime && syncScore != playScore.nScore);
                }
            }

            public float syncTime
            {
                get { return m_syncTime; }
                set { m_syncTime = value; }
            }

            public void SetPlayScore( PlayScore playScore )
            {
                this.playScore = playScore;
            }

            /// <summary>
            /// Takes the snapshot that every outgoing message carries and restarts the sync
            /// interval. Any event send therefore also postpones the next periodic Score message.
            /// </summary>
            public void ResetSync()
            {
                syncScore = playScore.nScore;
                m_syncTime = Time.time;
                m_syncHP = playScore.curHP;
                m_syncMP = playScore.curMP;
            }

            /// <summary>
            /// Applies the damage the opponent reported as healing on the local PlayScore. It is
            /// called only while the local user has the Vampire buff.
            /// </summary>
            public void SetVampireHeal( float damage )
            {
                playScore.SetVampireHeal( damage );
            }

            /// <summary>
            /// Copies the live score into the local result. UpdateWaitForPlayComplete calls it
            /// every frame, so the result always holds the latest score.
            /// </summary>
            public void UpdateSocre()
            {
                user.result.score = playScore.nScore;
            }
        }

        /// <summary>
        /// Window for the opponent's first contact before loading, and for the result exchange.
        /// </summary>
        public const float ConnectionTimeOut = 30f;
        /// <summary>
        /// Used as the socket timeout, the reconnect window, and the opponent silence limit during
        /// loading, ready and play.
        /// </summary>
        public const float TimeOutSeconds = 15f;
        /// <summary>
        /// Interval between repeated ReqConnect sends.
        /// </summary>
        public const float StartSyncTime = 0.5f;
        /// <summary>
        /// Minimum interval between load-progress sends.
        /// </summary>
        public const float LoadSyncTime = 0.2f;
        /// <summary>
        /// Minimum interval between periodic Score sends during play.
        /// </summary>
        public const float PlaySyncTime = 2f;
        public const float ResultSyncTime = 1f;
        /// <summary>
        /// Once this many minutes have passed since Connect, a game-server reconnect no longer
        /// reopens the battle socket.
        /// </summary>
        public const int ReconnectCheckMinutes = 5;

        private static NetStatus s_netStatus = NetStatus.Closed;
        /// <summary>
        /// Left at None by default and set to Connecting by WaitForStartLoad.
        /// </summary>
        private static RoomStatus s_roomStatus;

        private static BattleNet s_instance;
        private static SocketManager s_manager;
        private static BattleRoom s_room;

        /// <summary>
        /// The pending result callback from Connect. While it is non-null, a disconnect or error
        /// means the first connect failed; OnConnect clears it after reporting success.
        /// </summary>
        private static Action<bool> s_onConnect;

        /// <summary>
        /// Set after Open in Connect and checked by OnGameNetConnect against ReconnectCheckMinutes.
        /// </summary>
        private static DateTime s_enterTime;

        /// <summary>
        /// Gates the onDisconnected event, so that event is raised only while the game server is
        /// considered connected.
        /// </summary>
        private static bool s_isGameServerConnected = false;

        /// <summary>
        /// Time.time at which the reconnect wait began.
        /// </summary>
        private float m_waitReconnectTime;
        /// <summary>
        /// Master switch for LateUpdate. Set by WaitForStartLoad and cleared by the timeout paths.
        /// </summary>
        private bool m_bPlaying;

        /// <summary>
        /// Time.time of the last ReqConnect send. It starts at 0, so the first check normally sends
        /// at once.
        /// </summary>
        private float m_sendTime;

        /// <summary>
        /// Leave does not clear these events, so subscribers must detach themselves.
        /// </summary>
        public static event Action onDisconnected;
        public static event Action onLoadTimeOut;
        public static event Action onLoadStart;
        public static event Action<object> onLoadImage;
        public static event Action<float> onLoadProgress;
        public static event Action onLoadComplete;
        public static event Action onLoadLeave;
        public static event Action<bool> onUserConnect;
        public static event Action<bool> onOtherConnect;
        public static event Action onStart;
        public static event Action onStop;
        public static event Action onResult;
        public static event Action onUserTimeOut;
        public static event Action onOtherTimeOut;
        public static event Action onOtherLeave;
        /// <summary>
        /// The arguments are the opponent's score, HP and MP, in the order the senders fill them.
        /// </summary>
        public static event Action<int, float, float> onScore;
        public static event Action onMiss;
        public static event Action<int> onUserStone;
        public static event Action<int, int> onActivePassive;
        public static event Action<int> onRemovePassive;
        public static event Action<int, float, float> onPlayEnd;
        public static event Action onPlayFailed;

        public static bool isConnect
        {
            get { return s_netStatus == NetStatus.Connect; }
        }

        public static RoomStatus roomStatus
        {
            get { return s_roomStatus; }
        }

        /// <summary>
        /// Subscribes every handler, builds the socket and opens it. The callback is invoked once:
        /// with true on the first connect, or with false on error, disconnect, or a failed
        /// game-server reconnect.
        /// </summary>
        public static void Connect(NetEventMatch data, Action<bool> callback)
        {
            // A second Connect without Leave first tears the old session down.
            if (s_manager != null)
            {
                Debug.LogError("BattleNet already opened.");
                Leave();
            }

            s_netStatus = NetStatus.Connecting;
            s_onConnect = callback;

            // The component and room are created only when no instance exists. Leave nulls
            // s_instance, so every session after a Leave gets a fresh room.
            if (s_instance == null)
            {
                // Removes any leftover object with the same name before the new one is made.
                var obj = GameObject.Find("Midalix BattleNet");
                if (obj != null)
                {
                    Debug.LogWarning("GameObject.Find - Midalix BattleNet");
                    GameObject.Destroy(obj);
                }

                if (null == s_instance)
                {
                    obj = new GameObject("Midalix BattleNet");
                    // Keeps the session alive across scene loads.
                    DontDestroyOnLoad(obj);

                    s_instance = obj.AddComponent<BattleNet>();
                }

                s_room = new BattleRoom();
                
                // Sets RoomStatus to Connecting and turns on LateUpdate.
                s_instance.WaitForStartLoad();
            }

            // Both a game-server connect and a reconnect go to OnGameNetConnect.
            GameNet.onConnect += OnGameNetConnect;
            GameNet.onDisconnect += OnGameNetDisconnect;
            GameNet.onReconnect += OnGameNetConnect;

            // onDamageEvent is missing from this list on purpose: SetOtherBuff adds and removes
            // it.
            PlayScore.onCreate += OnInitScore;
            PlayScore.onMissEvent += OnMissEvent;
            PlayScore.onUseStoneEvent += OnUseStoneEvent;
            PlayScore.onActivePassiveBuffEvent += OnActivePassiveEvent;
            PlayScore.onRemovePassiveBuffEvent += OnRemovePassiveEvent;
            PlayScore.onNoteEndEvent += OnPlayEndEvent;
            PlayScore.onPlayComplete += OnPlayComplete;
            PlayScore.onFailedEvent += OnPlayFailed;

            // The address from the match data plus "/socket.io/".
            var uri = new Uri(string.Format("{0}/socket.io/", data.addr));
            var opt = new SocketOptions();
            // Only the WebSocket transport is used.
            opt.ConnectWith = TransportTypes.WebSocket;
            opt.Reconnection = false;
            opt.ReconnectionAttempts = 5;
            opt.ReconnectionDelay = TimeSpan.FromMilliseconds(1000);
            opt.ReconnectionDelayMax = TimeSpan.FromMilliseconds(5000);
            opt.RandomizationFactor = 0.5f;
            // 15 seconds expressed in milliseconds.
            opt.Timeout = TimeSpan.FromMilliseconds(TimeOutSeconds * 1000);
            // With AutoConnect off, the socket connects only when Open is called below.
            opt.AutoConnect = false;
            opt.QueryParamsOnlyForHandshake = true;

            // The room id and user id are sent only in the handshake.
            var queryParams = new ObservableDictionary<string, string>();
            queryParams.Add("roomid", data.roomid);
            queryParams.Add("uid", Me.uid.ToString());
            opt.AdditionalQueryParams = queryParams;
            
            s_manager = new SocketManager(uri, opt);
            s_manager.Socket.On("connect", OnConnect);
            s_manager.Socket.On("disconnect", OnDisconnect);
            s_manager.Socket.On("error", OnError);
            s_manager.Socket.On("event_sync", OnEventSync);
            s_manager.Socket.On("event_disconnect", OnEventUserDisconnect);
            s_manager.Socket.On("event_clear", OnEventClear);
            // Opens the socket; the handlers registered above receive its events.
            s_manager.Open();

            s_enterTime = DateTime.Now;
        }

        /// <summary>
        /// Returns the session to Closed and releases the component, socket and room.
        /// </summary>
        public static void Leave()
        {
            // Makes repeated calls harmless. Leave is reached from several handlers, including
            // during a close.
            if (s_netStatus == NetStatus.Closed)
                return;

            // The status is set to Closed first, so any nested call returns early.
            s_netStatus = NetStatus.Closed;
            s_onConnect = null;
            s_isGameServerConnected = false;

            GameNet.onConnect -= OnGameNetConnect;
            GameNet.onDisconnect -= OnGameNetDisconnect;
            GameNet.onReconnect -= OnGameNetConnect;

            PlayScore.onCreate -= OnInitScore;
            PlayScore.onMissEvent -= OnMissEvent;
            // Removing a delegate that was never added does nothing in C#, so this line is correct
            // whether or not SetOtherBuff subscribed.
            PlayScore.onDamageEvent -= OnDamageEvent;
            PlayScore.onUseStoneEvent -= OnUseStoneEvent;
            PlayScore.onActivePassiveBuffEvent -= OnActivePassiveEvent;
            PlayScore.onRemovePassiveBuffEvent -= OnRemovePassiveEvent;
            PlayScore.onNoteEndEvent -= OnPlayEndEvent;
            PlayScore.onPlayComplete -= OnPlayComplete;
            PlayScore.onFailedEvent -= OnPlayFailed;

            if (s_instance != null)
            {
                // Deactivated before Destroy so LateUpdate stops this frame.
                s_instance.gameObject.SetActive(false);
                GameObject.Destroy(s_instance.gameObject);
                s_instance = null;
            }

            if (s_manager != null)
            {
                // The socket's handlers are detached before Close is called.
                s_manager.Socket.Off();
                s_manager.Close();
                s_manager = null;
            }

            if (GameSettings.NetLogEnabled)
                Debug.Log("battle server destroyed");

            // The room is dropped last; every handler that reads s_room expects it to exist.
            s_room.user = null;
            s_room.other = null;
            s_room = null;
        }

        #region net client events

        /// <summary>
        /// Reopens the battle socket when the game server connects or reconnects. Failure is
        /// reported through the pending callback if the session is too old or the socket is not
        /// closed.
        /// </summary>
        private static void OnGameNetConnect()
        {
            if (s_manager != null)
            {
                s_isGameServerConnected = true;

                // Example: entering six minutes ago gives TotalMinutes of 6, which is at least 5,
                // so the session gives up.
                var passedTime = DateTime.Now - s_enterTime;
                if (passedTime.TotalMinutes >= ReconnectCheckMinutes)
                {
                    // Only a pending Connect is failed and left here; otherwise the method just
                    // returns.
                    if (s_onConnect != null)
                    {
                        s_onConnect(false);
                        BattleNet.Leave();
                    }
                    return;
                }
                
                // Open is valid only from Closed. Any other state is treated as a failure.
                if (s_manager.State == SocketManager.States.Closed)
                {
                    s_manager.Open();
                }
                else
                {
                    Debug.LogWarning("SocketManager is not closed !!");
                    if (s_onConnect != null)
                    {
                        s_onConnect(false);
                        BattleNet.Leave();
                    }
                    return;
                }
            }
        }

        /// <summary>
        /// Closes the battle socket when the game server drops; OnGameNetConnect reopens it later.
        /// </summary>
        private static void OnGameNetDisconnect()
        {
            if (s_manager != null)
            {
                s_isGameServerConnected = false;
                if (s_manager.State != SocketManager.States.Closed)
                    ((IManager)s_manager).Close(false);
            }
        }

        #endregion

        #region net score events
        /// <summary>
        /// Reports success to Connect, and on a reconnect checks that it came within TimeOutSeconds
        /// of the drop.
        /// </summary>
        private static void OnConnect( Socket socket, Packet packet, params object[] args)
        {
            if (GameSettings.NetLogEnabled)
                Debug.Log("battle server connect");

            if (s_onConnect != null)
            {
                s_onConnect(true);
                s_onConnect = null;
            }

            // The reconnect is measured against the wall-clock disconnectTime set in OnDisconnect.
            if (s_netStatus == NetStatus.Reconnecting)
            {
                // 15초간 재연결 못하면 실패
                if ((DateTime.Now - s_room.disconnectTime).TotalSeconds > TimeOutSeconds)
                {
                    // Times out the user and returns, so the status stays Reconnecting.
                    SetUserTimeOut();
                    return;
                }
            }

            s_netStatus = NetStatus.Connect;
            s_isGameServerConnected = true;

            // Raises onUserConnect(true) only on the offline-to-online edge.
            if (!s_room.user.isOnline)
            {
                s_room.user.isOnline = true;
                if (onUserConnect != null)
                    onUserConnect(true);
            }
        }

        /// <summary>
        /// Distinguishes three cases: a failed first connect, a room the server cleared, and a drop
        /// during play that starts the reconnect wait.
        /// </summary>
        private static void OnDisconnect(Socket socket, Packet packet, params object[] args)
        {
            if (GameSettings.NetLogEnabled)
                Debug.Log("battle server diconnect");

            if (s_onConnect != null)
            {
                s_onConnect( false );
                BattleNet.Leave();
                return;
            }
            
            // After event_clear the disconnect ends the session.
            if (s_netStatus == NetStatus.Clear)
            {
                BattleNet.Leave();
            }
            else
            {
                // Marks the user offline once and records Time.time for the user's status.
                if (s_room.user.isOnline)
                {
                    s_room.user.isOnline = false;
                    s_room.user.disconnectTime = Time.time;
                    if (onUserConnect != null)
                        onUserConnect(false);
                }
                // The wait starts only from Connect, so repeated drops while already Reconnecting
                // do not restart the 15-second window.
                if (s_netStatus == NetStatus.Connect)
                {
                    s_netStatus = NetStatus.Reconnecting;
                    s_room.disconnectTime = System.DateTime.Now;
                    s_instance.WaitForReconnect();
                }
            }

            if (s_isGameServerConnected && onDisconnected != null)
                onDisconnected();
        }

        /// <summary>
        /// The server marks the room finished. The next disconnect then goes to Leave instead of
        /// reconnecting.
        /// </summary>
        private static void OnEventClear( Socket socket, Packet packet, params object[] args )
        {
            if (GameSettings.NetEventLogEnabled)
            {
                Debug.Log(packet.Payload);
            }
            s_netStatus = NetStatus.Clear;
            s_manager.Options.Reconnection = false;
        }

        /// <summary>
        /// Only logs unless a Connect is still pending, in which case it fails that Connect and
        /// leaves.
        /// </summary>
        private static void OnError( Socket socket, Packet packet, params object[] args)
        {
            var error = args[0] as Error;
            if (GameSettings.NetLogEnabled)
                Debug.LogWarning(error.ToString());

            if (s_onConnect != null)
            {
                s_onConnect(false);
                BattleNet.Leave();
            }
        }

        /// <summary>
        /// The server reports that the opponent dropped. This starts the opponent silence timers
        /// checked in the LateUpdate steps.
        /// </summary>
        private static void OnEventUserDisconnect( Socket socket, Packet packet, params object[] args )
        {
            if (GameSettings.NetEventLogEnabled)
            {
                Debug.Log(packet.Payload);
            }
            if (s_room.other.isOnline)
            {
                s_room.other.isOnline = false;
                s_room.other.disconnectTime = Time.time;
                if (onOtherConnect != null)
                    onOtherConnect(false);
            }
        }
        #endregion

        #region PlayScore listener

        /// <summary>
        /// Captures the local PlayScore when it is created. It is ignored if no room exists.
        /// </summary>
        private static void OnInitScore(PlayScore playScore)
        {
            if (s_room != null)
                s_room.SetPlayScore(playScore);
        }

        /// <summary>
        /// Every event send follows one pattern: snapshot with ResetSync, fill a buffer with score,
        /// HP and MP plus any extra values, then emit under the matching SyncMethod.
        /// </summary>
        private static void OnMissEvent()
        {
            s_room.ResetSync();
            s_room.param3[0] = s_room.syncScore;
            s_room.param3[1] = s_room.syncHP;
            s_room.param3[2] = s_room.syncMP;
            s_manager.Socket.Emit("sync", SyncMethod.Miss, s_room.param3);
        }

        /// <summary>
        /// Subscribed only while the opponent has the Vampire buff, so damage is reported only to
        /// an opponent that can heal from it.
        /// </summary>
        private static void OnDamageEvent(float damage)
        {
            s_room.ResetSync();
            s_room.param4[0] = s_room.syncScore;
            s_room.param4[1] = s_room.syncHP;
            s_room.param4[2] = s_room.syncMP;
            s_room.param4[3] = damage;
            s_manager.Socket.Emit("sync", SyncMethod.Damage, s_room.param4);
        }

        /// <summary>
        /// Only the slot id is sent; the Stone object stays local.
        /// </summary>
        private static void OnUseStoneEvent(int slotid, Stone stone)
        {
            s_room.ResetSync();
            s_room.param4[0] = s_room.syncScore;
            s_room.param4[1] = s_room.syncHP;
            s_room.param4[2] = s_room.syncMP;
            s_room.param4[3] = slotid;
            s_manager.Socket.Emit("sync", SyncMethod.UseStone, s_room.param4);
        }

        /// <summary>
        /// The attribute is sent as its int value.
        /// </summary>
        private static void OnActivePassiveEvent( SecondaryAttribute attr, int value)
        {
            s_room.ResetSync();
            s_room.param5[0] = s_room.syncScore;
            s_room.param5[1] = s_room.syncHP;
            s_room.param5[2] = s_room.syncMP;
            s_room.param5[3] = (int)attr;
            s_room.param5[4] = value;
            s_manager.Socket.Emit("sync", SyncMethod.ActivePassive, s_room.param5);
        }

        private static void OnRemovePassiveEvent(SecondaryAttribute attr)
        {
            s_room.ResetSync();
            s_room.param4[0] = s_room.syncScore;
            s_room.param4[1] = s_room.syncHP;
            s_room.param4[2] = s_room.syncMP;
            s_room.param4[3] = (int)attr;
            s_manager.Socket.Emit("sync", SyncMethod.RemovePassive, s_room.param4);
        }

        /// <summary>
        /// The receiver passes these values to onPlayEnd instead of onScore.
        /// </summary>
        private static void OnPlayEndEvent()
        {
            s_room.ResetSync();
            s_room.param3[0] = s_room.syncScore;
            s_room.param3[1] = s_room.syncHP;
            s_room.param3[2] = s_room.syncMP;
            s_manager.Socket.Emit("sync", SyncMethod.PlayEnd, s_room.param3);
        }

        /// <summary>
        /// The local play finished successfully. The result waits for the exchange, and the
        /// periodic Score sync stops because finish is true.
        /// </summary>
        private static void OnPlayComplete(PlayScore playScore)
        {
            s_room.user.isWaitResult = true;
            s_room.user.result.finish = true;
            s_manager.Socket.Emit("sync", SyncMethod.PlayComplete);
        }

        /// <summary>
        /// The local play failed. result.finish is false, so UpdateWaitForPlayComplete keeps
        /// sending Score syncs while needSync holds.
        /// </summary>
        private static void OnPlayFailed( PlayScore playScore )
        {
            s_room.user.isDie = true;
            s_room.user.isWaitResult = true;
            s_room.user.result.finish = false;
            s_manager.Socket.Emit("sync", SyncMethod.PlayFailed);
        }

        #endregion

        #region client events

        /// <summary>
        /// Gives the play-side user objects both status objects.
        /// </summary>
        public static void EnterPlay()
        {
            if (s_room != null)
            {
                PlayInfo.playUser.SetBattleUser(s_room.user);
                PlayInfo.matchUser.SetBattleUser(s_room.other);
            }
        }

        /// <summary>
        /// Opens the connect handshake and starts the opponent's 30-second first-contact window
        /// from now.
        /// </summary>
        public static void LoadReady()
        {
            if (GameSettings.NetEventLogEnabled)
                Debug.Log("LoadReady");

            if (s_room != null)
            {
                s_room.isLoadReady = true;
                s_room.other.disconnectTime = Time.time;
            }
        }

        /// <summary>
        /// The receiver passes the list, as it arrives in args[1], to onLoadImage.
        /// </summary>
        public static void SendLoadImage( List<string> images )
        {
            if (GameSettings.NetEventLogEnabled)
                Debug.Log("SendLoadImage");

            if (s_room != null)
            {
                s_manager.Socket.Emit("sync", SyncMethod.LoadImage, images);
            }
        }

        /// <summary>
        /// Throttled to one send per LoadSyncTime, except that a value of 1 or more always goes
        /// out. Example: 0.456 is sent as 45, which the receiver turns back into 0.45.
        /// </summary>
        public static void SendLoadProgress(float value)
        {
            if (s_manager != null)
            {
                if (value >= 1f || (Time.time - s_room.syncTime) > LoadSyncTime)
                {
                    s_room.syncTime = Time.time;
                    s_manager.Socket.Emit("sync", SyncMethod.Loading, (int)(value * 100f));
                }
            }
        }

        /// <summary>
        /// UpdateWaitForLoading waits until both players' isLoadComplete flags are true.
        /// </summary>
        public static void SendLoadComplete()
        {
            if (GameSettings.NetEventLogEnabled)
                Debug.Log("SendLoadComplete");

            if (s_room != null)
            {
                s_room.user.isLoadComplete = true;
                s_manager.Socket.Emit("sync", SyncMethod.LoadComplete);
            }
        }

        /// <summary>
        /// UpdateWaitForReady waits until both players' isReady flags are true.
        /// </summary>
        public static void SendReady()
        {
            if (GameSettings.NetEventLogEnabled)
                Debug.Log("SendReady");

            if (s_room != null)
            {
                s_room.user.isReady = true;
                s_manager.Socket.Emit("sync", SyncMethod.Ready);
            }
        }

        /// <summary>
        /// Moves the room straight to WaitResult. The opponent's PlayLeave handler marks both sides
        /// as waiting for the result.
        /// </summary>
        public static void SendLeave()
        {
            if (GameSettings.NetEventLogEnabled)
                Debug.Log("SendLeave");

            if (s_room != null)
            {
                s_room.user.isLeave = true;
                s_roomStatus = RoomStatus.WaitResult;
                s_room.user.isWaitResult = true;
                s_manager.Socket.Emit("sync", SyncMethod.PlayLeave);
            }
        }

        /// <summary>
        /// Builds the result from the given score and sends it as bytes. The opponent decodes it
        /// from the packet attachment and answers with AckResult, which sets user.isResult.
        /// </summary>
        public static void SendResult( PlayScore playScore )
        {
            if (s_room != null)
            {
                s_room.user.isSendResult = true;
                s_room.user.isWaitResult = true;
                s_room.user.result = new PlayResult( playScore );
                s_manager.Socket.Emit( "sync", SyncMethod.Result, s_room.user.result.ToBytes() );
            }
        }

        /// <summary>
        /// Only the Vampire buff is tracked. It decides whether incoming Damage messages heal the
        /// local user.
        /// </summary>
        public static void SetUserBuff(SecondaryAttribute attr, bool value)
        {
            if (attr == SecondaryAttribute.Vampire)
                s_room.user.isVampire = value;
        }

        /// <summary>
        /// The flag check guarantees OnDamageEvent is added or removed at most once, so repeated
        /// calls with the same value do not stack subscriptions.
        /// </summary>
        public static void SetOtherBuff( SecondaryAttribute attr, bool value )
        {
            if (attr == SecondaryAttribute.Vampire)
            {
                if (value )
                {
                    if (!s_room.other.isVampire)
                    {
                        PlayScore.onDamageEvent += OnDamageEvent;
                        s_room.other.isVampire = true;
                    }
                }
                else
                {
                    if (s_room.other.isVampire)
                    {
                        PlayScore.onDamageEvent -= OnDamageEvent;
                        s_room.other.isVampire = false;
                    }
                }
            }
        }

        #endregion

        #region server events

        /// <summary>
        /// Applies one opponent message. Any message, even one without arguments, counts as a sign
        /// of life.
        /// </summary>
        private static void OnEventSync( Socket socket, Packet packet, params object[] args )
        {
            if (GameSettings.NetEventLogEnabled)
                Debug.Log(string.Format("receive : {0}", packet.Payload));
            
            // Refreshing this time resets every opponent timeout used in the LateUpdate steps.
            s_room.other.disconnectTime = Time.time;
            if (!s_room.other.isOnline)
            {
                s_room.other.isOnline = true;
                if (onOtherConnect != null)
                    onOtherConnect(true);
            }

            // A message with no arguments only refreshes liveness.
            if (args == null || args.Length == 0)
                return;

            var sync = (SyncMethod)Convert.ToInt32( args[0] );
            switch ( sync )
            {
                // Answers only once the local load is ready. Before that, the opponent keeps
                // resending every StartSyncTime.
                case SyncMethod.ReqConnect:
                    if (s_room.isLoadReady)
                    {
                        s_room.user.isConnect = true;
                        s_room.other.isConnect = true;
                        s_manager.Socket.Emit("sync", SyncMethod.AckConnect);
                    }
                    break;
                // Either side receiving ReqConnect or AckConnect leaves both flags true, which
                // releases UpdateWaitForStartLoad.
                case SyncMethod.AckConnect:
                    s_room.other.isConnect = true;
                    s_room.user.isConnect = true;
                    break;

                case SyncMethod.Loading:
                    if (args.Length < 2)
                        break;
                    if (null != onLoadProgress)
                        onLoadProgress(Convert.ToInt32(args[1]) * 0.01f);
                    break;
                case SyncMethod.LoadImage:
                    if (args.Length < 2)
                        break;
                    if (onLoadImage != null)
                        onLoadImage(args[1]);
                    break;
                case SyncMethod.LoadComplete:
                    s_room.other.isLoadComplete = true;
                    break;
                // The opponent gave up loading. RoomStatus None halts the LateUpdate room steps.
                case SyncMethod.LoadTimeOut:
                    s_roomStatus = RoomStatus.None;
                    s_room.other.isOnline = false;
                    if (null != onLoadTimeOut)
                        onLoadTimeOut();
                    break;
                case SyncMethod.Ready:
                    s_room.other.isReady = true;
                    break;

                // The score and sync messages below carry score, HP and MP first. A payload
                // shorter than the required count is dropped by GetSyncValues.
                case SyncMethod.Score:
                    {
                        var values = GetSyncValues(args, 3);
                        if (values == null)
                            break;
                        s_room.other.result.score = Convert.ToInt32( values[0] );
                        if (null != onScore)
                            onScore(s_room.other.result.score, Convert.ToSingle(values[1]), Convert.ToSingle(values[2]));
                    }
                    break;
                case SyncMethod.Miss:
                    {
                        var values = GetSyncValues(args, 3);
                        if (values == null)
                            break;
                        s_room.other.result.score = Convert.ToInt32(values[0]);
                        if (null != onScore)
                            onScore(s_room.other.result.score, Convert.ToSingle(values[1]), Convert.ToSingle(values[2]));
                        if (onMiss != null)
                            onMiss();
                    }
                    break;
                case SyncMethod.Damage:
                    {
                        var values = GetSyncValues(args, 4);
                        if (values == null)
                            break;
                        s_room.other.result.score = Convert.ToInt32(values[0]);
                        if (null != onScore)
                            onScore( s_room.other.result.score, Convert.ToSingle(values[1]), Convert.ToSingle(values[2]) );
                        // Heals only while the local user has Vampire, using the damage the
                        // opponent reported.
                        if (s_room.user.isVampire)
                        {
                            var ip_damage = Convert.ToSingle(values[3]);
                            s_room.SetVampireHeal(ip_damage);
                        }
                    }
                    break;
                case SyncMethod.UseStone:
                    {
                        var values = GetSyncValues(args, 4);
                        if (values == null)
                            break;
                        s_room.other.result.score = Convert.ToInt32(values[0]);
                        if (null != onScore)
                            onScore(s_room.other.result.score, Convert.ToSingle(values[1]), Convert.ToSingle(values[2]));
                        if (onUserStone != null)
                            onUserStone(Convert.ToInt32(values[3]));
                    }
                    break;
                case SyncMethod.ActivePassive:
                    {
                        var values = GetSyncValues(args, 5);
                        if (values == null)
                            break;
                        s_room.other.result.score = Convert.ToInt32(values[0]);
                        if (null != onScore)
                            onScore(s_room.other.result.score, Convert.ToSingle(values[1]), Convert.ToSingle(values[2]));
                        if (onActivePassive != null)
                            onActivePassive(Convert.ToInt32(values[3]), Convert.ToInt32(values[4]));
                    }
                    break;
                case SyncMethod.RemovePassive:
                    {
                        var values = GetSyncValues(args, 4);
                        if (values == null)
                            break;
                        s_room.other.result.score = Convert.ToInt32(values[0]);
                        if (null != onScore)
                            onScore(s_room.other.result.score, Convert.ToSingle(values[1]), Convert.ToSingle(values[2]));
                        if (onRemovePassive != null)
                            onRemovePassive(Convert.ToInt32(values[3]));
                    }
                    break;
                // Records the final score but raises onPlayEnd instead of onScore.
                case SyncMethod.PlayEnd:
                    {
                        var values = GetSyncValues(args, 3);
                        if (values == null)
                            break;
                        s_room.other.result.score = Convert.ToInt32(values[0]);
                        if (null != onPlayEnd)
                            onPlayEnd(Convert.ToInt32(values[0]), Convert.ToSingle(values[1]), Convert.ToSingle(values[2]));
                    }
                    break;
                case SyncMethod.PlayComplete:
                    s_room.other.isWaitResult = true;
                    s_room.other.result.finish = true;
                    break;
                
                // Also sets the local user's isWaitResult, so the playing step ends without the
                // local play finishing.
                case SyncMethod.PlayFailed:
                    s_room.user.isWaitResult = true;
                    s_room.other.isDie = true;
                    s_room.other.isWaitResult = true;
                    s_room.other.result.finish = false;

                    if (null != onPlayFailed)
                        onPlayFailed();
                    break;

                // As with PlayFailed, both sides are marked as waiting, which ends the playing
                // step.
                case SyncMethod.PlayLeave:
                    s_room.user.isWaitResult = true;
                    s_room.other.isLeave = true;
                    s_room.other.isWaitResult = true;
                    if (onOtherLeave != null)
                        onOtherLeave();
                    break;
                // The result travels as a binary attachment. Without one, the message is ignored
                // and no ack is sent.
                case SyncMethod.Result:
                    if (packet.Attachments == null || packet.Attachments.Count == 0 || packet.Attachments[0] == null)
                        break;
                    s_room.other.isWaitResult = true;
                    s_room.other.isSendResult = true;
                    s_room.other.isResult = true;
                    s_room.other.result = PlayResult.FromBytes(packet.Attachments[0]);
                    s_manager.Socket.Emit("sync", SyncMethod.AckResult);
                    // If the local result was not sent yet, it is sent now from the current
                    // PlayScore, so a result from either side completes the exchange.
                    if (!s_room.user.isSendResult)
                        SendResult( s_room.playScore );
                    break;

                // The opponent confirmed that it received the local result.
                case SyncMethod.AckResult:
                    s_room.user.isResult = true;
                    break;
            }
        }
        #endregion

        /// <summary>
        /// Returns the list in args[1] only if it holds at least count items, otherwise null.
        /// Example: Damage needs 4, so a list of 3 is rejected.
        /// </summary>
        private static List<object> GetSyncValues(object[] args, int count)
        {
            if (args.Length < 2)
                return null;
            var values = args[1] as List<object>;
            if (values == null || values.Count < count)
                return null;
            return values;
        }

        /// <summary>
        /// Starts the 15-second window that UpdateWaitForReconnect checks.
        /// </summary>
        private void WaitForReconnect()
        {
            m_waitReconnectTime = Time.time;
        }

        /// <summary>
        /// Resets the per-frame state for a new session.
        /// </summary>
        private void WaitForStartLoad()
        {
            m_bPlaying = true;
            s_roomStatus = RoomStatus.Connecting;
            m_sendTime = 0f;
        }

        #region MonoBehaviour.Methods

        /// <summary>
        /// Closes the socket when the application exits.
        /// </summary>
        private void OnApplicationQuit()
        {
            if (s_manager != null)
            {
                s_manager.Close();
            }
        }

        /// <summary>
        /// Runs the state machine once per frame. Each step either advances RoomStatus when both
        /// sides' flags agree, or ends play on an opponent timeout.
        /// </summary>
        private void LateUpdate()
        {
            if (!m_bPlaying)
                return;

            // While reconnecting, the room steps are paused and opponent timeouts are not checked.
            if (s_netStatus == NetStatus.Reconnecting)
            {
                UpdateWaitForReconnect();
                return;
            }
            
            if (s_room != null)
            {
                switch (s_roomStatus)
                {
                    case RoomStatus.Connecting:
                        UpdateWaitForStartLoad();
                        break;

                    case RoomStatus.Loading:
                        UpdateWaitForLoading();
                        break;

                    case RoomStatus.WaitReady:
                        UpdateWaitForReady();
                        break;

                    case RoomStatus.Playing:
                        UpdateWaitForPlayComplete();
                        break;

                    case RoomStatus.WaitResult:
                        UpdateWaitForResult();
                        break;
                }
            }
        }
        #endregion

        /// <summary>
        /// Runs every frame while Reconnecting and gives up after the window passes.
        /// </summary>
        private void UpdateWaitForReconnect()
        {
            // 15초간 소켓 재연결 못하면 실패
            if ((Time.time - m_waitReconnectTime) > TimeOutSeconds)
            {
                m_bPlaying = false;
                SetUserTimeOut();
            }
        }

        /// <summary>
        /// Repeats ReqConnect until both sides are connected. It fails if the opponent stays silent
        /// for ConnectionTimeOut after LoadReady.
        /// </summary>
        private void UpdateWaitForStartLoad()
        {
            if (s_room.isLoadReady)
            {
                if (s_room.user.isConnect && s_room.other.isConnect)
                {
                    if (onLoadStart != null)
                        onLoadStart();
                    s_roomStatus = RoomStatus.Loading;
                }

                if (Time.time - m_sendTime > StartSyncTime)
                {
                    m_sendTime = Time.time;
                    s_manager.Socket.Emit( "sync", SyncMethod.ReqConnect );
                }

                // This timeout applies only while the local user is online, so a local drop is
                // never blamed on the opponent.
                if (s_room.user.isOnline && !s_room.other.isOnline && ((Time.time - s_room.other.disconnectTime) > ConnectionTimeOut))
                {
                    s_manager.Socket.Emit("sync", SyncMethod.LoadTimeOut);
                    if (onLoadTimeOut != null)
                        onLoadTimeOut();
                    m_bPlaying = false;
                }
            }
        }

        /// <summary>
        /// Advances to WaitReady once both sides report load complete. Opponent silence longer than
        /// TimeOutSeconds ends the session with LoadTimeOut.
        /// </summary>
        private void UpdateWaitForLoading()
        {
            if (s_room.user.isLoadComplete && s_room.other.isLoadComplete)
            {
                if (onLoadComplete != null)
                    onLoadComplete();
                s_roomStatus = RoomStatus.WaitReady;
            }
            if (s_room.user.isOnline && !s_room.other.isOnline && ((Time.time - s_room.other.disconnectTime) > TimeOutSeconds))
            {
                s_manager.Socket.Emit("sync", SyncMethod.LoadTimeOut);
                if (onLoadTimeOut != null)
                    onLoadTimeOut();
                m_bPlaying = false;
            }
        }

        /// <summary>
        /// Advances to Playing and raises onStart once both sides are ready. It uses the same
        /// opponent silence check as loading.
        /// </summary>
        private void UpdateWaitForReady()
        {
            if (s_room.user.isReady && s_room.other.isReady)
            {
                if (onStart != null)
                    onStart();
                s_roomStatus = RoomStatus.Playing;
            }
            if (s_room.user.isOnline && !s_room.other.isOnline && ((Time.time - s_room.other.disconnectTime) > TimeOutSeconds))
            {
                s_manager.Socket.Emit("sync", SyncMethod.LoadTimeOut);
                if (onLoadTimeOut != null)
                    onLoadTimeOut();
                m_bPlaying = false;
            }
        }

        /// <summary>
        /// Ends play when both sides are waiting for the result. Otherwise it checks opponent
        /// silence and sends periodic Score syncs.
        /// </summary>
        private void UpdateWaitForPlayComplete()
        {
            s_room.UpdateSocre();

            if (s_room.user.isWaitResult && s_room.other.isWaitResult)
            {
                if (onStop != null)
                    onStop();
                s_roomStatus = RoomStatus.WaitResult;
                return;
            }

            // While the opponent is offline, score syncs pause; after TimeOutSeconds of silence
            // the opponent is timed out.
            if (s_room.user.isOnline && !s_room.other.isOnline )
            {
                if (Time.time - s_room.other.disconnectTime > TimeOutSeconds)
                    SetOtherTimeOut();
                return;
            }

            // Sends a Score update only while the local play is unfinished and needSync holds, for
            // example every 2 s while the score changes.
            if ( !s_room.user.result.finish && s_room.needSync )
            {
                s_room.ResetSync();
                s_room.param3[0] = s_room.syncScore;
                s_room.param3[1] = s_room.syncHP;
                s_room.param3[2] = s_room.syncMP;
                s_manager.Socket.Emit("sync", SyncMethod.Score, s_room.param3);
            }
        }

        /// <summary>
        /// Finishes when both results are acknowledged.
        /// </summary>
        private void UpdateWaitForResult()
        {
            if (s_room.user.isResult && s_room.other.isResult)
            {
                if (null != onResult)
                    onResult();
                s_roomStatus = RoomStatus.Result;
                return;
            }

            // Once the local result is acknowledged, or while the opponent is offline, the
            // opponent gets ConnectionTimeOut seconds since its last message before it is timed
            // out.
            if (s_room.user.isResult || (s_room.user.isOnline && !s_room.other.isOnline))
            {
                if (Time.time - s_room.other.disconnectTime > ConnectionTimeOut)
                    SetOtherTimeOut();
            }
        }

        /// <summary>
        /// Marks both players offline and raises onUserTimeOut. RoomStatus is left unchanged.
        /// </summary>
        private static void SetUserTimeOut()
        {
            s_instance.StopAllCoroutines();
            s_room.user.isOnline = false;
            s_room.other.isOnline = false;
            if (onUserTimeOut != null)
                onUserTimeOut();
        }

        /// <summary>
        /// Sets RoomStatus to None, which halts the LateUpdate room steps. The opponent is marked
        /// as having left before onOtherTimeOut is raised.
        /// </summary>
        private static void SetOtherTimeOut()
        {
            s_instance.StopAllCoroutines();
            s_roomStatus = RoomStatus.None;
            s_room.other.isOnline = false;
            s_room.other.isLeave = true;
            if (null != onOtherTimeOut)
                onOtherTimeOut();
        }
    }
}
