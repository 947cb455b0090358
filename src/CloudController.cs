/*
 * A cloud piece that starts at a random quarter-turn and, once Open is called, shrinks to nothing
 * over half a second and then deactivates itself.
 */
using System.Collections;
using UnityEngine;

public class CloudController : MonoBehaviour
{
    public bool open = false;
    private void Start()
    {
        transform.Rotate(0, Random.Range(0, 4) * 90, 0);
    }

    public void Open()
    {
        open = true;
        StartCoroutine(_Open());
    }

    private IEnumerator _Open()
    {
        LeanTween.scale(gameObject, Vector3.zero, 0.5f).setEaseInQuad();
        // The wait matches the 0.5 second tween, so the object is hidden only after it has fully
        // shrunk.
        yield return new WaitForSeconds(0.5f);
        gameObject.SetActive(false);
    }
}
