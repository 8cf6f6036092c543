/*
 * Base for tweens; a player calls OnUpdate with eased progress t.
 */
using UnityEngine;


public class STween : MonoBehaviour 
{
	public virtual void OnUpdate(float t)
	{
	}
}
