/*
 * Shows a long vertical list through a small pool of recycled item objects inside an NGUI panel,
 * shifting each item sideways along an AnimationCurve according to its height. Init or Clear only
 * records a request. The next Update runs InitView, which places two hidden template copies at the
 * first and last cell so the scroll bounds span the whole list, then fills the pool and hands each
 * object and its list index to the caller's callback. SetDragAmount, MoveRelative, the springs
 * started here and scrollbar refreshes all end in UpdatePosition. UpdatePosition turns the offset
 * from the Start position into the first visible index, rotates one row between the list's ends,
 * renumbers changed items and lays them out. An item near the clip center is reported through
 * onCenter.
 */
using System;
using UnityEngine;

/// <summary>
/// 此类是曲线滚动容器
/// 
/// 暂时支持竖直方向上的滚动
/// </summary>
[RequireComponent(typeof(UIPanel))]
[AddComponentMenu("MIDALIX/Curve Scroll View")]
[ExecuteInEditMode]
public class UICurveScrollView : UIScrollView
{
    public delegate void OnCenterCallback(GameObject centeredObject);
    public UIGrid itemGrid;
    public GameObject itemPrefab;
    /// <summary>
    /// Sampled at the item's world height, which is mapped to the curve's 0..1 input; the result
    /// times curveFactor becomes the item's local x.
    /// </summary>
    public AnimationCurve aniCurve;
    public float curveFactor;
    public OnCenterCallback onCenter;
    public bool bInfiniteScroll;

    /// <summary>
    /// Length of the virtual list, not the number of objects created.
    /// </summary>
    protected int mItemCount;
    /// <summary>
    /// Pool size: one row more than the clip can show.
    /// </summary>
    protected int mMinShowCount;
    protected bool mNeedInit;

    /// <summary>
    /// Hidden copies of itemPrefab at the first and last cell; only they define the scroll bounds.
    /// </summary>
    protected Transform mFirstTemplate;
    protected Transform mLastTemplate;

    /// <summary>
    /// Panel position at Start; every scroll offset and Reposition target is measured from it.
    /// </summary>
    protected Vector3 mFirstPosition = Vector3.zero;
    /// <summary>
    /// After the first UpdatePosition this holds the previous offset (diff), not a position.
    /// </summary>
    protected Vector3 mPrevPosition = Vector3.zero;

    /// <summary>
    /// Pooled items in display order, head holding the lowest index.
    /// </summary>
    protected BetterList<UIScrollViewItem> mList = new BetterList<UIScrollViewItem>();
    /// <summary>
    /// Every item object ever created, reused by position on each rebuild.
    /// </summary>
    protected BetterList<GameObject> mCachedList = new BetterList<GameObject>();

    protected Vector4 mClipCenter;

    private int mInitIndex;

    protected event Action<GameObject, int> mCallback;

    protected UIScrollViewItem Head
    {
        get { return mList.size == 0 ? null : mList[0]; }
    }

    protected UIScrollViewItem Tail
    {
        get { return mList.size == 0 ? null : mList[mList.size - 1]; }
    }

    protected int maxCol
    {
        // A maxPerLine of 0 counts as a single column.
        get { return itemGrid.maxPerLine > 0 ? itemGrid.maxPerLine : 1; }
    }

    protected int maxRow
    {
        // Rows needed to cover the clip height, rounded up: a 450-high clip with 100-high cells
        // gives 5.
        get { return Mathf.CeilToInt(panel.baseClipRegion.w / itemGrid.cellHeight); }
    }
    /// <summary>
    /// Bounds of the content, spanned by the first and last templates, in the scroll view's local space.
    /// </summary>
    public override Bounds bounds
    {
        get
        {
            // SetTemplate fills this cache and UpdateScrollbars(true) clears it, so bounds are
            // rebuilt from the templates only when asked.
            if (!mCalculatedBounds)
            {
                mCalculatedBounds = true;
                mBounds = CalculateRelativeWidgetBounds(mTrans, mFirstTemplate, mLastTemplate);
            }
            return mBounds;
        }
    }

