// Stand-in for UnityEngine's AudioSource, AudioClip and AudioListener (plain: nothing heard). A source plays
// only with a clip, for the clip's length in real time (for ever when it loops), as Unity's does.
namespace UnityEngine
{
    public class AudioClip : Object { public float length; }

    public class AudioListener : Behaviour { }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public bool loop;
        float started = -1f;
        public bool isPlaying => started >= 0f && clip != null && (loop || Time.unscaledTime < started + clip.length);

        public void Play() { started = Time.unscaledTime; }
        public void Stop() { started = -1f; }
    }
}
