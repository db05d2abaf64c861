// Stand-in for DOTween's core types (DG.Tweening: Tween, Tweener, Sequence, Ease, LoopType, RotateMode,
// TweenCallback, DOGetter/DOSetter) (real: a small working tween engine; DOTween's runner advances it).
using System;
using System.Collections.Generic;

namespace DG.Tweening
{
    public delegate void TweenCallback();
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);

    /// <summary>
    /// Only four eases here, where DOTween offers many more, such as the sine, cubic, elastic and
    /// bounce families; here DOTween.Evaluate turns Unset, like OutQuad, into the OutQuad curve.
    /// </summary>
    public enum Ease { Unset, Linear, InQuad, OutQuad }
    /// <summary>
    /// DOTween also offers Incremental, which this stub lacks.
    /// </summary>
    public enum LoopType { Restart, Yoyo }
    /// <summary>
    /// Only Fast; DOTween also has FastBeyond360, WorldAxisAdd and LocalAxisAdd.
    /// </summary>
    public enum RotateMode { Fast }

    /// <summary>
    /// All state sits in internal fields here, while DOTween's Tween exposes public members such as
    /// timeScale and id.
    /// </summary>
    public abstract class Tween
    {
        internal double duration;            // one cycle
        internal int loops = 1;              // -1: infinite
        internal LoopType loopType;
        internal Ease ease;
        internal bool independent = DOTween.defaultTimeScaleIndependent;
        internal bool autoKill = true, playing = true, active = true, started, completed;
        internal double elapsed;             // total time played, loops included
        internal long cycle;                 // loop cycle last applied
        internal object target;
        internal Sequence parent;
        internal TweenCallback onComplete, onKill;

        internal double Full => duration <= 0 ? 0 : loops < 0 ? double.PositiveInfinity : duration * loops;

        internal virtual void Startup() { }
        // Applies the timeline moving from one position to another inside the current cycle.
        internal abstract void Apply(double from, double to, bool fire);
        internal virtual void NewCycle() { }

        void Part(double a, double b, bool fire)
        {
            if (loopType == LoopType.Yoyo && (cycle & 1) == 1) Apply(duration - a, duration - b, fire);
            else Apply(a, b, fire);
        }

        // Moves to a total time (clamped), passing through the cycles between; fires callbacks when asked.
        internal void MoveTo(double to, bool fire)
        {
            if (!started) { started = true; Startup(); }
            double full = Full;
            to = Math.Max(0, Math.Min(to, full));
            double from = elapsed;
            elapsed = to;
            if (duration <= 0) Apply(0, 0, fire);
            else
            {
                long c = (long)Math.Floor(to / duration);
                if (loops >= 0) c = Math.Min(c, loops - 1);
                double p0 = from - cycle * duration;
                if (c > cycle)
                {
                    Part(p0, duration, fire);
                    cycle = c;
                    NewCycle();
                    Part(0, to - c * duration, fire);
                }
                else if (c < cycle)
                {
                    Part(p0, 0, false);
                    cycle = c;
                    Part(0, to - c * duration, false);
                }
                else Part(p0, to - c * duration, fire);
            }
            if (!active) return;
            if (to >= full) { if (!completed) { completed = true; DOTween.Call(onComplete); } }
            else completed = false;
        }
    }

    public abstract class Tweener : Tween
    {
        internal Tweener() { ease = Ease.OutQuad; }
    }

    // A tween of one value through a getter and setter; the start value is read when it starts.
    internal sealed class TweenerCore<T> : Tweener
    {
        internal DOGetter<T> getter;
        internal DOSetter<T> setter;
        internal T start, end;
        internal Func<T, T, float, T> lerp;

        internal override void Startup() => start = getter();

        internal override void Apply(double from, double to, bool fire)
        {
            if (target is UnityEngine.Object o && o == null) return;
            float p = duration <= 0 ? 1 : (float)(to / duration);
            setter(lerp(start, end, DOTween.Evaluate(ease, p)));
        }
    }

    public sealed class Sequence : Tween
    {
        internal sealed class Item { internal double pos; internal Tween tween; internal TweenCallback callback; internal bool fired; }
        internal readonly List<Item> items = new List<Item>();
        internal double lastInsert;

        internal Sequence() { ease = Ease.Linear; }

        internal void Insert(Item it)
        {
            int i = items.Count;
            while (i > 0 && items[i - 1].pos > it.pos) i--;
            items.Insert(i, it);
        }

        internal void Add(Tween t, double at)
        {
            DOTween.Adopt(t);
            t.parent = this;
            t.autoKill = false;
            if (t.loops < 0) t.loops = 1;
            Insert(new Item { pos = at, tween = t });
            lastInsert = at;
            duration = Math.Max(duration, at + t.Full);
        }

        internal override void Apply(double from, double to, bool fire)
        {
            bool back = to < from;
            double lo = back ? to : from, hi = back ? from : to;
            for (int k = 0; k < items.Count; k++)
            {
                var it = items[back ? items.Count - 1 - k : k];
                if (it.callback != null)
                {
                    if (!it.fired && (back ? it.pos >= to : it.pos <= to))
                    {
                        it.fired = true;
                        if (fire) DOTween.Call(it.callback);
                        if (!active) return;
                    }
                }
                else if (it.pos <= hi && it.pos + it.tween.Full >= lo)
                    it.tween.MoveTo(Math.Min(Math.Max(to - it.pos, 0), it.tween.Full), fire);
            }
        }

        internal override void NewCycle()
        {
            if (loopType == LoopType.Restart) Apply(duration, 0, false);
            foreach (var it in items) it.fired = false;
        }
    }
}
