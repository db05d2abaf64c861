// Stand-in for DOTween's TweenExtensions and TweenSettingsExtensions (DG.Tweening) (real: control and
// settings of the stand-in tweens; like DOTween, they do nothing on a null or killed tween).
namespace DG.Tweening
{
    public static class TweenExtensions
    {
        public static T Play<T>(this T t) where T : Tween
        {
            if (t != null && t.active && !t.completed) t.playing = true;
            return t;
        }

        public static T Pause<T>(this T t) where T : Tween
        {
            if (t != null && t.active) t.playing = false;
            return t;
        }

        public static void Kill(this Tween t, bool complete = false)
        {
            if (t == null || !t.active) return;
            if (complete) t.Complete();
            DOTween.Kill(t);
        }

        // Jumps to the end (a Sequence's callbacks on the way don't fire, as DOTween's Complete() without
        // withCallbacks), then OnComplete and auto-kill. No effect on infinite loops.
        public static void Complete(this Tween t)
        {
            if (t == null || !t.active || t.loops == -1) return;
            t.MoveTo(t.Full, false);
            if (t.active) DOTween.Finish(t);
        }

        public static void Goto(this Tween t, float to, bool andPlay = false)
        {
            if (t == null || !t.active) return;
            t.MoveTo(to, false);
            t.playing = andPlay;
            if (t.completed && t.active) DOTween.Finish(t);
        }

        public static float Duration(this Tween t, bool includeLoops = true)
        {
            if (t == null) return 0;
            if (!includeLoops) return (float)t.duration;
            return t.loops == -1 ? float.PositiveInfinity : (float)(t.duration * t.loops);
        }

        public static bool IsPlaying(this Tween t) => t != null && t.active && t.playing;
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            if (t != null && t.active) t.ease = ease;
            return t;
        }

        public static T SetLoops<T>(this T t, int loops) where T : Tween
            => t == null ? t : t.SetLoops(loops, t.loopType);

        // -1: infinite. Ignored once the tween has started or is in a Sequence, as in DOTween.
        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
        {
            if (t == null || !t.active || t.started || t.parent != null) return t;
            t.loops = loops < -1 ? -1 : loops == 0 ? 1 : loops;
            t.loopType = loopType;
            return t;
        }

        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween
        {
            if (t != null && t.active) t.independent = isIndependentUpdate;
            return t;
        }

        public static T SetAutoKill<T>(this T t) where T : Tween
        {
            if (t != null && t.active) t.autoKill = true;
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            if (t != null && t.active) t.onComplete = action;
            return t;
        }

        public static T OnKill<T>(this T t, TweenCallback action) where T : Tween
        {
            if (t != null && t.active) t.onKill = action;
            return t;
        }

        static bool CanAdd(Sequence s) => s != null && s.active && !s.started;

        public static Sequence Append(this Sequence s, Tween t)
        {
            if (CanAdd(s) && t != null && t.active && t.parent == null && t != s) s.Add(t, s.duration);
            return s;
        }

        public static Sequence Join(this Sequence s, Tween t)
        {
            if (CanAdd(s) && t != null && t.active && t.parent == null && t != s) s.Add(t, s.lastInsert);
            return s;
        }

        public static Sequence AppendInterval(this Sequence s, float interval)
        {
            if (CanAdd(s)) s.duration += interval;
            return s;
        }

        public static Sequence PrependInterval(this Sequence s, float interval)
        {
            if (!CanAdd(s)) return s;
            foreach (var it in s.items) it.pos += interval;
            s.duration += interval;
            s.lastInsert += interval;
            return s;
        }

        public static Sequence AppendCallback(this Sequence s, TweenCallback callback)
        {
            if (CanAdd(s) && callback != null) s.Insert(new Sequence.Item { pos = s.duration, callback = callback });
            return s;
        }
    }
}
