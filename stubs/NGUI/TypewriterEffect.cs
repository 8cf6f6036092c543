// Stand-in for NGUI's TypewriterEffect (NGUI not available here): the label's text is shown whole at once, so restarting the effect changes nothing.
using UnityEngine;

public class TypewriterEffect : MonoBehaviour
{
	public void ResetToBeginning()
	{
	}
}
