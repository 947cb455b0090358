/*
 * Bobs and spins the first child. It starts verticalOffset below, moves up to verticalOffset and
 * back in legs of 1/verticalSpeed seconds, and turns 360 degrees every 1/rotationSpeed seconds.
 */
using UnityEngine;

public class InfoSignHandler : MonoBehaviour
{
    public float verticalSpeed;
    public float verticalOffset;
    public float rotationSpeed;

    Transform parent;

    // Start is called before the first frame update
    void Start()
    {
        parent = transform.GetChild(0);
        parent.localPosition = new Vector3(0, -verticalOffset, 0);

        LeanTween.moveLocalY(parent.gameObject, verticalOffset, 1f / verticalSpeed).setEaseInOutCubic().setLoopPingPong();
        LeanTween.rotateAround(parent.gameObject, Vector3.up, 360, 1f / rotationSpeed).setLoopClamp();
    }
}
