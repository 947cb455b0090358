/*
 * Each physics step sets the depth-of-field focus distance from the main camera's height, so a
 * camera at height 10 gives a focus distance of 14.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

public class PostProcessHandler : MonoBehaviour
{
    Volume volume;
    DepthOfField dof;
    // Start is called before the first frame update
    void Start()
    {
        volume = GetComponent<Volume>();
        volume.profile.TryGet(out dof);
    }

    void FixedUpdate()
    {

        dof.focusDistance.value = Camera.main.transform.position.y * 1.4f;
    }
}
