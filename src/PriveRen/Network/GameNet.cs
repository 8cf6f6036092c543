/*
 * Wraps one BestHTTP Socket.IO connection in static state, hosted on a hidden MonoBehaviour that
 * survives scene loads so it receives pause and quit messages. Setup builds the manager with the
 * Prime31 encoder and wires every server message to a handler; Connect opens it with login query
 * parameters, and Reconnect reopens it with whatever parameters are stored. Handlers decode
 * payloads and raise static events or pass them to GameChat. Request methods emit calls whose
 * reply structs sit in s_callList until answered, and calls still pending when a login arrives are
 * replayed one at a time. An overlap message logs out, closes and discards the manager, so Setup
 * must run again before anything is sent.
 */
using System;
using System.Collections.Generic;
using BestHTTP.SocketIO;
using BestHTTP.SocketIO.Events;
using Prime31;
using UnityEngine;
using PlatformSupport.Collections.ObjectModel;


namespace PriveRen.Network
{
    public class GameNet : MonoBehaviour
    {
        /// <summary>
        /// Logger implementation that discards every message: Level always reports None and ignores
        /// assignment, and each log method has an empty body.
        /// </summary>
        class DisableLogger : BestHTTP.Logger.ILogger
        {
            public DisableLogger() { }

            public BestHTTP.Logger.Loglevels Level
            {
                get { return BestHTTP.Logger.Loglevels.None; }
                set { }
            }

            public string FormatVerbose { get; set; }
            public string FormatInfo { get; set; }
            public string FormatWarn { get; set; }
            public string FormatErr { get; set; }
            public string FormatEx { get; set; }

            public void Error(string division, string err)
            { }

            public void Exception(string division, string msg, Exception ex)
            { }

            public void Information(string division, string info)
            { }

            public void Verbose(string division, string verb)
            { }

            public void Warning(string division, string warn)
            { }
        }

        /// <summary>
        /// Lets the Socket.IO manager parse and build packet payloads with Prime31 JSON; Setup
        /// installs it as the manager's Encoder.
        /// </summary>
        class Prime31JsonEncoder : BestHTTP.SocketIO.JsonEncoders.IJsonEncoder
        {
            public Prime31JsonEncoder() { }

            /// <summary>
            /// The `as` cast yields null when the decoded JSON is valid but is not an array, so
            /// callers get null rather than an exception in that case.
            /// </summary>
            public List<object> Decode(string json)
            {
                return Prime31.Json.decode(json) as List<object>;
            }

            public string Encode(List<object> obj)
            {
                return Prime31.Json.encode(obj);
            }
        }

        /// <summary>
        /// Null until Setup runs and set back to null by OnEventOverlap; IsCreated, isConnected and
        /// every Request overload test it before touching the socket.
        /// </summary>
        static BestHTTP.SocketIO.SocketManager s_manager = null;
        static List<object> s_newMsg = new List<object>(50);
        static List<object> s_chatMsg = new List<object>(50);
        static GameNet s_instance;
        /// <summary>
        /// Reply handlers still waiting for their acknowledgement. The structs are boxed into the
        /// set, so Add and Remove match entries by field-by-field value equality rather than by
        /// reference.
        /// </summary>
        static HashSet<ICallback> s_callList = new HashSet<ICallback>();
        const int MaxChatCount = 0;

        /// <summary>
        /// pauseEnable starts true, so backgrounding the app disconnects a logged-in session unless
        /// a caller turns it off.
        /// </summary>
        static GameNet()
        {
            pauseEnable = true;
        }

        public static bool IsCreated
        {
            get { return s_manager != null; }
        }

        public static bool IsLoggedIn { get; private set; }
        public static bool isPause { get; private set; }
        public static bool isConnected { get { return IsCreated && s_manager.State == BestHTTP.SocketIO.SocketManager.States.Open; } }

        /// <summary>
        /// Reads as false and ignores writes while no manager exists, so setting it before Setup
        /// has no effect.
        /// </summary>
        public static bool Reconnection
        {
            get { return IsCreated ? s_manager.Options.Reconnection : false; }
            set
            {
                if (IsCreated)
                    s_manager.Options.Reconnection = value;
            }
        }

