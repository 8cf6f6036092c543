/*
 * Keeps a fixed pool of row objects and relabels them as the panel scrolls, so a list of
 * mItemCount entries needs only about one screen plus one line of instantiated rows. Init stores
 * the count and fill callback, and the next Update builds the pool in InitView. InitView links the
 * rows into a chain in mList, lays them out and refreshes the scrollbars. Two hidden prefab copies
 * sit at the first and last grid cells, so the bounds span the whole virtual list. Every drag or
 * move runs UpdateCurrentPosition, which derives the first visible index from the scroll offset,
 * rotates the chain, refills the rows through the callback and repositions them.
 */
using UnityEngine;
using System;


/// <summary>
/// Attaching this script to a panel will turn it into a scroll view.
/// Scroll views work with either UIDraggablePanel or with a combination of
/// a UIDragPanelContents and UIDragObject placed on children of the panel.
/// </summary>

[AddComponentMenu("NGUI/Interaction/Scroll View2")]
[RequireComponent(typeof(UIPanel))]
[ExecuteInEditMode]
public class UIScrollView2 : UIScrollView
{

	/// <summary>
	/// Item container
	/// </summary>
	public UIGrid itemGrid;

	/// <summary>
	/// Item prefab
	/// </summary>
	public GameObject itemPrefab;

	/// <summary>
	/// Infinite scroll
	/// </summary>
	public bool bInfiniteScroll;

	/// <summary>
	/// Raised by SetIndexHeadtoTail only while the user drags or momentum or wheel scroll is still
	/// active, so a window change with no motion stays silent.
	/// </summary>
	public OnDragNotification onDragItemChanged;

	/// <summary>
	/// Fired at the end of every InitView, including the immediate rebuild done by Clear.
	/// </summary>
	public event Action onInitilized;

	/// <summary>
	/// Receives the reused row object and the data index it now shows; when it is null, InitView
	/// hides rows instead of filling them.
	/// </summary>
	protected event Action<GameObject, int> mCallback;

	protected int mItemCount;
	protected int mMinShowCount;
	/// <summary>
	/// Set by Init and cleared once InitView runs, either from Update or from UpdateCurrentPosition
	/// on an empty pool.
	/// </summary>
	protected bool mNeedInit;
	protected Transform mFirstTemplate;
	protected Transform mLastTemplate;

	/// <summary>
	/// Baseline panel position from Start; scroll offsets are measured against it. mPrevPosition
	/// afterwards holds the previous offset and decides the scroll direction.
	/// </summary>
	protected Vector3 mFirstPosition = Vector3.zero;
	protected Vector3 mPrevPosition = Vector3.zero;

	/// <summary>
	/// One pool slot: the row object, the data index it shows, and neighbour links that mirror its
	/// order in mList.
	/// </summary>
	protected class UIScrollViewItem
	{
		public UIScrollViewItem prevItem;
		public UIScrollViewItem nextItem;
		public GameObject gameObject;
		public int index = -1;

	}

	/// <summary>
	/// mList is the visible window in display order, Head first; mCachedList keeps every row ever
	/// instantiated, so later builds reuse them by position.
	/// </summary>
	protected BetterList<UIScrollViewItem> mList = new BetterList<UIScrollViewItem>();
	protected BetterList<GameObject> mCachedList = new BetterList<GameObject>();

	/// <summary>
	/// Null on an empty pool; the rotation methods stop on that.
	/// </summary>
	protected UIScrollViewItem Head
	{
		get
		{
			return mList.size == 0 ? null : mList[0];
		}
	}

	protected UIScrollViewItem Tail
	{
		get
		{
			return mList.size == 0 ? null : mList[mList.size-1];
		}
	}

	private Transform m_originTrans;
	private bool m_started;

