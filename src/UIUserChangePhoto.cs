/*
 * Runs the change-photo popup. On enable it shows the current image. Once the open tween ends it
 * builds a color-symbol item, a Google Play item on Android only, and a Facebook item. Bind clicks
 * go through a confirmation box, a social login and an addLink server request. Closing hands the
 * previewed image to onClosePhoto and destroys the popup.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using PriveRen.SocialPlatforms;
using PriveRen.Network;


public class UIUserChangePhoto : UIPopupPanel
{
	public UIUserPhoto	userPhoto;
	public GameObject	itemPrefab;
	public UIGrid		itemGrid;
	
	/// <summary>
	/// Awake sets gradients for indices 0 to 4 from color1 to color5, so all five sprites must be
	/// assigned.
	/// </summary>
	public UISprite[] colorSprite = new UISprite[5];

	public UIMessageBox msgboxGooglePlay;
	public UIMessageBox msgboxGameCenter;
	public UIMessageBox msgboxFacebook;
	
	public UIMessageBox msgboxAlreadyBind;

	public Action<string> onClosePhoto;

	/// <summary>
	/// True while the previewed image is empty or a color symbol; it decides whether the color
	/// buttons also change the preview.
	/// </summary>
	private bool m_symbolSelected = false;
	private UIUserSelectPhotoItem m_symbolItem;
	
	private void Awake()
	{
		colorSprite[0].gradientTop = PriveRen.PhotoColor.color1.top;
		colorSprite[0].gradientBottom = PriveRen.PhotoColor.color1.bottom;
		colorSprite[1].gradientTop = PriveRen.PhotoColor.color2.top;
		colorSprite[1].gradientBottom = PriveRen.PhotoColor.color2.bottom;
		colorSprite[2].gradientTop = PriveRen.PhotoColor.color3.top;
		colorSprite[2].gradientBottom = PriveRen.PhotoColor.color3.bottom;
		colorSprite[3].gradientTop = PriveRen.PhotoColor.color4.top;
		colorSprite[3].gradientBottom = PriveRen.PhotoColor.color4.bottom;
		colorSprite[4].gradientTop = PriveRen.PhotoColor.color5.top;
		colorSprite[4].gradientBottom = PriveRen.PhotoColor.color5.bottom;
		
	}
	
	void OnEnable()
	{
		// These static events are shared by every instance, so each subscription here has a
		// matching removal in OnDisable.
		UISceneManager.onBackButton += OnButtonClose;
		
		UIUserSelectPhotoItem.onBindClick += OnBindSNS;
		UIUserSelectPhotoItem.onSelectePhoto += OnSelectedItem;

		m_symbolSelected = string.IsNullOrEmpty(PriveRen.Me.image) || PriveRen.PhotoColor.Contains(PriveRen.Me.image);
		userPhoto.SetImage(PriveRen.Me.image, PriveRen.Me.name);
		
		// Items are built only after the open tween completes, in grid order symbol, Google Play,
		// Facebook, and are then laid out once by Reposition.
		this.OpenTween(() =>
		{
			Transform parent = itemGrid.transform;

			GameObject instance;
			Transform t;

			instance = GameObject.Instantiate(itemPrefab, Vector3.zero, Quaternion.identity) as GameObject;
			t = instance.transform;
			t.parent = parent;
			t.localPosition = Vector3.zero;
			t.localScale = Vector3.one;
			
			m_symbolItem = instance.GetComponent<UIUserSelectPhotoItem>();
			// Any image that is not a symbol, such as a social photo or an empty one, starts the
			// symbol item at color1.
			if(PriveRen.PhotoColor.Contains(PriveRen.Me.image))
			{
				m_symbolItem.SetSymbol(PriveRen.Me.image);
			}
			else
			{
				m_symbolItem.SetSymbol("color1");
			}
			
			if(Application.platform == RuntimePlatform.Android)
			{
				// google play
				instance = GameObject.Instantiate(itemPrefab, Vector3.zero, Quaternion.identity) as GameObject;
				t = instance.transform;
				t.parent = parent;
				t.localPosition = Vector3.zero;
				t.localScale = Vector3.one;
				
				UIUserSelectPhotoItem item_GP = instance.GetComponent<UIUserSelectPhotoItem>();
				item_GP.SetItem(PriveRen.LinkCode.GP);
			}
			
			// facebook
			instance = GameObject.Instantiate(itemPrefab, Vector3.zero, Quaternion.identity) as GameObject;
			t = instance.transform;
			t.parent = parent;
			t.localPosition = Vector3.zero;
			t.localScale = Vector3.one;
			
			UIUserSelectPhotoItem item_FB = instance.GetComponent<UIUserSelectPhotoItem>();
			item_FB.SetItem(PriveRen.LinkCode.FB);

			// 배치
			itemGrid.Reposition();
		});
	}
	
	private void OnDisable()
	{
		UISceneManager.onBackButton -= OnButtonClose;
		
		UIUserSelectPhotoItem.onBindClick -= OnBindSNS;
		UIUserSelectPhotoItem.onSelectePhoto -= OnSelectedItem;

		// The callback fires at most once per popup and gets whatever the preview shows at close,
		// even if it is unchanged.
		if (onClosePhoto != null) 
		{
			onClosePhoto(userPhoto.image);
			onClosePhoto = null;
		}
		
		// Disabling destroys the popup shortly after, so reopening it needs a new instance.
		Destroy(gameObject, 0.1f);
	}
	
	// called from Editor
	public void OnButtonClose()
	{
		CloseTween();
	}
	
	public void OnButtonColor1()
	{
		m_symbolItem.SetSymbol("color1");

		// The symbol item always takes the color, but the preview follows only while the symbol is
		// the current choice; the other color buttons work the same way.
		if(m_symbolSelected)
		{
			userPhoto.SetImage("color1", PriveRen.Me.name);
		}
	}
	
	public void OnButtonColor2()
	{
		m_symbolItem.SetSymbol("color2");

		if(m_symbolSelected)
		{
			userPhoto.SetImage("color2", PriveRen.Me.name);
		}
	}
	
	public void OnButtonColor3()
	{
		m_symbolItem.SetSymbol("color3");

		if(m_symbolSelected)
		{
			userPhoto.SetImage("color3", PriveRen.Me.name);
		}
	}
	
	public void OnButtonColor4()
	{
		m_symbolItem.SetSymbol("color4");

		if(m_symbolSelected)
		{
			userPhoto.SetImage("color4", PriveRen.Me.name);
		}
	}
	
	public void OnButtonColor5()
	{
		m_symbolItem.SetSymbol("color5");

		if(m_symbolSelected)
		{
			userPhoto.SetImage("color5", PriveRen.Me.name);
		}
	}
	
	private void OnSelectedItem(bool isSymbol, string image)
	{
		Debug.Log("OnSelectedItem");

		m_symbolSelected = string.IsNullOrEmpty(image) || PriveRen.PhotoColor.Contains(image);

		userPhoto.SetImage(image, PriveRen.Me.name);
	}
	
	private void OnBindSNS(UIUserSelectPhotoItem item)
	{
		switch(item.linkCode)
		{
		case PriveRen.LinkCode.GP:
			// The link starts only if the user confirms.
			msgboxGooglePlay.OpenBox((bool bOK) =>
			                         {
				if(bOK)
				{
					ConnectSocial(PriveRen.LinkCode.GP, item);
				}
				
			});
			break;
		case PriveRen.LinkCode.GC:
			msgboxGameCenter.OpenBox((bool bOK) =>
			                         {
				if(bOK)
				{
					ConnectSocial(PriveRen.LinkCode.GC, item);
				}
				
			});
			break;
		case PriveRen.LinkCode.FB:
			msgboxFacebook.OpenBox((bool bOK) =>
			                       {
				if(bOK)
				{
					ConnectSocial(PriveRen.LinkCode.FB, item);
				}
				
			});
			break;
		}
	}

	private void ConnectSocial(PriveRen.LinkCode code, UIUserSelectPhotoItem item)
	{
		ISocialConnect conn = SocialConnect.GetConnect(code);

		// Logging out first makes every bind start a fresh login.
		if(conn.IsLoggedIn)
		{
			conn.Logout();
		}
		
		// Input stays blocked under this key until the login callback removes it; a failed login
		// ends there with nothing else shown.
		UIInputWait.Add("SocialConnect");
		conn.Login((bool success) =>
		           {
			UIInputWait.Remove("SocialConnect");
			
			if(success)
			{
				RequestAddLink(conn, item);
			}
		});
	}

	private void RequestAddLink(ISocialConnect conn, UIUserSelectPhotoItem item)
	{
		// 로컬 소셜 유저
		ISocialUser user = conn.localUser;
		
		// 그 유저 정보로 해당 서버에 요청
		NetAddLink.Param param = new NetAddLink.Param();
		param.linkcode = user.linkCode.ToString();
		param.linkid = user.id;
		param.linkdata = user.linkData;
		
		// On NoError the link is stored on the local player and the item is redrawn for that code.
		// Any other error shows the already-bound box, and closing it with either answer logs the
		// account out.
		GameNet.Request<NetAddLink>("addLink", param, (error, data) =>
		                            {
			if(error == ErrorCode.NoError)
			{
				PriveRen.Me.links.SetLink(user.linkCode, user.id, user.name, user.image);

				item.SetItem(user.linkCode);
			}
			else
			{
				msgboxAlreadyBind.OpenBox((bool bOK) =>
				                          {
					if(conn.IsLoggedIn)
					{
						conn.Logout();
					}
				});
			}
		});
	}
}
