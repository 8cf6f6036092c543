/*
 * Applies game options to a glow effect and to an optional audio visualizer behind the UI.
 * SetOption and SetVisualizer each create the visualizer from a prefab only while none exists. The
 * visualizer is parented under this object on its layer and is fed an audio source. SetBrightness
 * updates the glow tint and any existing visualizer.
 */
using UnityEngine;


public class UIBackEffect : MonoBehaviour
{
	public GameObject visualizerPrefab;
	public PriveRen.GlowEffect glowEffect;
	public GameObject particle;

	Visualizer	m_visualizer;

	void Awake()
	{
	}

	public void SetOption(AudioSource audioSource, PriveRen.GameOption option)
	{
		glowEffect.enabled = option.glowShader;
		glowEffect.glowIntensity = option.glow;
		glowEffect.blurIterations = option.blur;
		// Brightness maps the tint from black to white; 0.5 gives mid grey.
		glowEffect.glowTint = Color.Lerp(Color.black, Color.white, option.brightness);

		// Turning the option off leaves an existing visualizer untouched.
		if(option.visuailizer)
		{
			if(m_visualizer == null)
			{
				GameObject gobj = Instantiate(visualizerPrefab) as GameObject;
				
				Transform t = gobj.transform;
				t.parent = this.transform;
				t.localPosition = new Vector3(0, 0, 60);
				t.localRotation = Quaternion.identity;
				t.localScale = new Vector3(1.25f, 1.0f, 1.0f);

				gobj.layer = this.gameObject.layer;

				m_visualizer = gobj.GetComponent<Visualizer>();

				m_visualizer.SetAudio(audioSource);
			}
			
			if(option.glowShader)
				m_visualizer.SetBrightness(option.brightness);
			else
				m_visualizer.SetBrightness(0.45f);
		}
	}

	public void SetVisualizer(bool bActive)
	{
		// Returns early when no play scene manager exists, since the audio source is taken from
		// it.
		if(UIPlaySceneManager.instance == null)
			return;
		
		if(bActive && m_visualizer == null)
		{
			Debug.Log("UIBackEffect.SetVisualizer()");
			GameObject gobj = ((GameObject)Instantiate(visualizerPrefab));
			
			Transform t = gobj.transform;
			t.parent = this.transform;
			t.localPosition = new Vector3(0, 0, 60);
			t.localRotation = Quaternion.identity;
			t.localScale = new Vector3(1.25f, 1.0f, 1.0f);

			gobj.layer = this.gameObject.layer;

			m_visualizer = gobj.GetComponent<Visualizer>();
			m_visualizer.SetAudio(UIPlaySceneManager.instance.noteManager.audioSource);
			
			m_visualizer.SetBrightness(PriveRen.Me.gameOption.brightness);
		}
		
		// Hiding only happens when a visualizer already exists; none is created for false.
		if(m_visualizer != null)
		{
			m_visualizer.SetShow(bActive);
		}
	}

	public void SetBrightness(float value)
	{
		glowEffect.glowTint = Color.Lerp(Color.black, Color.white, value);
		if(m_visualizer != null)
		{

			m_visualizer.SetBrightness(value);
		}
	}
}
