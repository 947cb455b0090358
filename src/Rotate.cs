using UnityEngine;

/// <summary>
/// rotates the gameobject
/// </summary>
public class Rotate : MonoBehaviour
{
    public float rpm; // the rotation speed in rounds per minute

    /// <summary>
    /// logic
    /// </summary>
    void Start()
    {
        // use leanTween to roatate the whole thing around
        LeanTween.rotateAroundLocal(gameObject, Vector3.right, -360f, 60 / rpm).setLoopClamp(); // one round -> 360deg
        // (60/rpm) is the duration of one round in seconds
    }
}
