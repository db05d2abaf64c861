// Stand-in for UnityEngine's Animator, Animation, AnimationClip and WrapMode (plain: nothing is
// animated). Animator keeps its parameters and the last state asked for; Animation keeps the clips
// added and plays them by name until stopped, or, for a clip given a length (host-side) and a wrap mode
// that does not loop, until that length has passed in scaled time, as Unity's. Their tables are
// immutable, so the shallow field copy of Instantiate does not share later changes.
using System.Collections.Immutable;

namespace UnityEngine
{
    public enum WrapMode { Default = 0, Once = 1, Loop = 2, PingPong = 4 }

    public class AnimationClip : Object { public float length; }

    public class Animator : Behaviour
    {
        ImmutableDictionary<string, bool> bools = ImmutableDictionary<string, bool>.Empty;

        // Host-side: the state last asked for by CrossFade.
        public string lastState { get; private set; }

        public void SetBool(string name, bool value) { bools = bools.SetItem(name, value); }
        public bool GetBool(string name) => bools.TryGetValue(name, out bool b) && b;
        // A trigger stays set until a state uses it; read it back with GetBool, as in Unity.
        public void SetTrigger(string name) { bools = bools.SetItem(name, true); }
        public void CrossFade(string stateName, float normalizedTransitionDuration) { lastState = stateName; }
    }

    public class Animation : Behaviour
    {
        ImmutableDictionary<string, AnimationClip> clips = ImmutableDictionary<string, AnimationClip>.Empty;
        string playing;
        AnimationClip current;
        float started;

        public AnimationClip clip;
        public WrapMode wrapMode;

        public bool isPlaying => playing != null && !Ended;
        // Host-side (Unity's own API shape): whether the clip of that name is playing.
        public bool IsPlaying(string name) => playing == name && !Ended;
        bool Ended => wrapMode != WrapMode.Loop && wrapMode != WrapMode.PingPong && current != null && current.length > 0 && Time.time >= started + current.length;

        public void AddClip(AnimationClip clip, string newName) { clips = clips.SetItem(newName, clip); }

        // The default clip; false when there is none, as Unity.
        public bool Play()
        {
            if (clip == null) return false;
            playing = clip.name;
            current = clip;
            started = Time.time;
            return true;
        }

        // false when no clip of that name was added, as Unity.
        public bool Play(string animation)
        {
            if (!clips.ContainsKey(animation) && (clip == null || clip.name != animation)) return false;
            playing = animation;
            current = clips.TryGetValue(animation, out AnimationClip added) ? added : clip;
            started = Time.time;
            return true;
        }

        public void Stop() { playing = null; }
    }
}
