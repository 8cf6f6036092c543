/*
 * Plays background music through one AudioSource and cross-fades between clips. The public calls
 * (PlayBGM, Stop, Play) only record a target clip. Update picks that target up on the next frame
 * and restarts a single fade coroutine, so the last request of a frame wins. Play uses a clip
 * already stored for the music id or starts a download coroutine, and that coroutine targets its
 * clip only if the music is still current when it finishes. The playback position of mainBGM or
 * the custom background clip is saved on fade-out and restored on fade-in, so background music
 * resumes where it left off.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using PriveRen;

[RequireComponent(typeof(AudioSource))]
public class UIMainSound : MonoBehaviour 
{
	public AudioClip	mainBGM;
	/// <summary>
	/// Fade durations are in seconds and are used as divisors in FadeSound.
	/// </summary>
	public float FadeInTime = 0.5f;
	public float FadeOutTime = 0.5f;

	/// <summary>
	/// Only clips loaded by the mp3 path are stored here, keyed by music id; clips loaded from an
	/// asset bundle are requested again on each Play.
	/// </summary>
	private Dictionary<int, AudioClip> m_musicClips = new Dictionary<int, AudioClip>();
	/// <summary>
	/// Ids whose download is in progress; Play starts no second request for an id listed here.
	/// </summary>
	private HashSet<int> m_loadingMusic = new HashSet<int>();
	/// <summary>
	/// Bundle requests still open, kept so OnDisable can unload and dispose them.
	/// </summary>
	private List<WWW>	m_requestWWW = new List<WWW>(4);
	
	private AudioClip			m_newSound;
	/// <summary>
	/// Custom background clip set by PlayBGM(AudioClip); Stop returns to it instead of mainBGM, and
	/// it shares mainBGM's saved position.
	/// </summary>
	private AudioClip			m_newBGSound;

	private Music				m_curMusic;

	/// <summary>
	/// Playback time saved when a background clip fades out, reused when either background clip
	/// fades back in.
	/// </summary>
	private float				m_pauseTime;
	private float				m_fadeInTime;
	private float				m_fadeOutTime;

	private Coroutine			m_coroutine;
	/// <summary>
	/// Clip for Update to fade to on its next run; null means no request is pending.
	/// </summary>
	private AudioClip			m_targetSound;

	private AudioSource			m_audio;

	public bool isPlaying
	{
		get {return this.mainBGM != null && this.m_audio.clip == this.mainBGM && this.m_audio.isPlaying;}
	}

	public Music curMusic
	{
		get {return this.m_curMusic;}
	}


	// Use this for initialization
	void Awake () 
	{
		this.m_audio = this.gameObject.GetComponent<AudioSource>();
	}
	void Start()
	{
		if (this.mainBGM != null)
		{
			this.m_audio.clip = this.mainBGM;
			this.m_audio.Play();
		}
	}
	
	// Update is called once per frame
	void Update () 
	{
		// Any fade in progress is stopped before the new one starts, so the fades never overlap.
		if (this.m_targetSound != null)
		{
			if (this.m_coroutine != null)
			{
				this.StopCoroutine(this.m_coroutine);
				this.m_coroutine = null;
			}
			
			this.m_coroutine = StartCoroutine(FadeSound(this.m_targetSound));
			
			this.m_targetSound = null;
		}
	}
	void OnDisable()
	{
		StopAllCoroutines();

		for (int i=0;i<this.m_requestWWW.Count;++i)
		{
			if (this.m_requestWWW[i].isDone && this.m_requestWWW[i].assetBundle != null)
			{
				this.m_requestWWW[i].assetBundle.Unload(true);
			}
			this.m_requestWWW[i].Dispose();
		}
		this.m_requestWWW.Clear();

		this.m_coroutine = null;
		this.m_targetSound = null;
		this.m_loadingMusic.Clear();
	}
	
	public void PlayBGM()
	{
		this.m_curMusic = null;
		this.m_newBGSound = null;
		ChangeClip(mainBGM);
	}
	
	public void PlayBGM(AudioClip audioClip)
	{
		this.m_curMusic = null;
		this.m_newBGSound = audioClip;
		ChangeClip(audioClip);	
	}
	
	public void StopBGM()
	{
		this.m_curMusic = null;
		this.m_targetSound = null;
		
		if (this.m_coroutine != null)
		{
			this.StopCoroutine(this.m_coroutine);
			this.m_coroutine = null;
		}
		// Fading to null fades out and then leaves the source with no clip.
		this.m_coroutine = StartCoroutine(FadeSound(null));
	}

	public void Play(Music music)
	{
		// Reference comparison: passing the current music again does nothing, even if its clip
		// never loaded.
		if (this.m_curMusic != music)
		{
			this.m_curMusic = music;

			if (!this.m_loadingMusic.Contains(music.id))
			{
				AudioClip clip = null;
				if (this.m_musicClips.TryGetValue(music.id, out clip))
				{
					ChangeClip(clip);
				}
				else if (this.isActiveAndEnabled)
				{
					// No coroutine can start while the component is inactive, so here the music
					// becomes current but nothing loads.
					this.StartCoroutine(this.RequestSound(music));
				}
			}
		}
	}

	private void ChangeClip(AudioClip clip)
	{
		this.m_targetSound = clip;
	}

	public void Stop()
	{
		this.m_curMusic = null;
		if (this.m_newBGSound != null)
		{
			ChangeClip(this.m_newBGSound);
		}
		else
		{
			ChangeClip(this.mainBGM);
		}
	}

	IEnumerator FadeSound(AudioClip clip)
	{
		if(m_audio.isPlaying && this.m_audio.clip != clip)
		{
			float from = this.m_audio.volume;
			
			// Starts t partway so the time left scales with the current volume: at volume 1 t is 0
			// and the full FadeOutTime runs; at volume 0.5 with 0.5 s, t starts at 0.25.
			float t = Mathf.Lerp(this.FadeOutTime, 0.0f, this.m_audio.volume);
			while (t < this.FadeOutTime)
			{
				t += Time.deltaTime;
				
				this.m_audio.volume = Mathf.Lerp(from, 0.0f, t / this.FadeOutTime);
				
				yield return null;
			}
			
			// Only the background clips save a position; any other clip restarts from zero.
			if (this.m_audio.clip == this.mainBGM || (this.m_newBGSound != null && this.m_audio.clip == this.m_newBGSound))
			{
				this.m_pauseTime = this.m_audio.time;
			}
			
			this.m_audio.volume = 0.0f;
		}
		
		if (this.m_audio.clip != clip)
		{
			this.m_audio.clip = clip;
			this.m_audio.time = 0.0f;
			this.m_audio.volume = 0.0f;
		}
		
		if (this.m_audio.clip != null)
		{
			if (!this.m_audio.isPlaying)
			{
				this.m_audio.Play();
			}
			
			if (this.m_audio.clip == this.mainBGM || (this.m_newBGSound != null && this.m_audio.clip == this.m_newBGSound))
			{
				// Clamped to 0.01 s short of the clip's length, because the saved time may come
				// from the other background clip.
				this.m_audio.time = Mathf.Min(this.m_pauseTime, this.m_audio.clip.length - 0.01f);
			}
			
			float from = this.m_audio.volume;
			
			// At volume 0 t starts at 0 and the full FadeInTime runs; at volume 0.8 with 0.5 s, t
			// starts at 0.4.
			float t = Mathf.Lerp(0.0f, this.FadeInTime, this.m_audio.volume);
			while (t < this.FadeInTime)
			{
				t += Time.deltaTime;
				
				this.m_audio.volume = Mathf.Lerp(from, 1.0f, t / this.FadeInTime);
				
				yield return null;
			}
			
			this.m_audio.volume = 1.0f;
		}
		
		// Cleared once the fade completes, so a later request has no finished coroutine to stop.
		this.m_coroutine = null;
	}

	IEnumerator RequestSound(PriveRen.Music music)
	{
		this.m_loadingMusic.Add(music.id);

		AudioClip audioClip = null;

		// The bundle (version 1) is used only when it is already cached; otherwise the mp3 URL is
		// downloaded.
		if (Caching.IsVersionCached(music.assetURL, 1))
		{
			WWW www = WWW.LoadFromCacheOrDownload(music.assetURL, 1);
			this.m_requestWWW.Add(www);
			
			yield return www;
			
			if (www.error == null && www.assetBundle != null)
			{
				audioClip = www.assetBundle.LoadAsset(music.assetName, typeof(AudioClip)) as AudioClip;
				// Unload(false) frees the bundle but keeps the loaded clip usable.
				www.assetBundle.Unload(false);
			}
			else
			{
				Debug.LogError(www.error);
			}

			this.m_requestWWW.Remove(www);
			www.Dispose();
			www = null;
		}
		else
		{
			AudioType audioType = AudioType.MPEG;

			WWW www = new WWW(music.mp3URL);
			yield return www;

			if (www.error == null)
			{
				// A 2D, streamed clip decoded as MPEG.
				audioClip = www.GetAudioClip(false, true, audioType);
				if (audioClip != null)
				{
					this.m_musicClips[music.id] = audioClip;
				}
				else
				{
					Debug.LogError("audioClip is NULL");
				}
			}
			else
			{
				Debug.LogError(www.error);
			}

		}
		
		this.m_loadingMusic.Remove(music.id);
		
		// Applied only if no other music was chosen while this one was loading.
		if (audioClip != null && music == this.m_curMusic)
		{
			ChangeClip(audioClip);
		}
	}
}
