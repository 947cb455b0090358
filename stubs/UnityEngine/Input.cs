// Stand-in for the Unity engine: input as the console player sets it for each frame.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode { None = 0, Mouse1 = 324 }
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public int fingerId;
        public Vector2 position;
        public TouchPhase phase;
    }

    public static class Input
    {
        internal static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        internal static readonly HashSet<string> buttons = new HashSet<string>();
        internal static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>();
        internal static bool down, up, held, forceFixed;
        internal static Vector3 mouse;

        /// <summary>
        /// Touch support is fixed at none, whatever the machine, while Unity reports the device's.
        /// </summary>
        public static bool touchSupported => false;
        public static int touchCount => 0;
        public static Touch GetTouch(int index) => throw new ArgumentException("Index out of bounds.");
        public static Vector3 mousePosition => mouse;
        public static float GetAxis(string axisName) => axes.TryGetValue(axisName, out float v) ? v : 0f;
        public static bool GetButtonDown(string buttonName) => buttons.Contains(buttonName);
        public static bool GetKeyDown(KeyCode key) => keys.Contains(key);
        /// <summary>
        /// Only button 0 can be down here, unlike Unity, which also reports buttons 1 and 2.
        /// </summary>
        public static bool GetMouseButtonDown(int button) => button == 0 && down;
        public static bool GetMouseButtonUp(int button) => button == 0 && up;
        public static bool GetMouseButton(int button) => button == 0 && held;

        // what lasts one frame ends with it
        internal static void EndFrame()
        {
            axes.Clear();
            buttons.Clear();
            keys.Clear();
            down = up = forceFixed = false;
        }

        internal static void Reset()
        {
            EndFrame();
            held = false;
            mouse = Vector3.zero;
        }
    }
}
