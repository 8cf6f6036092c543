/*
 * A colour given as hue, saturation and value, each 0 to 1 (hue wraps), with alpha; ToColor turns
 * it into an RGB Color.
 */
using UnityEngine;

public struct ColorHSV
{
	public float h;
	public float s;
	public float v;
	public float a;

	public ColorHSV(float h, float s, float v) : this(h, s, v, 1f)
	{
	}

	public ColorHSV(float h, float s, float v, float a)
	{
		this.h = h;
		this.s = s;
		this.v = v;
		this.a = a;
	}

	/// <summary>
	/// The six hue sectors of the colour wheel: 0 red, 1/3 green, 2/3 blue; zero saturation gives
	/// grey of brightness v.
	/// </summary>
	public Color ToColor()
	{
		float sat = Mathf.Clamp01(s);
		float val = Mathf.Clamp01(v);
		if (sat <= 0f)
		{
			return new Color(val, val, val, a);
		}

		float hue = h - Mathf.Floor(h);
		float sector = hue * 6f;
		int i = (int)Mathf.Floor(sector);
		float f = sector - i;
		float p = val * (1f - sat);
		float q = val * (1f - sat * f);
		float t = val * (1f - sat * (1f - f));

		switch (i % 6)
		{
			case 0: return new Color(val, t, p, a);
			case 1: return new Color(q, val, p, a);
			case 2: return new Color(p, val, t, a);
			case 3: return new Color(p, q, val, a);
			case 4: return new Color(t, p, val, a);
			default: return new Color(val, p, q, a);
		}
	}
}
