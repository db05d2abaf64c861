// Stand-in for DOTween's DOTween class (DG.Tweening) (real: creates tweens and runs every active one each
// frame from a hidden MonoBehaviour, by scaled or unscaled time).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public static class DOTween
    {
        public static bool defaultTimeScaleIndependent;

        static readonly List<Tween> tweens = new List<Tween>();
        static DOTweenRunner runner;

        public static Sequence Sequence() => Add(new Sequence());

        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
            => Make(null, getter, setter, endValue, duration, LerpF);

        public static Tweener To(DOGetter<Color> getter, DOSetter<Color> setter, Color endValue, float duration)
            => Make(null, getter, setter, endValue, duration, LerpC);

        // No tween pooling here, so there is nothing to clear.
        public static void ClearCachedTweens() { }

        internal static T Add<T>(T t) where T : Tween
        {
            if (runner == null)
            {
                // First use, or the runner was destroyed with everything else (host reset): start afresh.
                tweens.Clear();
                var go = new GameObject("[DOTween]");
                UnityEngine.Object.DontDestroyOnLoad(go);
                runner = go.AddComponent<DOTweenRunner>();
            }
            tweens.Add(t);
            return t;
        }

        internal static Tweener Make<T>(object target, DOGetter<T> getter, DOSetter<T> setter, T endValue, float duration, Func<T, T, float, T> lerp)
            => Add(new TweenerCore<T> { target = target, getter = getter, setter = setter, end = endValue, duration = duration, lerp = lerp });

        // A tween put in a Sequence is run by it, not by the runner.
        internal static void Adopt(Tween t) => tweens.Remove(t);

        internal static void Update()
        {
            foreach (var t in tweens.ToArray())
            {
                if (!t.active) continue;
                if (t.target is UnityEngine.Object o && o == null) { t.active = false; tweens.Remove(t); continue; }
                float dt = t.independent ? Time.unscaledDeltaTime : Time.deltaTime;
                if (!t.playing || (dt <= 0 && t.started)) continue;
                try
                {
                    t.MoveTo(t.elapsed + dt, true);
                    if (t.completed && t.active) Finish(t);
                }
                catch (Exception e)
                {
                    // As DOTween's safe mode: a tween whose setter fails is killed, with a warning.
                    Debug.LogWarning("DOTween: tween killed after an error: " + e);
                    t.active = false;
                    tweens.Remove(t);
                }
            }
        }

        internal static void Finish(Tween t)
        {
            t.playing = false;
            if (t.autoKill) Kill(t);
        }

        internal static void Kill(Tween t)
        {
            if (!t.active) return;
            t.active = false;
            tweens.Remove(t);
            Call(t.onKill);
        }

        internal static int KillTarget(object target, bool complete)
        {
            int n = 0;
            foreach (var t in tweens.ToArray())
            {
                if (!t.active || !ReferenceEquals(t.target, target)) continue;
                t.Kill(complete);
                n++;
            }
            return n;
        }

        internal static void Call(TweenCallback cb)
        {
            if (cb == null) return;
            try { cb(); }
            catch (Exception e) { Debug.LogWarning("DOTween: error in a tween callback: " + e); }
        }

        internal static float Evaluate(Ease ease, float t)
        {
            switch (ease)
            {
                case Ease.Linear: return t;
                case Ease.InQuad: return t * t;
                default: return -t * (t - 2); // OutQuad, DOTween's default ease
            }
        }

        internal static float LerpF(float a, float b, float t) => a + (b - a) * t;
        internal static Vector2 LerpV2(Vector2 a, Vector2 b, float t) => new Vector2(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t);
        internal static Vector3 LerpV3(Vector3 a, Vector3 b, float t)
            => new Vector3(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t);
        internal static Color LerpC(Color a, Color b, float t)
            => new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);

        // Euler angles by the shortest way on each axis (RotateMode.Fast).
        internal static Vector3 LerpAngles(Vector3 a, Vector3 b, float t)
            => new Vector3(a.x + Shortest(b.x - a.x) * t, a.y + Shortest(b.y - a.y) * t, a.z + Shortest(b.z - a.z) * t);

        static float Shortest(float d)
        {
            d %= 360;
            return d > 180 ? d - 360 : d < -180 ? d + 360 : d;
        }
    }

    // The hidden object that advances the tweens each frame.
    internal sealed class DOTweenRunner : MonoBehaviour
    {
        void Update() => DOTween.Update();
    }
}
