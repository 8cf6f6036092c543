/*
 * Shows a popup list of songs for one difficulty mode, lets the player preview one and pick it,
 * and reports the choice through onSelected. The choice is a song id plus a number, or 0 and 0 for
 * Random. Each mode toggle rebuilds the list of unlocked notes, sorted by level then title, and
 * feeds it to a recycling scroll view through OnIndexChanged. Item clicks arrive through a static
 * UIChallengeMusicItem event and play a preview. The main music resumes when the preview is
 * dropped or the popup closes.
 */
using UnityEngine;
using PriveRen;

public class UIChallengeSelectMusic : UIPopupPanel
{
    public event System.Action<int, int> onSelected;

    public UIScrollView2 scrollView;
    public UIToggle[] toggleMode;
    public UITexture selectAlbum;
    public UIButton selectButton;
    public AudioClip selectSound;

    UIMainSound m_mainSound;

    /// <summary>
    /// Id of the previewed song; 0 means nothing is selected, and the select button stays disabled.
    /// </summary>
    int m_musicid;
    MusicMode m_musicMode;

    FastList<UIChallengeMusicItem.ItemData> m_viewList = new FastList<UIChallengeMusicItem.ItemData>();

    void Awake()
    {
    }

    void OnEnable()
    {
        UISceneManager.onBackButton += OnButtonCancel;
        UIChallengeMusicItem.onClick += OnMusicSelected;

        OpenTween(null);

        m_mainSound = UIMainSceneManager.instance.mainSound;

        m_musicid = 0;
        selectAlbum.mainTexture = null;
        selectButton.isEnabled = false;
        
        //  toggle을 이벤트 발생없이 켠다.
        for (int i = 0; i < toggleMode.Length; i++)
        {
            // instantTween is true only for this reset, so the toggles snap off without animation,
            // and then it is restored.
            bool savedInstantTween = toggleMode[i].instantTween;
            toggleMode[i].instantTween = true;
            toggleMode[i].Set(false, false);
            toggleMode[i].instantTween = savedInstantTween;
        }

        // Setting value through the property lets the toggle's change callbacks run, and these
        // build the EASY list.
        SetToggle(MusicMode.EASY);
    }

    void OnDisable()
    {
        UISceneManager.onBackButton -= OnButtonCancel;
        UIChallengeMusicItem.onClick -= OnMusicSelected;

        // The main music is resumed only if a preview was started.
        if (m_musicid != 0)
        {
            m_mainSound.PlayBGM();
            selectAlbum.mainTexture = null;
        }

        m_mainSound = null;
    }

    void SetToggle(MusicMode musicMode)
    {
        if ((int)musicMode >= 0 && (int)musicMode <= 3)
        {
            toggleMode[(int)musicMode].value = true;
        }
    }

    void UpdateToggleList(MusicMode musicMode)
    {
        // Switching modes drops any previewed song and resumes the main music before the list is
        // rebuilt.
        if (m_musicid != 0)
        {
            m_musicid = 0;
            selectAlbum.mainTexture = null;
            selectButton.isEnabled = false;

            m_mainSound.PlayBGM();
        }

        m_musicMode = musicMode;
        m_viewList.Clear();

        foreach (var kv in GameApp.musicTable)
        {
            Music music = kv.Value;

            Note note = music.GetNote(musicMode);

            // Songs with no note in this mode, or with a locked note, are left out.
            if (note == null) continue;

            if (note.isLock) continue;

            UIChallengeMusicItem.ItemData item = new UIChallengeMusicItem.ItemData();
            item.music = music;
            item.note = note;

            item.levelText = string.Format("Lv.{0}", note.level);
            item.selected = false;

            m_viewList.Add(item);
        }

        m_viewList.Sort((UIChallengeMusicItem.ItemData o1, UIChallengeMusicItem.ItemData o2) =>
        {
            // Equal levels fall back to title order, so two songs of the same level appear
            // alphabetically.
            if (o1.level == o2.level)
            {
                return o1.title.CompareTo(o2.title);
            }

            return o1.level.CompareTo(o2.level);
        });

        // Scrolls back to the top and reinitialises the rows for the new count.
        scrollView.verticalScrollBar.value = 0.0f;
        scrollView.Init(m_viewList.Count, OnIndexChanged);
    }

    void OnMusicSelected(UIChallengeMusicItem.ItemData item)
    {
        m_musicid = item.musicid;
        selectButton.isEnabled = true;
        selectAlbum.mainTexture = item.music.texture;
        m_mainSound.Play(item.music);

        //  Select UI
        for (int i = 0; i < m_viewList.Count; i++)
        {
            m_viewList[i].selected = false;
        }

        item.selected = true;

        // Only the rows now in the grid are refreshed; other entries get their selected flag when
        // they scroll into view.
        UIChallengeMusicItem[] items = scrollView.itemGrid.GetComponentsInChildren<UIChallengeMusicItem>();

        for (int i = 0; i < items.Length; i++)
        {
            items[i].UpdateSelected();
        }

        NGUITools.PlaySound(selectSound);
    }    

    void OnIndexChanged(GameObject item, int index)
    {
        // Called by the scroll view for each recycled row. With 3 songs, rows at index 3 and above
        // are hidden.
        if (m_viewList.Count == 0) return;

        if (index < m_viewList.Count)
        {
            item.GetComponent<UIChallengeMusicItem>().SetItem(m_viewList[index]);

            if(item.activeSelf == false)
            {
                item.SetActive(true);
            }
        }
        else if (item.activeSelf == true)
        {
            item.SetActive(false);
        }
    }

    public void OnButtonSelect()
    {
        if (onSelected != null)
        {
            // The mode's integer value is sent as the second argument, and UIChallengeRequest uses
            // it as the note id.
            onSelected(m_musicid, (int)m_musicMode);
        }

        CloseTween();
    }

    public void OnButtonRandom()
    {
        if (onSelected != null)
            onSelected(0, 0);

        CloseTween();
    }

    public void OnButtonCancel()
    {
        CloseTween();
    }

    public void OnToggleEasy()
    {
        // Only a toggle that has just turned on rebuilds the list.
        if (UIToggle.current.value)
            UpdateToggleList(MusicMode.EASY);
    }

    public void OnToggleNormal()
    {
        if (UIToggle.current.value)
            UpdateToggleList(MusicMode.NORMAL);
    }

    public void OnToggleHard()
    {
        if (UIToggle.current.value)
            UpdateToggleList(MusicMode.HARD);
    }

    public void OnToggleExtra()
    {
        if (UIToggle.current.value)
            UpdateToggleList(MusicMode.EXTREME);
    }

    public void OnToggleAnother()
    {
        if (UIToggle.current.value)
            UpdateToggleList(MusicMode.ANOTHER);
    }
}
