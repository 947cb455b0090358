/*
 * Slides and grows the menu in from x = 0 and zero scale to where it was placed, and FadeOut
 * reverses this. Both tweens last 0.15 seconds.
 */
using UnityEngine;

public class BuildMenuHandler : MonoBehaviour
{
    private Vector3 initialPos;
    private Vector3 initialScale;

    private void Start()
    {
        // The placed position and scale must be read before Start collapses them, since both fades
        // aim at these values.
        initialPos = gameObject.transform.position;
        initialScale = gameObject.transform.localScale;

        transform.position = new Vector3(0, initialPos.y, initialPos.z);
        transform.localScale = Vector3.zero;
        FadeIn();
    }
    public void FadeIn()
    {
        LeanTween.move(gameObject, initialPos, 0.15f).setEaseInQuint();
        LeanTween.scale(gameObject, initialScale, 0.15f).setEaseInQuint();
    }

    public void FadeOut()
    {
        LeanTween.move(gameObject, new Vector3(0, initialPos.y, initialPos.z), 0.15f).setEaseInQuint();
        LeanTween.scale(gameObject, Vector3.zero, 0.15f).setEaseInQuint();
    }
}