        public static bool pauseEnable { get; set; }
        public static bool logEnabled { get { return GameSettings.NetLogEnabled; } }

        /// <summary>
        /// Returns List's struct enumerator, which throws on MoveNext if s_newMsg is changed (for
        /// example by ClearNews) while it is in use.
        /// </summary>
        public static List<object>.Enumerator GetNewChatEnumerator()
        {
            return s_newMsg.GetEnumerator();
        }

        public static int NewsCount { get { return s_newMsg.Count; } }

        public static List<object>.Enumerator GetChatEnumerator()
        {
            return s_chatMsg.GetEnumerator();
        }

        void Awake()
        {
            if (logEnabled)
                Debug.Log("GameNet - Awake");
        }

        void OnApplicationPause(bool pauseStatus)
        {
            GamePause(pauseStatus);
        }

        /// <summary>
        /// On pause the socket is dropped only when enabled, logged in, not already paused, no
        /// in-app purchase is in progress and no overlap has happened. On resume it reconnects only
        /// when this method did the disconnecting, which is what isPause records.
        /// </summary>
        void GamePause(bool pauseStatus)
        {
            if (pauseStatus)
            {
                if (pauseEnable)
                {
                    if (false == IsLoggedIn) return;
                    if (isPause) return;
                    if (IAPManager.IsPurchaseProcessing) return;
                    if (isOverlap) return;

                    if (logEnabled)
                        Debug.Log("GamePause: " + pauseStatus);

                    // Set before Disconnect so the matching resume call sees it and reconnects;
                    // onAppNetPause subscribers run while the socket is still open.
                    isPause = true;
                    if (onAppNetPause != null)
                        onAppNetPause();

                    Disconnect();
                }
            }
            else if (isPause)
            {
                // Cleared before Reconnect so a second resume message does not try to open the
                // manager again.
                isPause = false;
                Reconnect();
            }
        }

        void OnApplicationQuit()
        {
            if (logEnabled)
                Debug.Log("GameNet - OnApplicationQuit");

            if (s_manager != null)
                s_manager.Close();
        }

        public static event Action onConnect;
        public static event Action onConnecting;
        public static event Action<long> onConnectFailed;
        public static event Action onDisconnect;
        public static event Action onReconnect;
        public static event Action onReconnecting;
        public static event Action onReconnectFailed;
        public static event Action<string> onError;
        public static event Action onAppNetPause;
        public static event Action<int, NetLogin> onEventLogin;
        public static event Action<NetEventMatch> onEventMatch;
        public static event Action<NetEventRequestChallenge> onEventChallenge;
        public static event Action onEventCancelChallenge;
        public static event Action<NetEventRefuseChallenge> onEventRefuseChallenge;
        public static event Action<NetEventNewMusicRanking> onEventNewMusicRanking;
        public static event Action<NetEventFestival> onEventFestival;
        public static event Action<NetEventAddFollower> onEventAddFollower;
        public static event Action<NetEventRemoveFollower> onEventRemoveFollower;
        public static event Action<NetEventStamp> onEventGift;

        /// <summary>
        /// A handler added after an overlap has already occurred is invoked at once and is not
        /// stored, so late subscribers still learn of it but are not called on a later overlap.
        /// </summary>
        public static event Action onEventOverlap
        {
            add
            {
                if (s_bOverlap)
                    value();
                else
                    s_eventOverlap += value;
            }
            remove { s_eventOverlap -= value; }
        }
        public static bool isOverlap { get { return s_bOverlap; } }

        private static event Action s_eventOverlap;

        static bool s_bOverlap = false;

