/*
 * Drives one row of the curved song list. SetMusic binds the row to an ItemData and installs
 * OnUpdateData as that entry's onUpdate, so the list can refresh lock, buy-pick and new-unlock
 * visuals when it changes the entry. The static s_selectedItem keeps at most one row selected, and
 * Update animates the selected row's title and level scale and alpha. Press, drag, scroll and pan
 * input goes to the parent UIScrollView, and a click either raises the static onClick for the
 * selected row or centres the view on this row.
 */
using UnityEngine;

using PriveRen;

//--------------------------------------------------------------------------------------------------
// 싱글 곡 리스트 아이템
//--------------------------------------------------------------------------------------------------
public class UISingleMusicListItem : MonoBehaviour
{
    const float defaultAlpha = 0.5f;
    /// <summary>
    /// Rates per second on a 0–1 blend: growing takes 0.1 seconds, shrinking 0.2.
    /// </summary>
    const float openSpeed = 10f;
    const float hideSpeed = 5f;
    /// <summary>
    /// Content offset used whenever the lock icon or buy toggle shows.
    /// </summary>
    static Vector3 lockPos = new Vector3(62f, 0f, 0f);
    static Vector3 normalScale = new Vector3(1.2f, 1.2f, 1f);
    static Vector3 activeScale = new Vector3(1.4f, 1.35f, 1f);

    /// <summary>
    /// Static, so it is shared by every row; it holds the last row selected.
    /// </summary>
    static UISingleMusicListItem s_selectedItem = null;

    public UILabel musicLevel;
    public UILabel musicTitle;

	public Transform objectTrans;

    public Transform titleTrans;
    public Transform levelTrans;

    public GameObject lockObject;
    public GameObject newUnlockObject;
    public UIToggle buySelectToggle;


    private UISingleMusicList.ItemData m_data;
    private UIScrollView m_scrollView;
    private bool m_pressed = false;
    private bool m_selected = false;
    private float m_updateTime;
    private bool m_updating = false;

    public UISingleMusicList.ItemData itemData { get { return (m_data); } }
    public Music musicData { get { return (m_data != null) ? m_data.music : null; } }

    public static event System.Action<UISingleMusicListItem> onClick;

    public bool selected
    {
        get { return m_selected; }
        set
        {
            // Same-value writes are ignored so the animation is not restarted.
            if (m_selected != value)
                SetSelected(value);
        }
    }

    //-------------------------------------------------
    void Awake()
    {
        musicTitle.alpha = musicLevel.alpha = defaultAlpha;
    }

    void Start()
    {
        // Looked up once in Start; the input handlers and OnDisable use it afterwards.
        m_scrollView = NGUITools.FindInParents<UIScrollView>(transform);
    }

    void OnEnable()
    {
        if (m_data != null)  OnUpdateData();
    }

    void OnDisable()
    {
        // A row disabled mid-press releases the press on the scroll view so the view is not left
        // pressed.
        if (m_pressed)
        {
            m_scrollView.Press(false);
            m_pressed = false;
        }    
    }

    void Update()
    {
        if (m_updating == false)
            return;

        if (m_selected == true)
        {
            // m_updateTime is the 0–1 blend between normal and active looks. Example: at 60 fps it
            // rises about 0.167 per frame and reaches 1 in about six frames; falling at half that
            // rate takes about twelve.
            m_updateTime += Time.deltaTime * openSpeed;
            if (m_updateTime >= 1f)
            {
                m_updating = false;
                m_updateTime = 1f;
            }
        }
        else
        {
            m_updateTime -= Time.deltaTime * hideSpeed;
            if (m_updateTime <= 0f)
            {
                m_updating = false;
                m_updateTime = 0f;
            }
        }
        Vector3 scale = Vector3.Lerp(normalScale, activeScale, m_updateTime);
        titleTrans.localScale = scale;
        levelTrans.localScale = scale;
        musicTitle.alpha = musicLevel.alpha = Mathf.Lerp(defaultAlpha, 1f, m_updateTime);
    }
    
