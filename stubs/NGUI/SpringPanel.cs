// Stand-in for NGUI's SpringPanel (NGUI not available here): springs a panel to a local position, moving its clip offset the other way, then runs onFinished.
using UnityEngine;

public class SpringPanel : MonoBehaviour
{
	public delegate void OnFinished();

	public Vector3 target = Vector3.zero;
	public float strength = 10f;
	public OnFinished onFinished;

	/// <summary>
	/// Each frame moves part of the way to the target by unscaled time; once within 0.1 it lands, disables itself and
	/// runs onFinished.
	/// </summary>
	private void Update()
	{
		Transform t = transform;
		Vector3 before = t.localPosition;
		Vector3 after = Vector3.Lerp(before, target, NGUIMath.SpringFactor(strength, Time.unscaledDeltaTime));
		bool done = (after - target).sqrMagnitude < 0.01f;
		if (done)
		{
			after = target;
			enabled = false;
		}
		t.localPosition = after;

		Vector3 offset = after - before;
		UIPanel[] panels = GetComponents<UIPanel>();
		if (panels != null && panels.Length > 0)
		{
			Vector2 co = panels[0].clipOffset;
			co.x -= offset.x;
			co.y -= offset.y;
			panels[0].clipOffset = co;
		}
		UIScrollView[] views = GetComponents<UIScrollView>();
		if (views != null && views.Length > 0)
		{
			views[0].UpdateScrollbars(false);
		}

		if (done && onFinished != null)
		{
			onFinished();
		}
	}

	/// <summary>
	/// Starts (or restarts) the spring of the object toward pos; onFinished is cleared for the caller to set.
	/// </summary>
	public static SpringPanel Begin(GameObject go, Vector3 pos, float strength)
	{
		SpringPanel[] found = go.GetComponents<SpringPanel>();
		SpringPanel sp = (found != null && found.Length > 0) ? found[0] : go.AddComponent<SpringPanel>();
		sp.target = pos;
		sp.strength = strength;
		sp.onFinished = null;
		sp.enabled = true;
		return sp;
	}
}