        /// <summary>
        /// Binds each Socket.IO message name to its static handler; Setup calls it once for each
        /// new manager.
        /// </summary>
        static void InitEvent(BestHTTP.SocketIO.Socket socket)
        {
            socket.On("connect", OnConnect);
            socket.On("connecting", OnConnecting);
            socket.On("disconnect", OnDisconnect);
            socket.On("error", OnError);
            socket.On("reconnect", OnReconnect);
            socket.On("reconnecting", OnReconnecting);
            socket.On("reconnect_attempt", OnReconnectAttempt);
            socket.On("reconnect_failed", OnReconnectFailed);
            // The catch-all logger is registered only when event logging is on; OnEventLogin
            // checks the same setting so a login payload is not logged twice.
            if (GameSettings.NetEventLogEnabled)
                socket.On("event", OnEvent);
            socket.On("login", OnEventLogin);
            socket.On("event_overlap", OnEventOverlap);
            socket.On("event_chat", OnEventChat);
            socket.On("event_whisper", OnEventWhisper);
            socket.On("event_notice", OnEventNotice);
            socket.On("event_newMusicRanking", OnEventMusicRanking);
            socket.On("event_festival", OnEventFestival);
            socket.On("event_match", OnEventMatch);
            socket.On("event_requestChallenge", OnEventChallenge);
            socket.On("event_cancelChallenge", OnEventCancelChallenge);
            socket.On("event_refuseChallenge", OnEventRefuseChallenge);
            socket.On("event_addFollower", OnEventAddFollower);
            socket.On("event_removeFollower", OnEventRemoveFollower);
            socket.On("event_stamp", OnEventGift);
            // Reset here because a manager discarded after an overlap is replaced through Setup,
            // and the new connection starts with no overlap.
            s_bOverlap = false;
        }

        static void OnConnect(Socket socket, BestHTTP.SocketIO.Packet packet, params object[] args)
        {
            if (logEnabled)
                Debug.Log("connect");

            // Reconnection is enabled only after a connection has succeeded, because Setup creates
            // the manager with it off; a first connect that fails is therefore not retried
            // automatically.
            if (s_manager != null)
            {
                s_manager.Options.Reconnection = true;
                onConnect.fire();
            }
        }

        static void OnDisconnect(Socket socket, BestHTTP.SocketIO.Packet packet, params object[] args)
        {
            if (logEnabled)
                Debug.Log("disconnect");

            // A drop after login is reported as a disconnect; a drop before login is reported as a
            // failed connect with code 0, and after an overlap nothing is raised because the
            // overlap event already covers it.
            if (IsLoggedIn)
                onDisconnect.fire();
            else if (s_bOverlap == false)
                onConnectFailed.fire(0);
        }

        private static void OnError(Socket socket, BestHTTP.SocketIO.Packet packet, params object[] args)
        {
            var error = args[0] as BestHTTP.SocketIO.Error;
            if (logEnabled)
                Debug.LogWarning(error.Message);

            // Server errors can arrive as a quoted number; trimming the quotes lets it parse, for
            // example "\"123\"" becomes 123.
            var str = error.Message.Trim(new[] { '"' });
            long errorCode;
            // A numeric message goes to onConnectFailed only when that event has subscribers;
            // anything else, or a number nobody listens for, is raised through onError with the
            // untrimmed message.
            if (!string.IsNullOrEmpty(str) && Int64.TryParse(str, out errorCode) && onConnectFailed != null)
                onConnectFailed(errorCode);
            else
                onError.fire(error.Message);
        }

        static void OnConnecting(Socket socket, BestHTTP.SocketIO.Packet packet, params object[] args)
        {
            if (logEnabled)
                Debug.Log("connecting...");

            onConnecting.fire();
        }

        static void OnReconnect(Socket socket, BestHTTP.SocketIO.Packet packet, params object[] args)
        {
            if (logEnabled)
                Debug.Log("reconnect");

            if (s_manager != null)
                s_manager.Options.Reconnection = true;

            onReconnect.fire();
        }

        static void OnReconnectAttempt(Socket socket, BestHTTP.SocketIO.Packet packet, params object[] args)
        {
            if (logEnabled)
                Debug.Log("reconnect_attempt");
        }

        static void OnReconnecting(Socket socket, BestHTTP.SocketIO.Packet packet, params object[] args)
        {
            if (logEnabled)
                Debug.Log("reconnecting...");

            onReconnecting.fire();
        }

