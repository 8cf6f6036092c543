/*
 * Runs the first scene. Awake hides the logo, turns on encrypted prefs, sets the frame-rate policy
 * for each platform and applies the default language. Start creates the network and HTTP manager
 * on first launch, or disconnects when returning to this scene, caps the resolution and plays the
 * logo tween. OnTweenComplete optionally plays the intro movie and loads LoginScene.
 */
using UnityEngine;

using BestHTTP;
using PriveRen;
using PriveRen.Network;
using PriveRen.Notification;

public class UILogoSceneManager : UISceneManager
{
    public UISprite spriteLogo;

    public string movieFile;
    public string apiKey;

    public float soundDelay = 0.5f;

    protected override void Awake()
    {
        base.Awake();

        // 처음 투명하게 보이도록 한다
        if (spriteLogo != null) spriteLogo.alpha = 0.0f;

        GamePrefs.EnableEncryption(true);

        // VResync를 Off시키면 Time.deltaTime 값이 매우 낮아서 최단 15ms 이상의 갱신이 이루어진다
        if (Application.platform == RuntimePlatform.Android)
        {
            // Android follows vsync with no frame cap, iPhone runs at 60 fps without vsync, and
            // other platforms are uncapped.
            QualitySettings.vSyncCount = 1;
            Application.targetFrameRate = -1;

            GameTools.DisableNavUI();
        }
        else if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            QualitySettings.vSyncCount = 0;
            Application.targetFrameRate = 60;
        }
        else
        {
            QualitySettings.vSyncCount = 0;
            Application.targetFrameRate = -1;
        }


        // default language for languaguae switch
        GameApp.ChangeLanguage(null);
    }

    void Start()
    {
        // On first launch the network object is created here, which is what LoginScene checks with
        // IsCreated; when returning with a live connection, it is dropped instead.
        if (GameNet.IsCreated == false)
        {
            // Create Network First
            GameNet.Setup();

            // Http Cache First
            HTTPManager.Setup();
        }
        else if (GameNet.isConnected)
        {
            GameNet.Disconnect();
        }

        GameNet.Clear();

        Screen.sleepTimeout = SleepTimeout.NeverSleep;

        // Caps the width at 1280 and keeps the aspect ratio with integer math; for example,
        // 1920x1080 becomes 1280x720.
        if (Screen.width > 1280)
        {
            int height = Screen.height * 1280 / Screen.width;
            Screen.SetResolution(1280, height, true);
        }


        // OnTweenComplete()가 StartCoroutine되면 Prefab이 파괴되기 때문에 안됨!
        UITweener tween = spriteLogo.GetComponent<UITweener>();

        // Without a tweener on the logo, the scene moves on immediately.
        if (tween != null)
        {
            tween.PlayForward();
        }
        else
        {
            OnTweenComplete();
        }


        PriveRen.Notification.NotificationManager.Clear();
    }

    public void OnTweenComplete()
    {
        if (string.IsNullOrEmpty(movieFile) == false)
        {
            // The movie finishes or is cancelled by input before LoginScene loads.
            Handheld.PlayFullScreenMovie(movieFile, Color.black, FullScreenMovieControlMode.CancelOnInput, FullScreenMovieScalingMode.AspectFit);
        }

        LoadScene("LoginScene", false);
    }

    private void InitLanguage()
    {
    }
}
