/*
 * Each time this object is enabled with a clip set, plays the clip once after delay seconds.
 */
using UnityEngine;
using System.Collections;

public class UIDelayAudio : MonoBehaviour
{
	public AudioClip		audioClip;
	public float			delay;

	void OnEnable()
	{
		if(audioClip != null)
		{
			StartCoroutine(DelayPlay(delay, audioClip));
		}
	}

	IEnumerator DelayPlay(float time, AudioClip clip)
	{
		yield return new WaitForSeconds(time);
		NGUITools.PlaySound(clip);
	}
}
