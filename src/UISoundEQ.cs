/*
 * Draws a mirrored bar visualiser for an AudioSource. Start creates numSamples bars in each of two
 * grids. Update raises each bar to the latest output sample when that sample is louder, and
 * otherwise lets the bar fall back toward minValue. The bottom row always copies the top row's
 * values.
 */
using UnityEngine;
using System;
using PriveRen;

public class UISoundEQ : MonoBehaviour 
{	
	[Serializable]
	public class EQSample
	{
		public Transform tr;
		public UIGrid grid;
		public float colorS = 0.9f;
		public float colorV = 1f;
	}
	
	public GameObject prefab;
	public float minValue = 0.05f;
	public float speed = 1.5f;
	public int numSamples = 10;
	public int noteWidth;
	
	public AudioSource audioSource;
	public EQSample topSample;
	public EQSample bottomSample;
	
	float[] volume;
	UISoundEQSample[] m_topSamples;
	UISoundEQSample[] m_bottomSamples;

	void Start()
	{
		volume = new float[numSamples];
		
		m_topSamples = new UISoundEQSample[numSamples];		
		m_bottomSamples = new UISoundEQSample[numSamples];
		
		float t = 0f;
		for(int i = 0; i < numSamples; ++i)
		{
			var go = (GameObject)Instantiate(prefab);
			var tr = go.transform;
			tr.parent = topSample.tr;
			tr.localPosition = Vector3.zero;
			tr.localRotation = Quaternion.identity;
			tr.localScale = Vector3.one;
			
			m_topSamples[i] = go.GetComponent<UISoundEQSample>();
			
			// Spreads hues evenly over the bars; with 10 bars, bar 3 gets hue 0.3.
			t = (float)i / (float)numSamples;
			ColorHSV color = new ColorHSV(t, topSample.colorS, topSample.colorV);
			m_topSamples[i].width = noteWidth;
			m_topSamples[i].color = color.ToColor();
			m_topSamples[i].value = minValue;
		}
		// Leaves a 10 unit gap between bars.
		topSample.grid.cellWidth = noteWidth + 10f;
		topSample.grid.Reposition();
		
		for(int i = 0; i < numSamples; ++i)
		{
			var go = (GameObject)Instantiate(prefab);
			var tr = go.transform;
			tr.parent = bottomSample.tr;
			tr.localPosition = Vector3.zero;
			tr.localRotation = Quaternion.identity;
			tr.localScale = Vector3.one;
			
			m_bottomSamples[i] = go.GetComponent<UISoundEQSample>();
			
			t = (float)i / (float)numSamples;
			ColorHSV color = new ColorHSV(t, bottomSample.colorS, bottomSample.colorV);
			m_bottomSamples[i].width = noteWidth;
			m_bottomSamples[i].color = color.ToColor();
			m_bottomSamples[i].value = minValue;
		}
		bottomSample.grid.cellWidth = noteWidth + 10f;
		bottomSample.grid.Reposition();
	}
	
	void Update()
	{
		if(audioSource.isPlaying)
		{
			// Fills volume with the latest numSamples raw waveform samples of channel 0, each
			// between -1 and 1; a negative sample never raises a bar.
			audioSource.GetOutputData(volume, 0);
			
			for(int i = 0; i < numSamples; ++i)
			{
				if(volume[i] > m_topSamples[i].value)
				{
					m_topSamples[i].value = volume[i];
				}
				else if(m_topSamples[i].value > minValue)
				{
					// Decay example: at speed 1.5 and 60 fps a bar drops 0.025 per frame, taking
					// about 0.63 s to fall from 1 to a 0.05 floor.
					m_topSamples[i].value = Mathf.Max(minValue, m_topSamples[i].value - Time.deltaTime * speed);
				}
				
				m_bottomSamples[i].value = m_topSamples[i].value;
			}
		}
		else
		{
			// When the source stops, the bars keep falling to minValue.
			for(int i = 0; i < numSamples; ++i)
			{
				if(m_topSamples[i].value > minValue)
				{
					m_topSamples[i].value = Mathf.Max(minValue, m_topSamples[i].value - Time.deltaTime * speed);
				}
				
				m_bottomSamples[i].value = m_topSamples[i].value;
			}
		}
	}

}
