using UnityEngine;

/// <summary>
/// The effect that follows the finger along a slide note in the chart tool: shown where the
/// slide is caught, moved with the finger, hidden when it ends.
/// </summary>
public class TSlideNote : MonoBehaviour
{
	public GameObject effect;

	public void ShowEffect(Vector3 worldPos)
	{
		effect.transform.position = worldPos;
		effect.SetActive(true);
	}

	public void MoveEffect(Vector3 worldPos)
	{
		effect.transform.position = worldPos;
	}

	public void HideEffect()
	{
		effect.SetActive(false);
	}
}
