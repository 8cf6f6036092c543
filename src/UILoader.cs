/*
 * Base for loaders that report progress and a result through callbacks and run their work as
 * coroutines, so Stop halts every running load at once.
 */
using UnityEngine;
using System;
using PriveRen;

public abstract class UILoader : MonoBehaviour
{
	public float progress { get; protected set; }
	public bool complete { get; protected set; }

	public abstract void Load(Action<float> onProgress, Action<bool> onComplete);

	public void Stop()
	{
		StopAllCoroutines();
	}
}