        static void OnReconnectFailed(Socket socket, BestHTTP.SocketIO.Packet packet, params object[] args)
        {
            if (logEnabled)
                Debug.Log("reconnect_failed");

            onReconnectFailed.fire();
        }

        static void OnEvent(Socket socket, BestHTTP.SocketIO.Packet packet, params object[] args)
        {
            Debug.Log("receive : " + packet.Payload);
        }

        /// <summary>
        /// Login reply: args[0] is the result code and args[1] the NetLogin body. This method also
        /// resumes any requests that were left waiting while the socket was down.
        /// </summary>
        static void OnEventLogin(Socket socket, BestHTTP.SocketIO.Packet packet, params object[] args)
        {
            // Skipped when the catch-all handler is already logging every payload.
            if (logEnabled && false == GameSettings.NetEventLogEnabled)
                Debug.Log("receive : " + packet.Payload);

            if (s_manager == null) return;

            int result = -1;
            NetLogin login = null;

            // Captured before any subscriber runs, so only calls that were already pending when
            // the login arrived are considered for replay.
            bool bRetryCall = s_callList.Count > 0;

            try
            {
                result = Convert.ToInt32(args[0]);
                login = Prime31.Json.decodeObject<NetLogin>(args[1]);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                result = -1;
                login = null;
            }
            // Only result 0 counts as logged in; a decode failure forces -1, so IsLoggedIn is
            // false.
            IsLoggedIn = result == 0;

            // A decoded body is passed on even with a non-zero result so subscribers can read the
            // code; only a missing or unparseable body is treated as a failed connect.
            if (login != null)
                onEventLogin.fire(result, login);
            else
                onConnectFailed.fire(0);

            // Checked again because login subscribers may have cleared s_callList; the queue is a
            // snapshot, so the set can change while the replay runs.
            if (bRetryCall && s_callList.Count > 0)
            {
                var queue = new Queue<ICallback>(s_callList);
                RequestCall(queue);
            }
        }

        /// <summary>
        /// Replays calls one at a time: each is emitted only after the previous acknowledgement has
        /// run. For a queue A, B, C where A has already been answered, A is skipped, B is emitted,
        /// and B's ack handler sends C.
        /// </summary>
        static void RequestCall(Queue<ICallback> callQueue)
        {
            if (s_manager == null) return;

            while (callQueue.Count > 0)
            {
                var call = callQueue.Dequeue();
                // Entries already answered or cleared are no longer in s_callList and are skipped
                // without sending.
                if (s_callList.Contains(call))
                {
                    if (logEnabled)
                        Debug.Log("RequestCall Emit : " + call.method);
                    // If the socket is not open here, nothing is emitted and the rest of the queue
                    // is abandoned; those entries stay in s_callList and are picked up by the next
                    // login.
                    if (isConnected)
                    {
                        s_manager.Socket.Emit(call.method, (socket, packet, args) =>
                        {
                            if (logEnabled)
                                Debug.Log("RequestCall Ack : " + call.method);

                            call.func(socket, packet, args);

                            if (callQueue.Count > 0)
                                RequestCall(callQueue);
                        }, call.param);
                    }
                    // Returns after the first live entry whether or not it was sent; the ack
                    // callback above is what continues the chain.
                    return;
                }
            }
        }

        /// <summary>
        /// Ends the session for good: the login state and pending calls are dropped, and the stored
        /// query parameters are replaced so a later reopen would not reuse them. The manager is
        /// then discarded, so isConnected and every Request do nothing until Setup and Connect run
        /// again.
        /// </summary>
        static void OnEventOverlap(Socket socket, BestHTTP.SocketIO.Packet packet, params object[] args)
        {
            if (logEnabled)
                Debug.Log("overlap");

            if (s_manager == null) return;

            s_bOverlap = true;
            IsLoggedIn = false;
            s_callList.Clear();

            if (IsCreated)
            {
                s_manager.Options.Reconnection = false;
                // Reconnection is turned off before closing so the library does not try to reopen
                // the connection it is about to lose.
                s_manager.Options.AdditionalQueryParams = new ObservableDictionary<string, string>();

                if (s_manager.State != BestHTTP.SocketIO.SocketManager.States.Closed)
                    ((IManager)s_manager).Close(false);

                s_manager = null;
            }

            // Overlap subscribers run after the manager is gone, so they see IsCreated as false.
            if (s_eventOverlap != null)
                s_eventOverlap();
        }

