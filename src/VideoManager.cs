using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Plays the logo video of the logo scene: Active while it plays, PlaybackEndEvent when it ends.
/// The video itself is art and absent here; its length is set in the scene.
/// </summary>
public class VideoManager : MonoBehaviour
{
    public float videoLength = 3f;

    private static VideoManager active;

    public static VideoManager Active
    {
        get { return active; }
    }

    public event Action PlaybackEndEvent;

    IEnumerator Start()
    {
        active = this;

        // A video plays in real time, whatever the time scale.
        yield return new WaitForSecondsRealtime(videoLength);

        if (PlaybackEndEvent != null)
            PlaybackEndEvent();

        if (active == this)
            active = null;
    }

    void OnDestroy()
    {
        if (active == this)
            active = null;
    }
}