    /// <summary>
    /// 开始
    /// </summary>
    protected void Start()
    {
        mFirstPosition = mTrans.localPosition;
        mPrevPosition = mTrans.localPosition;

        // x,y hold the clip center in world space and z,w the world size of one cell, measured
        // between the transformed origin and the transformed (cellWidth, cellHeight) point.
        Vector3 pos0 = mTrans.TransformPoint(panel.finalClipRegion.x, panel.finalClipRegion.y, 0);
        Vector3 pos1 = mTrans.TransformPoint(Vector3.zero);
        Vector3 pos2 = mTrans.TransformPoint(itemGrid.cellWidth, itemGrid.cellHeight, 0);

        mClipCenter = new Vector4(pos0.x, pos0.y, Mathf.Abs(pos2.x - pos1.x), Mathf.Abs(pos2.y - pos1.y));
    }

    /// <summary>
    /// 销毁
    /// </summary>
    private void Destory()
    {
        RemoveAll();
    }

    /// <summary>
    /// 每帧
    /// </summary>
    private void Update()
    {
        // Init and Clear only raise the flag, so the rebuild runs once on the next Update however
        // many calls came first.
        if (mNeedInit)
        {
            InitView();
            mNeedInit = false;
        }
    }

    public void Init(int index, int count, Action<GameObject, int> callback)
    {
        mInitIndex = index;
        mItemCount = count;
        mCallback = callback;

        mNeedInit = true;
    }

    /// <summary>
    /// Resets to a one-entry list with no callback, so the rebuild keeps one object and hides it.
    /// </summary>
    public void Clear()
    {
        mInitIndex = 0;
        mItemCount = 1;
        mCallback = null;
        mNeedInit = true;
    }

    /// <summary>
    /// 初始化整个容器
    /// </summary>
    private void InitView()
    {
        // Templates are placed first so the bounds cover the whole list; mList is emptied but its
        // objects stay in mCachedList for reuse.
        SetTemplate(mItemCount);

        mList.Clear();
        DisableSpring();
        mScroll = 0;
        mMomentum = Vector3.zero;
        // With maxCol 1 and maxRow 4 the pool holds 5 objects, or fewer if the list is shorter.
        mMinShowCount = maxCol * (maxRow + 1);

        int showCount = Mathf.Min(mItemCount, mMinShowCount);
        GameObject tempObj = null;
        UIScrollViewItem tempItem = null;

        for (int i = 0; i < showCount; ++i)
        {
            if (i < mCachedList.size)
            {
                tempObj = mCachedList[i];
            }
            else
            {
                tempObj = NGUITools.AddChild(itemGrid.gameObject, itemPrefab);
                mCachedList.Add(tempObj);
            }

            UIScrollViewItem item = new UIScrollViewItem();
            item.gameObject = tempObj;
            item.index = i;

            mList.Add(item);

            // Links each item after the previous one, so the chain follows mList and indices
            // 0..showCount-1.
            item.prevItem = tempItem;
            item.nextItem = null;

            if (tempItem != null)
            {
                tempItem.nextItem = item;
            }

            tempItem = item;

            if (mCallback != null)
            {
                mCallback(item.gameObject, i);
            }
            else
            {
                // Nothing fills the object without a callback, so it is hidden.
                item.gameObject.SetActive(false);
            }
        }

        //调用center的话，会自动调用下面的onCenter
        if (centerOnChild != null)
        {
            // Spare objects past showCount are hidden in both branches; here onCenter is detached
            // while they are hidden and restored after.
            UICenterOnChild.OnCenterCallback temp = centerOnChild.onCenter;
            centerOnChild.onCenter = null;

            for (int i = showCount; i < mCachedList.size; ++i)
            {
                mCachedList[i].SetActive(false);
            }

            centerOnChild.onCenter = temp;
        }
        else
        {
            for (int i = showCount; i < mCachedList.size; ++i)
            {
                mCachedList[i].SetActive(false);
            }
        }

        // The requested index is used once; a later rebuild not preceded by Init starts at 0.
        Reposition(mInitIndex);
        mInitIndex = 0;
        mNeedInit = false;
    }

