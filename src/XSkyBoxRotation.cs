/*
 * Rotates the object about its local X axis at a throttled rate: the coroutine wakes every 1/fps
 * seconds and turns by speed times the real elapsed time, so speed is in degrees per second
 * whatever fps is.
 */
using UnityEngine;
using System.Collections;

public class XSkyBoxRotation : MonoBehaviour {

	public float speed;
	public float fps;

	private bool			m_playing;

	private float			m_deltaTime;
	private float			m_waitTime;
	// Use this for initialization
	void Start () 
	{
		m_waitTime = 1.0f / fps;
		Play();
	}

	public void Play()
	{
		if(!m_playing)
		{
			m_playing = true;
			StartCoroutine( "UpdateRotate" );
		}
	}

	public void Stop()
	{
		if(m_playing)
		{
			StopCoroutine( "UpdateRotate" );
			m_playing = false;
		}
	}


	IEnumerator UpdateRotate()
	{
		while(m_playing)
		{
			m_deltaTime = Time.time;

			yield return new WaitForSeconds( m_waitTime );

			transform.Rotate(speed * (Time.time-m_deltaTime), 0, 0);
		}
	}
}
