/*
 * Installs an optional skybox material into the render settings and spins it each frame by speed
 * degrees per second. Callers can retint it. The rotation and tint found in Awake are written back
 * in OnDestroy. A skybox must already be set in RenderSettings when no material is assigned.
 */
using UnityEngine;
using System.Collections;

using PriveRen;

public class UISkybox : MonoBehaviour 
{
	public Material skybox;

	private float m_curRot;
	private float m_rotationOrigin;
	private Color m_tintOrigin;

	public float speed = - 5f;

	public Color color = Color.white;

	void Awake() 
	{
		if(skybox != null) 
		{
			RenderSettings.skybox = skybox;
		}

		m_rotationOrigin = RenderSettings.skybox.GetFloat("_Rotation");
		m_tintOrigin = RenderSettings.skybox.GetColor("_Tint");
	}

	void OnDestroy()
	{
		// 다시 원래 값으로 돌려줌.
		RenderSettings.skybox.SetFloat("_Rotation", m_rotationOrigin);
		RenderSettings.skybox.SetColor("_Tint", m_tintOrigin);

		if(skybox != null)
		{
			RenderSettings.skybox = null;
			skybox = null;
		}
	}


	// Use this for initialization
	void Start()
	{
		// Copies the material's actual tint so ChangeColor compares against what is really shown.
		color = RenderSettings.skybox.GetColor("_Tint");
	}

	// Update is called once per frame
	void Update () {
		// Rotation starts from zero, not from the saved origin. With speed -5 at 60 fps it drops
		// about 0.083 per frame, and % keeps it within -360 to 360.
		m_curRot = (m_curRot + speed * Time.deltaTime) % 360;
		RenderSettings.skybox.SetFloat ("_Rotation", m_curRot );
	}


	public void ChangeColor(Color _color)
	{
		if(color != _color)
		{
			color = _color;
			RenderSettings.skybox.SetColor ("_Tint", color);
		}
	}


	// Coroutine
	IEnumerator UpdateColor()
	{
		var waitForSec = new WaitForSeconds(5f);

		var from = color;
		var to = color;

		var t = 0f;

		while(true)
		{
			// 대기
			yield return waitForSec;

			// Every five seconds a random hue at fixed saturation and value is chosen.
			var hsv = new ColorHSV(Random.Range(0f, 1f), 0.53f, 0.49f, 0f);
			to = hsv.ToColor();

			t = 0f;
			while(t <= 1f)
			{
				// t grows 0.1 per second, so each fade takes about ten seconds before the next
				// wait.
				t += Time.deltaTime * 0.1f;
				RenderSettings.skybox.SetColor ("_Tint", Color.Lerp(from, to, t));
				yield return null;
			}

			from = to;
		}
	}


	// for Debug
	[ContextMenu("Execute Color")]
	void ExecuteColor()
	{
		RenderSettings.skybox.SetColor ("_Tint", color);
	}

}
