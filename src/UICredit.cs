/*
 * Runs the credits screen. While it is active, the main scene's background, mode panel and chat
 * notice are hidden and its BGM is stopped; all of these are restored when the screen is
 * deactivated. Open stores a callback and activates the object, and closing deactivates it and
 * then invokes the callback. UpdateMusic loops creditSound. If any cached tracks exist, after 30
 * seconds it fades out the credit widget and sound, then plays random cached tracks back to back
 * and shows each title and artist.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using PriveRen;
using PriveRen.Tween;


[RequireComponent(typeof(AudioSource))]
public class UICredit : MonoBehaviour
{
    public UILabel labelTitle;
    public UILabel labelArtist;
    public AudioClip creditSound;
    public UITween creditTween;
    public UIWidget creditWidget;
    
    /// <summary>
    /// Tracks whose asset bundle is already cached; null until Init runs from Start.
    /// </summary>
    List<Music> m_musics;
    
    Action m_onCallback;
    AudioSource m_audio;


    void Awake()
    {
        labelTitle.text = string.Empty;
        labelArtist.text = string.Empty;
        m_audio = GetComponent<AudioSource>();
    }

    void Start()
    {
        // OnEnable runs before Start, so on the first activation m_musics is still null there and
        // the music starts here. Every later activation starts it from OnEnable, because
        // deactivating the object stops the previous coroutine.
        if(m_musics == null)
        {
            Init();
            StartCoroutine(UpdateMusic());
        }
    }

    void OnEnable()
    {
        UISceneManager.onBackButton += OnButtonClose;
        
        labelTitle.text = string.Empty;
        labelArtist.text = string.Empty;
        
        // Undoes FadeOutCredit from an earlier showing, which leaves the widget inactive at
        // near-zero alpha.
        creditWidget.gameObject.SetActive(true);
        creditWidget.alpha = 1f;
        creditTween.Play();
        
        if(m_musics != null)
        {
            StartCoroutine(UpdateMusic());
        }
        
        if(UIMainSceneManager.instance != null)
        {
            UIMainSceneManager.instance.mainBG.gameObject.SetActive(false);
            UIMainSceneManager.instance.mainMode.SetActive(false);
            UIMainSceneManager.instance.chatNotice.SetActive(false);
            UIMainSceneManager.instance.mainSound.StopBGM();
        }
    }

    void OnDisable()
    {
        UISceneManager.onBackButton -= OnButtonClose;
        
        if(UIMainSceneManager.instance != null)
        {
            UIMainSceneManager.instance.mainBG.gameObject.SetActive(true);
            UIMainSceneManager.instance.mainMode.SetActive(true);
            UIMainSceneManager.instance.chatNotice.SetActive(true);
            UIMainSceneManager.instance.mainSound.PlayBGM();
        }
    }

    public void Open(Action callback)
    {
        m_onCallback = callback;
        gameObject.SetActive(true);
    }

    public void OnButtonClose()
    {
        // Deactivating first runs OnDisable, so the main scene is restored before the callback
        // runs.
        gameObject.SetActive(false);
        
        if(m_onCallback != null)
        {
            m_onCallback();
        }
    }

    void Init()
    {
        m_musics = new List<Music>(Music.TotalCount);
        var enumerator = Music.GetEnumerator();
        while(enumerator.MoveNext())
        {            
            // Lists only tracks whose version 1 bundle is already in the cache.
            if(Caching.IsVersionCached(enumerator.Current.Value.assetURL, 1))
            {
                m_musics.Add(enumerator.Current.Value);
            }
        }
    }
    
    IEnumerator UpdateMusic()
    {
        yield return new WaitForSeconds(0.2f);

        m_audio.clip = creditSound;
        m_audio.time = 0f;
        m_audio.loop = true;
        m_audio.volume = 1f;
        m_audio.Play();
        
        // With no cached tracks, the credit sound keeps looping and nothing else happens.
        if(m_musics.Count > 0)
        {
            yield return new WaitForSeconds(30f);
        
            // Crdit 음악 FadeOut
            StartCoroutine(FadeOutCredit());
            // The widget fade runs alongside; this waits only for the one-second volume fade to 0.
            yield return StartCoroutine(UpdateFade(1f, 0f, 1f));
            
            m_audio.loop = false;
            m_audio.Stop();

            var waitOneSec = new WaitForSeconds(1f);
            // -1 means no track has played yet, so the first random pick may be any index.
            int index = -1;
            while(true)
            {
                if(m_audio.isPlaying == false)
                {
                    int prev = index;
                    if(m_musics.Count > 1)
                    {
                        // Rerolls until the pick differs from the last track, yielding one frame
                        // per try; with a single track that track repeats.
                        do
                        {
                            index = UnityEngine.Random.Range(0, m_musics.Count);
                            yield return null;
                        }while(index == prev);
                    }
                    else
                    {
                        index = 0;
                    }
                    
                    var music = m_musics[index];
                    
                    labelTitle.text = music.title;
                    labelArtist.text = music.artist;
                    
                    WWW www = WWW.LoadFromCacheOrDownload(music.assetURL, 1);
                    yield return www;

                    AudioClip clip = null;
                    if(www.error == null)
                    {
                        if(www.assetBundle != null)
                        {
                            // Object.ToString gives "name (type)", e.g. "Theme
                            // (UnityEngine.AudioClip)", so this matches the clip by its asset
                            // name.
                            string strClip = string.Format("{0} ({1})", music.assetName, typeof(AudioClip));
                            var assets = www.assetBundle.LoadAllAssets(typeof(AudioClip));
                            for(int i = 0; i < assets.Length; ++i)
                            {
                                if(assets[i].ToString() == strClip)
                                {
                                    clip = assets[i] as AudioClip;
                                    break;
                                }
                            }
                            
                            // Passing false keeps the found clip loaded while releasing the
                            // bundle.
                            www.assetBundle.Unload(false);
                        }
                    }
            
                    www.Dispose();
                    www = null;
            
                    // If loading failed, the previous clip (creditSound or the last track) replays
                    // under the new title and artist.
                    if(clip != null)
                    {
                        m_audio.clip = clip;
                    }
                    m_audio.time = 0f;
                    m_audio.Play();
                    
                    yield return StartCoroutine(UpdateFade(0f, 1f, 1f));
                    // The fade-in already took one second, so this waits out roughly the rest of
                    // the clip before isPlaying is polled each second.
                    yield return new WaitForSeconds(m_audio.clip.length - 1f);
                }
                
                yield return waitOneSec;
            }
        }
    }

    IEnumerator UpdateFade(float from, float to, float duration)
    {
        float t = 0f;
        // Lerp clamps, so t overshooting on the last frame is harmless. The final assignment lands
        // exactly on to, even when duration is 0.
        while(t < duration)
        {
            t += Time.deltaTime;
            m_audio.volume = Mathf.Lerp(from, to, t / duration);
            yield return null;
        }
        
        m_audio.volume = to;
    }

    IEnumerator FadeOutCredit()
    {
        float t = 1f;
        while(t > 0f)
        {
            t -= Time.deltaTime;
            creditWidget.alpha = t;
            yield return null;
        }
        
        creditWidget.gameObject.SetActive(false);
    }

}
