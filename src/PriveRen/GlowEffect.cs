/*
 * The glow image effect on the play background camera. It keeps the settings the options and the
 * chart tool give it (intensity, blur passes, tint) and is switched with enabled; the drawing
 * itself is the engine's and happens nowhere here.
 */
using UnityEngine;

namespace PriveRen
{
	public class GlowEffect : MonoBehaviour
	{
		/// <summary>
		/// How strongly the blurred glow is added over the picture.
		/// </summary>
		public float glowIntensity = 1.5f;

		/// <summary>
		/// Blur passes over the glow; more passes spread it wider.
		/// </summary>
		public int blurIterations = 3;

		/// <summary>
		/// Colour the glow is multiplied by; the options set it from black to white by brightness.
		/// </summary>
		public Color glowTint = new Color(1f, 1f, 1f, 0f);
	}
}