    /// <summary>
    /// 定位显示的索引
    /// </summary>
    /// <param name="index">索引</param>
    public void Reposition(int index)
    {
        // The target moves two entries forward when two entries follow index, otherwise two back
        // when index exceeds 2: with 10 entries, index 3 targets 5 and index 8 targets 6.
        int newIndex = index;
        if (index + 2 < mItemCount)
        {
            newIndex = index + 2;
        }
        else if (index > 2)
        {
            newIndex = index - 2;
        }

        Vector3 newPos = mFirstPosition;
        // Each entry adds cellHeight / maxCol: newIndex 5 with cellHeight 100 and maxCol 1 raises
        // y by 500.
        newPos.y += newIndex * itemGrid.cellHeight / maxCol;

        mTrans.localPosition = newPos - itemGrid.transform.localPosition;

        mPanel.clipOffset = -mTrans.localPosition;
        DisableSpring();
        mScroll = 0;
        mMomentum = Vector3.zero;

        UpdateScrollbars(true);

        // Only a pooled item already carrying exactly this index is centered; with an empty pool
        // CenterOn(null) is called.
        if (mList.size > 0 && centerOnChild != null)
        {
            for (int i = 0; i < mList.size; ++i)
            {
                if (mList[i].index == index)
                {
                    centerOnChild.CenterOn(mList[i].transform);
                    break;
                }
            }
        }
        else if (centerOnChild != null)
        {
            centerOnChild.CenterOn(null);
        }
    }