        private static void OnEventChat(Socket socket, BestHTTP.SocketIO.Packet packet, params object[] args)
        {
            var message = Prime31.Json.decodeObject<NetEventChat>(args[0]);
            // Chat messages are stamped from the server's own timestamp, while whispers and
            // notices below are stamped with the current server time on arrival.
            message.time = ServerTime.ToDateTime(message.chattime);
            GameChat.AddChatEvent(message);
        }

        private static void OnEventWhisper(Socket socket, BestHTTP.SocketIO.Packet packet, params object[] args)
        {
            var message = Prime31.Json.decodeObject<NetEventWhisper>(args[0]);
            message.time = ServerTime.Now;
            GameChat.AddWhisper(message);
        }

        private static void OnEventNotice(Socket socket, BestHTTP.SocketIO.Packet packet, params object[] args)
        {
            var message = Prime31.Json.decodeObject<NetEventNotice>(args[0]);
            message.time = ServerTime.Now;
            GameChat.AddChatEvent(message);
        }

        private static void OnEventMusicRanking(Socket socket, BestHTTP.SocketIO.Packet packet, params object[] args)
        {
            var message = Prime31.Json.decodeObject<NetEventNewMusicRanking>(args[0]);
            // Stamped with the device's local clock, unlike the chat handlers above, then
            // forwarded both to GameChat and to onEventNewMusicRanking.
            message.time = DateTime.Now;
            GameChat.AddChatEvent(message);

            if (onEventNewMusicRanking != null)
                onEventNewMusicRanking(message);
        }

        private static void OnEventFestival(Socket socket, BestHTTP.SocketIO.Packet packet, params object[] args)
        {
            var message = Prime31.Json.decodeObject<NetEventFestival>(args[0]);
            if (onEventFestival != null)
                onEventFestival(message);
        }

        private static void OnEventMatch(Socket socket, BestHTTP.SocketIO.Packet packet, params object[] args)
        {
            var message = Prime31.Json.decodeObject<NetEventMatch>(args[0]);
            onEventMatch.fire(message);
        }

        /// <summary>
        /// The payload is decoded only when someone is listening; with no subscriber the challenge
        /// is refused automatically using the player's current status.
        /// </summary>
        static void OnEventChallenge(Socket socket, BestHTTP.SocketIO.Packet packet, params object[] args)
        {
            if (onEventChallenge != null)
            {
                if (logEnabled)
                    Debug.Log("receive : " + packet.Payload);
                var result = Prime31.Json.decodeObject<NetEventRequestChallenge>(args[0]);
                onEventChallenge(result);
            }
            else
            {
                // 받을 수 없는 상황이면 거절
                var refuse = new NetRefuseChallenge.Param();
                refuse.status = (int)Me.status;
                // A null callback means the reply struct is neither added to s_callList nor shown
                // as a wait, so this refusal is fire-and-forget.
                Request<NetRefuseChallenge>("refuseChallenge", refuse, null);
            }
        }

        static void OnEventCancelChallenge(Socket socket, BestHTTP.SocketIO.Packet packet, params object[] args)
        {
            onEventCancelChallenge.fire();
        }

        static void OnEventRefuseChallenge(Socket socket, BestHTTP.SocketIO.Packet packet, params object[] args)
        {
            var result = Prime31.Json.decodeObject<NetEventRefuseChallenge>(args[0]);
            onEventRefuseChallenge.fire(result);
        }

        private static void OnEventAddFollower(Socket socket, BestHTTP.SocketIO.Packet packet, params object[] args)
        {
            var message = Prime31.Json.decodeObject<NetEventAddFollower>(args[0]);
            onEventAddFollower.fire(message);
        }

        private static void OnEventRemoveFollower(Socket socket, BestHTTP.SocketIO.Packet packet, params object[] args)
        {
            var message = Prime31.Json.decodeObject<NetEventRemoveFollower>(args[0]);
            onEventRemoveFollower.fire(message);
        }

