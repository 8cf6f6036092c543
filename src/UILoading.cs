/*
 * Base for loading screens; the base StartLoad never calls the callback, so subclasses must.
 */
using UnityEngine;
using System;
using PriveRen;

public class UILoading : MonoBehaviour
{
	public virtual void StartLoad(Action<bool> callback)
	{
	}
}
