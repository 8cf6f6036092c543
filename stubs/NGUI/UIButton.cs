// Stand-in for NGUI's UIButton (NGUI not available here): an enabled flag and the onClick list run when the button is clicked.
using System.Collections.Generic;
using UnityEngine;

public class UIButton : MonoBehaviour
{
	public static UIButton current;

	public List<EventDelegate> onClick = new List<EventDelegate>();

	[SerializeField] private bool mIsEnabled = true;

	/// <summary>
	/// A disabled button takes no clicks.
	/// </summary>
	public bool isEnabled
	{
		get { return enabled && mIsEnabled; }
		set { mIsEnabled = value; }
	}

	/// <summary>
	/// Stand-in helper for the host and tests: a touch on the button. When it is enabled and active, "OnClick" goes to
	/// every component of its object (this button's onClick list among them), as NGUI's event system does.
	/// </summary>
	public void Click()
	{
		if (isEnabled)
		{
			UICamera.Notify(gameObject, "OnClick", null);
		}
	}

	private void OnClick()
	{
		if (current == null && isEnabled)
		{
			current = this;
			EventDelegate.Execute(onClick);
			current = null;
		}
	}
}
