// Stand-in for NGUI's NGUIMath (NGUI not available here): widget bounds and the constrain rule of panels.
using UnityEngine;

public static class NGUIMath
{
	/// <summary>
	/// The bounds of every widget under t (t's own included, inactive ones skipped), in t's space; an empty box at
	/// the origin when there is none.
	/// </summary>
	public static Bounds CalculateRelativeWidgetBounds(Transform t)
	{
		return CalculateRelativeWidgetBounds(t, t);
	}

	public static Bounds CalculateRelativeWidgetBounds(Transform relativeTo, Transform content)
	{
		if (content == null || relativeTo == null)
		{
			return new Bounds(Vector3.zero, Vector3.zero);
		}
		UIWidget[] widgets = content.GetComponentsInChildren<UIWidget>(false);
		bool found = false;
		Vector3 vMin = Vector3.zero;
		Vector3 vMax = Vector3.zero;
		foreach (UIWidget w in widgets)
		{
			if (!w.enabled)
			{
				continue;
			}
			foreach (Vector3 corner in w.worldCorners)
			{
				Vector3 v = relativeTo.InverseTransformPoint(corner);
				vMin = found ? Vector3.Min(vMin, v) : v;
				vMax = found ? Vector3.Max(vMax, v) : v;
				found = true;
			}
		}
		if (!found)
		{
			return new Bounds(Vector3.zero, Vector3.zero);
		}
		var bounds = new Bounds(vMin, Vector3.zero);
		bounds.Encapsulate(vMax);
		return bounds;
	}

	/// <summary>
	/// The shift along one axis that keeps min..max inside areaMin..areaMax when it is smaller, or covering it when
	/// it is larger.
	/// </summary>
	public static float ConstrainAxis(float min, float max, float areaMin, float areaMax)
	{
		if (max - min <= areaMax - areaMin)
		{
			if (min < areaMin)
			{
				return areaMin - min;
			}
			if (max > areaMax)
			{
				return areaMax - max;
			}
		}
		else
		{
			if (min > areaMin)
			{
				return areaMin - min;
			}
			if (max < areaMax)
			{
				return areaMax - max;
			}
		}
		return 0f;
	}

	/// <summary>
	/// A frame-rate independent step of `strength` toward the goal: the fraction of the way to go this frame.
	/// </summary>
	public static float SpringFactor(float strength, float deltaTime)
	{
		return 1f - Mathf.Exp(-strength * deltaTime);
	}
}
