// Stand-in for the Unity engine: the player loop, lifecycle messages, scenes, destruction and coroutines.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine
{
    internal sealed class Messages
    {
        static readonly Dictionary<Type, Messages> cache = new Dictionary<Type, Messages>();
        /// <summary>
        /// Only these six messages are looked up and sent, unlike Unity, which also sends
        /// LateUpdate, OnEnable, OnDisable and others.
        /// </summary>
        internal MethodInfo Awake, Start, Update, FixedUpdate, OnDestroy, OnBecameVisible;

        internal static Messages Of(Type t)
        {
            if (!cache.TryGetValue(t, out Messages m))
                cache[t] = m = new Messages
                {
                    Awake = Find(t, "Awake"), Start = Find(t, "Start"), Update = Find(t, "Update"),
                    FixedUpdate = Find(t, "FixedUpdate"), OnDestroy = Find(t, "OnDestroy"),
                    OnBecameVisible = Find(t, "OnBecameVisible")
                };
            return m;
        }

        // the method of that name on the most derived class declaring it, private ones included
        internal static MethodInfo Find(Type type, string name)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                MethodInfo m = t.GetMethod(name, flags, null, Type.EmptyTypes, null);
                if (m != null) return m;
            }
            return null;
        }
    }

    internal static class Engine
    {
        internal sealed class Call { internal MonoBehaviour owner; internal MethodInfo method; internal double time; }

        internal static readonly List<Transform> roots = new List<Transform>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Component> lookups = new List<Component>(); // colliders, cameras, event systems
        internal static readonly List<Coroutine> routines = new List<Coroutine>();
        internal static readonly List<Call> invokes = new List<Call>();
        internal static readonly List<(string name, Action build)> scenes = new List<(string, Action)>();
        static List<MonoBehaviour> toStart = new List<MonoBehaviour>();
        static readonly List<(Object obj, double time)> doomed = new List<(Object, double)>();

        internal static int scene = -1, frame;
        internal static double time, fixedTime;
        internal static float deltaTime;
        internal static bool inFixed, holding, quit, pointerOverUI, overUI, prune;
        internal static Button click;

        internal static void Send(MonoBehaviour b, MethodInfo m)
        {
            if (m == null) return;
            try { m.Invoke(b, BindingFlags.DoNotWrapExceptions, null, null, null); }
            catch (Exception e) { Debug.LogException(e); }
        }

        internal static void Attach(GameObject g, Component c)
        {
            c.go = g;
            g.components.Add(c);
            if (c is Transform t) g.m_Transform = t;
            if (c is MonoBehaviour b)
            {
                b.messages = Messages.Of(b.GetType());
                behaviours.Add(b);
            }
            if (c is Collider || c is Camera || c is EventSystem) lookups.Add(c);
        }

        // RectTransform takes the place of the Transform with the same parent, children and values
        internal static Transform ReplaceTransform(GameObject g, Type type)
        {
            Transform old = g.m_Transform;
            if (type.IsInstanceOfType(old)) return old;
            Transform t = (Transform)Activator.CreateInstance(type, true);
            Serializer.Fill(t);
            t.go = g;
            t.m_LocalPosition = old.m_LocalPosition;
            t.m_LocalRotation = old.m_LocalRotation;
            t.m_LocalScale = old.m_LocalScale;
            t.m_Parent = old.m_Parent;
            List<Transform> siblings = t.m_Parent != null ? t.m_Parent.m_Children : roots;
            siblings[siblings.IndexOf(old)] = t;
            t.m_Children = old.m_Children;
            foreach (Transform child in t.m_Children) child.m_Parent = t;
            g.components[g.components.IndexOf(old)] = t;
            g.m_Transform = t;
            old.destroyed = true;
            return t;
        }

        internal static void Wake(MonoBehaviour b)
        {
            if (b.awoken || b.destroyed || holding) return;
            b.awoken = true;
            Send(b, b.messages.Awake);
            if (b.messages.Start != null || b.messages.OnBecameVisible != null) toStart.Add(b);
            else b.started = true;
        }

        // Awake for the not yet awoken behaviours of an object that became active, checked one by one
        internal static void WakeTree(GameObject g)
        {
            if (holding) return;
            foreach (Component c in g.components.ToArray())
                if (c is MonoBehaviour b && !b.awoken && g.activeInHierarchy) Wake(b);
            foreach (Transform t in Children(g))
                if (t.go.m_Active && !t.go.destroyed) WakeTree(t.go);
        }

        static Transform[] Children(GameObject g) => g.m_Transform.m_Children.ToArray();

        internal static void FlushStarts()
        {
            while (true)
            {
                List<MonoBehaviour> batch = toStart;
                toStart = new List<MonoBehaviour>();
                bool any = false;
                foreach (MonoBehaviour b in batch)
                {
                    if (b.started || b.destroyed) continue;
                    if (!b.enabled || !b.go.activeInHierarchy) { toStart.Add(b); continue; }
                    b.started = true;
                    any = true;
                    Send(b, b.messages.Start);
                    // OnBecameVisible is sent once, right after Start, whenever the object has a
                    // Renderer, with no camera or view check; Unity sends it each time a renderer
                    // comes into some camera's view.
                    if (b.messages.OnBecameVisible != null && !b.destroyed && b.GetComponent<Renderer>() != null)
                        Send(b, b.messages.OnBecameVisible);
                }
                if (!any) return;
            }
        }

        static bool Ready(MonoBehaviour b) => !b.destroyed && b.started && b.enabled && b.go.activeInHierarchy;

        internal static void Frame(float dt)
        {
            frame++;
            deltaTime = dt;
            time += dt;
            pointerOverUI = click != null || overUI;
            overUI = false;
            FlushStarts();
            // The number of fixed steps in a frame has no cap, unlike Unity's maximum allowed
            // timestep. Input.forceFixed also forces one step when less than 0.02 s has passed,
            // which Unity never does.
            for (int steps = 0; fixedTime + 0.02 <= time + 1e-6 || (steps == 0 && Input.forceFixed); steps++)
            {
                fixedTime += 0.02;
                FlushStarts();
                inFixed = true;
                foreach (MonoBehaviour b in behaviours.ToArray())
                    if (b.messages.FixedUpdate != null && Ready(b)) Send(b, b.messages.FixedUpdate);
                inFixed = false;
            }
            if (click != null)
            {
                Button button = click;
                click = null;
                if (button && button.interactable && button.enabled && button.gameObject.activeInHierarchy)
                {
                    try { button.onClick.Invoke(); }
                    catch (Exception e) { Debug.LogException(e); }
                }
            }
            FlushStarts();
            foreach (MonoBehaviour b in behaviours.ToArray())
                if (b.messages.Update != null && Ready(b)) Send(b, b.messages.Update);
            foreach (Coroutine c in routines.ToArray())
            {
                if (!c.owner || !c.owner.go.activeInHierarchy) routines.Remove(c);
                else if (frame >= c.frame && time >= c.time - 1e-6 && !Step(c)) routines.Remove(c);
            }
            foreach (Call call in invokes.ToArray())
            {
                if (!call.owner) invokes.Remove(call);
                else if (time >= call.time - 1e-6) { invokes.Remove(call); Send(call.owner, call.method); }
            }
            LTDescr.StepAll(dt);
            DestroyDue();
            Input.EndFrame();
        }

        internal static Coroutine StartCoroutine(MonoBehaviour b, System.Collections.IEnumerator routine)
        {
            if (!b.go.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + b.name + "' is inactive!");
                return null;
            }
            Coroutine c = new Coroutine { owner = b, routine = routine };
            if (Step(c)) routines.Add(c);
            return c;
        }

        static bool Step(Coroutine c)
        {
            try { if (!c.routine.MoveNext()) return false; }
            catch (Exception e) { Debug.LogException(e); return false; }
            c.frame = frame + 1;
            // Any yielded value other than WaitForSeconds resumes on the next frame here, whereas
            // Unity waits until a yielded coroutine or enumerator has finished.
            c.time = c.routine.Current is WaitForSeconds w ? time + w.seconds : 0;
            return true;
        }

        internal static void Destroy(Object obj, float t)
        {
            if (obj) doomed.Add((obj, time + t));
        }

        static void DestroyDue()
        {
            while (true)
            {
                List<(Object obj, double time)> due = doomed.FindAll(d => d.time <= time + 1e-6);
                if (due.Count == 0) break;
                doomed.RemoveAll(d => d.time <= time + 1e-6);
                foreach (var d in due) DestroyNow(d.obj);
            }
            if (!prune) return;
            prune = false;
            behaviours.RemoveAll(b => b.destroyed);
            lookups.RemoveAll(c => c.destroyed);
        }

        static void DestroyNow(Object o)
        {
            if (o.destroyed) return;
            if (o is GameObject g)
            {
                Transform t = g.m_Transform;
                (t.m_Parent != null ? t.m_Parent.m_Children : roots).Remove(t);
                t.m_Parent = null;
                Kill(g);
            }
            else if (o is Transform) Debug.LogError("Destroying the transform component is not allowed.");
            else if (o is Component c)
            {
                if (c is MonoBehaviour b && b.awoken) Send(b, b.messages.OnDestroy);
                c.destroyed = true;
                c.go.components.Remove(c);
                prune = true;
            }
            else o.destroyed = true;
        }

        // OnDestroy on the awakened behaviours, then the object and its children are gone
        static void Kill(GameObject g)
        {
            if (g.destroyed) return;
            foreach (Component c in g.components.ToArray())
                if (c is MonoBehaviour b && b.awoken && !b.destroyed) Send(b, b.messages.OnDestroy);
            g.destroyed = true;
            foreach (Component c in g.components) c.destroyed = true;
            foreach (Transform child in Children(g)) Kill(child.go);
            prune = true;
        }

        internal static void Keep(Object target)
        {
            Transform t = (target as GameObject)?.m_Transform ?? (target as Component)?.transform;
            if (t == null) return;
            while (t.m_Parent != null) t = t.m_Parent;
            t.go.kept = true;
        }

        internal static Object Instantiate(Object original, Transform parent)
        {
            if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject src = original as GameObject ?? ((Component)original).go;
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            var sources = new List<Component>();
            GameObject copy = Clone(src, map, sources);
            foreach (Component c in sources) Serializer.Copy(c, map[c], map);
            copy.m_Name += "(Clone)";
            Transform root = copy.m_Transform;
            root.m_Parent = parent;
            (parent != null ? parent.m_Children : roots).Add(root);
            WakeTree(copy);
            return original is Component oc ? map[oc] : copy;
        }

        static GameObject Clone(GameObject s, Dictionary<Object, Object> map, List<Component> sources)
        {
            GameObject g = new GameObject(s);
            map[s] = g;
            foreach (Component c in s.components)
            {
                if (c.destroyed) continue;
                Component n = (Component)Activator.CreateInstance(c.GetType(), true);
                Attach(g, n);
                map[c] = n;
                sources.Add(c);
            }
            foreach (Transform child in s.m_Transform.m_Children)
            {
                if (child.go.destroyed) continue;
                Transform t = Clone(child.go, map, sources).m_Transform;
                t.m_Parent = g.m_Transform;
                g.m_Transform.m_Children.Add(t);
            }
            return g;
        }

        internal static void LoadScene(int index)
        {
            if (index < 0 || index >= scenes.Count)
            {
                Debug.LogError("Scene with build index " + index + " couldn't be loaded: it is not in the build");
                return;
            }
            // The old scene is torn down and the new one built at once, inside this call, whereas
            // Unity's SceneManager.LoadScene finishes loading in the next frame.
            foreach (Transform r in roots.ToArray())
                if (!r.go.kept) { roots.Remove(r); Kill(r.go); }
            scene = index;
            holding = true;
            try { scenes[index].build(); }
            catch (Exception e) { Debug.LogException(e); }
            finally { holding = false; }
            foreach (MonoBehaviour b in behaviours.ToArray())
                if (!b.awoken && !b.destroyed && b.go.activeInHierarchy) Wake(b);
            FlushStarts();
        }

        internal static void Reset()
        {
            while (roots.Count > 0)
                foreach (Transform r in roots.ToArray()) { roots.Remove(r); Kill(r.go); }
            scenes.Clear();
            behaviours.Clear();
            lookups.Clear();
            routines.Clear(); invokes.Clear(); toStart.Clear(); doomed.Clear();
            LTDescr.tweens.Clear();
            Input.Reset();
            scene = -1; frame = 0; time = fixedTime = 0; deltaTime = 0;
            inFixed = holding = quit = pointerOverUI = overUI = prune = false;
            click = null;
        }
    }

    public static class Time
    {
        /// <summary>
        /// This is always the frame's time, even inside FixedUpdate, where Unity's Time.time gives
        /// Time.fixedTime.
        /// </summary>
        public static float time => (float)Engine.time;
        public static float deltaTime => Engine.inFixed ? 0.02f : Engine.deltaTime;
        public static float fixedTime => (float)Engine.fixedTime;
    }

    public static class Application
    {
        /// <summary>
        /// Only sets Engine.quit, while Unity's Application.Quit shuts the running player down.
        /// </summary>
        public static void Quit() { Engine.quit = true; }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message ?? "Null");
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + (message ?? "Null"));
        public static void LogError(object message) => Console.WriteLine("Error: " + (message ?? "Null"));
        internal static void LogException(Exception exception) => Console.WriteLine("Exception: " + exception);
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        public static void LoadScene(int sceneBuildIndex) => Engine.LoadScene(sceneBuildIndex);

        public static void LoadScene(string sceneName)
        {
            int index = Engine.scenes.FindIndex(s => s.name == sceneName);
            if (index < 0) Debug.LogError("Scene '" + sceneName + "' couldn't be loaded: it is not in the build");
            else Engine.LoadScene(index);
        }
    }
}
