using UnityEngine;

public class TestScript : MonoBehaviour 
{
	public UILabel label1;
	public UILabel label2;
	public UILabel label3;
	public string text;

	// Use this for initialization
	void Start () 
	{
	}
}
