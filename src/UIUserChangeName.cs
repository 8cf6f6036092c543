/*
 * Popup for renaming the player. The input starts with the current name. Submitting the input
 * trims it and enables Accept only when the text is non-empty and differs from the current name.
 * Accept checks the length, asks for confirmation and then sends a setProfile request. Each error
 * code in the reply selects which message box is shown.
 */
using UnityEngine;
using System;
using PriveRen;
using PriveRen.Network;

public class UIUserChangeName : UIPopupPanel
{
	public UIInput inputName;
	public UIButton buttonAccept;

	public GameObject msgboxBadUsernamePrefab;
	public GameObject msgboxInvalidUsernamePrefab;
	public GameObject msgboxSetProfileErrorPrefab;
	public GameObject msgboxNoticePrefab;

	#region Implementation

	void Start()
	{	
		this.inputName.value = Me.name;

		this.buttonAccept.isEnabled = false;
	}

	void OnEnable() 
	{
		UISceneManager.onBackButton += OnButtonCancel;
		OpenTween(null);
	}
	
	void OnDisable()
	{
		UISceneManager.onBackButton -= OnButtonCancel;
		Destroy (gameObject, 0.1f);
	}

	// input username
	public void OnInputSubmit() 
	{
		// Trimmed in place, so the value sent later is the trimmed one; empty input leaves the
		// button state unchanged.
		UIInput.current.value = UIInput.current.value.Trim();
		if (!string.IsNullOrEmpty(UIInput.current.value))
		{
			if (UIInput.current.value != Me.name)
			{
				this.buttonAccept.isEnabled = true;
			}
			else
			{
				this.buttonAccept.isEnabled = false;
			}
		}
	}
	
	public void OnButtonAccept() 
	{
		if(isClosing == true)
			return;

		int textLength = 0;
		
		if(!string.IsNullOrEmpty(this.inputName.value))
		{
			// Length counts UTF-16 code units and must be 2 to 16 inclusive: "Al" passes, "A"
			// fails.
			textLength = this.inputName.value.ToCharArray().Length;
		}
		
		if(textLength == 0 || textLength < 2 || textLength > 16)
		{
			GameObject msgBoxObject = NGUITools.AddChild (gameObject, msgboxInvalidUsernamePrefab);
			UIMessageBox msgBox = msgBoxObject.GetComponent<UIMessageBox>();
			
			msgBox.OpenBox ((bool bOK) => {
				Destroy(msgBoxObject);
			});
			
			return;
		}
		
		GameObject msgNoticeObject = NGUITools.AddChild (gameObject, msgboxNoticePrefab);
		UIMessageBox msgNotice = msgNoticeObject.GetComponent<UIMessageBox>();
		
		msgNotice.OpenBox ((bool bOK) => {
			if(bOK)
				RequestChange ();
			
			Destroy(msgNoticeObject);
		});
	}
	
	
	// close
	public void OnButtonCancel() 
	{
		if (this.isClosing == true)
			return;
		
		this.CloseTween ();
	}

	#endregion

	#region Network	
	
	private void RequestChange()
	{
		NetSetProfile.Param param = new NetSetProfile.Param ();
		param.profile = "name";
		param.value = this.inputName.value;

		GameNet.Request<NetSetProfile> ("setProfile", param, (int error, NetSetProfile data) =>
		{
			// Code 2 shows the bad-username box; 1 and any other nonzero code show the generic
			// error box.
			switch (error)
			{
				case 0:
					// The input's value is read again when the reply arrives.
					Me.SetChangeName (inputName.value, data.changename, data.changenation);
					CloseTween ();
					break;
				case 1:
					OpenMsgBox (msgboxSetProfileErrorPrefab);
					break;
				case 2:
					OpenMsgBox (msgboxBadUsernamePrefab);
					break;
				default:
					OpenMsgBox (msgboxSetProfileErrorPrefab);
					break;
			}
		}, true);
	}

	/// <summary>
	/// Opens a message box from the given prefab, which is destroyed when it closes, whichever
	/// button was pressed.
	/// </summary>
	private void OpenMsgBox(GameObject prepab)
	{
		GameObject msgBoxObject = NGUITools.AddChild (gameObject, prepab);
		UIMessageBox msgBox = msgBoxObject.GetComponent<UIMessageBox>();
		
		msgBox.OpenBox ((bool bOK) => {
			Destroy(msgBoxObject);
		});
	}

	#endregion
}
