// Stand-in for UnityEngine.Time (real): a simulated clock that Host.Frame() advances by 1/60 s, never the wall
// clock. Inside FixedUpdate, time and deltaTime are the fixed ones, as in Unity.
namespace UnityEngine
{
    public static class Time
    {
        internal static double t, ut, ft, accum;
        internal static bool inFixed;
        static float dt = 1f / 60f, udt = 1f / 60f;

        public static float time => (float)(inFixed ? ft : t);
        public static float deltaTime => inFixed ? fixedDeltaTime : dt;
        public static float unscaledDeltaTime => udt;
        public static float unscaledTime => (float)ut;
        public static float realtimeSinceStartup => (float)ut;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float timeScale { get; set; } = 1f;

        internal static void Advance(float step)
        {
            udt = step;
            dt = step * timeScale;
            t += dt;
            ut += step;
        }

        internal static void Reset()
        {
            t = ut = ft = accum = 0;
            inFixed = false;
            dt = udt = 1f / 60f;
            fixedDeltaTime = 0.02f;
            timeScale = 1f;
        }
    }
}
