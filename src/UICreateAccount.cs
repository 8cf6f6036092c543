/*
 * Account-creation panel that OpenUserInfo fills from a social user, storing the uuid and a result
 * callback. The player edits the name and the country through child pickers. OnButtonRegister
 * checks the name length, then RequestCreate sends "createUser" with the panel's current values.
 * The reply either hides the panel and reports true or false to the callback, or opens a message
 * box and keeps the panel open.
 */
using UnityEngine;
using System;
using PriveRen;
using PriveRen.Network;
using PriveRen.SocialPlatforms;

public class UICreateAccount : MonoBehaviour {
	[Serializable]
	public class UserInfo
    {
		public UIUserPhoto	userPhoto;
	    public UIInput		inputName;
		public UISprite		spriteCountry;
    }
	public UserInfo userInfo;

	public GameObject selectCountryPrefab;
	public GameObject selectLanguagePrefab;
	public GameObject msgboxBadUsernamePrefab;
	public GameObject msgboxInvalidUsernamePrefab;
    public GameObject msgboxRegistError;
    
    /// <summary>
    /// Set by OpenUserInfo and cleared in OnDisable; RequestCreate reads it without a null check,
    /// so OpenUserInfo must run before registering.
    /// </summary>
    ISocialUser m_socialUser;
	Action<bool> m_callback;

	GameObject	m_language;

    string m_uuid = string.Empty;

    class FacebookProfile
    {
        public string id;
        public string name;
        public string locale;
    }

	string inputName
	{
		get { return userInfo.inputName.value; }
        set { userInfo.inputName.value = value; }
    }
	string countryCode
	{
		get	{ return userInfo.spriteCountry.spriteName; }
		set	
		{
			userInfo.spriteCountry.spriteName = value; 
			userInfo.spriteCountry.MakePixelPerfect();
		}
	}
	/// <summary>
	/// Holds the photo image string; OpenUserInfo generates one when the social user has none, and
	/// it is sent as the account image.
	/// </summary>
	string userImage
	{
		get;
        set;
	}

	void Awake()
	{
	}

    void OnDisable()
    {
        m_socialUser = null;
    }

    public void OpenUserInfo(ISocialUser user, string uuid, string country_code, Action<bool> callback)
    {
        gameObject.SetActive(true);

        m_socialUser = user;
        m_uuid = uuid;
		 
		userImage = string.IsNullOrEmpty(user.image) ? PhotoColor.GenerateImage() : user.image;
		inputName = user.name;
		countryCode = country_code;
		userInfo.userPhoto.SetImage(userImage, inputName);
		m_callback = callback;
    }
        
    public void OnInputSubmit()
    {
        // Trims the typed text and writes it back, so leading or trailing spaces never reach the
        // length check or the server; the photo is then redrawn with the new name.
        inputName = UIInput.current.value.Trim();
        userInfo.userPhoto.SetImage(userImage, inputName);

		if(countryCode == "UN")
			OnButtonCountry();
	}
	
	public void OnButtonCountry()
	{
		// Each call creates a fresh picker under this panel; a prefab without UISelectCountry is
		// destroyed at once instead of shown.
		GameObject obj = NGUITools.AddChild(gameObject, selectCountryPrefab);
		UISelectCountry selectCountry = obj.GetComponent<UISelectCountry>();
		
		if(selectCountry != null)
		{
			selectCountry.onSelected += OnCountrySelected;
			obj.SetActive(true);
		}
		else
		{
			Destroy(obj);
		}
    }
    
    public void OnCountrySelected(string _countryName, string _countryCode)
    {
		countryCode = _countryCode;
    }
    
    public void OnButtonLanguage()
    {
		// The language picker is created once and reused; later presses only reactivate it.
		if(m_language == null)
			m_language = NGUITools.AddChild(gameObject, selectLanguagePrefab);

        if (m_language != null)
            m_language.SetActive(true);
    }
    
    public void OnButtonFacebook()
    {
    }
    
    public void OnButtonRegister()
    {
		int length = 0;
  
		// Length counts UTF-16 chars, so only 2 to 16 passes: "ab" is sent, while "a", a 17-char
		// name, or null/empty (length 0) opens the invalid-name box.
		if(!string.IsNullOrEmpty(inputName))
			length = inputName.ToCharArray().Length;


		if(length == 0 || length < 2 || length > 16)
		{
			OpenMessageBox(msgboxInvalidUsernamePrefab);
		}
		else
		{
			RequestCreate();
		}
    }

    void RequestCreate()
    {
		NetCreateUser.Param param = new NetCreateUser.Param();
		
		param.name		= inputName;
		param.image		= userImage;
		param.nation	= countryCode;
		param.uuid		= m_uuid;

		param.link.linkcode	= m_socialUser.linkCode.ToString();
		// With LinkCode.NO, the link id falls back to the device uuid instead of the social
		// account id.
		param.link.linkid	= (m_socialUser.linkCode == LinkCode.NO) ? m_uuid : m_socialUser.id;
		param.link.linkdata	= m_socialUser.linkData;

		GameNet.Request<NetCreateUser>("createUser", param, 
		delegate(int error, NetCreateUser data) 
		{
			switch(error)
			{
			// Codes 0 and 1 both close the panel, reporting true and false respectively. Code 2
			// shows the bad-username box, and any other code shows the generic error box.
			case 0:
				gameObject.SetActive(false);

				if(m_callback != null)
                	m_callback(true);

				break;
				
		    case 1: 
				gameObject.SetActive(false);

				if(m_callback != null)
                	m_callback(false);

				break;

			case 2:
				OpenMessageBox(msgboxBadUsernamePrefab);
				break;
				
			default:
				OpenMessageBox(msgboxRegistError);
				break;
			}
		}, true);
    }

	void OpenMessageBox(GameObject prefab)
	{
		// The box is parented to this panel and destroys itself when closed, whichever button was
		// pressed; a prefab without UIMessageBox is removed immediately.
		GameObject obj = NGUITools.AddChild(gameObject, prefab);
		UIMessageBox messageBox = obj.GetComponent<UIMessageBox>();
		
		if(messageBox != null)
		{
			messageBox.OpenBox(delegate(bool bOK) 
            {
                Destroy(obj);
			});
		}
		else
		{
			Destroy(obj);
		}
	}
}
