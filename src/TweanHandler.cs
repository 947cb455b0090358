/*
 * Short scale tweens: a 0.2 s pulse relative to the starting scale, or a move to a uniform scale.
 */
using UnityEngine;

public class TweanHandler : MonoBehaviour
{
    Vector3 initialScale;
    // Start is called before the first frame update
    void Start()
    {
        initialScale = transform.localScale;
    }

    public void ScaleInOut(float factor = 0.95f)
    {
        // A factor of 0.95 on scale (2,2,2) shrinks it to 1.9 and returns it to 2.
        Vector3 down = initialScale * factor;
        LeanTween.scale(gameObject, down, 0.1f).setOnComplete(() =>
        LeanTween.scale(gameObject, initialScale, 0.1f));
    }

    public void SetScale(float scale)
    {
        LeanTween.scale(gameObject, Vector3.one * scale, 0.1f).setEaseInQuint();
    }
}
