/*
 * Advances two public offsets together each physics step, at a rate set by timeScale.
 */
using UnityEngine;

public class MovingSurfaceHandler : MonoBehaviour
{
    [HideInInspector]
    public float xOffset;
    [HideInInspector]
    public float zOffset;

    public float power = 0.2f;
    public float scale = 20;
    public float timeScale = 1;

    void FixedUpdate()
    {
        // Inside FixedUpdate, deltaTime is the fixed step, so with timeScale 1 each offset grows
        // by 1 per second.
        xOffset += Time.deltaTime * timeScale;
        zOffset += Time.deltaTime * timeScale;
    }
}
