/*
 * When a Character enters the trigger, each entry of animations starts after its own start delay
 * through a DOTween sequence. For SVG animators whose loop type is neither DEFAULT nor LOOP, a
 * delegate is hooked to PauseEvent; it waits delayAfterOneLoop, jumps to the first frame and plays
 * again. The delegates are kept by index so that a Character's exit can unhook them and pause the
 * animators.
 */
using DG.Tweening;
using System;
using System.Collections.Generic;
using SVGImporter;
using UnityEngine;

public class AnimationTrigger : MonoBehaviour {

    /// <summary>
    /// Either player may be set, or both; Play starts each one that is not null.
    /// </summary>
    [Serializable]
    public class SingleAnimation
    {
        public SVGFrameAnimator animator;
        public Animation nativeAnimation;
        public float delayBeforeStartPlaying;
        public float delayAfterOneLoop;

        public void Play()
        {
            if (animator != null)
                animator.Play();
            if (nativeAnimation != null)
                nativeAnimation.Play();
        }
    }

    public bool autodestroyOnTriggerEnter;
    /// <summary>
    /// Rebuilt on each Character entry and cleared on exit, with loopDelegates[i] built for
    /// animations[i].
    /// </summary>
    private List<Action> loopDelegates = new List<Action>();

    [SerializeField]
    public SingleAnimation[] animations;

    void OnTriggerEnter2D(Collider2D collider)
    {
        if (collider.GetComponent<Character>())
        {
            // The delegates are rebuilt on each entry so the list index i matches animations[i]
            // when they are removed on exit; those of an entry without an exit are removed first.
            for (int i = 0; i < loopDelegates.Count; i++)
                if (animations[i].animator != null)
                    animations[i].animator.PauseEvent -= loopDelegates[i];
            loopDelegates = new List<Action>();
            for (int i = 0; i < animations.Length; i++)
            {
                Sequence s = DOTween.Sequence();
                SingleAnimation anim = animations[i];
                // The start delay comes before the Play callback, so delayBeforeStartPlaying 0.5
                // starts the animation half a second after entry.
                s.PrependInterval(anim.delayBeforeStartPlaying);
                s.AppendCallback(anim.Play);
                s.Play();
                // anim is a new local on each pass, so each closure replays its own animation and
                // not the last one in the array.
                loopDelegates.Add(() =>
                {
                    Sequence loop = DOTween.Sequence();
                    loop.PrependInterval(anim.delayAfterOneLoop);
                    if(anim.animator != null)
                        loop.AppendCallback(anim.animator.JumpToFirstFrame);
                    loop.AppendCallback(anim.Play);
                    loop.Play();
                });
                
                if (animations[i].animator != null && animations[i].animator.loopType != SVGFrameAnimator.LoopType.DEFAULT && animations[i].animator.loopType != SVGFrameAnimator.LoopType.LOOP)
                    animations[i].animator.PauseEvent += loopDelegates[i];
            }
            if(autodestroyOnTriggerEnter)
                Destroy(this);
        }

    }


    void OnTriggerExit2D(Collider2D collider)
    {
        // The counts differ when no entry has built the list, for example on an exit with no entry
        // before it. This test runs before the Character test, so any collider's exit can log the
        // warning.
        if (loopDelegates.Count == animations.Length)
        {
            if (collider.GetComponent<Character>())
            {
                for (int i = 0; i < animations.Length; i++)
                {
                    if (animations[i].animator != null)
                    {
                        animations[i].animator.PauseEvent -= loopDelegates[i];
                        animations[i].animator.Pause();
                    }
                }
                loopDelegates.Clear();
            }
        }
        else
        {
            Debug.LogWarning("loopDelegates.Count != animations.Length");
        }
    }
}
