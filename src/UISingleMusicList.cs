/*
 * Builds, filters and scrolls the song list for single play. InitMusicList lazily creates one
 * ItemData list per MusicMode value, with an entry for each song that has a note at that index.
 * UpdateList copies the current note's entries into m_viewList, filters them by category and
 * unlock-select mode, sorts them and hands the count to the curved scroll view, which calls
 * OnIndexChanged to fill row widgets. OnCenter records the centred row as the current song and
 * raises onSelectedMusic, and clicks on the selected row arrive through the static
 * UISingleMusicListItem.onClick and go to singleMode.RequestPlay. Unlock-select mode is a static
 * flag on ItemData that every row reads.
 */
using UnityEngine;
using System;

using PriveRen;

using Random = UnityEngine.Random;

//--------------------------------------------------------------------------------------------------
// 싱글 곡 리스트
//--------------------------------------------------------------------------------------------------
public class UISingleMusicList : MonoBehaviour
{
	/// <summary>
	/// Filter used by UpdateList: ALL keeps every entry, while HOT, NEW and FAVORITE test
	/// music.isHot, isNew and isLike.
	/// </summary>
	public enum MusicCategory
	{
		ALL = 0,
		HOT = 1,
		NEW = 2,
		FAVORITE = 3
	}
	/// <summary>
	/// Chooses the comparer in UpdateList; UISingleMusicSort steps through these values.
	/// </summary>
	public enum MusicSort
	{
		Unlock = 0,
		Level,
		Name
	}
	
	/// <summary>
	/// One entry per song per note index. OnMusicUnlock changes isLock and isNewUnlock, the row
	/// toggle changes buySelect, and onUpdate points at whichever row widget is showing the entry.
	/// </summary>
	public class ItemData
	{
		/// <summary>
		/// Static, so it is shared by all entries; row toggles set it when a buy pick changes, and
		/// Start and OnDestroy reset it.
		/// </summary>
		public static bool ItemSelectChanged;
		/// <summary>
		/// Reads the static flag, so every entry reports the same value.
		/// </summary>
		public bool isSelectMode		{ get { return (UnlockSelectMode);} }
		public static bool UnlockSelectMode = false;
		public Music music;
		public int noteid;

		public bool isLock;
		public bool isNewUnlock;

		public bool hasLevel;

		public bool buySelect;

		private int m_level;
		/// <summary>
		/// Write-only; it caches the string form as well, so rows read a ready-made level text each
		/// time they are refilled.
		/// </summary>
		public int nLevel
		{
			set 
			{
				m_level = value;
				m_levelString = value.ToString();
			}
		}

		private string m_levelString;
		public string level
		{
			get { return m_levelString; }
		}	

		
		public Action onUpdate;
		
		/// <summary>
		/// Uses string.CompareTo, which compares by the current culture rather than by raw
		/// character codes.
		/// </summary>
		static public int CompareName(ItemData o1, ItemData o2)
		{
			return o1.music.title.CompareTo(o2.music.title);
		}

		/// <summary>
		/// Ascending level with title as tie-break. Example: levels 5, 3, 5 sort as the 3, then the
		/// two 5s by title.
		/// </summary>
		static public int CompareLevel(ItemData o1, ItemData o2)
		{
			if(o1.m_level == o2.m_level)
				return o1.music.title.CompareTo(o2.music.title);

			return o1.m_level.CompareTo(o2.m_level);
		}

		/// <summary>
		/// bool.CompareTo puts false before true, so unlocked entries come first, each group in
		/// ascending level.
		/// </summary>
		static public int CompareUnlock(ItemData o1, ItemData o2)
		{
			if(o1.isLock == o2.isLock)
				return o1.m_level.CompareTo(o2.m_level);

			return o1.isLock.CompareTo(o2.isLock);
		}
	}
	
	public event Action<Music> onSelectedMusic;
	public event Action onChangeList;
	
	public UISingleMode singleMode;
        
	public GameObject unlockModePrefab;

    public UICurveScrollView scrollView;
    public AudioClip slideSound;