        private static void OnEventGift(Socket socket, BestHTTP.SocketIO.Packet packet, params object[] args)
        {
            var message = Prime31.Json.decodeObject<NetEventStamp>(args[0]);
            onEventGift.fire(message);
        }

        #region Internal

        /// <summary>
        /// Common shape of both reply structs so RequestCall can re-emit either kind using the
        /// stored method name and parameters.
        /// </summary>
        interface ICallback
        {
            string method { get; }
            object[] param { get; }
            void func(Socket socket, BestHTTP.SocketIO.Packet packet, params object[] args);
        }

        /// <summary>
        /// Reply handler for calls that only return a result code. Because it is a struct compared
        /// by value, its fields must stay unchanged after construction, or Remove in func will not
        /// find the copy held in s_callList.
        /// </summary>
        struct NetCallBack : ICallback
        {
            public string method { get; private set; }
            public object[] param { get; private set; }

            bool isWait;
            Action<int> callback;

            public NetCallBack(string method, bool isWait, Action<int> callback, params object[] param)
            {
                this.method = method;
                this.param = param;
                this.isWait = isWait;
                this.callback = callback;

                if (GameNet.logEnabled)
                {
                    if (param != null && param.Length > 0)
                        Debug.Log("request - " + method + " : " + Prime31.Json.jsonEncode(param[0]));
                    else
                        Debug.Log("request - " + method);
                }

                // Only calls that have a callback are tracked and can block input; callback-less
                // requests are never replayed after a reconnect.
                if (callback != null)
                {
                    if (isWait)
                        UIInputWait.Add(method, false);
                    s_callList.Add(this);
                }
            }

            public void func(Socket socket, BestHTTP.SocketIO.Packet packet, params object[] args)
            {
                // Removes the tracked copy before the callback runs, so a callback that issues a
                // new request does not see this one as pending.
                s_callList.Remove(this);

                if (callback != null)
                {
                    if (logEnabled)
                        Debug.Log("receive : " + packet.Payload);
                    if (isWait)
                        UIInputWait.Remove(method);
                    var result = Convert.ToInt32(args[0]);
                    callback(result);
                }
            }
        }

        /// <summary>
        /// Reply handler whose second argument is decoded into T when the result code is 0; a
        /// non-zero code yields default(T) without looking at args[1].
        /// </summary>
        struct NetCallBack<T> : ICallback where T : new()
        {
            public string method { get; private set; }
            public object[] param { get; private set; }

            bool isWait;
            Action<int, T> callback;

            public NetCallBack(string method, bool isWait, Action<int, T> callback, params object[] param)
            {
                this.method = method;
                this.param = param;
                this.isWait = isWait;
                this.callback = callback;

                if (GameNet.logEnabled)
                {
                    if (param != null && param.Length > 0)
                        Debug.Log("request - " + method + " : " + Prime31.Json.jsonEncode(param[0]));
                    else
                        Debug.Log("request - " + method);
                }

                if (callback != null)
                {
                    if (isWait)
                        UIInputWait.Add(method, false);

                    s_callList.Add(this);
                }
            }

