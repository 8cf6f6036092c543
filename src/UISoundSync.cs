/*
 * Sound-sync calibration screen that plays an AudioSource once per second while its fill, flash,
 * track and thumb helpers cycle on the same one-second clock. Update keeps m_time in [0, 1) and
 * slides the track markers with it. It then adds the user's offset from SyncThumb to get a wrapped
 * phase that drives the fill, the flash and the thumb color. Dragging moves the thumb and sets
 * that offset, which OnButtonClose saves to NoteSettings. While enabled, the screen hides the main
 * scene's background and mode, stops its BGM and lowers the UI drag thresholds to 1; it restores
 * them all on disable.
 */
using System;
using UnityEngine;
using PriveRen;

public class UISoundSync : MonoBehaviour
{
	[Serializable]
	public class SyncFill{
		public UISprite background;
		public UISprite foreground;
		public Color color;

		bool m_bFlip;
		float m_last;

		public void Init()
		{
			m_bFlip = false;
			m_last = 0f;

			background.color = m_bFlip ? color : Color.white;
			foreground.color = m_bFlip ? Color.white : color;
			foreground.fillAmount = 0f;
		}

		public void Update(float time)
		{
			// Detects the phase wrapping from near 1 back to near 0, so background and foreground
			// colors swap once per cycle.
			if(m_last > 0.9f && time < 0.1f){
				m_bFlip = !m_bFlip;
				background.color = m_bFlip ? color : Color.white;
				foreground.color = m_bFlip ? Color.white : color;
			}
			foreground.fillAmount = time;
			m_last = time;
		}
	}

	[Serializable]
	public class SyncFlash{
		public UISprite sprite;

		public void Init()
		{
			sprite.alpha = 0;
		}

		public void Update(float time)
		{
			// Lerp clamps its factor, so the sprite is fully opaque at phase 0 and invisible from
			// phase 0.5 on.
			sprite.alpha = Mathf.Lerp(1, 0, time*2);
		}
	}

	[Serializable]
	public class SyncTrack{
		public Transform[] trackTR;
		public float trackWidth = 600;

		[NonSerialized] public float start;

		public void Init()
		{
			// Spreads the markers one trackWidth apart, centered near 0. With three markers of
			// width 600, start is -603 and the markers sit at -603, -3 and 597.
			start = (trackTR.Length - 1) * trackWidth * -0.5f-3;
			for(int i=0; i<trackTR.Length; ++i) {
				var temp = trackTR[i].localPosition;
				temp.x = start + i * trackWidth;
				trackTR[i].localPosition = temp;
			}
		}
	}

	[Serializable]
	public class SyncThumb{
		public Transform transform;
		public UISprite thumb;
		public float width = 500;
		public float limitRate = 0.8f;
		public Color dragColor;
		public UILabel labelSync;

		bool m_bDrag;
		Color m_color;
		float m_syncTime;

		public float syncTime{
			get{
				return m_syncTime;
			}
			set{
				m_syncTime = value;

				// Thumb position and offset are tied by x = -syncTime * width, the inverse of the
				// mapping in OnDrag.
				var temp = new Vector2(-m_syncTime * width,0);
				transform.localPosition = temp;
				labelSync.text = m_syncTime.ToString("F3");
			}
		}

		public void Init()
		{
			m_bDrag = false;
			m_color = Color.white;
		}

		public bool isDrag{
			get{
				return m_bDrag;
			}
			set{
				if(m_bDrag != value){
					m_bDrag = value;
					m_color = m_bDrag ? dragColor : Color.white;
				}
			}
		}

		public void Update(float time)
		{
			thumb.color = Color.Lerp(Color.red, m_color, time*5);
		}

		public void OnDrag(Vector2 delta)
		{
			Vector2 temp = transform.localPosition;
			// The thumb moves twice the pointer delta, and x stays in [0, width*limitRate], so
			// syncTime stays in [-limitRate, 0]. With width 500 and x = 200, the offset is -0.400.
			temp.x = Mathf.Clamp(temp.x + delta.x*2, 0, width*limitRate);
			transform.localPosition = temp;
			m_syncTime = (-1 * temp.x / width);
			labelSync.text = m_syncTime.ToString("F3");
		}
	}

