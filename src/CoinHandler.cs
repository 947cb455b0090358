/*
 * Spins a coin and flies it to targetPos. The caller sets targetPos, and StartMoving then tweens
 * the flight while the coin rises to height and comes back down. The coin is destroyed once the
 * flight's duration has passed.
 */
using UnityEngine;

public class CoinHandler : MonoBehaviour
{
    public float duration;
    public Vector3 axis; 
    public float rotationSpeed;
    public float height = 0.6f;

    [HideInInspector]
    public Vector3 targetPos;


    void FixedUpdate()
    {
        // Turns by rotationSpeed degrees every fixed step around its own position, so spin speed
        // depends on the fixed timestep.
        transform.RotateAround(transform.position, axis, rotationSpeed);
    }

    public void StartMoving()
    {
        LeanTweenExt.LeanMove(gameObject.transform, targetPos, duration);
        // Runs alongside the flight. Each leg of the ping-pong takes half the duration, so the
        // coin is back down when it arrives.
        LeanTweenExt.LeanMoveY(gameObject.transform, height, duration / 2).setLoopPingPong(1).setEaseOutQuint();
        Destroy(gameObject, duration);
    }
}