  	private int m_noteid;
    private MusicSort m_sort;
    private MusicCategory m_category;
    private GameObject m_centerItem;
    /// <summary>
    /// Indexed by note id, which the code also casts to MusicMode, so each index holds the entries
    /// of one difficulty.
    /// </summary>
    private FastList<ItemData>[] m_itemList;
    private FastList<ItemData> m_viewList;
    private Music m_curMusic;
    private ItemData m_selectData;
    private bool m_bInitialized = false;
    /// <summary>
    /// True from drag start until the drag finishes or the view stops moving; OnCenter plays the
    /// slide sound only while it is set, so centring from a tap or a rebuild stays silent.
    /// </summary>
    private bool m_bMusicDarg = false;
    /// <summary>
    /// Set when an unlock arrives while the list is inactive and sorted by Unlock; OnEnable then
    /// rebuilds.
    /// </summary>
    private bool m_bChangeUnlock = false;

	private UISingleUnlockMode 			m_unlockMode;
	public bool isUnlockMode { get { return (ItemData.UnlockSelectMode); } }
	
	//-------------------------------------------------
    void Awake()
    {
        // One slot per MusicMode name; the lists themselves are created later in InitMusicList.
        m_itemList = new FastList<ItemData>[Enum.GetNames(typeof(MusicMode)).Length];
        scrollView.onCenter = OnCenter;
        scrollView.onDragStarted += OnDragStarted;
        scrollView.onDragFinished += OnDragFinished;
        scrollView.onStoppedMoving += OnDragFinished;

        // Subscribed in Awake and removed in OnDestroy rather than per enable, so unlocks are
        // still recorded while the list is hidden, which m_bChangeUnlock relies on.
        Me.onMusicUnlock += OnMusicUnlock;
    }
    
    void Start()
    {
		ItemData.ItemSelectChanged = false;
		ItemData.UnlockSelectMode = false;
    }

	void OnDestroy()
	{
		Me.onMusicUnlock -= OnMusicUnlock;
		
		ItemData.ItemSelectChanged = false;
		ItemData.UnlockSelectMode = false;
		
		m_curMusic = null;
		m_viewList = null;
		m_itemList = null;
		m_selectData = null;
		m_centerItem = null;
	}
	
	void OnEnable()
	{
		UISingleMusicListItem.onClick += OnItemPlay;
		     
		if(m_bChangeUnlock)
		{
			UpdateList(m_noteid, m_category, m_sort);
			m_bChangeUnlock = false;
		}
	}
	
	void OnDisable()
	{
		UISingleMusicListItem.onClick -= OnItemPlay;
		
		// Clears the new-unlock badges when the list is hidden; the guard is needed because the
		// per-note lists exist only after InitMusicList.
		if(m_bInitialized)
			ClearNewUnlock(m_noteid);
	}
	
	void InitMusicList()
	{
		// Each list is pre-sized to hold every song.
		m_viewList = new FastList<ItemData>(Music.TotalCount+1);
		for (int i=0; i<m_itemList.Length;i++)
		{
			m_itemList[i] = new FastList<ItemData>(Music.TotalCount+1);
		}

		var etor = Music.GetEnumerator();
		while(etor.MoveNext())
		{
			var music = etor.Current.Value;
			for(int j=0;j<m_itemList.Length;++j)
			{
				// j serves as both the list index and the note id, so songs without that note are
				// left out and lists may differ in length.
				Note note = music.GetNote(j);
				if(note != null)
				{
		            ItemData item = new ItemData();
		            item.music = music;
		            item.noteid = note.noteid;
		            item.nLevel = note.level;
		            // Compared with the campaign level only when the list is built; nothing here
		            // refreshes it later.
		            item.hasLevel = Me.campaign.currentLevel >= note.level;
					item.isLock = note.isLock;
		            m_itemList[j].Add(item);
				}
			}
        }

		m_bInitialized = true;
	}
	
