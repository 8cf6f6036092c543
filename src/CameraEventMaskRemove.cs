using UnityEngine;


public class CameraEventMaskRemove : MonoBehaviour
{
	// Use this for initialization
	void Awake ()
	{
		GetComponent<Camera>().eventMask = 0;
	}
}