    /// <summary>
    /// 将内容限制在边界内，返回是否需要移动
    /// </summary>
    /// <param name="instant">是否立刻移动</param>
    /// <returns></returns>
    public bool RestrictWithinBounds(bool instant)
    {
        // The offset comes from the template bounds, so it reflects the whole list, not only
        // pooled items.
        Vector3 constraint = mPanel.CalculateConstrainOffset((Vector2)bounds.min, (Vector2)bounds.max);

        if (constraint.magnitude > 0.001f)
        {
            if (!instant && dragEffect == DragEffect.MomentumAndSpring)
            {
                // The spring target is rounded to whole units, and items are relaid once it
                // settles.
                Vector3 pos = mTrans.localPosition + constraint;
                pos.x = Mathf.Round(pos.x);
                pos.y = Mathf.Round(pos.y);

                SpringPanel sp = SpringPanel.Begin(mPanel.gameObject, pos, 13f);
                sp.onFinished = UpdatePosition;
            }
            else
            {
                // MoveRelative is overridden below, so this path relays the items immediately.
                MoveRelative(constraint);
                mMomentum = Vector3.zero;
                mScroll = 0f;
            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// 立刻移动
    /// </summary>
    /// <param name="x"></param>
    /// <param name="y"></param>
    /// <param name="updateScrollbars"></param>
    public override void SetDragAmount(float x, float y, bool updateScrollbars)
    {
        base.SetDragAmount(x, y, updateScrollbars);
        // Relaying after the base move keeps items and their curve offsets in step with the
        // scroll.
        UpdatePosition();
    }

    /// <summary>
    /// 相对移动
    /// </summary>
    /// <param name="relative"></param>
    public override void MoveRelative(Vector3 relative)
    {
        base.MoveRelative(relative);
        UpdatePosition();
    }

    /// <summary>
    /// 放最后一个到第一个
    /// </summary>
    public void TailToHead()
    {
        // 一次移动一行或一列，判断滚动方向，均从队尾开始
        for (int i = 0; i < maxCol; ++i)
        {
            // Moves one row, up to maxCol items, from the end to the front and relinks them; it
            // stops on an empty or one-item list and leaves indices for UpdatePosition to
            // renumber.
            UIScrollViewItem temp = Tail;

            if (temp == null)
            {
                return;
            }

            if (temp == Head)
            {
                return;
            }

            if (temp.prevItem != null)
            {
                temp.prevItem.nextItem = null;
            }

            temp.nextItem = Head;
            temp.prevItem = null;

            Head.prevItem = temp;

            mList.RemoveAt(mList.size - 1);
            mList.Insert(0, temp);
        }
    }

    /// <summary>
    /// 放第一个到最后一个
    /// </summary>
    public void HeadToTail()
    {
        for (int i = 0; i < maxCol; ++i)
        {
            // Mirror of TailToHead; past the checks the list has two or more items, so
            // temp.nextItem exists.
            UIScrollViewItem temp = Head;

            if (temp == null)
            {
                return;
            }

            if (temp == Tail)
            {
                return;
            }

            temp.nextItem.prevItem = null;
            temp.nextItem = null;
            temp.prevItem = Tail;

            Tail.nextItem = temp;

            mList.RemoveAt(0);
            mList.Insert(mList.size, temp);
        }
    }

    /// <summary>
    /// 设置两头content
    /// </summary>
    /// <param name="count"></param>
    private void SetTemplate(int count)
    {
        if (mFirstTemplate == null)
        {
            GameObject go = NGUITools.AddChild(itemGrid.gameObject, itemPrefab);
            go.SetActive(false);
            mFirstTemplate = go.transform;
            mFirstTemplate.name = "first rect";
        }

        if (mLastTemplate == null)
        {
            GameObject go = NGUITools.AddChild(itemGrid.gameObject, itemPrefab);
            go.SetActive(false);
            mLastTemplate = go.transform;
            mLastTemplate.name = "last rect";
        }

        mFirstTemplate.localPosition = Vector3.zero;
        // With count 10, maxCol 3, cellWidth 100 and cellHeight 80 the last cell is row 9/3 = 3,
        // at (200, -240, 0); count 0 with maxCol 1 puts it one row above the first.
        mLastTemplate.localPosition = new Vector3((maxCol - 1) * itemGrid.cellWidth, -itemGrid.cellHeight * ((count - 1) / maxCol), 0);

        mCalculatedBounds = true;
        mBounds = CalculateRelativeWidgetBounds(mTrans, mFirstTemplate, mLastTemplate);

        Vector3 constraint = panel.CalculateConstrainOffset((Vector2)bounds.min, (Vector2)bounds.max);
        // Pulls the content back inside the new bounds, then relays items when the spring settles.
        SpringPanel sp = SpringPanel.Begin(panel.gameObject, mTrans.localPosition + constraint, 13f);
        sp.onFinished = UpdatePosition;
    }

    /// <summary>
    /// List position i gets headIndex + i, with the callback only for changed items; values are not
    /// capped at mItemCount.
    /// </summary>
    public void SetIndexHeadtoTail(int headIndex)
    {
        UIScrollViewItem item = null;
        int index = -1;

        for (int i = 0; i < mList.size; ++i)
        {
            index = i + headIndex;

            item = mList[i];

            if (item.index != index)
            {
                item.index = index;

                if (mCallback != null)
                {
                    mCallback(item.gameObject, index);
                }
            }
        }
    }

    /// <summary>
    /// Renumbers from the back: tailIndex 9 over five items gives 5..9.
    /// </summary>
    public void SetIndexTailtoHead(int tailIndex)
    {
        UIScrollViewItem item = null;
        int index = -1;

        for (int i = mList.size, j = 0; j < i; ++j)
        {
            index = tailIndex - j;

            item = mList[i - j - 1];

            if (item.index != index)
            {
                item.index = index;

                if (mCallback != null)
                {
                    mCallback(item.gameObject, index);
                }
            }
        }
    }

    public void UpdatePosition()
    {
        // Later entries raise the panel's y, so diff.y goes negative as the list scrolls forward.
        Vector3 diff = mFirstPosition - mTrans.localPosition;

        if (mList.size > 0 && itemGrid.arrangement == UIGrid.Arrangement.Vertical)
        {
            // A larger diff.y than last time means the panel moved down, toward earlier entries;
            // on the first call the comparison is against the Start position.
            bool bDiffUpward = diff.y > mPrevPosition.y;

            // A panel raised 250 with cellHeight 100 and maxCol 1 gives 2; truncation counts a row
            // only once fully passed.
            int showIndex = (int)(-diff.y / itemGrid.cellHeight) * maxCol;
            showIndex = Mathf.Clamp(showIndex, 0, mItemCount);

            // Rotating first keeps objects on their entries: pool [2,3,4,5,6] with showIndex 3
            // becomes [3,4,5,6,2], and only the last object is renumbered to 7 and sent to the
            // callback.
            if (Head.index != showIndex)
            {
                if (bDiffUpward)
                {
                    TailToHead();
                }
                else
                {
                    HeadToTail();
                }

                SetIndexHeadtoTail(showIndex);
            }


            Transform tempTrans = null;
            Vector3 tempPosition = Vector3.zero;

            int currentItemIndex = -1;

            for (int i = 0; i < mList.size; ++i)
            {
                tempTrans = mList[i].transform;
                tempPosition = Vector3.zero;

                // With maxCol 3, indices 6..8 share row 2 at -2 × cellHeight; x is zeroed first so
                // the world height read next is that of the straight column.
                tempPosition.y -= mList[i].index / maxCol * itemGrid.cellHeight;
                tempTrans.localPosition = tempPosition;

                // No column offset is added; x comes only from the curve.
                tempPosition.x = curveFactor * aniCurve.Evaluate((tempTrans.position.y + 1f) * 0.5f);

                // Centered means within half a world cell height of the clip center; if several
                // qualify, the last wins.
                if (Mathf.Abs(tempTrans.position.y - mClipCenter.y) < mClipCenter.w * 0.5f)
                {
                    currentItemIndex = i;
                }

                tempTrans.localPosition = tempPosition;
            }

            // Fires on every call that finds a centered item, not only when it changes.
            if (currentItemIndex != -1 && onCenter != null)
            {
                onCenter.Invoke(mList[currentItemIndex].gameObject);
            }
        }

        mPrevPosition = diff;
    }

    /// <summary>
    /// Relays items after each scrollbar it updates; without scrollbars it only clears the bounds
    /// cache when asked.
    /// </summary>
    public override void UpdateScrollbars(bool recalculateBounds)
    {
        if (mPanel == null) return;

        if (horizontalScrollBar != null || verticalScrollBar != null)
        {
            if (recalculateBounds)
            {
                mCalculatedBounds = false;
                mShouldMove = shouldMove;
            }

            Bounds b = bounds;
            Vector2 bMin = b.min;
            Vector2 bMax = b.max;

            if (horizontalScrollBar != null && bMax.x > bMin.x)
            {
                Vector4 clip = mPanel.finalClipRegion;
                int intViewSize = Mathf.RoundToInt(clip.z);
                // A 401-wide clip becomes 400, half 200, and with softness 4 a half-size of 196
                // and viewSize 392.
                if ((intViewSize & 1) != 0) intViewSize -= 1;
                float halfViewSize = intViewSize * 0.5f;
                halfViewSize = Mathf.Round(halfViewSize);
                if (mPanel.clipping == UIDrawCall.Clipping.SoftClip) halfViewSize -= mPanel.clipSoftness.x;

                float contentSize = bMax.x - bMin.x;
                float viewSize = halfViewSize * 2f;
                float contentMin = bMin.x;
                float contentMax = bMax.x;
                float viewMin = clip.x - halfViewSize;
                float viewMax = clip.x + halfViewSize;
                // These become how far the content reaches past the view's lower and upper edges.
                contentMin = viewMin - contentMin;
                contentMax -= viewMax;

                UpdateScrollbars(horizontalScrollBar, contentMin, contentMax, contentSize, viewSize, false);

                UpdatePosition();
            }

            if (verticalScrollBar != null && bMax.y > bMin.y)
            {
                Vector4 clip = mPanel.finalClipRegion;
                int intViewSize = Mathf.RoundToInt(clip.w);
                if ((intViewSize & 1) != 0) intViewSize -= 1;
                float halfViewSize = intViewSize * 0.5f;
                halfViewSize = Mathf.Round(halfViewSize);
                if (mPanel.clipping == UIDrawCall.Clipping.SoftClip) halfViewSize -= mPanel.clipSoftness.y;

                float contentSize = bMax.y - bMin.y;
                float viewSize = halfViewSize * 2f;
                float contentMin = bMin.y;
                float contentMax = bMax.y;
                float viewMin = clip.y - halfViewSize;
                float viewMax = clip.y + halfViewSize;
                contentMin = viewMin - contentMin;
                contentMax -= viewMax;

                UpdateScrollbars(verticalScrollBar, contentMin, contentMax, contentSize, viewSize, true);

                UpdatePosition();
            }
        }
        else if (recalculateBounds)
        {
            mCalculatedBounds = false;
        }
    }

    public void RemoveAll()
    {
        // Only objects in mList are destroyed; other pooled objects are dropped from mCachedList,
        // and the templates stay.
        mCachedList.Clear();

        foreach (var entry in mList)
        {
            DestroyImmediate(entry.gameObject);
            entry.gameObject = null;
        }

        mList.Clear();
    }

    /// <summary>
    /// Node of the pool's linked list; index -1 means no entry assigned yet.
    /// </summary>
    protected class UIScrollViewItem
    {
        public UIScrollViewItem prevItem;
        public UIScrollViewItem nextItem;
        public int index = -1;

        private GameObject m_gameObject;

        public Transform transform { get; private set; }

        public GameObject gameObject
        {
            // Also caches the transform, or clears it for null.
            set
            {
                m_gameObject = value;
                if (value != null)
                {
                    transform = value.transform;
                }
                else
                {
                    transform = null;
                }
            }

            get
            {
                return m_gameObject;
            }
        }
    }

    /// <summary>
    /// Box, in mTrans's local space, around every enabled widget under both templates; inactive
    /// children count, so hidden templates still work. A missing template, a template without
    /// widgets, or no enabled widget gives an empty box at the origin.
    /// </summary>
    private static Bounds CalculateRelativeWidgetBounds(Transform mTrans, Transform firstContent, Transform lastContent)
    {
        if (firstContent != null && lastContent != null)
        {
            // 找出所有的组件
            UIWidget[] widgets0 = firstContent.GetComponentsInChildren<UIWidget>(true);
            UIWidget[] widgets1 = lastContent.GetComponentsInChildren<UIWidget>(true);

            if (widgets0.Length > 0 && widgets1.Length > 0)
            {
                Vector3 vMin = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
                Vector3 vMax = new Vector3(float.MinValue, float.MinValue, float.MinValue);

                // 变换矩阵
                Matrix4x4 toLocal = mTrans.worldToLocalMatrix;
                bool isSet = false;
                Vector3 v;

                for (int i = 0; i < widgets0.Length; ++i)
                {
                    UIWidget w = widgets0[i];
                    if (!w.enabled) continue;

                    Vector3[] corners = w.worldCorners;

                    for (int j = 0; j < 4; ++j)
                    {
                        // All four corners go into local space so the min and max form an
                        // axis-aligned box there.
                        v = toLocal.MultiplyPoint3x4(corners[j]);
                        vMax = Vector3.Max(v, vMax);
                        vMin = Vector3.Min(v, vMin);
                    }

                    isSet = true;
                }

                for (int i = 0; i < widgets1.Length; ++i)
                {
                    UIWidget w = widgets1[i];
                    if (!w.enabled) continue;

                    Vector3[] corners = w.worldCorners;

                    for (int j = 0; j < 4; ++j)
                    {
                        v = toLocal.MultiplyPoint3x4(corners[j]);
                        vMax = Vector3.Max(v, vMax);
                        vMin = Vector3.Min(v, vMin);
                    }

                    isSet = true;
                }

                if (isSet)
                {
                    Bounds b = new Bounds(vMin, Vector3.zero);
                    b.Encapsulate(vMax);
                    return b;
                }
            }
        }

        return new Bounds(Vector3.zero, Vector3.zero);
    }
}