	public SyncFill syncFill;
	public SyncFlash syncFlash;
	public SyncTrack syncTrack;
	public SyncThumb syncThumb;

	float m_time;
	Action m_onClose;
	AudioSource m_audio;

	float m_mouseDrag = 4.0f;
	float m_touchDrag = 40.0f;

	void Awake()
	{
		m_audio = GetComponent<AudioSource>();
		syncFill.Init();
		syncFlash.Init();
		syncTrack.Init();
		syncThumb.Init();

		m_time = 0;
		// Restores the saved offset, which also places the thumb and writes its label.
		syncThumb.syncTime = NoteSettings.SoundSyncTime;
	}

	void OnEnable()
	{
		UISceneManager.onBackButton += OnButtonClose;

		if(UIMainSceneManager.instance != null){
			UIMainSceneManager.instance.mainBG.gameObject.SetActive(false);
			UIMainSceneManager.instance.mainMode.SetActive(false);
			UIMainSceneManager.instance.mainSound.StopBGM();
		}

		if(UICamera.current != null){
			m_mouseDrag = UICamera.current.mouseDragThreshold;	
			UICamera.current.mouseDragThreshold = 1;
			m_touchDrag = UICamera.current.touchDragThreshold;
			UICamera.current.touchDragThreshold = 1;
		}
	}

	void OnDisable()
	{
		UISceneManager.onBackButton -= OnButtonClose;
		if(UIMainSceneManager.instance != null){
			UIMainSceneManager.instance.mainBG.gameObject.SetActive(true);
			UIMainSceneManager.instance.mainMode.SetActive(true);
			UIMainSceneManager.instance.mainSound.PlayBGM();
		}

		if(UICamera.current != null){
			UICamera.current.mouseDragThreshold = m_mouseDrag;	
			UICamera.current.touchDragThreshold = m_touchDrag;
		}

		if(m_onClose != null){
			m_onClose();
			m_onClose = null;
		}
	}

	void Update()
	{
		m_time += Time.deltaTime;
		if(m_time >= 1.0f){
			m_audio.Play();
			// Subtracting one instead of zeroing keeps the leftover time, so the beat does not
			// drift.
			m_time--;
		}

		for(int i=0; i<syncTrack.trackTR.Length; ++i) {
			Vector3 temp = syncTrack.trackTR[i].localPosition;
			// Each marker shifts right by one trackWidth per second and jumps back when m_time
			// wraps.
			temp.x = syncTrack.start + i * syncTrack.trackWidth + syncTrack.trackWidth * m_time;
			syncTrack.trackTR[i].localPosition = temp;
		}

		float time = m_time + syncThumb.syncTime;
		// Wraps the phase back into [0, 1]. For example, m_time 0.1 with an offset of -0.4 gives
		// -0.3, which becomes 0.7.
		if(time < 0)
			time += 1.0f;
		else if(time > 1.0f)
			time -= 1.0f;

		syncFill.Update(time);
		syncFlash.Update(time);
		syncThumb.Update(time);
	}


	#region Input

	void OnPress(bool pressed)
	{
		syncThumb.isDrag = pressed;
	}

	void OnDragStart()
	{
		syncThumb.isDrag = true;
	}

	void OnDragOver()
	{
		syncThumb.isDrag = true;
	}

	void OnDragOut()
	{
		syncThumb.isDrag = false;
	}

	void OnDragEnd()
	{
		syncThumb.isDrag = false;
	}

	void OnDrag(Vector2 delta)
	{
		syncThumb.OnDrag(delta);
	}
	#endregion Input

	public void OpenOption(Action onClose)
	{
		m_onClose = onClose;
		gameObject.SetActive(true);
	}

	public void OnButtonClose()
	{
		NoteSettings.SoundSyncTime = syncThumb.syncTime;
		gameObject.SetActive(false);
	}

	
}
