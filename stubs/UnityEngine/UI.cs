// Stand-in for the Unity engine: UnityEvent with persistent calls, the UI components, TextMeshPro text and the event system.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Events;
using Object = UnityEngine.Object;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    // a call wired as the editor saves it: target, method name and an optional argument
    [Serializable]
    internal sealed class PersistentCall
    {
        public Object target;
        public string method;
        public int mode; // 0 none, 1 Object, 2 float, 3 bool
        public Object objectArgument;
        public float floatArgument;
        public bool boolArgument;

        internal void Invoke()
        {
            if (!target) return;
            object argument = mode == 1 ? objectArgument : mode == 2 ? floatArgument : (object)boolArgument;
            foreach (MethodInfo m in target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                ParameterInfo[] ps = m.GetParameters();
                if (m.Name != method || ps.Length != (mode == 0 ? 0 : 1)) continue;
                if (mode != 0 && !(argument == null ? !ps[0].ParameterType.IsValueType : ps[0].ParameterType.IsInstanceOfType(argument))) continue;
                m.Invoke(target, BindingFlags.DoNotWrapExceptions, null, mode == 0 ? null : new[] { argument }, null);
                return;
            }
            throw new MissingMethodException(target.GetType().Name, method);
        }
    }

    [Serializable]
    public abstract class UnityEventBase
    {
        [SerializeField] internal List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        private readonly List<UnityAction> runtime = new List<UnityAction>();

        public void AddListener(UnityAction call) => runtime.Add(call);

        public void Invoke()
        {
            foreach (PersistentCall call in m_PersistentCalls.ToArray()) call.Invoke();
            foreach (UnityAction call in runtime.ToArray())
                if (!(call.Target is Object o) || o) call();
        }
    }
}

namespace UnityEditor.Events
{
    public static class UnityEventTools
    {
        public static void AddPersistentListener(UnityEventBase unityEvent, UnityAction call) => Add(unityEvent, call, 0, null, 0, false);

        public static void AddObjectPersistentListener<T>(UnityEventBase unityEvent, UnityAction<T> call, T argument) where T : Object
            => Add(unityEvent, call, 1, argument, 0, false);

        public static void AddBoolPersistentListener(UnityEventBase unityEvent, UnityAction<bool> call, bool argument)
            => Add(unityEvent, call, 3, null, 0, argument);

        public static void AddFloatPersistentListener(UnityEventBase unityEvent, UnityAction<float> call, float argument)
            => Add(unityEvent, call, 2, null, argument, false);

        static void Add(UnityEventBase unityEvent, Delegate call, int mode, Object o, float f, bool b)
        {
            if (!(call.Target is Object target))
                throw new ArgumentException("A persistent call needs a UnityEngine.Object target: " + call.Method.Name);
            unityEvent.m_PersistentCalls.Add(new PersistentCall
            {
                target = target, method = call.Method.Name, mode = mode, objectArgument = o, floatArgument = f, boolArgument = b
            });
        }
    }
}

namespace UnityEngine.UI
{
    public abstract class Graphic : MonoBehaviour
    {
        [SerializeField] private Color m_Color = Color.white;
        public Color color { get { return m_Color; } set { m_Color = value; } }
    }

    public class Image : Graphic
    {
        [SerializeField] private Sprite m_Sprite;
        public Sprite sprite { get { return m_Sprite; } set { m_Sprite = value; } }
    }

    public struct ColorBlock
    {
        public Color normalColor, highlightedColor, pressedColor, selectedColor;
    }

    public class Button : MonoBehaviour
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }

        [SerializeField] private ButtonClickedEvent m_OnClick = new ButtonClickedEvent();
        [SerializeField] private bool m_Interactable = true;
        /// <summary>
        /// All four colours start white here; Unity's default block greys the highlighted, pressed
        /// and selected colours.
        /// </summary>
        [SerializeField] private ColorBlock m_Colors = new ColorBlock
        {
            normalColor = Color.white, highlightedColor = Color.white, pressedColor = Color.white, selectedColor = Color.white
        };
        public ButtonClickedEvent onClick { get { return m_OnClick; } set { m_OnClick = value; } }
        public bool interactable { get { return m_Interactable; } set { m_Interactable = value; } }
        public ColorBlock colors { get { return m_Colors; } set { m_Colors = value; } }
    }

    public class InputField : MonoBehaviour
    {
        [SerializeField] private string m_Text = "";
        public string text { get { return m_Text; } set { m_Text = value ?? ""; } }
    }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour
    {
        public static EventSystem current => Engine.lookups.OfType<EventSystem>().FirstOrDefault(e => e && e.enabled && e.gameObject.activeInHierarchy);

        // true in the frame of a UI click
        public bool IsPointerOverGameObject() => Engine.pointerOverUI;
        /// <summary>
        /// pointerId is ignored here; Unity answers for that pointer only.
        /// </summary>
        public bool IsPointerOverGameObject(int pointerId) => Engine.pointerOverUI;
    }
}

namespace TMPro
{
    public class TextMeshProUGUI : UnityEngine.UI.Graphic
    {
        [SerializeField] private string m_text = "";
        public string text { get { return m_text; } set { m_text = value; } }
    }
}
