/*
 * Shows only the button for the current sort; each handler moves on to the next sort in the cycle
 * Unlock → Level → Name → Unlock, shows that button and passes the sort to
 * singleMode.OnChangeSort.
 */
using UnityEngine;

public class UISingleMusicSort : MonoBehaviour
{
	public UISingleMode		singleMode;
	public GameObject		buttonUnlock;
	public GameObject		buttonLevel;
	public GameObject		buttonName;

	void Awake()
    {		
    }

    /// <summary>
    /// Exactly one of the three buttons stays active, the one matching the sort.
    /// </summary>
    public void SetMusicSort(UISingleMusicList.MusicSort sort)
    {
    	buttonLevel.SetActive(sort == UISingleMusicList.MusicSort.Level);
        buttonName.SetActive(sort == UISingleMusicList.MusicSort.Name);
        buttonUnlock.SetActive(sort == UISingleMusicList.MusicSort.Unlock);
    }
    
    public void OnButtonUnlock()
	{
		SetMusicSort(UISingleMusicList.MusicSort.Level);
		singleMode.OnChangeSort(UISingleMusicList.MusicSort.Level);
	}

    public void OnButtonLevel()
    {
        SetMusicSort(UISingleMusicList.MusicSort.Name);
        singleMode.OnChangeSort(UISingleMusicList.MusicSort.Name);
    }

    public void OnButtonName()
    {
        SetMusicSort(UISingleMusicList.MusicSort.Unlock);
        singleMode.OnChangeSort(UISingleMusicList.MusicSort.Unlock);
    }
}