	private int m_maxCol;
	protected int maxCol
	{
		get
		{
			// Zero means not yet computed. Vertical uses maxPerLine, or 1 when unlimited;
			// horizontal counts the cells across the clip width, rounded up, e.g. width 500 and
			// cellWidth 120 give 5.
			if (m_maxCol == 0)
			{
				if (itemGrid.arrangement == UIGrid.Arrangement.Vertical)
				{
					m_maxCol = itemGrid.maxPerLine > 0 ? itemGrid.maxPerLine : 1;
				} else if (itemGrid.arrangement == UIGrid.Arrangement.Horizontal)
				{
					m_maxCol = Mathf.CeilToInt(panel.baseClipRegion.z / itemGrid.cellWidth);
				}
			}
			return m_maxCol;
		}
	}

	private int m_maxRow;
	protected int maxRow
	{
		get
		{
			// Vertical counts the cells down the clip height, rounded up, e.g. 400 / 100 gives 4;
			// horizontal is always one row.
			if (m_maxRow == 0)
			{
				if (itemGrid.arrangement == UIGrid.Arrangement.Vertical)
				{
					m_maxRow = Mathf.CeilToInt(panel.baseClipRegion.w / itemGrid.cellHeight);
				} else if (itemGrid.arrangement == UIGrid.Arrangement.Horizontal)
				{
					m_maxRow = 1;
				}
			}
			return m_maxRow;
		}
	}

	/// <summary>
	/// Returns the maximum size of the panel (not scaled by the panel's size).
	/// </summary>

	public override Bounds bounds
	{
		// Measured from the two templates rather than the live rows, so the scroll extent covers
		// every entry although only a pool exists.
		get
		{
			if (!mCalculatedBounds)
			{
				mCalculatedBounds = true;
				mBounds = CalculateRelativeWidgetBounds(mTrans, mFirstTemplate, mLastTemplate);
			}
			return mBounds;
		}
	}
	protected void Start()
	{
		mFirstPosition = mTrans.localPosition;
		mPrevPosition = mTrans.localPosition;
		// Clear does nothing until this is set.
		m_started = true;
	}

	private void Destory()
	{
		RemoveAll();
	}

	private void Update()
	{
		if (mNeedInit)
		{
			InitView();
			mNeedInit = false;
		}
	}

	/// <summary>
	/// init
	/// </summary>
	public void Init(int count, Action<GameObject, int> callback)
	{
		// Building waits for the next Update, which calls InitView once.
		mItemCount = count;
		mCallback = callback;
		mNeedInit = true;

	}

	/// <summary>
	/// clear
	/// </summary>
	public void Clear()
	{
		// Resets both scrollbars and rebuilds at once with one entry and no callback, so every
		// pooled row ends up hidden and the bounds cover a single cell.
		if (m_started)
		{
			if(verticalScrollBar != null)
			{
				verticalScrollBar.value = 0;
			}
			if(horizontalScrollBar != null)
			{
				horizontalScrollBar.value = 0;
			}
			mItemCount = 1;
			mCallback = null;
			InitView();
		}
	}

	/// <summary>
	/// init view
	/// </summary>
	private void InitView()
	{
		// Templates and bounds must match the new count before the rows are laid out and the
		// scrollbars measured.
		SetTemplate(mItemCount);
		mList.Clear();
		if (itemGrid.arrangement == UIGrid.Arrangement.Vertical)
		{
			// One line more than fits, so partly visible top and bottom lines both have rows, e.g.
			// maxCol 3 and maxRow 4 give 15.
			mMinShowCount = maxCol * (maxRow + 1);
		} else if (itemGrid.arrangement == UIGrid.Arrangement.Horizontal)
		{
			mMinShowCount = maxRow * (maxCol + 1);
		}
		// With fewer entries than the pool, only that many rows are used; a count of zero builds
		// none.
		int showCount = Mathf.Min(mItemCount, mMinShowCount);
		GameObject obj = null;
		UIScrollViewItem preItem = null;
		for (int i=0; i<showCount; i++)
		{
			if (i < mCachedList.size)
			{
				obj = mCachedList[i];
			} else
			{
				obj = NGUITools.AddChild(itemGrid.gameObject, itemPrefab);
				mCachedList.Add(obj);
			}
			var item = new UIScrollViewItem();
			item.gameObject = obj;
			item.index = i;
			mList.Add(item);

			item.prevItem = preItem;
			item.nextItem = null;
			if (preItem != null)
			{
				preItem.nextItem = item;
			}
			preItem = item;

			if (mCallback != null)
			{
				mCallback(item.gameObject, i);
			} else
			{
				item.gameObject.SetActive(false);
			}
		}

		// Rows left over from an earlier, larger build are hidden, not destroyed.
		for (int i=showCount; i<mCachedList.size;i++)
		{
			mCachedList[i].SetActive(false);
		}
		UpdatePosition();

		UpdateScrollbars(true);

		mNeedInit = false;

		if (onInitilized != null)
		{
			onInitilized();
		}
	}

