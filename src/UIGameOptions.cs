/*
 * Options popup with buttons for account binding, news, settings, language, tutorial, credits,
 * redeem and exit. On enable it hooks the back button and the news notice event and sets each bind
 * marker from the current link state. It also shows the unread news count at once, so the badge is
 * right before the first event arrives. Binding goes through one UIUserAccount instance, created
 * on first need and destroyed on disable.
 */
using UnityEngine;

using PriveRen;

/// <summary>
/// Game options.
/// </summary>
public class UIGameOptions : UIPopupPanel
{
	[System.Serializable]
	public struct SNSButton
	{
		public GameObject		gameObject;
		public GameObject		bindObject;
	}

	[System.Serializable]
	public struct SNSAccount
	{
		public SNSButton		googlePlay;
		public SNSButton		gameCenter;
		public SNSButton		facebook;

		public UIGrid 			buttonGrid;
	}

    [System.Serializable]
    public struct NewComers
    {
        public GameObject   gameObject;
        public UILabel      newsCount;
    }

    [System.Serializable]
    public struct MsgBoxAlreadyBind
    {
		public UILabel			labelTitle;
        public UILabel 			labelAccount;
		public UIMessageBox		msgboxAlreadyBind;

        public void OpenBox(System.Action<bool> callback)
        {
            msgboxAlreadyBind.OpenBox(callback);
        }
    }

    public UIGameOptions.SNSAccount	account;

    public UIMessageBox		msgboxTutorial;
	public GameObject		gameSettings;
    public GameObject       redeemObject;
    public GameObject		languagePrefab;

	public GameObject		userAccountPrefab;

	public UIGameNewsList	newsList;

    public NewComers      newNotices;

	UIUserAccount			m_userAccount;
	GameObject				m_settingLanguage;
	
	void Start()
    {
        // The Google Play and Game Center buttons are swapped by platform only when the player is
        // logged in; on other platforms both keep their scene state. The grid is repositioned so
        // the visible buttons are laid out again.
        if (Me.IsLoggedIn)
        {
            if (Application.platform == RuntimePlatform.Android)
            {
                account.googlePlay.gameObject.SetActive(true);
                account.gameCenter.gameObject.SetActive(false);
            }
            else if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                account.googlePlay.gameObject.SetActive(false);
                account.gameCenter.gameObject.SetActive(true);
            }

            //update
            account.buttonGrid.Reposition();
        }
    }

    void OnEnable()
	{
		UISceneManager.onBackButton += OnButtonClose;
		GameApp.gameNews.onChangeNewsNotice += OnChangNotice;

		account.googlePlay.bindObject.SetActive(Me.links.isBindLink(LinkCode.GP));
		account.gameCenter.bindObject.SetActive(Me.links.isBindLink(LinkCode.GC));
		account.facebook.bindObject.SetActive(Me.links.isBindLink(LinkCode.FB));

		OnChangNotice(GameApp.gameNews.newNoticeCount);

		OpenTween(null);
	}

	void OnDisable()
	{
		UISceneManager.onBackButton -= OnButtonClose;
		GameApp.gameNews.onChangeNewsNotice -= OnChangNotice;

		// User Account is singleton in game options.

		if (m_userAccount != null)
		{
			m_userAccount.gameObject.SetActive(false);
			Destroy(m_userAccount.gameObject);

			m_userAccount = null;
		}
	}

	public void OnButtonClose()
	{
		CloseTween();
	}

	// account events

	public void OnButtonGooglePlay()
	{
        OpenBind(LinkCode.GP);
	}

	public void OnButtonGameCenter()
	{
		// Game Center opens the bind flow only while unbound, so a bound Game Center never reaches
		// the bind info view from this button.
		if (Me.links.isBindLink(LinkCode.GC) == false)
		    OpenBind(LinkCode.GC);
	}

    public void OnButtonFacebook()
	{
		OpenBind(LinkCode.FB);
	}

	public void OnButtonNews()
	{
		newsList.OpenNews();
	}

	public void OnButtonGameSettings()
	{
		gameSettings.SetActive(true);
	}

	public void OnButtonLanguage()
	{
		// The language panel is created once as a child and reactivated on later taps.
		if (m_settingLanguage == null)
			m_settingLanguage = NGUITools.AddChild(gameObject, languagePrefab);

		if (m_settingLanguage != null)
			m_settingLanguage.SetActive(true);
	}

	public void OnButtonTutorial()
	{
		// Only a confirmed box starts the tutorial: the user is marked as playing, tutorial play
		// info is set and PlayScene is loaded.
		msgboxTutorial.OpenBox((bool bOK) => 
		{ 
			if (bOK == true)
			{
				Me.status = UserStatus.Playing;
				PlayInfo.InitTutorial();
				UISceneManager.LoadLevel("PlayScene", false);
			}
		});
	}

	public void OnButtonCredits()
	{
		if (UISceneManager.popMgr != null)
			UISceneManager.popMgr.OpenCredits();		
	}

	public void OnButtonRedeem()
	{
		redeemObject.gameObject.SetActive(true);
	}

	public void OnButtonExit()
	{
		Application.Quit();
	}

	void OnChangNotice(int count)
	{
		// A count of zero or less hides the badge; a count of 3 shows "3".
		if (count > 0)
		{
			newNotices.newsCount.text = count.ToString();
			newNotices.gameObject.SetActive(true);
		}
		else
			newNotices.gameObject.SetActive(false);
	}

	/// <summary>
	/// Creates the account panel lazily. An already bound code opens the info view; otherwise the
	/// bind flow runs, and its success callback turns on the matching bind marker so the options
	/// view is current without reopening.
	/// </summary>
	void OpenBind(LinkCode code)
	{
		if (m_userAccount == null)
		{
			GameObject 	obj = NGUITools.AddChild(gameObject, userAccountPrefab);
			m_userAccount = obj.GetComponent<UIUserAccount>();
		}

		if (m_userAccount != null)
		{
			if (Me.links.isBindLink(code))
				m_userAccount.OpenBindInfo(code);
			else
				m_userAccount.OpenBindAccount(code, (bool success) => 
				{
					if (success == true)
					{
						switch (code)
						{
							case LinkCode.GP:
								account.googlePlay.bindObject.SetActive(true);
							break;
							case LinkCode.GC:
								account.gameCenter.bindObject.SetActive(true);
							break;
							case LinkCode.FB:
								account.facebook.bindObject.SetActive(true);
							break;						
						}
					}
				});
		}
	}
}
