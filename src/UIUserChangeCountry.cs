/*
 * Popup that lets the player choose a new country and saves it on the server. The chosen code
 * lives in the flag sprite's name, which the selection panel's callback updates. Accept is enabled
 * only when that code differs from the current nation. Accept opens a confirmation box; on OK a
 * setProfile request is sent, and its reply either updates the local profile and closes the popup
 * or shows an error box.
 */
using UnityEngine;
using PriveRen;
using PriveRen.Network;

public class UIUserChangeCountry : UIPopupPanel {
	public UISprite spriteNation;
	public UILabel labelNation;
	public UIButton buttonAccept;
	
	public GameObject selectCountryPrefab;
	public GameObject msgboxSetProfileErrorPrefab;
	public GameObject msgboxNoticePrefab;
	
	#region Implementation
	
	/// <summary>
	/// The flag sprite's name doubles as the selected country code, so RequestChange sends whatever
	/// the sprite currently shows.
	/// </summary>
	string selectedCode {
		get {
			return this.spriteNation.spriteName;
		}
	}
	
	void Start ()
	{
		this.labelNation.text = string.Empty;
		
		this.spriteNation.spriteName = Me.nation;
		this.spriteNation.MakePixelPerfect();
		
		this.buttonAccept.isEnabled = false;
		this.labelNation.text = GameApp.nationTable.FindName(Me.nation);
	}

	void OnEnable()
	{
		UISceneManager.onBackButton += OnButtonCancel;
		OpenTween(null);
	}
	
	void OnDisable ()
	{
		UISceneManager.onBackButton -= OnButtonCancel;
		// The panel is destroyed 0.1 s after it is disabled, so each opening needs a new instance.
		Destroy (gameObject, 0.1f);
	}
	
	// select country
	public void OnButtonSelect()
	{
		if(isClosing == true)
			return;
		
		// Each press creates a new selection panel and subscribes this popup to its choice.
		GameObject selectPanelObject = NGUITools.AddChild (gameObject, selectCountryPrefab);
		UISelectCountry selectPanel = selectPanelObject.GetComponent<UISelectCountry>();
		
		selectPanel.onSelected += OnCountrySelected;
		
		selectPanelObject.SetActive(true);
	}
	
	public void OnButtonAccept()
	{
		if(isClosing == true)
			return;
		GameObject msgBoxObject = NGUITools.AddChild (gameObject, msgboxNoticePrefab);
		UIMessageBox msgBox = msgBoxObject.GetComponent<UIMessageBox>();
		
		msgBox.OpenBox ((bool bOK) => {
			if(bOK)
				RequestChange();
			
			Destroy(msgBoxObject);
		});
	}
	
	public void OnButtonCancel()
	{
		if(isClosing == true)
			return;
		
		CloseTween();
	}

	#endregion

	#region Network
	
	private void RequestChange()
	{
		NetSetProfile.Param param = new NetSetProfile.Param ();
		
		param.profile = "nation";
		param.value = selectedCode;
		
		GameNet.Request<NetSetProfile> ("setProfile", param, (int error, NetSetProfile data) =>
		                                {
			if(error == 0)
			{
				// The server's changename and changenation values are stored together with the new
				// code before the popup closes.
				Me.SetChangeCountry(selectedCode, data.changename, data.changenation);
				
				CloseTween();
			}
			else
			{
				GameObject msgBoxObject = NGUITools.AddChild (gameObject, this.msgboxSetProfileErrorPrefab);
				UIMessageBox msgBox = msgBoxObject.GetComponent<UIMessageBox>();
				
				msgBox.OpenBox((bool bOK) => {
					Destroy(msgBoxObject);
				});
			}
		}, true);
	}
	
	void OnCountrySelected (string countryName, string countryCode)
	{
		this.labelNation.text = countryName;
		this.spriteNation.spriteName = countryCode;
		this.spriteNation.MakePixelPerfect();
		
		// Choosing the current nation again disables Accept.
		this.buttonAccept.isEnabled = Me.nation != countryCode;
	}
	
	#endregion
}
