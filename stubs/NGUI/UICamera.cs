// Stand-in for NGUI's UICamera (NGUI not available here): the current touch and event target that the host or a test sets, and the event settings.
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class UICamera : MonoBehaviour
{
	/// <summary>
	/// One pointer: where it is on the screen and how far it moved at the last event.
	/// </summary>
	public class MouseOrTouch
	{
		public Vector2 pos;
		public Vector2 delta;
	}

	private static readonly List<UICamera> s_list = new List<UICamera>();

	public static UICamera current;
	public static Camera currentCamera;
	public static MouseOrTouch currentTouch;
	public static int currentTouchID = -100;
	public static Vector3 lastWorldPosition = Vector3.zero;

	public bool useMouse = true;
	public bool useTouch = true;
	public bool useController = true;
	public float mouseDragThreshold = 4f;
	public float touchDragThreshold = 40f;

	/// <summary>
	/// The first enabled UICamera, or null.
	/// </summary>
	public static UICamera eventHandler
	{
		get { return s_list.Count > 0 ? s_list[0] : null; }
	}

	/// <summary>
	/// The camera of the first UICamera, or Camera.main when there is none.
	/// </summary>
	public static Camera mainCamera
	{
		get
		{
			UICamera handler = eventHandler;
			Camera cam = handler != null ? handler.GetComponent<Camera>() : null;
			return cam != null ? cam : Camera.main;
		}
	}

	private void OnEnable()
	{
		s_list.Add(this);
	}

	private void OnDisable()
	{
		s_list.Remove(this);
	}

	/// <summary>
	/// Sends an NGUI event (OnClick, OnPress with a bool, OnDrag with a Vector2 delta...) to the object as a touch on it
	/// would, with current, currentTouch and currentTouchID set for the handlers. For the host and tests.
	/// </summary>
	public static void Notify(GameObject go, string funcName, object obj)
	{
		if (go == null || !go.activeInHierarchy)
		{
			return;
		}
		MouseOrTouch touch = currentTouch;
		if (touch == null)
		{
			touch = new MouseOrTouch();
			currentTouch = touch;
		}
		if (obj is Vector2)
		{
			Vector2 delta = (Vector2)obj;
			touch.delta = delta;
			touch.pos += delta;
		}
		if (currentTouchID == -100)
		{
			currentTouchID = 0;
		}
		current = eventHandler;
		lastWorldPosition = go.transform.position;
		if (obj == null)
		{
			go.SendMessage(funcName, SendMessageOptions.DontRequireReceiver);
		}
		else
		{
			go.SendMessage(funcName, obj, SendMessageOptions.DontRequireReceiver);
		}
	}
}