    public void SelectMusic(int musicid, int noteid, MusicCategory category, MusicSort sort)
    {
        // A musicid of 0 means no preferred song, so UpdateList centres on index 0.
        m_curMusic = (musicid == 0) ? null : Music.Find(musicid);
        
        if(!m_bInitialized)
        	InitMusicList();

        m_category = category;
        m_noteid = noteid;
        m_sort = sort;
        
        UpdateList(m_noteid, m_category, m_sort);
    }
    
    //--------------------------------------------------
    // 특별곡 언락 모드
    public void OnButtonUnlockSelectOpen()
    {
		// The unlock panel is created on first use under singleMode's object and reused
		// afterwards.
		if(m_unlockMode == null)
		{
			var uguiRoot = singleMode.gameObject;
			var obj = NGUITools.AddChild(uguiRoot, unlockModePrefab);
			m_unlockMode = obj.GetComponent<UISingleUnlockMode>();
		}

		// A second press while the mode is open does nothing. The list is rebuilt first so only
		// locked entries show, and the callback passed to OpenUnlockMode clears the flag and
		// rebuilds the full list.
		if(ItemData.UnlockSelectMode == false)
		{
			ItemData.UnlockSelectMode = true;
			UpdateList(m_noteid, m_category, m_sort);
			
			m_unlockMode.OpenUnlockMode((MusicMode)m_noteid, m_itemList[m_noteid], ()=>
			{
				ItemData.UnlockSelectMode = false;
				UpdateList(m_noteid, m_category, m_sort);
			});
		}
    }
    
    //-------------------------------------------------
	private void ClearNewUnlock(int noteid)
	{
		var itemList = m_itemList[noteid];
		for(int i = 0; i < itemList.Count; ++i)
		{
			itemList[i].isNewUnlock = false;
		}
	}

    public void ChangeNote(int noteid)
    {
    	if(!m_bInitialized)
        	InitMusicList();

        if(m_noteid != noteid)
        {
			// Badges of the note being left are cleared before switching away from it.
			ClearNewUnlock(m_noteid);
			
			if(ItemData.UnlockSelectMode && m_unlockMode != null)
			{
				// An open unlock panel is moved to the new note's full entry list.
				m_unlockMode.ChangeList((MusicMode)noteid, m_itemList[noteid]);
			}
			
            m_noteid = noteid;
            UpdateList(noteid, m_category, m_sort);
        }
    }
    
    //-------------------------------------------------
    public void ChangeCategory(MusicCategory category)
    {
    	if(!m_bInitialized)
        	InitMusicList();

        if(m_category != category)
        {
            m_category = category;
            UpdateList(m_noteid, category, m_sort);
        }
    }

	public void ChangeSort(MusicSort sort)
	{
    	if(!m_bInitialized)
        	InitMusicList();

		if(m_sort != sort)
		{
			m_sort = sort;
			UpdateList(m_noteid, m_category, sort);
		}
	}
	
    private void UpdateList(int noteid, MusicCategory category, MusicSort sort)
    {
        m_centerItem = null;
        m_selectData = null;
        m_viewList.Clear();
        m_bMusicDarg = false;
        
        // Any pending unlock rebuild is satisfied by this rebuild.
        m_bChangeUnlock = false;

        for(int i=0; i<m_itemList[noteid].Count; i++)
        {
            ItemData itemData = m_itemList[noteid][i];
            
            // Picks are cleared on every rebuild, so buy selections do not survive a note,
            // category or sort change or leaving unlock-select mode.
            itemData.buySelect = false;

			// In unlock-select mode only locked entries remain; the category filter then applies
			// to those.
			if(ItemData.UnlockSelectMode && !itemData.isLock)
				continue;
			
            switch (category)
            {
                case MusicCategory.ALL:
                    break;
                case MusicCategory.NEW:
                    if (!itemData.music.isNew) continue;
                    break;
                case MusicCategory.HOT:
                    if (!itemData.music.isHot) continue;
                    break;
                case MusicCategory.FAVORITE:
                    if (!itemData.music.isLike) continue;
                    break;
                default:
                    break;
            }
            
            m_viewList.Add(itemData);
        }
        
        switch (sort)
        {
            case MusicSort.Level:
                m_viewList.Sort(ItemData.CompareLevel);
                break;
            case MusicSort.Name:
                m_viewList.Sort(ItemData.CompareName);
                break;
            case MusicSort.Unlock:
                m_viewList.Sort(ItemData.CompareUnlock);
                break;
            default:
                break;
        }

        // Centres on the current song if it passed the filter, otherwise index 0. Example: with
        // FAVORITE chosen and the current song not liked, the view starts at index 0.
        int centerIndex = 0;
        for(int i=0; i<m_viewList.Count; ++i)
        {
            if(m_curMusic == m_viewList[i].music)
            {
                centerIndex = i;
                break;
            }
        }

        scrollView.Init(centerIndex, m_viewList.Count, OnIndexChanged);

        if (onChangeList != null)
            onChangeList();
    }