    //-------------------------------------------------
    // 곡 리스트 클릭
    void OnClick()
    {
        // The first tap centres a row and makes it selected; a tap on the selected row raises
        // onClick, which the list turns into a play request.
        if (m_selected)
        {
            if(onClick != null) onClick(this);
        }
        else if (this.gameObject.activeSelf && m_scrollView.centerOnChild != null)
        {
            m_scrollView.centerOnChild.CenterOn(transform);
        }
    }

	//-------------------------------------------------
	public void OnToggleUnlockSelect()
	{
		// Picks count only for locked entries while unlock-select mode is on; a real change also
		// raises the shared ItemSelectChanged flag.
		if(m_data.isLock == false)
			return;
			
		if(m_data.isSelectMode == false)
			return;

		if(m_data.buySelect != UIToggle.current.value)
		{
			m_data.buySelect = UIToggle.current.value;
			UISingleMusicList.ItemData.ItemSelectChanged = true;
		}
	}
    //-------------------------------------------------
    public void SetMusic(UISingleMusicList.ItemData data, bool bSelected)
    {
        // Rows are reused for other entries, so the old entry's callback is cleared only if it
        // still points here, leaving any other row that took it over untouched.
        if (m_data != null && m_data.onUpdate == OnUpdateData)
        {
            m_data.onUpdate = null;
        }

        m_data = data;

        m_data.onUpdate = OnUpdateData;
        musicLevel.text = m_data.level;
        musicTitle.text = m_data.music.title;

        // Inactive rows skip this and refresh in OnEnable instead.
        if (this.gameObject.activeSelf == true)
        {
            OnUpdateData();
        }

        if (m_selected != bSelected)
        {
            SetSelected(bSelected);
        }
    }
    
	private void OnUpdateData()
	{
		// Three outcomes: unlocked entries show neither lock nor toggle; locked entries in select
		// mode, except ANOTHER, show the buy toggle with the stored pick; other locked entries
		// show the lock icon. Each object changes only when its state differs.
		var lock_enable = false;
		
		var buy_mode = false;
	
		var buy_select = false;
		
		if(m_data.isLock)
		{
			if(m_data.isSelectMode && ((MusicMode)m_data.noteid != MusicMode.ANOTHER))
			{
				buy_mode = true;
				buy_select = m_data.buySelect;
			}
			else
			{
				lock_enable = true;
			}
		}
		
		if(lockObject.activeSelf != lock_enable)
			lockObject.SetActive(lock_enable);

		if(buySelectToggle.gameObject.activeSelf != buy_mode)
			buySelectToggle.gameObject.SetActive(buy_mode);
		
		if(buySelectToggle.value != buy_select)
			buySelectToggle.value = buy_select;
		
		objectTrans.localPosition = (lock_enable || buy_mode) ? lockPos : Vector3.zero;	
		
		
		newUnlockObject.SetActive(m_data.isNewUnlock);
	}

    private void SetSelected(bool bSelected)
    {
        if (bSelected == true)
        {
            // Deselecting the previous row first keeps a single selected row.
            if (s_selectedItem != null && s_selectedItem != this)
            {
                s_selectedItem.SetSelected(false);
            }
            s_selectedItem = this;
        }

        if (m_selected != bSelected)
        {
            m_selected = bSelected;
            m_updating = true;
        }
    }

    //---------------------------------------------------
    void OnPress(bool pressed) 
    {
        if (this.gameObject.activeSelf)
        {
            m_pressed = pressed;
            m_scrollView.Press(pressed);
        }
    }

    void OnDrag(Vector2 delta)
    {
        if (this.gameObject.activeSelf)
        {
            m_scrollView.Drag();
        }
    }

    void OnScroll(float delta)
    {
        if (this.gameObject.activeSelf)
        {
            m_scrollView.Scroll(delta);
        }
    }

    public void OnPan(Vector2 delta)
    {
        if (this.gameObject.activeSelf)
        {
	        m_scrollView.OnPan(delta);
        }
    }
}
