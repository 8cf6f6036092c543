/*
 * Paged ranking list shared by the single, battle and music rankings. Pages of 50 ranks are
 * fetched through the subclass's RequestRanking, and user profiles missing from the GameUser cache
 * are fetched in batches. The rows, plus a trailing page-navigation row, are then handed to the
 * scroll view. A page load runs RequestRanking(page), then RequestUser, then AddUserList, and an
 * input wait named RequestRanking is held from the start of the load until the user fetch ends or
 * the load fails. Page buttons on any UIRankingListItem reach this class through static events
 * that it subscribes to only while enabled.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class UIRankingList : MonoBehaviour
{
    /// <summary>
    /// Placeholder text for a rank or score that is not known.
    /// </summary>
    public static string EmptyValue = "-";

    public const int LoadPageCount = 50;
    /// <summary>
    /// The most uncached uids one getUserByUID request asks for. With both constants at 50, one
    /// pass of RequestUser always covers a whole page.
    /// </summary>
    public const int LoadUserCount = 50;

    public UIScrollView2 scrollView;

    private bool m_bDragEvent = false;
    /// <summary>
    /// Number of m_rankList entries already turned into rows; entries from this index on still wait
    /// for their user data.
    /// </summary>
    private int m_loadedCount = 0;
    private List<RankData> m_rankList = new List<RankData>(LoadPageCount);
    /// <summary>
    /// Pool of row objects reused across pages, so loading a page allocates no new ItemInfo once
    /// the pool has grown large enough.
    /// </summary>
    private List<ItemInfo> m_itemList = new List<ItemInfo>(LoadPageCount);
    /// <summary>
    /// What the scroll view shows: user rows in rank order, followed by m_pageItem once every entry
    /// is loaded.
    /// </summary>
    private PriveRen.FastList<ItemInfo> m_viewList = new PriveRen.FastList<ItemInfo>(LoadPageCount);

    /// <summary>
    /// One shared footer row; its PageInfo is the state returned by pageInfo and mirrored by the
    /// footer's buttons.
    /// </summary>
    private ItemInfo m_pageItem = new ItemInfo(new PageInfo());

    protected PriveRen.FastList<ItemInfo> viewList
    {
        get { return m_viewList; }
    }

    public PageInfo pageInfo
    {
        get
        {
            return m_pageItem.page;
        }
    }

    void OnEnable()
    {
        // The events are static, so every enabled list receives page buttons pressed on any row.
        // Unsubscribing in OnDisable keeps hidden lists from reacting.
        UIRankingListItem.onPrev += OnPrevPage;
        UIRankingListItem.onNext += OnNextPage;
        UIRankingListItem.onFirst += OnFirstPage;
        UIRankingListItem.onTop += OnTopPage;
        OnOpenList();
    }

    void OnDisable()
    {
        UIRankingListItem.onPrev -= OnPrevPage;
        UIRankingListItem.onNext -= OnNextPage;
        UIRankingListItem.onFirst -= OnFirstPage;
        UIRankingListItem.onTop -= OnTopPage;
        OnCloseList();
    }

    public void ClearList()
    {
        m_rankList.Clear();
        m_loadedCount = 0;
        m_viewList.Clear();

        // Resets page to 0, so a following next-page request asks for page 1.
        pageInfo.Clear();
        scrollView.Clear();

        // Stops listening to the scroll view, so a drag on the emptied list cannot start a user
        // fetch.
        SetDragEvent(false);
    }

    protected void RequestFirstRanking()
    {
        RequestRanking(1);
    }

    protected virtual void OnOpenList()
    {
    }

    protected virtual void OnCloseList()
    {
    }

    /// <summary>
    /// Overrides send the server request for ranks start to end. They must call back with an error
    /// code, where 0 is success, and a flat array that alternates uid and score strings.
    /// </summary>
    protected virtual void RequestRanking(int start, int end, Action<int, string[]> callback)
    {
    }

    /// <summary>
    /// Called by the scroll view to bind a recycled row GameObject to entry index of viewList.
    /// </summary>
    protected virtual void OnIndexChanged(GameObject item, int index)
    {
    }

    protected void OnPrevPage()
    {
        if (pageInfo.page > 1)
        {
            // The old rows are dropped before the request is sent; OnNextPage instead keeps them
            // until a reply replaces them.
            m_viewList.Clear();
            scrollView.Clear();
            RequestRanking(pageInfo.page - 1);
        }
    }

    protected void OnNextPage()
    {
        RequestRanking(pageInfo.page + 1);
    }

    protected void OnFirstPage()
    {
        if (pageInfo.page > 1)
        {
            m_viewList.Clear();
            scrollView.Clear();
            RequestRanking(1);
        }
        else
        {
            // Already on page 1, so nothing is reloaded and the list is only scrolled back to the
            // top.
            scrollView.verticalScrollBar.value = 0f;
        }
    }

    protected void OnTopPage()
    {
        scrollView.verticalScrollBar.value = 0f;
    }

    private void RequestRanking(int page)
    {
        // Page 2 gives start 51, end 100 and count 50. The request asks up to end + 1, one entry
        // more than a page holds, to learn whether a next page exists.
        int start = (page - 1) * LoadPageCount + 1;
        int end = (page - 1) * LoadPageCount + LoadPageCount;
        int count = end - start + 1;

        // Both buttons stay off while the request runs, so the footer cannot start a second load.
        pageInfo.prevEnable = false;
        pageInfo.nextEnable = false;

        UIInputWait.Add(@"RequestRanking", true);
        
        RequestRanking(start, end + 1, (error, users) =>
        {
            if (error == 0)
            {
                if (users.Length > 0)
                {
                    m_viewList.Clear();
                    scrollView.Clear();

                    m_rankList.Clear();
                    m_loadedCount = 0;

                    pageInfo.page = page;
                    pageInfo.start = start.ToString();
                    pageInfo.end = end.ToString();
                    pageInfo.prevEnable = page > 1;
                    // users holds two strings per entry. For the range 51 to 101, 102 strings (51
                    // entries) turn the next button on, while 100 or fewer leave it off.
                    pageInfo.nextEnable = (users.Length / 2) > count;

                    // Stops after count entries, dropping the extra one asked for; each step reads
                    // a uid at i and its score at i + 1.
                    for (int i = 0, max = Mathf.Min(users.Length, count * 2); i < max; i += 2)
                    {
                        m_rankList.Add(new RankData()
                        {
                            uid = int.Parse(users[i]),
                            score = PriveRen.GameTools.ConvertToIntN0(users[i + 1], false, true)
                        });
                    }

                    RequestUser();
                }
                else
                {
                    // An empty reply keeps the current rows and page number and only restores the
                    // previous button.
                    UIInputWait.Remove(@"RequestRanking");
                    pageInfo.prevEnable = (page > 1);
                    pageInfo.nextEnable = false;
                }
            }
            else
            {
                UIInputWait.Remove(@"RequestRanking");
                pageInfo.prevEnable = (page > 1);
                pageInfo.nextEnable = false;
            }
        });
    }

    private void RequestUser()
    {
        //停止请求
        if (m_loadedCount >= m_rankList.Count)
        {
            UIInputWait.Remove(@"RequestRanking");
            return;
        }

        // start is the first entry not yet shown. end counts every scanned entry, cached or not,
        // so AddUserList covers all of them. The scan stops once LoadUserCount uncached uids have
        // been collected.
        int start = m_loadedCount;
        int end = start;

        List<int> uids = new List<int>();
        
        for (int i = start; i < m_rankList.Count; ++i)
        {
            if (PriveRen.GameUser.Contains(m_rankList[i].uid) == false)
            {
                uids.Add(m_rankList[i].uid);
            }

            ++end;
            if (uids.Count >= LoadUserCount)
            {
                break;
            }
        }

        //uids是空，说明缓冲的数据够了
        if (uids.Count > 0)
        {
            // Only uids absent from the GameUser cache are requested, and the reply is added to
            // that cache before the rows are built.
            var param = new PriveRen.Network.NetGetUserByUID.Param();
            param.uids = uids;

            PriveRen.Network.GameNet.Request<PriveRen.Network.NetGetUserByUID>("getUserByUID", param, (error, data) =>
            {
        	    UIInputWait.Remove(@"RequestRanking");
                if (error == 0)
                {
                    PriveRen.GameUser.Add(data.users);
                    AddUserList(start, end);
                }
                else
                {
                    // On failure no rows are built and drag-loading stays off, so the entries from
                    // start onward remain unloaded.
                    SetDragEvent(false);
                }
        	}, false);
        }
        else
        {
    	    UIInputWait.Remove(@"RequestRanking");
            AddUserList(start, end);
        }
    }

    private void SetDragEvent(bool bEnable)
    {
        // The guard keeps the handlers from being added twice or removed when they were never
        // added.
        if (m_bDragEvent != bEnable)
        {
            m_bDragEvent = bEnable;
            if (m_bDragEvent)
            {
                scrollView.onDragFinished += OnDragFinished;
                scrollView.onStoppedMoving += OnDragFinished;
            }
            else
            {
                scrollView.onDragFinished -= OnDragFinished;
                scrollView.onStoppedMoving -= OnDragFinished;
            }
        }
    }

    private void AddUserList(int start, int end)
    {
        // First rank of the page. Entry i of m_rankList gets rank ranking + i, so on page 3 entry
        // 0 is rank 101.
        int ranking = (pageInfo.page - 1) * LoadPageCount + 1;

        int itemCount = m_viewList.Count;
        for (int i = start; i < end; i++)
        {
            PriveRen.GameUser.User userData = PriveRen.GameUser.GetUser(m_rankList[i].uid);
            // An entry whose user is still missing from the cache gets no row, but later rows keep
            // their correct ranks because the rank comes from i.
            if (userData != null)
            {
                ItemInfo item;
                // itemCount doubles as the pool index: the pooled ItemInfo in that slot is reused
                // before a new one is created.
                if (itemCount < m_itemList.Count)
                {
                    item = m_itemList[itemCount];
                }
                else
                {
                    item = new ItemInfo();
                    m_itemList.Add(item);
                }

                item.Set(ranking + i, m_rankList[i].uid, m_rankList[i].score, userData);
                m_viewList.Add(item);
                ++itemCount;
            }
        }

        m_loadedCount = end;

        if (m_loadedCount >= m_rankList.Count)
        {
            // The footer is appended only after the last entry is loaded, so it always sits at the
            // bottom.
            m_viewList.Add(m_pageItem);
        }

        // Drag-loading is listened to only while some entries remain unloaded.
        SetDragEvent(m_loadedCount < m_rankList.Count);
        scrollView.Init(m_viewList.Count, OnIndexChanged);
    }

    private void OnDragFinished()
    {
        // Compares the content bounds with the panel's clip area; a negative y offset is what
        // triggers loading the next batch.
        Vector3 constraint = scrollView.panel.CalculateConstrainOffset(scrollView.bounds.min, scrollView.bounds.max);
        if (constraint.y < 0f)
        {
            // Unsubscribed first so that repeated drag events cannot start a second fetch;
            // AddUserList turns it back on if entries remain.
            SetDragEvent(false);
            if (m_loadedCount < m_rankList.Count)
            {
                RequestUser();
            }
        }
    }

    #region Struct

    private struct RankData
    {
        public int uid;
        public string score;
    }

    /// <summary>
    /// State of the footer row. UIRankingListItem copies start and end into its label and mirrors
    /// the two enable flags every frame.
    /// </summary>
    public class PageInfo
    {
        public int page = 0;
        public string start = string.Empty;
        public string end = string.Empty;
        public bool prevEnable = false;
        public bool nextEnable = false;

        public void Clear()
        {
            page = 0;
            start = string.Empty;
            end = string.Empty;
            prevEnable = nextEnable = false;
        }
    }

    /// <summary>
    /// One row of the list: a non-null page marks the footer row, and a null page marks a user row.
    /// </summary>
    public class ItemInfo
    {
        public ItemInfo()
        {
            page = null;
        }

        public ItemInfo(PageInfo pageInfo)
        {
            page = pageInfo;
        }

        //user info
        public string ranking { get; private set; }
        public int uid { get; private set; }
        public string score { get; private set; }
        //user data
        public string name { get; private set; }
        public string image { get; private set; }
        public string nation { get; private set; }
        public int sp { get; private set; }
        public int bp { get; private set; }
        //other
        public string level { get; private set; }
        public PriveRen.BattleGrade grade { get; private set; }

        /// <summary>
        /// ranking gets a markup prefix for the label, the level is looked up from sp, and the
        /// grade is built from bp.
        /// </summary>
        public void Set(int ranking, int uid, string score, PriveRen.GameUser.User userData)
        {
            this.ranking = string.Format("[i]{0}", ranking);
            this.uid = uid;
            this.score = score;
            this.name = userData.name;
            this.image = userData.image;
            this.nation = userData.nation;
            this.sp = userData.sp;
            this.bp = userData.bp;
            this.level = PriveRen.GameApp.levelTable.GetLevel(sp).ToString();
            this.grade = new PriveRen.BattleGrade(this.bp);
        }

        public PageInfo page = null;
    }

    #endregion
}
