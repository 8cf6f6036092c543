// Stand-in for NGUI's NGUITools (NGUI not available here): adding prefab children, finding parents, playing UI sounds.
using UnityEngine;

public static class NGUITools
{
	private static AudioSource s_audioSource;

	public static Vector2 screenSize
	{
		get { return new Vector2(Screen.width, Screen.height); }
	}

	/// <summary>
	/// A new empty child of the parent (undo is for the editor and is ignored), with a local position of zero, no
	/// rotation and a scale of one, on the parent's layer.
	/// </summary>
	public static GameObject AddChild(GameObject parent, bool undo)
	{
		var go = new GameObject("GameObject");
		Attach(parent, go);
		return go;
	}

	private static void Attach(GameObject parent, GameObject go)
	{
		if (parent != null)
		{
			Transform t = go.transform;
			t.SetParent(parent.transform, false);
			t.localPosition = Vector3.zero;
			t.localRotation = Quaternion.identity;
			t.localScale = Vector3.one;
			go.layer = parent.layer;
		}
	}

	/// <summary>
	/// A clone of the prefab under the parent, named as the prefab, with a local position of zero, no rotation and a
	/// scale of one, on the parent's layer.
	/// </summary>
	public static GameObject AddChild(GameObject parent, GameObject prefab)
	{
		GameObject go = Object.Instantiate(prefab);
		go.name = prefab.name;
		Attach(parent, go);
		return go;
	}

	/// <summary>
	/// The first T on the object or one of its parents, active or not; null when there is none.
	/// </summary>
	public static T FindInParents<T>(GameObject go) where T : Component
	{
		return FindInParents<T>(go != null ? go.transform : null);
	}

	public static T FindInParents<T>(Transform trans) where T : Component
	{
		for (Transform t = trans; t != null; t = t.parent)
		{
			T[] found = t.GetComponents<T>();
			if (found != null && found.Length > 0)
			{
				return found[0];
			}
		}
		return null;
	}

	public static void SetActive(GameObject go, bool state)
	{
		if (go != null)
		{
			go.SetActive(state);
		}
	}

	/// <summary>
	/// Plays the clip once on a shared audio source that outlives scenes; null for no clip.
	/// </summary>
	public static AudioSource PlaySound(AudioClip clip)
	{
		if (clip == null)
		{
			return null;
		}
		if (s_audioSource == null)
		{
			var go = new GameObject("NGUI Sound");
			Object.DontDestroyOnLoad(go);
			s_audioSource = go.AddComponent<AudioSource>();
		}
		s_audioSource.PlayOneShot(clip, 1f);
		return s_audioSource;
	}
}
