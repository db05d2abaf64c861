// Stand-in for EasyTouch's EasyTouch and Gesture (HedgehogTeam.EasyTouch) (plain: static gesture events that
// the host raises by name; no touch recognition here).
using UnityEngine;

namespace HedgehogTeam.EasyTouch
{
    public class Gesture
    {
        public Vector2 position;
        public int touchCount;
        public float twoFingerDistance;

        // The world point under the touch, at the z of the given point, through the main camera.
        public Vector3 GetTouchToWorldPoint(Vector3 position3D)
            => Camera.main.ScreenToWorldPoint(new Vector3(position.x, position.y, position3D.z));
    }

    public class EasyTouch
    {
        public delegate void GestureHandler(Gesture gesture);

        public static event GestureHandler On_TouchStart;
        public static event GestureHandler On_SimpleTap;
        public static event GestureHandler On_DoubleTap;
        public static event GestureHandler On_Swipe;
        public static event GestureHandler On_Pinch;
        public static event GestureHandler On_TouchStart2Fingers;
        public static event GestureHandler On_TouchUp2Fingers;
        public static event GestureHandler On_Cancel2Fingers;

        // Host entry point: raises the event of that name (e.g. "On_Pinch") with the gesture; false if unknown.
        public static bool Raise(string eventName, Gesture g)
        {
            GestureHandler h;
            switch (eventName)
            {
                case "On_TouchStart": h = On_TouchStart; break;
                case "On_SimpleTap": h = On_SimpleTap; break;
                case "On_DoubleTap": h = On_DoubleTap; break;
                case "On_Swipe": h = On_Swipe; break;
                case "On_Pinch": h = On_Pinch; break;
                case "On_TouchStart2Fingers": h = On_TouchStart2Fingers; break;
                case "On_TouchUp2Fingers": h = On_TouchUp2Fingers; break;
                case "On_Cancel2Fingers": h = On_Cancel2Fingers; break;
                default: return false;
            }
            h?.Invoke(g);
            return true;
        }

        // Host entry point: forgets every handler (between tests, after the host's Reset).
        public static void ClearHandlers()
        {
            On_TouchStart = On_SimpleTap = On_DoubleTap = On_Swipe = On_Pinch = null;
            On_TouchStart2Fingers = On_TouchUp2Fingers = On_Cancel2Fingers = null;
        }
    }
}