    void OnIndexChanged(GameObject obj, int index)
    {
        if (m_viewList.Count == 0)
            return;

        // Indices past the end of m_viewList have their widgets deselected and hidden.
        if (index < m_viewList.Count)
        {
            UISingleMusicListItem uiItem = obj.GetComponent<UISingleMusicListItem>();
            // A row is drawn selected only if it holds m_selectData, which UpdateList nulls, so
            // after a rebuild nothing is highlighted until OnCenter runs.
            uiItem.SetMusic(m_viewList[index], (m_selectData == m_viewList[index]));
            
            if (obj.activeSelf == false) obj.SetActive(true);
        }
        else
        {
            UISingleMusicListItem uiItem = obj.GetComponent<UISingleMusicListItem>();
            uiItem.selected = false;
            
            if (obj.activeSelf == true)
                obj.SetActive(false);
        }
    }

    void OnCenter(GameObject obj)
    {
        // Acts only when the centred widget changes and is active, so hidden slots never become
        // the current song.
        if (obj != m_centerItem && obj.activeSelf)
        {
            m_centerItem = obj;
            UISingleMusicListItem uiItem = obj.GetComponent<UISingleMusicListItem>();
            uiItem.selected = true;
            m_curMusic = uiItem.musicData;
            m_selectData = uiItem.itemData;
            
            if(m_bMusicDarg)
            	NGUITools.PlaySound(slideSound);

            if (onSelectedMusic != null)
                onSelectedMusic(m_curMusic);
        }
    }
    
    void OnDragStarted()
    {
        m_bMusicDarg = true;
    }

	void OnDragFinished()
	{
		m_bMusicDarg = false;
	}
    
    void OnItemPlay(UISingleMusicListItem item)
    {
        if (ItemData.UnlockSelectMode == true)
            return;

        if (item != null && item.musicData != null && item.itemData != null)
        {
            // Plays the list's current note id; it matches the row's entry because the view holds
            // only entries from that note's list.
            singleMode.RequestPlay(item.musicData, m_noteid);
        }
    }

    public void UpdateMusicLike()
    {
        // Only the FAVORITE view depends on like state, so other views are left as they are.
        if (m_category == MusicCategory.FAVORITE)
        {
            UpdateList(m_noteid, m_category, m_sort);
        }
    }
    
    void OnMusicUnlock (int musicid, int noteid)
    {
    	if(!m_bInitialized)
        	return;
   	
		for (int i=0; i< m_itemList[noteid].Count; i++)
		{
			// noteid indexes m_itemList directly, so it must be a valid note index; only the first
			// entry for the song is changed.
			if (m_itemList[noteid][i].music.id == musicid)
			{
				m_itemList[noteid][i].isNewUnlock = true;
				m_itemList[noteid][i].isLock = false;

				if(m_itemList[noteid][i].onUpdate != null)
				{
					// Refreshes the row currently showing this entry, if any, without a full
					// rebuild.
					m_itemList[noteid][i].onUpdate();
				}
				
				break;
			}
		}
		
		// Only the Unlock sort depends on lock state; if the list is hidden the rebuild waits for
		// OnEnable.
		if(m_sort == MusicSort.Unlock)
		{
			if(gameObject.activeInHierarchy)
			{
				UpdateList(m_noteid, m_category, m_sort);
			}
			else
			{
				m_bChangeUnlock = true;
			}
		}
    }
}
