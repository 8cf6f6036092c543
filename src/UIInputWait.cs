/*
 * Shows a delayed, spinning wait sprite and turns off NGUI input while any named wait events are
 * pending. The static methods reach one instance, which is either registered in Awake or taken
 * from UISceneManager. Pushing an event activates the object, and its OnEnable locks input and
 * starts the delay. Popping the last event, or clearing, deactivates the object, which unlocks
 * input and hides the sprite.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIInputWait : MonoBehaviour {

	private static UIInputWait s_instance = null;

	[System.Serializable]
	public class RotateWait
	{
		public UISprite spriteWait;
		/// <summary>
		/// Added around z every duration seconds; with the defaults the sprite turns by -30 degrees
		/// ten times a second.
		/// </summary>
		public float 	angle = -30;
		public float 	duration = 0.1f;

		public bool enabled {
			get { return spriteWait.enabled; }
			set { spriteWait.enabled = value; }
		}
	}

	public RotateWait rotateWait;

	public float	delayTime = 0.5f;

	private float m_delayTime;
	private float m_rotateTime;

	private List<string> m_eventList = new List<string>();

	private Transform m_rotateTransform;

	public static bool isPlaying {
		get { return Instance != null ? Instance.gameObject.activeSelf : false; }
	}

	public static void Add(string eventname, bool bInstance=false)
	{
		if (Instance != null)
			Instance.PushEvent(eventname, bInstance);
	}

	public static void Remove(string eventname)
	{
		if (Instance != null)
			Instance.PopEvent(eventname);
	}

	public static bool Contains(string eventname)
	{
		if (Instance != null)
			return Instance.HasEvent(eventname);
		return false;
	}

	public static void Clear()
	{
		if (Instance != null)
			Instance.ClearEvent();
	}

	public static void LockInput()
	{
		UICamera mainCamera = UICamera.eventHandler;
		if (mainCamera != null)
		{
			mainCamera.useMouse = false;
			mainCamera.useTouch = false;
			mainCamera.useController = false;
		}
	}

	public static void UnlockInput()
	{
		UICamera mainCamera = UICamera.eventHandler;
		if (mainCamera != null)
		{
			mainCamera.useMouse = true;
			mainCamera.useTouch = true;
			mainCamera.useController = true;
		}
	}

	/// <summary>
	/// Falls back to UISceneManager's inputWait when nothing is set; logs and returns null if there
	/// is no scene manager.
	/// </summary>
	private static UIInputWait Instance {
		get {
			if (s_instance == null)
			{
				UISceneManager sceneMgr = UISceneManager.instance;
				if (sceneMgr != null)
					s_instance = sceneMgr.inputWait;
				else
					Debug.Log("inputWait need UISceneManager instance");
			}

			return s_instance;
		}
		
		set
		{
			s_instance = value;
		}
	}

	void Awake()
	{
		rotateWait.enabled = false;

		m_rotateTransform = rotateWait.spriteWait.transform;

		if (Instance == null)
			Instance = this;
	}
	
	void OnEnable()
	{
		LockInput();

		// The sprite only appears once the wait outlasts delayTime, which is 0.5 seconds by
		// default.
		m_delayTime = delayTime;
	}
	
	void OnDisable()
	{
		UnlockInput();

		m_delayTime = 0;
		rotateWait.enabled = false;
	}

	void OnDestroy()
	{
		Instance = null;
	}

	void Update()
	{
		if (m_delayTime > 0.0f)
		{
			m_delayTime -= Time.deltaTime;

			if (m_delayTime <= 0.0f)
			{
				rotateWait.enabled = true;
			}
		}
		else if (rotateWait.enabled == true)
		{
			m_rotateTime += Time.deltaTime;
			if (m_rotateTime >= rotateWait.duration)
			{
				m_rotateTransform.Rotate(0, 0, rotateWait.angle);
				// Subtracting carries leftover time into the next step instead of dropping it.
				m_rotateTime -= rotateWait.duration;
			}
		}
	}

	public void PushEvent(string eventName, bool bInstance=false)
	{
		if (!m_eventList.Contains(eventName))
			m_eventList.Add(eventName);

		if (gameObject.activeSelf == false)
			gameObject.SetActive(true);

		// Immediate mode skips the delay and shows the sprite at once.
		if (bInstance)
		{
			m_delayTime = 0;
			rotateWait.enabled = true;
		}
	}

	public void PopEvent(string eventName)
	{
		m_eventList.Remove(eventName);

		// Removing an unknown name is harmless, but an empty list still deactivates the object.
		if (m_eventList.Count == 0)
			gameObject.SetActive(false);
	}

	public bool HasEvent(string eventname)
	{
		return m_eventList.Contains(eventname);
	}

	public void ClearEvent()
	{
		m_eventList.Clear();
		gameObject.SetActive(false);
	}
}
