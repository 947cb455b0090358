/*
 * Moves a unit across the map with tweens. MoveTo starts a coroutine that turns the mesh toward
 * the target, slides the unit there with small hops, then snaps it to the exact target. Subclasses
 * hook into StartMoving and StopMoving.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Unit : Interacable
{
    #region Fields

    [HideInInspector]
    public int _key;
    protected Vector3 targetPos;
    protected float moveDuration;
    #endregion
    #region Properties
    /// <summary>
    /// Looked up on each access as the first child with a MeshRenderer.
    /// </summary>
    GameObject mesh
    {
        get { return GetComponentInChildren<MeshRenderer>().gameObject; }
    }
    #endregion

    void UpdateRotation(Vector3 oldPos)
    {
        //rotate unit
        Vector3 direction = targetPos - oldPos;
        // Each component is reduced to its sign, so any step maps to one of eight directions, and
        // diagonals share a facing: (2,0,-3) gives (1,0,-1) and 180 degrees. A height difference
        // leaves y nonzero, matches no case and skips the rotation.
        if (direction.x > 0)
            direction.x = 1;
        if (direction.x < 0)
            direction.x = -1;
        if (direction.z > 0)
            direction.z = 1;
        if (direction.z < 0)
            direction.z = -1;
        if (direction.Equals(new Vector3(-1, 0, 0)))
        {
            Rotate(Vector3.zero);
        }
        else if (direction.Equals(new Vector3(-1, 0, 1)))
        {
            Rotate(Vector3.zero);
        }
        else if (direction.Equals(new Vector3(1, 0, 0)))
        {
            Rotate(new Vector3(0, 180, 0));
        }
        else if (direction.Equals(new Vector3(1, 0, -1)))
        {
            Rotate(new Vector3(0, 180, 0));
        }
        else if (direction.Equals(new Vector3(0, 0, -1)))
        {
            Rotate(new Vector3(0, 270, 0));
        }
        else if (direction.Equals(new Vector3(-1, 0, -1)))
        {
            Rotate(new Vector3(0, 270, 0));
        }
        else if (direction.Equals(new Vector3(0, 0, 1)))
        {
            Rotate(new Vector3(0, 90, 0));
        }
        else if (direction.Equals(new Vector3(1, 0, 1)))
        {
            Rotate(new Vector3(0, 90, 0));
        }
    }
    void Rotate(Vector3 rotation)
    {
        LeanTween.rotate(mesh, rotation, 0.1f).setEaseInOutQuad();
    }

    public void MoveTo(Vector3 pos)
    {
        StartCoroutine(_moveTo(pos));
    }
    protected virtual void StartMoving()
    {
        // The rotation is computed from the position before the move starts.
        UpdateRotation(transform.position);
    }
    protected virtual void StopMoving()
    {
        transform.position = targetPos;
    }

    IEnumerator _moveTo(Vector3 pos)
    {
        targetPos = pos;
        // Distance is truncated, so 2.9 units counts as 2: moveDuration is 0.5 s, with 2 ping-pong
        // hops of 0.3 units whose legs take 0.125 s each.
        int distance = (int)Vector3.Distance(transform.position, pos);
        moveDuration = 0.25f * distance;
        StartMoving();
        LeanTween.move(gameObject, targetPos, moveDuration).setEaseInOutQuad();
        LeanTween.moveY(gameObject, transform.position.y + 0.3f, moveDuration / 2 / distance).setEaseInOutQuad().setLoopPingPong(distance);
        yield return new WaitForSeconds(moveDuration);
        StopMoving();
    }
}
