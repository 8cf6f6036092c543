using UnityEngine;

/// <summary>
/// The chart tool's music visualizer: takes the music's AudioSource and hands it to the
/// Visualizer on the same object, which draws from it.
/// </summary>
public class XVisualizer : MonoBehaviour
{
	private AudioSource m_audioSource;

	public AudioSource audioSource
	{
		get { return m_audioSource; }
		set
		{
			m_audioSource = value;
			Visualizer visualizer = GetComponent<Visualizer>();
			if (visualizer != null)
			{
				visualizer.SetAudio(value);
			}
		}
	}
}
