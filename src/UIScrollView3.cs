/*
 * Recycles a pool of row objects over a long vertical list, like a grid scroll view, but bends
 * each row sideways by sampling an AnimationCurve at its on-screen height. It also centers on the
 * first pooled row after each build. Init and Clear only schedule a build, which runs on the next
 * Update. UpdateCurrentPosition recomputes the window and reapplies the curve on every move.
 * UpdateScrollbars measures scroll extents from two hidden template rows and reapplies the curve
 * after each bar update, because rows shift while the bars move.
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
public class UIScrollView3 : UIScrollView
{
    /// <summary>
    /// Handler signature that receives the centered row object.
    /// </summary>
    public delegate void OnCenterCallback(GameObject centeredObject);

    /// <summary>
    /// Item container
    /// </summary>
    public UIGrid itemGrid;

	/// <summary>
	/// Item prefab
	/// </summary>
	public GameObject itemPrefab;

	/// <summary>
	/// Ani curve
	/// </summary>
	public AnimationCurve aniCurve;

	/// <summary>
	/// Curvefactor
	/// </summary>
	public float curveFactor;

	/// <summary>
	/// Infinite scroll
	/// </summary>
	public bool bInfiniteScroll;

	/// <summary>
	/// Fill callback with the reused row and its data index; when it is null, InitView hides rows.
	/// </summary>
	protected event Action<GameObject, int> mCallback;

	protected int mItemCount;
	protected int mMinShowCount;
	protected bool mNeedInit;
	protected Transform mFirstTemplate;
	protected Transform mLastTemplate;

	protected Vector3 mFirstPosition = Vector3.zero;
	protected Vector3 mPrevPosition = Vector3.zero;

	/// <summary>
	/// Pool slot with the row, its data index and neighbour links mirroring mList order.
	/// </summary>
	protected class UIScrollViewItem
	{
		public UIScrollViewItem prevItem;
		public UIScrollViewItem nextItem;
		public GameObject gameObject;
		public int index = -1;

	}

	/// <summary>
	/// mList is the visible window, Head first; mCachedList keeps every instantiated row for reuse
	/// by position.
	/// </summary>
	protected BetterList<UIScrollViewItem> mList = new BetterList<UIScrollViewItem>();
	protected BetterList<GameObject> mCachedList = new BetterList<GameObject>();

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

	protected int maxCol
	{
		// Read from the grid each time; maxPerLine must be positive, because SetTemplate divides
		// by it and zero gives an empty pool.
		get
		{
			return itemGrid.maxPerLine;
		}
	}

	protected int maxRow
	{
		// Recomputed each read as the clip height over the cell height, rounded up, e.g. 450 / 100
		// gives 5.
		get
		{
			return Mathf.CeilToInt(panel.baseClipRegion.w / (itemGrid.cellHeight));
		}
	}

	/// <summary>
	/// Returns the maximum size of the panel (not scaled by the panel's size).
	/// </summary>

	public override Bounds bounds
	{
		// Comes from the templates, so the extent reflects the full count rather than the pool.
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
		// Baseline for scroll offsets; mPrevPosition later holds the previous offset.
		mPrevPosition = mTrans.localPosition;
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
		// The build runs on the next Update.
		mItemCount = count;
		mCallback = callback;
		mNeedInit = true;
	}

	/// <summary>
	/// clear
	/// </summary>
	public void Clear()
	{
		// Only schedules a rebuild with one entry and no callback, so it also works before Start;
		// all rows end up hidden.
		mItemCount = 1;
		mCallback = null;
		mNeedInit = true;
	}

	/// <summary>
	/// init view
	/// </summary>
	private void InitView()
	{
		// Templates and bounds must match the count before the layout and scrollbars are
		// refreshed.
		SetTemplate(mItemCount);
		mList.Clear();
		// Pool holds one row more per column than fits, e.g. maxPerLine 1 and maxRow 5 give 6.
		mMinShowCount = maxCol * (maxRow + 1);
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

		// Rows left from a larger build are hidden, not destroyed.
		for (int i=showCount; i<mCachedList.size;i++)
		{
			mCachedList[i].SetActive(false);
		}
		UpdatePosition();

		UpdateScrollbars(true);

		// After each build the view centers on the row holding index 0.
		if (mList.size > 0 && centerOnChild != null)
		{
			centerOnChild.CenterOn(mList[0].gameObject.transform);
		}

		mNeedInit = false;
	}

	private void SetCenter()
	{
		if (mList.size > 0 && centerOnChild != null)
		{
			centerOnChild.CenterOn(mList[0].gameObject.transform);
		}
	}

	public bool RestrictWithinBounds(bool instant)
	{
		// Offset that brings the template bounds back inside the clip; below 0.001 the result is
		// false.
		Vector3 constraint = mPanel.CalculateConstrainOffset(bounds.min, bounds.max);
		if (constraint.magnitude > 0.001f)
		{
			if (!instant && dragEffect == DragEffect.MomentumAndSpring)
			{
				Vector3 pos = mTrans.localPosition + constraint;
				pos.x = Mathf.Round(pos.x);
				pos.y = Mathf.Round(pos.y);
				// Springs to a pixel-rounded target and resyncs when done; the instant path moves
				// and clears momentum.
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

		// Every scroll path ends in UpdateCurrentPosition.
		UpdateCurrentPosition();
	}

	public override void MoveRelative(Vector3 relative)
	{
		base.MoveRelative(relative);

		UpdateCurrentPosition();
	}

	public void TailToHead()
	{
		// Moves up to maxCol rows from tail to front and relinks them; indices are renumbered
		// later by SetIndexHeadtoTail.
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

			// head.nextItem is set because head differs from Tail.
			head.nextItem.prevItem = null;
			head.nextItem = null;
			head.prevItem = Tail;
			Tail.nextItem = head;
			mList.RemoveAt(0);
			mList.Insert(mList.size, head);
		}
	}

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

		mFirstTemplate.localPosition = Vector3.zero;
		// Last template sits at the far column and the row of the last entry, e.g. maxPerLine 1,
		// count 20 and cellHeight 100 put it at y -1900.
		mLastTemplate.localPosition = new Vector3((itemGrid.maxPerLine - 1) * itemGrid.cellWidth, - itemGrid.cellHeight * ((count - 1) / itemGrid.maxPerLine),0);
		// Marked calculated, so the getter reuses these bounds.
		mCalculatedBounds = true;
		mBounds = CalculateRelativeWidgetBounds(mTrans, mFirstTemplate, mLastTemplate);

		Vector3 constraint = panel.CalculateConstrainOffset(bounds.min, bounds.max);

		// Springs the panel into range and resyncs the window when done.
		var spring = SpringPanel.Begin(panel.gameObject, mTrans.localPosition + constraint, 13f);
		spring.onFinished = UpdateCurrentPosition;
	}


	public void UpdateCurrentPosition()
	{
		if (mList.size == 0)
		{
			// An empty pool is rebuilt only when a build is pending.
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
			// Whole rows scrolled times the columns, e.g. offset.y -320, cellHeight 100 and
			// maxPerLine 1 give 3; an overscroll at the top truncates to 0.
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
			}
			// Runs on every call, not only on index changes, because the curve depends on each
			// row's current world height, which changes continuously while scrolling.
			UpdatePosition();
		} 

		// Kept for the next direction check; only the vertical arrangement updates the window.
		mPrevPosition = offset;

	}

	/// <summary>
	/// Renumbers the whole window from headIndex and refills every row; indices can reach past
	/// mItemCount near the end.
	/// </summary>
	public void SetIndexHeadtoTail(int headIndex)
	{
		UIScrollViewItem item=null;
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
	}

	/// <summary>
	/// Assigns descending indices from tailIndex starting at Tail and refills each row.
	/// </summary>
	public void SetIndexTailtoHead(int tailIndex)
	{
		UIScrollViewItem item=null;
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
				// The row height is set and applied first, so trans.position gives the new world
				// height before the curve is sampled.
				pos.y -= (mList[i].index / maxCol) * itemGrid.cellHeight;
				trans.localPosition = pos;
				// World y from -1 to 1 maps to curve time 0 to 1, e.g. y 0 samples 0.5. The result
				// times curveFactor becomes the x offset, so all columns share one x.
				var factor = aniCurve.Evaluate((trans.position.y + 1) * 0.5f);
				pos.x = curveFactor*factor;
			} else if (itemGrid.arrangement == UIGrid.Arrangement.Horizontal)
			{
			}
			trans.localPosition = pos;
		}
	}


	/// <summary>
	/// Keeps each row's height and recomputes only its curved x offset.
	/// </summary>
	private void UpdateCurvePosition()
	{
		for(int i=0;i<mList.size;i++)
		{
			var trans = mList[i].gameObject.transform;
			var pos = trans.localPosition;
			if (itemGrid.arrangement == UIGrid.Arrangement.Vertical)
			{
				var factor = aniCurve.Evaluate((trans.position.y + 1) * 0.5f);
				pos.x = curveFactor*factor;
			}
			trans.localPosition = pos;
		}
	}
	/// <summary>
	/// UpdateScrollbars
	/// </summary>

	public override void UpdateScrollbars (bool recalculateBounds)
	{
		// Like the usual scrollbar update, but the bounds come from the templates, and the curve
		// layout is reapplied after each bar is set.
		if (mPanel == null) return;

		if (horizontalScrollBar != null || verticalScrollBar != null)
		{
			if (recalculateBounds)
			{
				// Marks the bounds stale so the getter remeasures the templates, and refreshes
				// mShouldMove.
				mCalculatedBounds = false;
				mShouldMove = shouldMove;
			}

			Bounds b = bounds;
			Vector2 boundMin = b.min;
			Vector2 boundMax = b.max;

			if (horizontalScrollBar != null && boundMax.x > boundMin.x)
			{
				Vector4 clip = mPanel.finalClipRegion;

				// View size is rounded down to an even whole number, e.g. 301 becomes 300, giving
				// a half size of 150. Soft clipping then subtracts the softness.
				int intViewSize = Mathf.RoundToInt(clip.z);
				if ((intViewSize & 1) != 0) intViewSize -= 1;
				float halfViewSize = intViewSize * 0.5f;
				halfViewSize = Mathf.Round(halfViewSize);

				if (mPanel.clipping == UIDrawCall.Clipping.SoftClip)
					halfViewSize -= mPanel.clipSoftness.x;

				float contentSize = boundMax.x - boundMin.x;
				float viewSize = halfViewSize * 2f;
				float contentMin = boundMin.x;
				float contentMax = boundMax.x;

				float viewMin = clip.x - halfViewSize;
				float viewMax = clip.x + halfViewSize;

				// How far the content reaches past the view's low and high edges; the overload
				// turns these into the bar value and size, inverted for vertical.
				contentMin = viewMin - contentMin;
				contentMax -= viewMax;

				UpdateScrollbars(horizontalScrollBar, contentMin, contentMax, contentSize, viewSize, false);
				UpdatePosition();
			}

			if (verticalScrollBar != null && boundMax.y > boundMin.y)
			{
				Vector4 clip = mPanel.finalClipRegion;

				int intViewSize = Mathf.RoundToInt(clip.w);
				if ((intViewSize & 1) != 0) intViewSize -= 1;
				float halfViewSize = intViewSize * 0.5f;
				halfViewSize = Mathf.Round(halfViewSize);

				if (mPanel.clipping == UIDrawCall.Clipping.SoftClip)
					halfViewSize -= mPanel.clipSoftness.y;

				float contentSize = boundMax.y - boundMin.y;
				float viewSize = halfViewSize * 2f;
				float contentMin = boundMin.y;
				float contentMax = boundMax.y;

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
			// With no bars, the bounds are only marked stale.
			mCalculatedBounds = false;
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
	/// Joins the corners of enabled widgets under both inactive templates in mTrans local space;
	/// with no usable widgets, the result is an empty box at the origin.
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
