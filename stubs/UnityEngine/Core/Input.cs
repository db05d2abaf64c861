// Stand-in for UnityEngine.Input (real, host-driven): keys pressed for one frame, held axes, touches for the
// next frame only, accelerometer and mouse, all set through Host.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        internal static HashSet<KeyCode> down = new HashSet<KeyCode>(), pendingDown = new HashSet<KeyCode>();
        internal static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        internal static Touch[] current = new Touch[0], pending;
        internal static bool mouseHeld, mouseWasHeld, mousePending;

        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        /// <summary>
        /// An axis never set reads 0 here, unlike Unity, which throws for an axis not in its input
        /// settings.
        /// </summary>
        public static float GetAxis(string axisName) => axes.TryGetValue(axisName, out var v) ? v : 0f;
        public static Touch[] touches => (Touch[])current.Clone();
        public static int touchCount => current.Length;
        public static Vector3 acceleration { get; internal set; }
        public static Vector3 mousePosition { get; internal set; }
        /// <summary>
        /// Only button 0 is tracked, so buttons 1 and 2 always read false here, unlike Unity.
        /// </summary>
        public static bool GetMouseButton(int button) => button == 0 && mouseHeld;
        public static bool GetMouseButtonDown(int button) => button == 0 && mouseHeld && !mouseWasHeld;
        public static bool GetMouseButtonUp(int button) => button == 0 && !mouseHeld && mouseWasHeld;

        internal static void NextFrame()
        {
            down = pendingDown;
            pendingDown = new HashSet<KeyCode>();
            current = pending ?? new Touch[0];
            pending = null;
            mouseWasHeld = mouseHeld;
            mouseHeld = mousePending;
        }

        internal static void Reset()
        {
            down.Clear(); pendingDown.Clear(); axes.Clear();
            current = new Touch[0]; pending = null;
            mouseHeld = mouseWasHeld = mousePending = false;
            acceleration = mousePosition = Vector3.zero;
        }
    }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public float deltaTime { get; set; }
        public TouchPhase phase { get; set; }
    }

    public enum TouchPhase { Began = 0, Moved = 1, Stationary = 2, Ended = 3, Canceled = 4 }

    public enum KeyCode
    {
        None = 0, Space = 32, C = 99, F = 102, M = 109, N = 110, O = 111, P = 112, Q = 113, R = 114, S = 115, W = 119,
        F1 = 282, F2 = 283, JoystickButton6 = 336, JoystickButton7 = 337,
    }
}
