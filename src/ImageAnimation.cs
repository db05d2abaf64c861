/*
 * Plays an array of sprites on a UI Image as a flipbook, stepping one frame per 1/framesPerSecond
 * seconds in a coroutine. frameIndex and currentFrame hold the position, and setting CurrentFrame
 * redraws the sprite at once through LateUpdate. loopType decides what happens when the position
 * runs past either end: it may wrap, reverse, clamp, or pause. Pausing goes through PauseEvent, to
 * which Pause itself is subscribed in Awake.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class ImageAnimation : MonoBehaviour
{
    public Sprite[] frames;
    public float frameIndex;

    /// <summary>
    /// The last index drawn, used by LateUpdate to skip redrawing an unchanged frame.
    /// </summary>
    private float lastFrameIndex;

    public int framesPerSecond = 30;
    public bool autoSetNativeSize;
    public bool timeScaleIndependent;

    protected Image _image;

    public Image image
    {
        get
        {
            if (_image == null)
            {
                _image = GetComponent<Image>();
            }

            return _image;
        }
    }

    public enum LoopType
    {
        PING_PONG,
        DEFAULT,
        LOOP,
        ONCE,
        PING_PONG_ONCE,
        BACKWARD
    }

    public bool autoPlay = false;
    public LoopType loopType = LoopType.DEFAULT;
    public int step = 1;
    public bool disableGraphicsAwake = true;

    public int currentFrame = 0;

    private int playbackDirection = 1;

    private bool isRunningCoroutine = false, isPlaying = false;

    protected virtual void OnEnable() // Necessary to retain the image when switching views
    {
        UpdateSprite();

        if(!isRunningCoroutine && IsPlaying && Application.isPlaying)
            Play();
    }

    public virtual void UpdateSprite()
    {
        if (frames == null || frames.Length == 0) return;

        // Wraps the float index into range; for example, 12.5 with 10 frames becomes 2.
        int frame = (int)Mathf.Repeat(frameIndex, frames.Length);

        if (image != null && image.sprite != frames[frame])
            image.sprite = frames[frame];
    }

    public event System.Action PauseEvent;

    int CurrentFrame
    {
        set
        {
            // Keeps both fields equal and redraws immediately instead of waiting for the next
            // LateUpdate.
            frameIndex = currentFrame = value;

            LateUpdate();
        }

        get { return currentFrame; }
    }

    public bool IsPlaying { get { return isPlaying; } }

    public int FramesCount
    {
        get
        {
            if (frames != null)
                return frames.Length;

            return 0;
        }
    }

    /// <summary>
    /// Seconds that one play of the frames takes at framesPerSecond.
    /// </summary>
    public float Duration()
    {
        return (float)FramesCount / framesPerSecond;
    }

    public void DisableSVGImage()
    {
        if (image) image.enabled = false;
    }

    public void Awake()
    {
        // Subscribing Pause here lets OnPause both stop playback and notify any other listeners.
        PauseEvent += Pause;

        if (image)
            if (currentFrame == 0 && disableGraphicsAwake)
            {
                image.enabled = false;
            }
    }


    void Start()
    {
        if (autoPlay)
            Play();
    }

    IEnumerator PlayAnimation()
    {
        isRunningCoroutine = true;

        while (isPlaying)
        {
            if (timeScaleIndependent)
                yield return new WaitForSecondsRealtime(1f / framesPerSecond);
            else
                yield return new WaitForSeconds(1f / framesPerSecond);

            // Forward types always add step, ping-pong types move in the current direction, and
            // BACKWARD subtracts.
            if (loopType == LoopType.DEFAULT || loopType == LoopType.LOOP || loopType == LoopType.ONCE)
                CurrentFrame += step;
            else if (loopType == LoopType.PING_PONG || loopType == LoopType.PING_PONG_ONCE)
                CurrentFrame += playbackDirection * step;
            else if (loopType == LoopType.BACKWARD)
                CurrentFrame -= playbackDirection * step;

            // For example, with 10 frames and step 3, LOOP goes 9 to 12 and is reset to 0, not 2,
            // while DEFAULT and ONCE clamp to 9 and pause.
            if (CurrentFrame >= frames.Length)
            {
                if (loopType == LoopType.DEFAULT || loopType == LoopType.ONCE)
                {
                    CurrentFrame = frames.Length - 1;

                    OnPause();
                }
                else if (loopType == LoopType.PING_PONG || loopType == LoopType.PING_PONG_ONCE)
                {
                    // Ping-pong clamps to the last frame and turns around; from 8 with step 3 it
                    // shows 9, then 6.
                    playbackDirection *= -1;

                    CurrentFrame = frames.Length - 1; // Need
                }
                else if (loopType == LoopType.LOOP)
                {
                    CurrentFrame = 0;
                }
            }
            else if (CurrentFrame < 0)
            {
                // Below zero, plain PING_PONG turns forward again, while PING_PONG_ONCE and
                // BACKWARD stop on frame 0.
                if ((loopType == LoopType.PING_PONG || loopType == LoopType.PING_PONG_ONCE || loopType == LoopType.BACKWARD))
                {
                    CurrentFrame = 0; // Need

                    if (loopType == LoopType.PING_PONG)
                    {
                        playbackDirection *= -1;
                    }
                    else if (loopType == LoopType.PING_PONG_ONCE || loopType == LoopType.BACKWARD)
                    {
                        OnPause();
                    }
                }
            }
        }

        isRunningCoroutine = false;
    }

    public void JumpToLastFrame()
    {
        if (image) image.enabled = true;

        CurrentFrame = frames.Length - 1;
    }

    public void JumpToFirstFrame()
    {
        if (image) image.enabled = true;

        CurrentFrame = 0;
    }

    public void GoToFrame(int frameIndex)
    {
        // Out-of-range requests are clamped; 12 with 10 frames goes to frame 9.
        if (frameIndex >= frames.Length)
            frameIndex = frames.Length - 1;
        else if (frameIndex < 0)
            frameIndex = 0;

        CurrentFrame = frameIndex;        
    }

    /// <summary>
    /// Forces a single backward run from the current frame: with direction -1 it reaches below zero
    /// first, clamps to frame 0 and pauses.
    /// </summary>
    public void ReversePlay()
    {
        loopType = LoopType.PING_PONG_ONCE;
        playbackDirection = -1;

        Play();
    }

    public void Play()
    {
        if (!Application.isPlaying)
            return;

        isPlaying = true;

        if (image) image.enabled = true;

        // The flag prevents a second coroutine from stepping frames twice as fast.
        if (!isRunningCoroutine)
            StartCoroutine(PlayAnimation());
    }

    void OnDisable()
    {
        // Clearing the flag lets OnEnable start a fresh coroutine if playback is still marked as
        // playing.
        isRunningCoroutine = false;
    }

    public void Stop()
    {
        Pause();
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

    void LateUpdate()
    {
        // Negative indices are never drawn; SetNativeSize uses the cached image, so it needs the
        // image getter to have run at least once.
        if (frameIndex != lastFrameIndex && frameIndex >= 0)
        {
            UpdateSprite();
            lastFrameIndex = frameIndex;

            if (autoSetNativeSize && _image != null)
                _image.SetNativeSize();
        }
    }
}
