/*
 * Drives the main lobby scene. On wake it sends a logged-out user back to the logo scene; on start
 * it enters chat, loads music textures, and then reopens the game-mode panel that matches the last
 * played mode. Mode panels are created lazily as children and hide mainMode while open, restoring
 * it through their close callbacks. While enabled it handles reconnects, relogins, connection
 * failures and duplicate-login events, mostly by showing a message box from a prefab or by
 * returning to the logo scene. The Escape key leads to an exit confirmation when UpdateBackButton
 * does not consume it.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using PriveRen;
using PriveRen.Table;
using PriveRen.Network;

public class UIMainSceneManager : UISceneManager
{
	//--------------------------------------------------------------------------------
	// Inspector Settings
	public UIMainBG			mainBG = null;
	public GameObject		mainMode = null;
	public UIMainSound		mainSound = null;
	public GameObject		chatNotice = null;
	public GameObject		singleModePrefab = null;
	public GameObject		battleModePrefab = null;
    public GameObject       campaignModePrefab = null;
    public GameObject       festivalModePrefab = null;
	public GameObject		msgboxExit = null;
	public GameObject		msgboxNetworkError = null;
    public GameObject       msgboxServerError = null;
    public GameObject       msgboxOverlapError = null;
	public GameObject       msgboxNeedUpdate = null;
    public GameObject       msgboxMusicDataNotice = null;

	//--------------------------------------------------------------------------------
	// private
	private UISingleMode		m_singleMode;
	private UIBattleMode		m_battleMode;
    private UICampaignMode      m_campaignMode;
    private UIFestivalMode      m_festivalMode;

	//--------------------------------------------------------------------------------
	// static
	public static UIMainSceneManager instance
	{
		// Casts the base class's shared instance. The as-cast yields null when the current scene
		// manager is not a UIMainSceneManager.
		get { return s_instance as UIMainSceneManager; }
	}

	//--------------------------------------------------------------------------------
	// from UISceneManager.cs
	protected override void Awake() 
    {
        base.Awake();

        // If the component is disabled after base.Awake, the rest of setup is skipped.
        if(enabled == false)
        {
            return;
        }

        // Without a login the object is deactivated before the scene switch, so Start and the
        // subscriptions in OnEnable do not run.
        if(Me.IsLoggedIn == false)
        {
            gameObject.SetActive(false);
            UnityEngine.SceneManagement.SceneManager.LoadScene("LogoScene");
            return;
		}

		Me.status = UserStatus.StandBy;
        // mainMode stays hidden until LoadMusicTexture finishes and decides what to show.
        mainMode.SetActive(false);		
	}

	protected override void OnDestroy()
	{
		// Frees the music textures and leaves chat before base cleanup. Chat is left only while
		// the network is connected.
		if(GameApp.musicTable != null)
		{
			GameApp.musicTable.ClearMusicTexture();
		}

		if(GameNet.isConnected == true)
		{
			GameChat.Leave();
		}

		base.OnDestroy();
	}

	protected override void OnApplicationPause(bool pauseStatus)
	{
		// from base function
		base.OnApplicationPause(pauseStatus);

		// If the app is paused after a duplicate login was flagged, it quits instead of staying in
		// the background.
		if(pauseStatus == true && GameNet.isOverlap == true)
		{
			Application.Quit();
		}
	}

    void Start()
    {
		IAPManager.InitPurchasing();

		GameChat.Enter();

		// This runs as a coroutine, and the mode panel is chosen only after the download
		// completes.
		StartCoroutine(LoadMusicTexture());

		if(GameApp.gameNews.initialized == false)
		{
			StartCoroutine(GameApp.gameNews.LoadNews());
		}

		if( 
               PlayInfo.lastInfo.gameMode == GameMode.SINGLE
            || PlayInfo.lastInfo.gameMode == GameMode.CAMPAIGN 
            || PlayInfo.lastInfo.gameMode == GameMode.BATTLE
            )
		{
			// The flag is set and flushed before the box opens, so the notice appears at most
			// once.
			bool check = GamePrefs.GetBool("music_data_notice", false);
			if(check == false)
			{
				GamePrefs.SetBool("music_data_notice", true);
				GamePrefs.Flush();

				OpenMessageBox(msgboxMusicDataNotice, null);
			}
		}
	}

	IEnumerator LoadMusicTexture ()
	{
		string url = GameApp.GetUpdateURL(Me.assetVersion);
		// Loads the asset bundle for the user's asset version from the cache, or downloads it,
		// with cache version 1.
		WWW www = WWW.LoadFromCacheOrDownload(url, 1);
		
		yield return www;
		
		if(www.error == null)
		{
			GameApp.musicTable.LoadMusicTexture(www.assetBundle);
			// Unload(false) frees the bundle but keeps the textures already loaded from it.
			www.assetBundle.Unload(false);
		}
		
		www.Dispose();

		// This runs whether or not the download succeeded. It reopens the panel for the last
		// played mode or otherwise shows mainMode. For MISSION it shows mainMode and opens the
		// mission popup through popMgr.
		switch(PlayInfo.lastInfo.gameMode)
		{
		case GameMode.CAMPAIGN:
			OpenCampaignMode();
			break;

		case GameMode.SINGLE:
			OpenSingleMode();
			break;
			
		case GameMode.BATTLE:
			OpenBattleMode();
			break;

		case GameMode.MISSION:
			{
				mainMode.SetActive(true);
				popMgr.OpenMission();
			}
			break;

        case GameMode.FESTIVAL:
            {
                // Festival mode is reopened only while the festival status is neither None nor
                // Closed; otherwise the plain main mode is shown.
                if(FestivalManager.status != FestivalManager.Status.None && FestivalManager.status != FestivalManager.Status.Closed)
                {
                    OpenFestivalMode();
                }
                else
                {
                    mainMode.SetActive(true);
                }
            }
            break;

		default:
			mainMode.SetActive(true);
			break;
		}
	}

	// Events
	void OnEnable()
	{
		// Reconnection is re-enabled every time this component is enabled, and OnNetConnectFailed
		// turns it off again.
		GameNet.Reconnection = true;
		GameNet.onReconnecting += OnNetReconnecting;
		GameNet.onReconnect += OnNetReconnect;
		GameNet.onReconnectFailed += OnNetReconnectFailed;
		GameNet.onError += OnNetError;
		GameNet.onEventLogin += OnNetEventLogin;
		GameNet.onEventOverlap += OnNetEventOverlap;
		GameNet.onConnectFailed += OnNetConnectFailed;

		// The "tool" and "stone" handlers are added to CC here and removed by the same keys in
		// OnDisable.
		CC.Add("tool", OnCommandAction);
        CC.Add("stone", OnCommandCreatStone);
    }

	void OnDisable()
	{
		GameNet.onReconnecting -= OnNetReconnecting;
		GameNet.onReconnect -= OnNetReconnect;
		GameNet.onReconnectFailed -= OnNetReconnectFailed;
		GameNet.onError -= OnNetError;
		GameNet.onEventLogin -= OnNetEventLogin;
		GameNet.onEventOverlap -= OnNetEventOverlap;
		GameNet.onConnectFailed -= OnNetConnectFailed;

		CC.Remove("tool");
        CC.Remove("stone");
    }

    void OnCommandAction(string[] args, Action<string> output)
    {
        LoadScene("ToolScene");
    }

    void OnCommandCreatStone(string[] args, Action<string> output)
    {
        // Expects args[1] as a comma-separated list.
        if(args.Length < 2)
        {
            output("Invalid argument : ex) stone 101");
        }
        else
        {
            // The format is the main skill id, then pairs of secondary values, then an optional
            // count. For "101,3,5,7,2,4", mainskill is 101, the pairs (3,5) and (7,2) are added,
            // and the last value, 4, becomes count. For "101,3,5" count is 0, and for "101,3,5,7"
            // the leftover 7 becomes count.
            string[] subArgs = args[1].Split(',');
            if(subArgs.Length > 0)
            {
                int idx = 0;
                NetCreateStone.Param param = new NetCreateStone.Param();
                param.mainskill = int.Parse(subArgs[idx++]);
                param.subskill = new List<int>();
                while(idx + 1 < subArgs.Length)
                {
                    param.subskill.Add(int.Parse(subArgs[idx++]));
                    param.subskill.Add(int.Parse(subArgs[idx++]));
                }
                param.count = idx < subArgs.Length ? int.Parse(subArgs[idx]) : 0;

                PrimarySkill ps = GameApp.skillTable.Find(param.mainskill);
                if(ps == null)
                {
                    output("primary skill id error !!!");
                    return;
                }

                // Only the first value of each pair, at the even indices, is checked against
                // SecondaryAttribute.
                for(int i = 0; i < param.subskill.Count; i += 2)
                {
                    if(Enum.IsDefined(typeof(SecondaryAttribute), param.subskill[i]) == false)
                    {
                        output("secondary skill id error !!!");
                        return;
                    }
                }

                // On success the returned stone is added to the local user's stones before the
                // result is reported.
                GameNet.Request<NetCreateStone>("createStone", param, (error, data)=>{
                    if(error == 0)
                    {
                        Me.AddUserStone(data.stone);
                        output("stone create success");
                    }
                    else
                    {
                        output("stone create error!!!");
                    }
                }, true);
            }
        }
    }

    void Update()
    {       
        // Escape opens the exit confirmation only when UpdateBackButton returns false, and the app
        // quits only on OK.
        if(Input.GetKeyDown(KeyCode.Escape) == true && UpdateBackButton() == false)
        {
			OpenMessageBox(msgboxExit, (bool bOK)=>{
				if(bOK == true)
				{
					Application.Quit();
				}
			});
        }
    }

    public void OpenCampaignMode()
    {
        if(m_campaignMode == null)
        {
            // The mode panel is created once and reused. mainMode is hidden while the mode is
            // open, and the close callback shows it again. The single, battle and festival openers
            // follow the same pattern.
            GameObject obj = NGUITools.AddChild(gameObject, campaignModePrefab);
            m_campaignMode = obj.GetComponent<UICampaignMode>();
        }

        if(m_campaignMode != null)
        {
            mainMode.SetActive(false);

            m_campaignMode.OpenMode(()=>{
                mainMode.SetActive(true);
            });
        }
    }

	public void OpenSingleMode()
	{
		if(m_singleMode == null)
		{
			GameObject obj = NGUITools.AddChild(gameObject, singleModePrefab);
			m_singleMode = obj.GetComponent<UISingleMode>();
		}

        if(m_singleMode != null)
        {
            mainMode.SetActive(false);

            m_singleMode.OpenMode(()=>{
                mainMode.SetActive(true);
            });
        }
	}
		
	public void OpenBattleMode()
	{
		if(m_battleMode == null)
		{
			GameObject obj = NGUITools.AddChild(gameObject, battleModePrefab);
			m_battleMode = obj.GetComponent<UIBattleMode>();
		}

        if(m_battleMode != null)
        {
            mainMode.SetActive(false);
            m_battleMode.OpenMode(()=>{
                mainMode.SetActive(true);
            });
        }
	}

    public void OpenFestivalMode()
    {
        if(m_festivalMode == null)
        {
            GameObject obj = NGUITools.AddChild(gameObject, festivalModePrefab);
            m_festivalMode = obj.GetComponent<UIFestivalMode>();
        }

        if(m_festivalMode != null)
        {
            mainMode.SetActive(false);
            m_festivalMode.OpenMode(()=>{
                mainMode.SetActive(true);
            });
        }
    }
	
	void OnNetEventLogin(int error, NetLogin data)
	{
		// The checks run in order and each one exits early. A newer app version forces an update
		// prompt. A newer asset version, a device change or a suspended profile each send the user
		// back to the logo scene. Only after these is the error code examined.
		Version gameAppVersion = new Version(data.version.app);
		if(gameAppVersion > GameApp.version)
		{
            OpenMessageBox(msgboxNeedUpdate, (bool bOK)=>{
				if(bOK == true)
				{
					Application.OpenURL(GameApp.storeURL);
				}
				
				// Quits whether or not the user chose to open the store.
				Application.Quit();
			});
			
			return;
		}
		
		if(data.version.asset > Me.assetVersion)
		{
			GameNet.Disconnect();
			LoadScene("LogoScene");
			return;
		}
		
		if(data.devicechange == true)
		{
			GameNet.Disconnect();
			LoadScene("LogoScene");
			return;
		}

        if(data.profile != null && data.profile.status.suspend == true)
        {
			GameNet.Disconnect();
			LoadScene("LogoScene");
			return;
		}
		
		
		if(error == 0)
		{
			// A successful relogin refreshes the local user and re-enters chat.
			Me.Relogin(data);
			GameChat.Enter();
		}
		else
		{
			GameNet.Disconnect();
			LoadScene("LogoScene");
		}
	}

	void OnNetReconnecting()
	{
		// Holds input under the "Reconnecting" key until OnNetReconnect or OnNetReconnectFailed
		// removes it.
		UIInputWait.Add("Reconnecting");
	}

	void OnNetReconnect()
	{
		UIInputWait.Remove("Reconnecting");
	}

	void OnNetReconnectFailed()
	{
		UIInputWait.Remove("Reconnecting");

        // The app quits whichever button closes the box.
        OpenMessageBox(msgboxNetworkError, (bool bOK)=>{
            Application.Quit();
        });
	}

    void OnNetError(string error)
    {
        
    }

	void OnNetConnectFailed(long openTime)
	{
		// Turns reconnection off before returning to the logo scene.
		GameNet.Reconnection = false;
		LoadScene("LogoScene", true);
	}

    void OnNetEventOverlap()
    {
        // Clears all input waits before showing the duplicate-login box, and the app quits however
        // the box is closed.
        UIInputWait.Clear();
        
        OpenMessageBox(msgboxOverlapError, (bool bOK)=>{
            Application.Quit();
        });
    }

	private void OpenMessageBox(GameObject prefab, Action<bool> callback)
	{
		// The box object is destroyed before the callback runs. If the prefab has no UIMessageBox,
		// the object is destroyed at once and the callback, if one was given, receives false.
		GameObject obj = NGUITools.AddChild(gameObject, prefab);
		UIMessageBox box = obj.GetComponent<UIMessageBox>();
		if(box != null)
		{
			box.OpenBox((bool bOK)=>{
				GameObject.Destroy(obj);
                if (callback != null)
				    callback(bOK);
			});
		}
		else
		{
			GameObject.Destroy(obj);
            if (callback != null)
			    callback(false);
		}
	}

	private T OpenPanel<T>(GameObject prefab) where T : Component
	{
		// Instantiates the prefab under this object. If the instance has no T component, it is
		// destroyed and null is returned.
		GameObject obj = NGUITools.AddChild(gameObject, prefab);
        T t = obj.GetComponent<T>();
        if(t == null)
        {
            GameObject.Destroy(obj);
        }

        return t;
	}
}
