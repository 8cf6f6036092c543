/*
 * Runs the login scene. Once Start has run and the intro video's first frame is ready, it connects
 * with a stored account, a social login or a guest fallback, then handles the server's login
 * reply. OnNetLogin checks the app version and suspension, then runs the asset update. After that
 * it saves the credentials and calls Me.Login with NextScene, or it starts account creation or a
 * reconnect. GameNet events are subscribed in OnEnable and removed in OnDisable or NextScene. The
 * m_bConnecting and m_bConneced flags decide which network failures open an error box. Fatal paths
 * open a box whose callback quits the app.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System;
using System.Collections;

using PriveRen;
using PriveRen.Network;
using PriveRen.Notification;
using PriveRen.SocialPlatforms;
using PriveRen.Table;

public class UILoginSceneManager : UISceneManager
{
    public MediaPlayerCtrl mediaPlayer;
    public UIGameUpdate gameUpdate;
    public UICreateAccount createAccount;
    public UILabel labelVersion;
    public GameObject testServerObj;
    public GameObject screenObject;
    public GameObject guestObject;
    public GameObject objConnecting;
    public GameObject objLogging;
    public GameObject objLoading;
    public UIServerMaintenance serverMaintenance;
    public GameObject msgboxExit;
    public GameObject msgboxNetworkError;
    public GameObject msgboxServerError;
    public GameObject msgboxOverlapError;
    public GameObject msgboxNeedUpdate;
    public GameObject msgboxUpdateError;
    public GameObject msgboxAccountSuspendRefund;
    public GameObject msgboxAccountSuspendHacking;

    /// <summary>
    /// The social user behind the current connect attempt. It stays null when connecting with a
    /// saved account, so a successful login does not re-save, and a missing account leads to
    /// Reconnect instead of account creation.
    /// </summary>
    private ISocialUser  m_connectUser  = null;

    /// <summary>
    /// Set when account creation begins so that NextScene sends a new user to PlayScene with the
    /// tutorial instead of MainScene.
    /// </summary>
    private bool m_bRegisteUser = false;
    /// <summary>
    /// True from the onConnecting event until a login reply, failure or error; the connect-failed
    /// and error handlers act only while it is set.
    /// </summary>
    private bool m_bConnecting = false;
    /// <summary>
    /// True after onConnect. OnNetDisconnect shows the network error only while it is set, so code
    /// that disconnects on purpose clears it first.
    /// </summary>
    private bool m_bConneced = false;
    /// <summary>
    /// Set when the account is suspended, so that sending the app to the background quits it.
    /// </summary>
    private bool m_bAppQuit = false;
    /// <summary>
    /// Together with m_bStarted this ensures InitConnect runs once: whichever of Start and
    /// OnVideoReady happens second makes the call.
    /// </summary>
    private bool m_bVideoReady = false;
    private bool m_bStarted = false;


    /// <summary>
    /// Finds the manager in the scene on first access and caches it in the shared base-class field;
    /// if that field already holds a different manager type, the cast returns null.
    /// </summary>
    public static UILoginSceneManager instance
    {
        get {
            if (UISceneManager.s_instance == null) UISceneManager.s_instance = GameObject.FindObjectOfType(typeof(UILoginSceneManager)) as UILoginSceneManager;
            return UISceneManager.s_instance as UILoginSceneManager;
        }
    }



    protected override void Awake()
    {
        base.Awake();

        // 게임이 처음부터 시작됬으면...
        if (GameNet.IsCreated == false)
        {
            // The network object is created by the logo scene, so opening this scene directly
            // sends the player there first, and the return skips the setup below.
            SceneManager.LoadScene("LogoScene");
            return;
        }

        // All login panels stay hidden until InitConnect runs after the video is ready.
        screenObject.SetActive(false);
        gameUpdate.gameObject.SetActive(false);
        createAccount.gameObject.SetActive(false);
        objConnecting.SetActive(false);
        objLoading.SetActive(false);
        guestObject.SetActive(false);

        if (GameSettings.ServerType == GameSettings.GameServerType.TestServer)
        {
            testServerObj.SetActive(true);
        }
        else
        {
            testServerObj.SetActive(false);
        }
        labelVersion.text = string.Format("Version {0}", GameApp.version);

        m_bVideoReady = false;
        // The first-frame event drives the start of the connection, together with Start.
        mediaPlayer.OnVideoFirstFrameReady = new MediaPlayerCtrl.VideoFirstFrameReady(OnVideoReady);

        Me.status = UserStatus.Logging;
    }

    void Start()
    {
        if (m_bVideoReady)
        {
            InitConnect();
        }
        m_bStarted = true;
    }

    private void OnVideoReady()
    {
        m_bVideoReady = true;
        // Unregisters the callback so a repeated first-frame event cannot connect twice.
        mediaPlayer.OnVideoFirstFrameReady = null;
        if (m_bStarted)
        {
            InitConnect();
        }
    }

    private void InitConnect()
    {
        AudioSource audio = this.gameObject.GetComponent<AudioSource>();
        if (audio != null)
        {
            audio.Play();
        }

        screenObject.SetActive(true);

        // When a social platform is configured, its SDK is initialized first and ConnectServer
        // runs as its completion callback; otherwise the connection starts at once.
        if (GameApp.platformLinkCode != LinkCode.NO)
        {

            SocialConnect.InitSocial(GameApp.platformLinkCode, ConnectServer);
            
        }
        else
        {
            ConnectServer();
        }
    }

    void OnEnable()
    {
        // Pause handling and automatic reconnection are turned off during login; OnDisable turns
        // them back on.
        GameNet.pauseEnable = false;
        GameNet.Reconnection = false;
        GameNet.onConnect += OnNetConnect;
        GameNet.onConnectFailed += OnNetConnectFailed;
        GameNet.onConnecting += OnNetConnecting;
        GameNet.onDisconnect += OnNetDisconnect;
        GameNet.onError += OnNetError;

        GameNet.onEventLogin += OnNetLogin;
        GameNet.onEventOverlap += OnNetEventOverlap;
    }

    void OnDisable()
    {
        GameNet.pauseEnable = true;
        GameNet.Reconnection = true;
        GameNet.onConnect -= OnNetConnect;
        GameNet.onConnectFailed -= OnNetConnectFailed;
        GameNet.onConnecting -= OnNetConnecting;
        GameNet.onDisconnect -= OnNetDisconnect;
        GameNet.onError -= OnNetError;

        GameNet.onEventLogin -= OnNetLogin;
        GameNet.onEventOverlap -= OnNetEventOverlap;
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            // UpdateBackButton returning false means no open popup handled the back key, so the
            // exit confirmation is shown.
            if (UpdateBackButton() == false)
            {
                // MessagBox를 띄운다
                OpenMessageBox(msgboxExit, delegate(bool bOK)
                {
                    if (bOK)
                    {
                        AppQuit();
                    }
                });
            }
        }
    }

    protected override void OnApplicationPause(bool pauseStatus)
    {
        base.OnApplicationPause(pauseStatus);

        if (pauseStatus)
        {
            // After a duplicate-login event or an account suspension, going to the background ends
            // the app instead of pausing it.
            if (GameNet.isOverlap || m_bAppQuit)
            {

                Application.Quit();
                return;
            }
        }
    }


    private void ConnectServer()
    {
        Debug.Log("LoginScene.Connect Server...");

        // Cleared so a login that uses the saved account does not re-save or recreate with a stale
        // social user.
        m_connectUser = null;

        objConnecting.SetActive(true);

        if (GameApp.localUser.hasAccount)
        {
            // A stored account connects with its saved link code and ID, without any social login.
            GameNet.Connect(GameApp.localUser.linkCode, GameApp.localUser.linkID, GameApp.uuid);
        }
        else
        {
            ConnectSocial();
        }
    }

    // ConnectServer()에서 호출하며 이미 ISocialUser가 있는 경우이다.
    private void ConnectSocial()
    {
        Debug.Log("LoginScene.ConnectSocial : " + GameApp.platformLinkCode);

        ISocialConnect social = SocialConnect.GetConnect(GameApp.platformLinkCode);

        // 소셜 로그인이 되어있으면...
        if (social.IsLoggedIn)
        {
            // 소셜ID를 이용해서 로그인을 한다.
            m_connectUser = social.localUser;
            GameNet.Connect(social.localUser.linkCode, social.localUser.id, GameApp.uuid);
        }
        else
        {
            // A failed social login falls back to a delayed guest connection rather than stopping.
            social.Login(delegate(bool success)
            {
                if (success)
                {
                    Debug.LogWarning("LoginScene.ConnectSocial : Login Success.");

                    // 소셜ID를 이용해서 로그인을 한다.
                    m_connectUser = social.localUser;
                    GameNet.Connect(social.localUser.linkCode, social.localUser.id, GameApp.uuid);
                }
                else
                {
                    Debug.LogWarning("LoginScene.ConnectSocial : Login Failed");

                    // 소셜 로그인 자체가 실패하면 게스트로 임시로 연결을 한다.
                    StartCoroutine(ConnectGuest());
                }
            });
        }
    }

    /// <summary>
    /// After half a second it checks the social session again and uses it if it is now logged in;
    /// otherwise it connects with the local user of the LinkCode.NO connector as a guest.
    /// </summary>
    private IEnumerator ConnectGuest()
    {
        yield return new WaitForSeconds(0.5f);


        ISocialConnect social = SocialConnect.GetConnect(GameApp.platformLinkCode);
        if (social.IsLoggedIn)
        {
            m_connectUser = social.localUser;
            GameNet.Connect(m_connectUser.linkCode, m_connectUser.id, GameApp.uuid);
        }
        else
        {
            ISocialConnect no = SocialConnect.GetConnect(LinkCode.NO);

            // 소셜ID를 이용해서 로그인을 한다.
            m_connectUser = no.localUser;
            GameNet.Connect(m_connectUser.linkCode, m_connectUser.id, GameApp.uuid);
        }
        
    }

    /// <summary>
    /// Looks up the country code first, then opens the account-creation panel with the social user,
    /// device UUID and country. A successful creation leads back into OnNetLogin, and a failure
    /// quits through an error box.
    /// </summary>
    private void RequestCreate(ISocialUser socialUser)
    {
        Debug.Log("LoginScene.Request Geography..");

        StartCoroutine(Geography.GetCountry(delegate(string countryCode)
        {
            // Set before the panel opens so the later NextScene call knows this is a new account.
            m_bRegisteUser = true;
            Debug.Log("LoginScene.Request Create..");

            // 유저 닉네임, 이미지URL, 국가정보를 입력해야 함
            createAccount.OpenUserInfo(socialUser, GameApp.uuid, countryCode, delegate(bool success)
            {
                if (success)
                {
                    // 계정이 등록되면 OnNetLogin() 다시 호출됨
                }
                else
                {
                    m_bRegisteUser = false;
                    OpenMessageBox(msgboxServerError, delegate(bool bOK)
                    {
                        AppQuit();
                    });
                }
            });
        }));
    }


    /// <summary>
    /// Guest login hides the choice buttons, shows the logging indicator and connects with the
    /// LinkCode.NO local user.
    /// </summary>
    public void OnButtonLoginGuest()
    {
        guestObject.SetActive(false);
        objLogging.SetActive(true);

        ISocialConnect no = SocialConnect.GetConnect(LinkCode.NO);

        // 소셜ID를 이용해서 로그인을 한다.
        m_connectUser = no.localUser;
        GameNet.Connect(no.localUser.linkCode, no.localUser.id, GameApp.uuid);
    }

    public void OnButtonLoginFacebook()
    {
        guestObject.SetActive(false);
        objLogging.SetActive(true);

        ISocialConnect social = SocialConnect.GetConnect(LinkCode.FB);
        // On a failed Facebook login the logging indicator is hidden and the guest and login
        // choice is shown again.
        social.Login(delegate(bool success)
        {
            if (success)
            {
                // 소셜ID를 이용해서 로그인을 한다.
                m_connectUser = social.localUser;
                GameNet.Connect(social.localUser.linkCode, social.localUser.id, GameApp.uuid);
            }
            else
            {
                objLogging.SetActive(false);
                guestObject.SetActive(true);
            }
        });
    }

    // 게임 종료
    private void AppQuit()
    {
        Application.Quit();
    }

    // Tutorial이 필요하던가, Apprication.onUnload()이벤트가 발생되기까지 이런 처리가 필요하다.
    private void NextScene()
    {
        // GameNet이 존재하는 한 이벤트 처리를 한다.
        if (GameNet.isConnected)
        {
            m_connectUser = null;
            GameNet.onConnect -= OnNetConnect;
            GameNet.onConnectFailed -= OnNetConnectFailed;
            GameNet.onConnecting -= OnNetConnecting;
            GameNet.onDisconnect -= OnNetDisconnect;
            GameNet.onError -= OnNetError;

            GameNet.onEventLogin -= OnNetLogin;
            GameNet.onEventOverlap -= OnNetEventOverlap;


            // 처음 만들었으면... NewUser, UserSetting, Tutorial...
            if (m_bRegisteUser)
            {
                m_bRegisteUser = false;
                // A newly registered account gets the tutorial set up and goes to PlayScene;
                // everyone else goes to MainScene.
                PlayInfo.InitTutorial();
                StartCoroutine(LoadSceneAsync("PlayScene"));
            }
            else
            {
                StartCoroutine(LoadSceneAsync("MainScene"));
            }
        }
    }

    private IEnumerator LoadSceneAsync(string levelName)
    {
        // Waits half a second, then blocks input under the "LoadLevel" key while the scene loads
        // and removes the block once loading completes.
        yield return new WaitForSeconds(0.5f);

        UIInputWait.Add("LoadLevel", false);
        AsyncOperation async = SceneManager.LoadSceneAsync(levelName);
        yield return async;
        UIInputWait.Remove("LoadLevel");
    }

    private void OnNetLogin(int error, NetLogin data)
    {
        // Any login reply ends the connecting phase, so later connect-failed or error events no
        // longer open boxes.
        m_bConnecting = false;
        objLogging.SetActive(false);
        objConnecting.SetActive(false);


        // A reply without an app version is treated as a server error.
        if (data.version == null || data.version.app == null)
        {
            OpenMessageBox(msgboxServerError, delegate(bool bOK)
            {
                AppQuit();
            });
            return;
        }

        // For example, a server app version of 1.2.0 against a local 1.1.5 forces the update box;
        // an equal or older server version continues.
        Version appVer = new Version(data.version.app);
        if (appVer > GameApp.version)
        {
            // 최신 버전으로 업데이트 후 실행해야 합니다. 업데이트 받으러 가시겠습니까?
            OpenMessageBox(msgboxNeedUpdate, delegate(bool bOK)
            {
                if (bOK)
                {
                    // 마켓으로 이동
                    Application.OpenURL(GameApp.storeURL);
                }
                // The app quits whatever the answer is, after opening the store page only on OK.
                AppQuit();
            });
            return;
        }

        // 정지 상태이면 환불로 인한 블락인지 해킹으로 인한 블락인가?
        if (data.profile != null && data.profile.status.suspend && data.profile.status.reason != null)
        {
            // Both flags are set before Disconnect, so the disconnect does not raise the
            // network-error box and a later pause quits the app.
            m_bAppQuit = true;
            m_bConneced = false;
            GameNet.Disconnect();

            // A refund reason is checked before a hacking reason; a suspension that has neither
            // shows the generic server error.
            if (data.profile.status.reason.refund > 0)
            {
                OpenMessageBox(msgboxAccountSuspendRefund, delegate(bool bOK)
                {
                    AppQuit();
                });
            }
            else if (data.profile.status.reason.hack > 0)
            {
                OpenMessageBox(msgboxAccountSuspendHacking, delegate(bool bOK)
                {
                    AppQuit();
                });
            }
            else
            {
                OpenMessageBox(msgboxServerError, delegate(bool bOK)
                {
                    AppQuit();
                });
            }
            return;
        }

        // The asset update runs before the login error code is examined, so even a missing-account
        // reply first downloads assets.
        gameUpdate.StartUpdate(data.version.asset, delegate(bool success)
        {
            if (success)
            {
                switch (error)
                {
                    case 0:
                        {
                            Debug.Log("LoginScene.Login Success..");
                            // 접속을 성공했으면 Login에 사용했던 정보로 다시 Save한다.
                            if (m_connectUser != null)
                            {
                                // Saves the social credentials that worked, so the next launch
                                // takes the stored-account path in ConnectServer.
                                GameApp.localUser.Save(m_connectUser.linkCode, m_connectUser.id);
                            }

                            objLoading.SetActive(true);
                            // Me.Login calls NextScene when it finishes.
                            Me.Login(data, false, NextScene);
                        }
                        break;

                    // 만약, 로그인 정보가 서버 DB에서 없어졌다면 이 유저는 계정이 없다고 나온다.
                    // 강제로 AccessToken을 Clear할 필요가 있다.
                    case 1:
                        {
                            Debug.Log("LoginScene.Login Failed : Can't User");
                            // With a social user, the stale local data is cleared and account
                            // creation starts. Without one, the saved credentials matched no
                            // account, so they are cleared and the whole connection is retried.
                            if (m_connectUser != null)
                            {
                                GameApp.localUser.Clear();
                                RequestCreate(m_connectUser);
                            }
                            else
                            {
                                Debug.LogWarningFormat("Can't found user : {0}, {1}", GameApp.localUser.linkCode, GameApp.localUser.linkID);

                                // 유저 로그인이 완전히 실패하면 게스트로 임시로 연결을 한다.
                                GameApp.localUser.Clear();
                                StartCoroutine(Reconnect());
                            }
                        }
                        break;

                    default:
                        {
                            Debug.Log("LoginScene.Login Failed : Server Error");
                            OpenMessageBox(msgboxServerError, delegate(bool bOK)
                            {
                                AppQuit();
                            });
                        }
                        break;
                }
            }
            else
            {
                Debug.Log("LoginScene.Update Failed !");
                OpenMessageBox(msgboxUpdateError, delegate(bool bOK)
                {
                    // Only OK quits; any other answer just closes the box.
                    if (bOK) AppQuit();
                });
            }
        });
    }

    /// <summary>
    /// Clears both flags before Disconnect so the deliberate disconnect is not reported. After
    /// another half second it restarts from ConnectServer, which now sees the cleared local user.
    /// </summary>
    private IEnumerator Reconnect()
    {
        Debug.Log("LoginScene.Reconnect...");

        yield return new WaitForSeconds(0.1f);

        m_bConneced = false;
        m_bConnecting = false;
        GameNet.Disconnect();
        yield return new WaitForSeconds(0.5f);

        ConnectServer();
    }

    private void OnNetConnecting()
    {
        Debug.Log("LoginScene.OnNetConnecting");
        m_bConnecting = true;
    }

    /// <summary>
    /// A duplicate-login event always ends in quitting, and OnApplicationPause also quits while
    /// GameNet.isOverlap is set.
    /// </summary>
    private void OnNetEventOverlap()
    {
        Debug.Log("LoginScene.OnNetEventOverlap");
        m_bConneced = false;
        m_bConnecting = false;

        UIInputWait.Clear();
        OpenMessageBox(msgboxOverlapError, delegate(bool bOK)
        {
            AppQuit();
        });
    }

    private void OnNetDisconnect()
    {
        Debug.LogFormat("LoginScene.OnNetDisconnect... : m_bConnected({0})", m_bConneced);

        UIInputWait.Clear();
        // A disconnect before onConnect has fired is ignored here; failures during connecting are
        // handled by OnNetConnectFailed and OnNetError.
        if (m_bConneced)
        {
            objConnecting.SetActive(false);
            m_bConneced = false;
            m_bConnecting = false;

            OpenMessageBox(msgboxNetworkError, delegate(bool bOK)
            {
                AppQuit();
            });
        }
    }

    private void OnNetConnect()
    {
        Debug.Log("LoginScene.OnNetConnect");
        m_bConneced = true;
    }

    private void OnNetConnectFailed(long openTime)
    {
        Debug.Log("LoginScene.OnNetConnectFailed");

        // Reacts only while a connect attempt is in progress.
        if (m_bConnecting)
        {
            UIInputWait.Clear();
            objConnecting.SetActive(false);
            m_bConnecting = false;

            // The failure carries the server's reopen time; a future time means maintenance and
            // opens the countdown panel. When that panel closes, the logo scene reloads if the
            // reopen time has passed, and the app quits otherwise.
            DateTime openDateTime = ServerTime.ToDateTime(openTime);
            if (openDateTime > DateTime.UtcNow)
            {
                serverMaintenance.OpenPanel(openDateTime, delegate()
                {
                    if (DateTime.UtcNow >= openDateTime)
                    {
                        SceneManager.LoadScene("LogoScene");
                    }
                    else
                    {
                        AppQuit();
                    }
                });
            }
            else
            {
                // 알수 없는 서버 문제가 발생되었습니다.
                OpenMessageBox(msgboxServerError, delegate(bool bOK)
                {
                    AppQuit();
                });
            }
        }
    }

    private void OnNetError(string error)
    {
        Debug.Log("LoginScene.OnNetError");
        // Network errors are shown only while a connect attempt is in progress.
        if (m_bConnecting)
        {
            UIInputWait.Clear();
            objConnecting.SetActive(false);
            m_bConnecting = false;

            Debug.LogWarning(error);

            OpenMessageBox(msgboxNetworkError, delegate(bool bOK)
            {
                AppQuit();
            });
        }
    }

    /// <summary>
    /// Creates the prefab as a child of this object. When the box answers, the instance is
    /// destroyed and the answer is forwarded. If the prefab has no UIMessageBox, it is destroyed
    /// and the callback gets false at once.
    /// </summary>
    private void OpenMessageBox(GameObject prefab, Action<bool> callback)
    {
        GameObject obj = NGUITools.AddChild(this.gameObject, prefab);
        UIMessageBox msg = obj.GetComponent<UIMessageBox>();
        if (msg != null)
        {
            msg.OpenBox(delegate (bool bOK)
            {
                GameObject.Destroy(obj);
                if (callback != null)
                {
                    callback(bOK);
                }
            });
        }
        else
        {
            GameObject.Destroy(obj);

            if (callback != null)
            {
                callback(false);
            }
        }
    }
}
