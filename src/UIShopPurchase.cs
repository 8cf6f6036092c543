/*
 * Shows a purchase confirmation box and reports the answer through a stored callback, true for OK
 * and false for cancel. Activation runs OnEnable, which marks the box open and routes the back
 * button to cancel; deactivation runs OnDisable, which undoes both and drops the callback.
 */
using UnityEngine;
using System;

public class UIShopPurchase : MonoBehaviour 
{
	public UILabel labelMessage;
	public AudioClip	openSound;
	public string		localizeKey;
	/// <summary>
	/// Set only by OnEnable and OnDisable, so it mirrors whether the object is active.
	/// </summary>
	private bool		m_isOpened;
	private Action<bool> m_onCallback;

	//--------------------------------------------------------------------------
	public bool isOpened { get { return m_isOpened; } }

	//--------------------------------------------------------------------------
	public void OnEnable()
	{
		UISceneManager.onBackButton += OnButtonCancel;
		m_isOpened = true;
	}

	//--------------------------------------------------------------------------
	public void OnDisable()
	{
		UISceneManager.onBackButton -= OnButtonCancel;
		m_isOpened = false;
		m_onCallback = null;
	}

    //--------------------------------------------------------------------------
    public void OpenBox(int buyCount, int price, Action<bool> callback)
	{
		String localizeText	= Localization.Get(localizeKey);
		// Placeholder {0} gets the count and {1} the price, so "Buy {0} for {1}?" with 3 and 100
		// reads "Buy 3 for 100?".
		labelMessage.text	= String.Format(localizeText, buyCount, price);

		OpenBox(callback);
	}

	//--------------------------------------------------------------------------
	public void OpenBox()
	{
		OpenBox(null);
	}

	//--------------------------------------------------------------------------
	public void OpenBox(Action<bool> callback)
	{
		gameObject.SetActive(true);
		if(openSound != null)
		{
			NGUITools.PlaySound(openSound);
		}

		// Stored after SetActive because OnEnable leaves it untouched; an answer or OnDisable clears it.
		m_onCallback = callback;
	}

	//--------------------------------------------------------------------------
	public void CloseBox()
	{
		if(isOpened)
		{
			// Deactivating runs OnDisable, which drops the callback, so closing this way reports
			// no answer.
			gameObject.SetActive(false);
		}
	}
	
	//--------------------------------------------------------------------------
	public void OnButtonOK()
	{
		Action<bool> callback = m_onCallback;
		m_onCallback = null;
		if(callback != null)
		{
			callback(true);
		}

		// Invoke looks up OnClose by name, so renaming that method stops the box from closing.
		Invoke("OnClose", 0.1f);
	}

	//--------------------------------------------------------------------------
	public void OnButtonCancel()
	{
		Action<bool> callback = m_onCallback;
		m_onCallback = null;
		if(callback != null)
		{
			callback(false);
		}

		Invoke("OnClose", 0.1f);
	}
	
	//--------------------------------------------------------------------------
	private void OnClose()
	{
		gameObject.SetActive(false);
	}
}
