/*
 * Creates DOTween sequences that start out already holding one empty callback.
 */
using DG.Tweening;
using UnityEngine;

public static class DOTweenUtil
{
    public static Sequence NewSequence ()
    {
        Sequence sequence = DOTween.Sequence();
        sequence.AppendCallback(() => { });

        return sequence;
    }
}