	public bool RestrictWithinBounds(bool instant)
	{
		// Offset needed to bring the template bounds back inside the clip area; below 0.001
		// nothing moves and the result is false.
		Vector3 constraint = mPanel.CalculateConstrainOffset(bounds.min, bounds.max);
		if (constraint.magnitude > 0.001f)
		{
			if (!instant && dragEffect == DragEffect.MomentumAndSpring)
			{
				Vector3 pos = mTrans.localPosition + constraint;
				pos.x = Mathf.Round(pos.x);
				pos.y = Mathf.Round(pos.y);
				// Springs to a pixel-rounded target and resyncs the window when the spring ends;
				// the instant path moves directly and kills momentum and wheel scroll.
				var spring = SpringPanel.Begin(mPanel.gameObject, pos, 13f);
				spring.onFinished = UpdateCurrentPosition;
			}
			else
			{
				MoveRelative(constraint);
				mMomentum = Vector3.zero;
				mScroll = 0f;
			}
			return true;
		}
		return false;
	}

	public override void SetDragAmount(float x, float y, bool updateScrollbars)
	{
		base.SetDragAmount(x, y, updateScrollbars);

		// Each scroll path ends in UpdateCurrentPosition so the pooled rows follow the content.
		UpdateCurrentPosition();
	}

	public override void MoveRelative(Vector3 relative)
	{
		base.MoveRelative(relative);

		UpdateCurrentPosition();
	}

	public void TailToHead()
	{
		// Moves up to one grid line (maxCol rows) from the tail to the front and relinks them; it
		// stops on one or zero rows. Indices stay stale until SetIndexHeadtoTail renumbers them.
		for(int i=0;i<maxCol;i++)
		{
			var tail = Tail;
			if (tail == null)
			{
				return;
			}
			if (tail == Head)
			{
				return;
			}
			if (tail.prevItem != null)
			{
				tail.prevItem.nextItem = null;
			}
			tail.nextItem = Head;
			tail.prevItem = null;
			Head.prevItem = tail;
			mList.RemoveAt(mList.size-1);
			mList.Insert(0, tail);
		}
	}

	public void HeadToTail()
	{
		for (int i=0; i<maxCol;i++)
		{
			var head = this.Head;
			if (head == null)
			{
				return;
			}
			if (head == Tail)
			{
				return;
			}

			// head.nextItem is set here because head differs from Tail and the links mirror mList.
			head.nextItem.prevItem = null;
			head.nextItem = null;
			head.prevItem = Tail;
			Tail.nextItem = head;
			mList.RemoveAt(0);
			mList.Insert(mList.size, head);
		}
	}

