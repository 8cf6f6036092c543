/*
 * The game's OK/Cancel message box. It is the purchase box's behaviour (open with a callback that
 * hears true for OK and false for cancel, open sound, back button cancels) plus opening with a
 * message text put into its label.
 */
using System;

public class UIMessageBox : UIShopPurchase
{
	/// <summary>
	/// Shows the text in the box's label (null keeps the prefab's text) and opens it.
	/// </summary>
	public void OpenBox(string message, Action<bool> callback)
	{
		if (message != null && labelMessage != null)
		{
			labelMessage.text = message;
		}
		OpenBox(callback);
	}
}
