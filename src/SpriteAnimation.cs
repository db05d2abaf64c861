/*
 * Plays an array of meshes as frames on this object's MeshFilter, one frame every
 * 1/framesPerSecond seconds, from a coroutine that runs while isPlaying is true. Play sets the
 * flag and starts the coroutine unless one is already running. Pause clears the flag, so the loop
 * ends after its current wait, and Stop also goes back to frame 0. At the end of the frames,
 * DEFAULT raises PauseEvent, which Awake subscribes Pause to, so other listeners learn that the
 * playthrough ended. OnDisable forgets the coroutine, and OnEnable starts a new one when playback
 * was on.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[RequireComponent(typeof(MeshRenderer))]
[RequireComponent(typeof(MeshFilter))]
public class SpriteAnimation : MonoBehaviour
{
    public bool autoPlay = true;
    public int framesPerSecond = 30;
    /// <summary>
    /// Either +1 or -1; only PING_PONG flips it.
    /// </summary>
    private int playbackDirection = 1;

    public enum LoopType { PING_PONG, DEFAULT, LOOP }
    public LoopType loopType = LoopType.DEFAULT;

    public bool IsPlaying { get { return isPlaying; } }
    public int FramesCount { get { return frames != null ? frames.Length : 0; } }

    public int currentFrame = 0;
    [SerializeField]
    Mesh[] frames = null;
    MeshFilter meshFilter;

    private bool isRunningCoroutine = false;
    private bool isPlaying = false;

    public event System.Action PauseEvent;

    /// <summary>
    /// Shows frame 0. With bicolour set, the renderer gets a new array of empty material slots, one
    /// for each submesh of frame 0.
    /// </summary>
    public void Init(bool bicolour = false)
    {
        if (frames.Length > 0 && GetComponent<MeshFilter>() != null)
        {
            GetComponent<MeshFilter>().mesh = frames[0];
            if (bicolour)
                GetComponent<MeshRenderer>().materials = new Material[frames[0].subMeshCount];
        }
    }

    void Awake()
    {
        PauseEvent += Pause;
        currentFrame = 0;
        meshFilter = GetComponent<MeshFilter>();
    }

    void Start()
    {
        if (autoPlay)
            Play();
    }

    void Update()
    {
    }
    IEnumerator PlayAnimation()
    {
        isRunningCoroutine = true;

        while (isPlaying)
        {

            meshFilter.mesh = frames[currentFrame];

            // Scaled game time; at 30 fps each frame lasts about 0.033 s.
            yield return new WaitForSeconds(1f / framesPerSecond);

            if (loopType == LoopType.DEFAULT || loopType == LoopType.LOOP)
            {
                currentFrame++;
            }
            else if (loopType == LoopType.PING_PONG)
            {
                currentFrame += playbackDirection;
            }

            // DEFAULT stops on the last frame through OnPause; LOOP wraps back to 0;
            // PING_PONG turns round on the last frame, so with 3 frames it plays 0,1,2,2,1,0,0,1.
            if (currentFrame >= frames.Length)
            {
                if (loopType == LoopType.DEFAULT)
                {
                    currentFrame = frames.Length - 1;
                    // Pause runs through PauseEvent and clears isPlaying, so the loop exits with
                    // the last frame still shown.
                    OnPause();
                }
                else if (loopType == LoopType.PING_PONG)
                {
                    playbackDirection *= -1;
                    currentFrame = frames.Length - 1;
                }
                else if (loopType == LoopType.LOOP)
                {
                    currentFrame = 0;
                }
            }
            else if (currentFrame < 0 && (loopType == LoopType.PING_PONG))
            {
                playbackDirection *= -1;
                currentFrame = 0;
            }

        }

        isRunningCoroutine = false;
        yield break;
    }

    public void Play()
    {
        isPlaying = true;
        // A coroutine that is still running (paused within its wait) goes on, so only one loop
        // plays at a time.
        if (!isRunningCoroutine)
            StartCoroutine(PlayAnimation());
    }

    void OnDisable()
    {
        isRunningCoroutine = false;
    }

    void OnEnable()
    {
        if (!isRunningCoroutine && IsPlaying)
            Play();
    }

    public void Stop()
    {
        Pause();
        meshFilter.mesh = frames[currentFrame = 0];
    }

    public void OnPause()
    {
        if (PauseEvent != null)
            PauseEvent();
    }

    public void Pause()
    {
        isPlaying = false;
    }

    public void SetFrames(List<Mesh> arr)
    {
        // Replaces the frames; currentFrame is kept unless it is out of range for a shorter list,
        // then it goes back to the first frame.
        frames = arr.ToArray();
        if (currentFrame >= frames.Length)
            currentFrame = 0;
    }
    public void Refresh()
    {
        // Shows the current frame at once, without playing, for example after SetFrames.
        GetComponent<MeshFilter>().mesh = frames[currentFrame];
    }
}