	/// <summary>
	/// Places the templates at cell 0 and at the last cell's corner. For example, vertical with
	/// maxCol 3, count 10, cellWidth 100 and cellHeight 80 gives (200, -240), because (10-1)/3 is 3
	/// rows down.
	/// </summary>
	private void SetTemplate(int count)
	{
		if (mFirstTemplate == null)
		{
			var gameObj = NGUITools.AddChild(itemGrid.gameObject, itemPrefab);
			gameObj.SetActive(false);
			mFirstTemplate = gameObj.transform;
			mFirstTemplate.name = "first rect";
		}
		if (mLastTemplate == null)
		{
			var gameObj = NGUITools.AddChild(itemGrid.gameObject, itemPrefab);
			gameObj.SetActive(false);
			mLastTemplate = gameObj.transform;
			mLastTemplate.name = "last rect";
		}

		if (itemGrid.arrangement == UIGrid.Arrangement.Vertical)
		{
			mFirstTemplate.localPosition = Vector3.zero;
			mLastTemplate.localPosition = new Vector3((maxCol - 1) * itemGrid.cellWidth, - itemGrid.cellHeight * ((count - 1) / maxCol),0);
		} else if (itemGrid.arrangement == UIGrid.Arrangement.Horizontal)
		{
			mFirstTemplate.localPosition = Vector3.zero;
			mLastTemplate.localPosition = new Vector3(itemGrid.cellWidth * (count - 1), 0,0);
		}
		// Stored directly and marked calculated, so the bounds getter reuses them.
		mCalculatedBounds = true;
		mBounds = CalculateRelativeWidgetBounds(mTrans, mFirstTemplate, mLastTemplate);

		Vector3 constraint = panel.CalculateConstrainOffset(bounds.min, bounds.max);

		// Pulls the panel back into range for the new content, then resyncs the window when the
		// spring ends.
		var spring = SpringPanel.Begin(panel.gameObject, mTrans.localPosition + constraint, 13f);
		spring.onFinished = UpdateCurrentPosition;
	}


	public void UpdateCurrentPosition()
	{
		if (mList.size == 0)
		{
			// An empty pool is only rebuilt if a build is pending.
			if (mNeedInit)
			{
				InitView();
			}
			return;
		}

		var offset = mFirstPosition - mTrans.localPosition;
		if(itemGrid.arrangement == UIGrid.Arrangement.Vertical)
		{
			bool bDown = (offset.y > mPrevPosition.y);
			// Whole rows scrolled times the columns per row, e.g. offset.y -250, cellHeight 100
			// and maxCol 3 give 6. Truncation makes an overscroll past the top yield 0.
			int headIndex = (int)(-offset.y / itemGrid.cellHeight) * maxCol;
			headIndex = Mathf.Clamp(headIndex, 0, mItemCount);

			if (Head.index != headIndex)
			{
				if (bDown)
				{
					TailToHead();
				} else { 
					HeadToTail();
				}
				SetIndexHeadtoTail(headIndex);
				UpdatePosition();
			}
		}
		else if (itemGrid.arrangement == UIGrid.Arrangement.Horizontal)
		{
			bool bDown = (offset.x < mPrevPosition.x);
			// Horizontal: whole columns scrolled left times maxRow, clamped the same way.
			int headIndex = (int)(offset.x / itemGrid.cellWidth) * maxRow;
			headIndex = Mathf.Clamp(headIndex, 0, mItemCount);

			if (Head.index != headIndex)
			{
				if (bDown)
				{
					TailToHead();
				}
				else
				{ 
					HeadToTail();
				}
				SetIndexHeadtoTail(headIndex);
				UpdatePosition();
			}
		}
		// Kept for the next direction check.
		mPrevPosition = offset;
	}

	/// <summary>
	/// Renumbers the whole window with consecutive indices from headIndex and refills every row,
	/// not just the rotated ones. Near the end the callback can get indices at or above mItemCount.
	/// </summary>
	public void SetIndexHeadtoTail(int headIndex)
	{
		UIScrollViewItem item = null;
		int newIndex = -1;
		for (int i = 0; i < mList.size; i++)
		{
			newIndex = i + headIndex;
			item = mList[i];
			item.index = newIndex;

			// system callback
			if (mCallback != null)
			{
				mCallback(item.gameObject, newIndex);
			}
		}

		if (onDragItemChanged != null)
		{
			if (isDragging || mMomentum.magnitude > 0.0001f || mScroll != 0)
			{
				onDragItemChanged();
			}
		}
	}

