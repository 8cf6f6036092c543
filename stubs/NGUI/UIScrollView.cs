// Stand-in for NGUI's UIScrollView (NGUI not available here): moves its panel's content by drag, wheel, momentum and spring, keeps it within the clip region and drives its scroll bars.
using UnityEngine;

public class UIScrollView : MonoBehaviour
{
	public enum Movement
	{
		Horizontal,
		Vertical,
		Unrestricted,
	}

	public enum DragEffect
	{
		None,
		Momentum,
		MomentumAndSpring,
	}

	public delegate void OnDragNotification();

	public Movement movement = Movement.Horizontal;
	public DragEffect dragEffect = DragEffect.MomentumAndSpring;
	public UIProgressBar horizontalScrollBar;
	public UIProgressBar verticalScrollBar;
	/// <summary>
	/// Set at run time by a UICenterOnChild under the scroll view.
	/// </summary>
	[System.NonSerialized] public UICenterOnChild centerOnChild;

	public OnDragNotification onDragStarted;
	public OnDragNotification onDragFinished;
	public OnDragNotification onStoppedMoving;

	protected Transform mTrans;
	protected UIPanel mPanel;
	protected bool mPressed = false;
	protected bool mDragStarted = false;
	protected Vector3 mMomentum = Vector3.zero;
	protected float mScroll = 0f;
	protected Bounds mBounds;
	protected bool mCalculatedBounds = false;
	protected bool mShouldMove = false;

	private bool m_moving;

	public UIPanel panel
	{
		get { return mPanel; }
	}

	public bool isDragging
	{
		get { return mPressed && mDragStarted; }
	}

	/// <summary>
	/// The bounds of the content's active widgets in the scroll view's space, measured once until invalidated.
	/// </summary>
	public virtual Bounds bounds
	{
		get
		{
			if (!mCalculatedBounds)
			{
				mCalculatedBounds = true;
				mBounds = NGUIMath.CalculateRelativeWidgetBounds(mTrans, mTrans);
			}
			return mBounds;
		}
	}

	public bool canMoveHorizontally
	{
		get { return movement != Movement.Vertical; }
	}

	public bool canMoveVertically
	{
		get { return movement != Movement.Horizontal; }
	}

	/// <summary>
	/// Whether dragging may move the content: always here.
	/// </summary>
	protected virtual bool shouldMove
	{
		get { return true; }
	}

	private void Awake()
	{
		mTrans = transform;
		mPanel = GetComponent<UIPanel>();
		if (mPanel == null)
		{
			mPanel = gameObject.AddComponent<UIPanel>();
		}
	}

	public bool RestrictWithinBounds(bool instant)
	{
		return RestrictWithinBounds(instant, true, true);
	}

	/// <summary>
	/// Brings the content back inside the clip region along the allowed axes: springs there unless instant or the
	/// drag effect is not MomentumAndSpring, in which case it moves at once and stops the momentum. False when the
	/// content was already inside.
	/// </summary>
	public bool RestrictWithinBounds(bool instant, bool horizontal, bool vertical)
	{
		if (mPanel == null)
		{
			return false;
		}
		Bounds b = bounds;
		Vector3 constraint = mPanel.CalculateConstrainOffset(b.min, b.max);
		if (!horizontal)
		{
			constraint.x = 0f;
		}
		if (!vertical)
		{
			constraint.y = 0f;
		}
		if (constraint.sqrMagnitude <= 0.1f)
		{
			return false;
		}
		if (!instant && dragEffect == DragEffect.MomentumAndSpring)
		{
			Vector3 pos = mTrans.localPosition + constraint;
			pos.x = Mathf.Round(pos.x);
			pos.y = Mathf.Round(pos.y);
			SpringPanel.Begin(mPanel.gameObject, pos, 8f);
		}
		else
		{
			MoveRelative(constraint);
			mMomentum = Vector3.zero;
			mScroll = 0f;
		}
		return true;
	}

	public void DisableSpring()
	{
		SpringPanel[] springs = GetComponents<SpringPanel>();
		if (springs != null && springs.Length > 0)
		{
			springs[0].enabled = false;
		}
	}

