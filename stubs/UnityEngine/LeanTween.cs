// Stand-in for the LeanTween tweening library: the tweens, eases and loops the game uses.
using System;
using System.Collections.Generic;
using UnityEngine;

public class LTDescr
{
    /// <summary>
    /// Tweens collect in this list without any limit in this stub, unlike LeanTween, which keeps a
    /// fixed pool of tween slots (400 unless LeanTween.init sets another size) and logs an error
    /// when all of them are taken.
    /// </summary>
    internal static readonly List<LTDescr> tweens = new List<LTDescr>();

    private readonly GameObject go;
    private readonly float duration;
    private readonly Action<float> apply;
    private Func<float, float> ease = t => t;
    private float passed;
    private int loops; // round trips left, -1 for ever
    private bool pingPong, clamp, back;
    private Action onComplete;

    internal LTDescr(GameObject go, float time, Action<float> apply)
    {
        this.go = go;
        duration = time;
        this.apply = apply;
        tweens.Add(this);
    }

    public LTDescr setEaseInOutCubic() { ease = t => t < 0.5f ? 4 * t * t * t : 1 - Cube(2 - 2 * t) / 2; return this; }
    public LTDescr setEaseInOutQuad() { ease = t => t < 0.5f ? 2 * t * t : 1 - (2 - 2 * t) * (2 - 2 * t) / 2; return this; }
    public LTDescr setEaseInQuad() { ease = t => t * t; return this; }
    public LTDescr setEaseInQuint() { ease = t => t * t * t * t * t; return this; }
    public LTDescr setEaseOutQuint() { ease = t => 1 - Cube(1 - t) * (1 - t) * (1 - t); return this; }
    public LTDescr setEaseOutBounce() { ease = Bounce; return this; }
    public LTDescr setLoopPingPong(int loops = -1) { pingPong = true; clamp = false; this.loops = loops > 0 ? loops : -1; return this; }
    public LTDescr setLoopClamp() { clamp = true; pingPong = false; return this; }
    public LTDescr setOnComplete(Action onComplete) { this.onComplete = onComplete; return this; }

    static float Cube(float t) => t * t * t;

    static float Bounce(float t)
    {
        const float n = 7.5625f, d = 2.75f;
        if (t < 1 / d) return n * t * t;
        if (t < 2 / d) { t -= 1.5f / d; return n * t * t + 0.75f; }
        if (t < 2.5f / d) { t -= 2.25f / d; return n * t * t + 0.9375f; }
        t -= 2.625f / d;
        return n * t * t + 0.984375f;
    }

    internal static void StepAll(float dt)
    {
        foreach (LTDescr tween in tweens.ToArray())
        {
            bool running;
            try { running = tween.Step(dt); }
            catch (Exception e) { Debug.LogException(e); running = false; }
            if (!running) tweens.Remove(tween);
        }
    }

    // false once the tween has ended or its object is gone
    bool Step(float dt)
    {
        if (!go) return false;
        passed += dt;
        while (!(duration > 0) || passed >= duration)
        {
            bool ends = !(duration > 0);
            if (!ends && clamp) { passed -= duration; continue; }
            if (!ends && pingPong)
            {
                passed -= duration;
                back = !back;
                if (back || loops < 0 || --loops > 0) continue;
            }
            apply(ease(pingPong ? 0 : 1));
            onComplete?.Invoke();
            return false;
        }
        float r = passed / duration;
        apply(ease(back ? 1 - r : r));
        return true;
    }
}

public static class LeanTween
{
    public static LTDescr move(GameObject gameObject, Vector3 to, float time)
    {
        Transform t = gameObject.transform;
        Vector3 from = t.position;
        return new LTDescr(gameObject, time, e => t.position = Vector3.LerpUnclamped(from, to, e));
    }

    public static LTDescr moveY(GameObject gameObject, float to, float time)
    {
        Transform t = gameObject.transform;
        float from = t.position.y;
        return new LTDescr(gameObject, time, e => { Vector3 p = t.position; p.y = from + (to - from) * e; t.position = p; });
    }

    public static LTDescr moveLocalY(GameObject gameObject, float to, float time)
    {
        Transform t = gameObject.transform;
        float from = t.localPosition.y;
        return new LTDescr(gameObject, time, e => { Vector3 p = t.localPosition; p.y = from + (to - from) * e; t.localPosition = p; });
    }

    public static LTDescr scale(GameObject gameObject, Vector3 to, float time)
    {
        Transform t = gameObject.transform;
        Vector3 from = t.localScale;
        return new LTDescr(gameObject, time, e => t.localScale = Vector3.LerpUnclamped(from, to, e));
    }

    public static LTDescr rotate(GameObject gameObject, Vector3 to, float time)
    {
        Transform t = gameObject.transform;
        Vector3 from = t.eulerAngles;
        return new LTDescr(gameObject, time, e => t.eulerAngles = Vector3.LerpUnclamped(from, to, e));
    }

    // turns by add degrees about the world axis through the object's position
    public static LTDescr rotateAround(GameObject gameObject, Vector3 axis, float add, float time)
    {
        Transform t = gameObject.transform;
        Quaternion from = t.rotation;
        return new LTDescr(gameObject, time, e => t.rotation = Quaternion.AngleAxis(add * e, axis) * from);
    }

    // turns by add degrees about the object's own axis
    public static LTDescr rotateAroundLocal(GameObject gameObject, Vector3 axis, float add, float time)
    {
        Transform t = gameObject.transform;
        Quaternion from = t.m_LocalRotation;
        return new LTDescr(gameObject, time, e => t.m_LocalRotation = from * Quaternion.AngleAxis(add * e, axis));
    }
}

public static class LeanTweenExt
{
    public static LTDescr LeanMove(this Transform transform, Vector3 to, float time) => LeanTween.move(transform.gameObject, to, time);
    public static LTDescr LeanMoveY(this Transform transform, float to, float time) => LeanTween.moveY(transform.gameObject, to, time);
}