	/// <summary>
	/// Assigns descending indices starting from Tail with tailIndex, refilling each row.
	/// </summary>
	public void SetIndexTailtoHead(int tailIndex)
	{
		UIScrollViewItem item = null;
		int newIndex = -1;
		int size = mList.size;
		for (int i = 0; i < size; i++)
		{
			newIndex = tailIndex - i;
			item = mList[size - i - 1];
			item.index = newIndex;
			// system callback
			if (mCallback != null)
			{
				mCallback(item.gameObject, newIndex);
			}
		}
	}

	public void UpdatePosition()
	{
		for(int i=0;i<mList.size;i++)
		{
			var trans = mList[i].gameObject.transform;
			var pos = Vector3.zero;
			if (itemGrid.arrangement == UIGrid.Arrangement.Vertical)
			{
				// Column is index % maxCol and row is index / maxCol, e.g. index 7 with maxCol 3
				// lands at (cellWidth, -2 × cellHeight).
				pos.x += (mList[i].index % maxCol) * itemGrid.cellWidth;
				pos.y -= (mList[i].index / maxCol) * itemGrid.cellHeight;
			} else if (itemGrid.arrangement == UIGrid.Arrangement.Horizontal)
			{
				pos.x += mList[i].index * itemGrid.cellWidth;
				pos.y = 0;
			}
			trans.localPosition = pos;
			trans.name = string.Format("item index:{0}", mList[i].index);
		}
	}

	/// <summary>
	/// Destroys the rows in the current window and empties both lists; the templates stay.
	/// </summary>
	public void RemoveAll()
	{
		mCachedList.Clear();
		foreach (var item in mList)
		{
			DestroyImmediate(item.gameObject);
			item.gameObject = null;
		}
		mList.Clear();
	}

	/// <summary>
	/// Joins the corners of every enabled widget under both templates in mTrans local space. The
	/// templates themselves are inactive objects. If either has no widgets, or none is enabled, the
	/// result is an empty box at the origin.
	/// </summary>
	static private Bounds CalculateRelativeWidgetBounds (Transform mTrans, Transform firstContent, Transform lastContent)
	{
		if (firstContent != null && lastContent != null)
		{
			UIWidget[] widgetsA = firstContent.GetComponentsInChildren<UIWidget>(true);
			UIWidget[] widgetsB = lastContent.GetComponentsInChildren<UIWidget>(true);

			if (widgetsA.Length > 0 && widgetsB.Length > 0)
			{
				var vMin = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
				var vMax = new Vector3(float.MinValue, float.MinValue, float.MinValue);
				Matrix4x4 toLocal = mTrans.worldToLocalMatrix;
				bool found = false;

				for (int i = 0; i < widgetsA.Length; i++)
				{
					UIWidget w = widgetsA[i];
					if (!w.enabled) continue;

					var corners = w.worldCorners;

					for (int j = 0; j < 4; ++j)
					{
						Vector3 v = toLocal.MultiplyPoint3x4(corners[j]);
						vMax = Vector3.Max(v, vMax);
						vMin = Vector3.Min(v, vMin);
					}
					found = true;
				}

				for (int i = 0; i < widgetsB.Length; i++)
				{
					UIWidget w = widgetsB[i];
					if (!w.enabled) continue;

					var corners = w.worldCorners;
					for (int j = 0; j < 4; ++j)
					{
						var v = toLocal.MultiplyPoint3x4(corners[j]);
						vMax = Vector3.Max(v, vMax);
						vMin = Vector3.Min(v, vMin);
					}
					found = true;
				}

				if (found)
				{
					var bound = new Bounds(vMin, Vector3.zero);
					bound.Encapsulate(vMax);
					return bound;
				}
			}
		}

		return new Bounds(Vector3.zero, Vector3.zero);
	}

}