	/// <summary>
	/// Sets each scroll bar from how much content lies beyond either side of the clip region.
	/// </summary>
	public virtual void UpdateScrollbars(bool recalculateBounds)
	{
		if (mPanel == null)
		{
			return;
		}
		if (horizontalScrollBar != null || verticalScrollBar != null)
		{
			if (recalculateBounds)
			{
				mCalculatedBounds = false;
				mShouldMove = shouldMove;
			}
			Bounds b = bounds;
			Vector2 bmin = b.min;
			Vector2 bmax = b.max;
			Vector4 clip = mPanel.finalClipRegion;
			bool soft = mPanel.clipping == UIDrawCall.Clipping.SoftClip;
			if (horizontalScrollBar != null && bmax.x > bmin.x)
			{
				float half = clip.z * 0.5f - (soft ? mPanel.clipSoftness.x : 0f);
				UpdateScrollbars(horizontalScrollBar, clip.x - half - bmin.x, bmax.x - (clip.x + half), bmax.x - bmin.x, half * 2f, false);
			}
			if (verticalScrollBar != null && bmax.y > bmin.y)
			{
				float half = clip.w * 0.5f - (soft ? mPanel.clipSoftness.y : 0f);
				UpdateScrollbars(verticalScrollBar, clip.y - half - bmin.y, bmax.y - (clip.y + half), bmax.y - bmin.y, half * 2f, true);
			}
		}
		else if (recalculateBounds)
		{
			mCalculatedBounds = false;
		}
	}

	/// <summary>
	/// contentMin and contentMax are how far the content reaches past the view's low and high edges. The bar's value
	/// is the share of the hidden content lying on the low side: 0 at the left or, inverted, at the top.
	/// </summary>
	protected virtual void UpdateScrollbars(UIProgressBar slider, float contentMin, float contentMax, float contentSize, float viewSize, bool inverted)
	{
		if (slider == null)
		{
			return;
		}
		float low = Mathf.Max(contentMin, 0f);
		float high = Mathf.Max(contentMax, 0f);
		float value = (low + high) > 0.001f ? low / (low + high) : 0f;
		slider.value = inverted && (low + high) > 0.001f ? 1f - value : value;
	}

	/// <summary>
	/// Shows the part of the content at x (0 left, 1 right) and y (0 top, 1 bottom) of its scrollable range.
	/// </summary>
	public virtual void SetDragAmount(float x, float y, bool updateScrollbars)
	{
		if (mPanel == null)
		{
			return;
		}
		DisableSpring();
		Bounds b = bounds;
		if (b.min.x == b.max.x || b.min.y == b.max.y)
		{
			return;
		}
		Vector4 clip = mPanel.finalClipRegion;
		float hx = clip.z * 0.5f;
		float hy = clip.w * 0.5f;
		float left = b.min.x + hx;
		float right = b.max.x - hx;
		float bottom = b.min.y + hy;
		float top = b.max.y - hy;
		if (mPanel.clipping == UIDrawCall.Clipping.SoftClip)
		{
			left -= mPanel.clipSoftness.x;
			right += mPanel.clipSoftness.x;
			bottom -= mPanel.clipSoftness.y;
			top += mPanel.clipSoftness.y;
		}
		Vector3 relative = Vector3.zero;
		if (canMoveHorizontally)
		{
			relative.x = clip.x - Mathf.Lerp(left, right, x);
		}
		if (canMoveVertically)
		{
			relative.y = clip.y - Mathf.Lerp(top, bottom, y);
		}
		mTrans.localPosition += relative;
		Vector2 co = mPanel.clipOffset;
		co.x -= relative.x;
		co.y -= relative.y;
		mPanel.clipOffset = co;
		if (updateScrollbars)
		{
			UpdateScrollbars(false);
		}
	}

	/// <summary>
	/// Back to the top-left of the content.
	/// </summary>
	public void ResetPosition()
	{
		if (gameObject.activeInHierarchy)
		{
			mCalculatedBounds = false;
			SetDragAmount(0f, 0f, false);
			SetDragAmount(0f, 0f, true);
		}
	}