            public void func(Socket socket, BestHTTP.SocketIO.Packet packet, params object[] args)
            {
                s_callList.Remove(this);

                if (callback != null)
                {
                    if (isWait)
                        UIInputWait.Remove(method);

                    if (logEnabled)
                        Debug.Log("receive : " + packet.Payload);

                    var result = Convert.ToInt32(args[0]);
                    if (result == 0)
                    {
                        // RequestObject uses T = object so the raw argument is passed through
                        // undecoded.
                        if (typeof(T) == typeof(object))
                        {
                            var obj = (T)args[1];
                            callback(result, obj);
                        }
                        else
                        {
                            try
                            {
                                var obj = Prime31.Json.decodeObject<T>(args[1]);
                                callback(result, obj);
                            }
                            catch (Exception e)
                            {
                                Debug.LogException(e);
                                // A body that cannot be decoded is reported as result -1 with
                                // default(T), so callers treat it like a server failure.
                                callback(-1, default(T));
                            }
                        }
                    }
                    else
                    {
                        callback(result, default(T));
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing while a manager exists, so repeated calls keep the current connection.
        /// After an overlap it builds a new manager, which also resets the overlap flag through
        /// InitEvent.
        /// </summary>
        public static void Setup()
        {
            if (s_manager != null) return;

            // Reuses a GameNet already in the scene if one exists, otherwise creates a hidden
            // object kept across scene loads so OnApplicationPause and OnApplicationQuit keep
            // arriving.
            if (s_instance == null)
            {
                var obj = GameObject.Find("Midalix GameNet");
                if (obj != null)
                    s_instance = obj.GetComponent<GameNet>();

                if (s_instance == null)
                {
                    obj = new GameObject("Midalix GameNet");
                    obj.hideFlags = HideFlags.HideAndDontSave;
                    DontDestroyOnLoad(obj);
                    s_instance = obj.AddComponent<GameNet>();
                }
            }

            var uri = new Uri(string.Format("{0}/socket.io/", GameApp.serverURL));
            var option = new SocketOptions();
            option.ConnectWith = BestHTTP.SocketIO.Transports.TransportTypes.WebSocket;
            // Starts with automatic reconnection off; OnConnect turns it on after the first
            // successful connect.
            option.Reconnection = false;
            option.ReconnectionAttempts = 10;
            option.ReconnectionDelay = TimeSpan.FromMilliseconds(1000.0);
            option.ReconnectionDelayMax = TimeSpan.FromMilliseconds(5000.0);
            option.RandomizationFactor = 0.5f;
            option.Timeout = TimeSpan.FromMilliseconds(40000.0);
            // The manager is not opened here; Connect or Reconnect decide when it opens and with
            // which query parameters.
            option.AutoConnect = false;
            option.QueryParamsOnlyForHandshake = true;
            s_manager = new SocketManager(uri, option);

            s_manager.Encoder = new Prime31JsonEncoder(); // Prime31 JSon 파싱 쓰기 위해 지정

            // Handlers must be registered before Open, so no early message is missed.
            InitEvent(s_manager.Socket);
        }

        /// <summary>
        /// Opens only from Initial or Closed; in any other state it just logs an error and leaves
        /// the connection as it is.
        /// </summary>
        public static void Connect(LinkCode linkCode, string linkID, string uuid)
        {
            Setup();

            switch (s_manager.State)
            {
                case SocketManager.States.Initial:
                case SocketManager.States.Closed:
                    {
                        var options = new PlatformSupport.Collections.ObjectModel.ObservableDictionary<string, string>();
                        options.Add("linkcode", linkCode.ToString());
                        options.Add("linkid", linkID);
                        options.Add("uuid", uuid);
                        if (logEnabled)
                            Debug.Log(string.Format("linkcode:{0}, linkid:{1}, uuid:{2}", linkCode, linkID, uuid));

                        // Replaces the whole parameter set, so any play key from a previous
                        // session is not sent on this handshake.
                        s_manager.Options.AdditionalQueryParams = options;
                        s_manager.Open();
                    }
                    break;

                case SocketManager.States.Opening:
                    Debug.LogError("[GameNet] Connect Error - Current Opening");
                    break;

                case SocketManager.States.Open:
                    Debug.LogError("[GameNet] Connect Error - Already Open");
                    break;

                case SocketManager.States.Paused:
                case SocketManager.States.Reconnecting:
                    Debug.LogError("[GameNet] Connect Error - Current " + s_manager.State);
                    break;
            }
        }

        /// <summary>
        /// Reopens a closed manager with the parameters already stored, both the login values from
        /// Connect and any play key from EnterPlay; any other state only logs an error.
        /// </summary>
        public static void Reconnect()
        {
            if (s_manager != null)
            {
                if (s_manager.Options.AdditionalQueryParams.ContainsKey("playkey"))
                {
                    if (logEnabled)
                        Debug.Log("hashkey: " + s_manager.Options.AdditionalQueryParams["playkey"]);

                    // An empty play key is removed rather than sent as an empty value.
                    if (String.IsNullOrEmpty(s_manager.Options.AdditionalQueryParams["playkey"]))
                        s_manager.Options.AdditionalQueryParams.Remove("playkey");
                }

                if (s_manager.State == SocketManager.States.Closed)
                    s_manager.Open();
                else
                    Debug.LogError("SocketManager is not closed !!");
            }
        }

        /// <summary>
        /// Drops queued messages and pending reply handlers, so those callbacks will not run or be
        /// replayed later.
        /// </summary>
        public static void Clear()
        {
            s_newMsg.Clear();
            s_chatMsg.Clear();
            s_callList.Clear();
        }

        /// <summary>
        /// Reconnection is switched off before closing so the library does not immediately reopen
        /// the socket; OnConnect turns it back on after the next successful connect.
        /// </summary>
        public static void Disconnect()
        {
            if (IsCreated)
            {
                s_manager.Options.Reconnection = false;
                if (s_manager.State != SocketManager.States.Closed)
                    ((IManager)s_manager).Close(false);
            }
        }

        /// <summary>
        /// Stores the play key in the handshake query parameters, so it takes effect on the next
        /// open; a null or empty key removes it instead.
        /// </summary>
        public static void EnterPlay(string hashKey)
        {
            if (IsCreated)
            {
                if (String.IsNullOrEmpty(hashKey))
                    s_manager.Options.AdditionalQueryParams.Remove("playkey");
                else
                {
                    if (s_manager.Options.AdditionalQueryParams.ContainsKey("playkey"))
                        s_manager.Options.AdditionalQueryParams["playkey"] = hashKey;
                    else
                        s_manager.Options.AdditionalQueryParams.Add("playkey", hashKey);
                }
            }
        }

        public static void LeavePlay()
        {
            if (IsCreated)
                s_manager.Options.AdditionalQueryParams.Remove("playkey");
        }

        /// <summary>
        /// Moves the new messages into s_chatMsg and then empties it, so both lists end up empty.
        /// </summary>
        public static void ClearNews()
        {
            s_chatMsg.AddRange(s_newMsg);
            if (s_chatMsg.Count > 0)
                s_chatMsg.RemoveRange(0, s_chatMsg.Count);
            s_newMsg.Clear();
        }

        /// <summary>
        /// Does nothing, and never calls back, when no manager exists. When a manager exists but is
        /// not open, a call with a callback is still registered and is sent by the login replay
        /// after the next reconnect.
        /// </summary>
        public static void Request(string method, object param = null, Action<int> callback = null, bool bWaiting = true)
        {
            if (!IsCreated)
                return;

            ICallback call = new NetCallBack(method, bWaiting, callback, param);

            // The reply struct is boxed into call here, a different copy from the one in
            // s_callList; func still removes the tracked entry because the fields are equal.
            if (isConnected)
                s_manager.Socket.Emit(method, call.func, param);
        }

        public static void Request<T>(string method, object param, Action<int, T> callback, bool bWaiting = true) where T : new()
        {
            if (!IsCreated)
                return;

            ICallback call = new NetCallBack<T>(method, bWaiting, callback, param);

            if (isConnected)
                s_manager.Socket.Emit(method, call.func, param);
        }

        /// <summary>
        /// The params array is emitted as separate socket arguments, and these calls always show
        /// the wait indicator.
        /// </summary>
        public static void Request<T>(string method, Action<int, T> callback, params object[] param) where T : new()
        {
            if (!IsCreated)
                return;

            ICallback call = new NetCallBack<T>(method, true, callback, param);

            if (isConnected)
                s_manager.Socket.Emit(method, call.func, param);
        }

        /// <summary>
        /// Uses object as the reply type so the callback receives the second reply argument exactly
        /// as the encoder produced it.
        /// </summary>
        public static void RequestObject(string method, object param, Action<int, object> callback, bool bWaiting = true)
        {
            if (!IsCreated)
                return;

            ICallback call = new NetCallBack<object>(method, bWaiting, callback, param);

            if (isConnected)
                s_manager.Socket.Emit(method, call.func, param);
        }

        #endregion
    }
}
