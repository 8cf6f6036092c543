/*
 * Moves this particle system's renderer to the named sorting layer and order once, at Awake; later
 * edits to the fields have no effect.
 */
using UnityEngine;

[RequireComponent(typeof(ParticleSystem))]
public class UIParticleSortingLayer : MonoBehaviour
{
    public int sortingOrder;
    public string sortingLayerName = "ScreenParticle";

	void Awake ()
	{
        var render = GetComponent<ParticleSystem>().GetComponent<Renderer>();
        render.sortingLayerName = sortingLayerName;
        render.sortingOrder = sortingOrder;
	}
}