	/// <summary>
	/// Moves the content by that much in the panel's space; the clip region stays where it is on screen.
	/// </summary>
	public virtual void MoveRelative(Vector3 relative)
	{
		mTrans.localPosition += relative;
		Vector2 co = mPanel.clipOffset;
		co.x -= relative.x;
		co.y -= relative.y;
		mPanel.clipOffset = co;
		UpdateScrollbars(false);
	}

	/// <summary>
	/// A touch went down (true) or up (false) on the content. On release after a drag, the content is recentered
	/// (with a UICenterOnChild) or brought back within the panel, then onDragFinished runs.
	/// </summary>
	public void Press(bool pressed)
	{
		if (!enabled || !gameObject.activeInHierarchy)
		{
			return;
		}
		if (pressed)
		{
			mMomentum = Vector3.zero;
			mScroll = 0f;
			DisableSpring();
			mShouldMove = shouldMove;
			mPressed = true;
			mDragStarted = false;
			return;
		}
		mPressed = false;
		if (!mDragStarted)
		{
			return;
		}
		mDragStarted = false;
		if (centerOnChild != null && centerOnChild.enabled)
		{
			centerOnChild.Recenter();
		}
		else
		{
			RestrictWithinBounds(dragEffect == DragEffect.None, canMoveHorizontally, canMoveVertically);
		}
		if (onDragFinished != null)
		{
			onDragFinished();
		}
	}

	/// <summary>
	/// The pressed touch moved by UICamera.currentTouch.delta (in the panel's units): the content follows along the
	/// axes it may move and gathers momentum.
	/// </summary>
	public void Drag()
	{
		if (!mPressed || !mShouldMove || !enabled || UICamera.currentTouch == null)
		{
			return;
		}
		Vector2 delta = UICamera.currentTouch.delta;
		Vector3 offset = new Vector3(delta.x, delta.y, 0f);
		if (movement == Movement.Horizontal)
		{
			offset.y = 0f;
		}
		else if (movement == Movement.Vertical)
		{
			offset.x = 0f;
		}
		if (!mDragStarted)
		{
			mDragStarted = true;
			if (onDragStarted != null)
			{
				onDragStarted();
			}
		}
		mMomentum = Vector3.Lerp(mMomentum, mMomentum + offset * 0.35f, 0.67f);
		MoveRelative(offset);
		if (dragEffect != DragEffect.MomentumAndSpring)
		{
			RestrictWithinBounds(true, canMoveHorizontally, canMoveVertically);
		}
	}

	/// <summary>
	/// A mouse wheel turn; it becomes momentum along the axis the content moves.
	/// </summary>
	public void Scroll(float delta)
	{
		if (!enabled || !gameObject.activeInHierarchy)
		{
			return;
		}
		DisableSpring();
		mShouldMove |= shouldMove;
		if (Mathf.Sign(mScroll) != Mathf.Sign(delta))
		{
			mScroll = 0f;
		}
		mScroll += delta * 0.25f;
	}

	public void OnPan(Vector2 delta)
	{
		Scroll(canMoveHorizontally ? delta.x : delta.y);
	}

	/// <summary>
	/// While not pressed, wheel scroll and momentum move the content and die down over unscaled time, the content
	/// being kept within the panel; onStoppedMoving runs once it stops.
	/// </summary>
	private void LateUpdate()
	{
		if (mPanel == null || mPressed)
		{
			return;
		}
		float delta = Time.unscaledDeltaTime;
		if (mScroll != 0f)
		{
			Vector3 push = canMoveVertically ? new Vector3(0f, -mScroll, 0f) : new Vector3(mScroll, 0f, 0f);
			mMomentum += push * 1.75f;
			mScroll = 0f;
		}
		if (mMomentum.sqrMagnitude > 0.0001f)
		{
			Vector3 step = mMomentum * NGUIMath.SpringFactor(9f, delta);
			mMomentum -= step;
			m_moving = true;
			MoveRelative(step);
			RestrictWithinBounds(dragEffect == DragEffect.None, canMoveHorizontally, canMoveVertically);
		}
		else
		{
			mMomentum = Vector3.zero;
			if (m_moving)
			{
				m_moving = false;
				if (onStoppedMoving != null)
				{
					onStoppedMoving();
				}
			}
		}
	}
}
