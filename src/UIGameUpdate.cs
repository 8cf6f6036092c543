/*
 * Loads a versioned asset bundle from cache or downloads it, showing progress, then passes it to
 * the table and poster loaders. StartUpdate answers true at once if an earlier run succeeded.
 * Otherwise it activates the panel and runs WaitForUpdate, which reports the result through
 * onComplete and then hides the panel.
 */
using UnityEngine;
using System.Collections;
using System;
using PriveRen;
using PriveRen.Network;

public class UIGameUpdate : MonoBehaviour
{
    public UILoadingBar loadingBar;
	public GameObject checkingObj;
    
    WWW m_www;
    bool m_bLoading; 
    bool m_bComplete;
	
	public bool isLoading	{ get { return m_bLoading; } }
	public bool isComplete	{ get { return m_bComplete; } }
    
    void Awake()
    {
        loadingBar.gameObject.SetActive(false);
		checkingObj.SetActive(false);
    }
    
    void OnDisable()
    {
        m_bLoading = false;
        
        if(m_www != null)
        {
			// OnDisable can cut the coroutine short, so the bundle and request are released here.
			// m_bLoading is reset so Update stops reading progress.
			if(m_www.isDone && m_www.assetBundle != null)
				m_www.assetBundle.Unload(false);

            m_www.Dispose();
            m_www = null;
        }
    }
    
    void Update()
    {
        if(m_bLoading && m_www != null)
        {
            loadingBar.value = m_www.progress;
        }
    }
    
    public void StartUpdate(int version, Action<bool> onComplete)
    {
        if(m_bComplete)
        {
            gameObject.SetActive(false);
            
            onComplete(true);
        }
        else
        {
            gameObject.SetActive(true);
            
            StartCoroutine(WaitForUpdate(version, onComplete));
        }
    }
    
    public IEnumerator WaitForUpdate(int version, Action<bool> onComplete)
    {
        yield return new WaitForSeconds(0.1f);
        
        while(!Caching.ready)
            yield return null;
        
        string url = GameApp.GetUpdateURL(version);
        
		// Cached bundles show only the checking indicator; uncached ones show the bar and set
		// m_bLoading so Update drives it.
		if(!Caching.IsVersionCached(url, 1))
		{
	        loadingBar.gameObject.SetActive(true);
	        loadingBar.value = 0f;
	        m_bLoading = true;
		}
		else
		{
			checkingObj.SetActive(true);
		}


        // The cache version is fixed at 1, matching the IsVersionCached check; the version
        // argument only changes the URL.
        m_www = WWW.LoadFromCacheOrDownload(url, 1);
        
        yield return m_www;
        
        if(m_www.error == null)
        {
            // Waits until Update has pushed the bar to 1 so it visibly finishes; this is skipped
            // for cached bundles.
            while(m_bLoading && loadingBar.value < 1.0f)
                yield return null;

            yield return new WaitForSeconds(0.1f);
            
            if(m_www.assetBundle != null)
            {
				yield return GameApp.LoadTable(m_www.assetBundle);

				// LoadTable is yielded as a nested routine, and its success is read afterwards
				// from GameApp.isInitTable.
				if(GameApp.isInitTable)
				{
				    FestivalManager.LoadPoster(m_www.assetBundle);
					
					yield return null;

					// Unload(false) frees the bundle itself but keeps the objects already loaded
					// from it, so tables and posters stay usable.
					m_www.assetBundle.Unload(false);

					m_bComplete = true;

					onComplete(true);
				}
				else
				{
					m_bComplete = false;
					onComplete(false);
				}
            }
            else
            {
                m_bComplete = false;
                onComplete(false);
            }                    
        }
        else
        {
			Debug.LogWarning(m_www.error);
			m_bComplete = false;
            onComplete(false);
        }
        
        m_bLoading = false;
        m_www.Dispose();
        m_www = null;

		checkingObj.SetActive(false);
        
		gameObject.SetActive(false);
    }
}
