/*
 * Disables every child Animator while the renderer is off-screen and re-enables them when it is
 * visible again, fetching the children anew each time.
 */
using UnityEngine;

public class BecameVisble : MonoBehaviour
{
    private Animator[] animators;

    private void OnBecameInvisible()
    {
        animators = GetComponentsInChildren<Animator>();
        foreach (var animator in animators)
        {
            animator.enabled = false;
        }
    }

    private void OnBecameVisible()
    {
        animators = GetComponentsInChildren<Animator>();
        foreach (var animator in animators)
        {
            animator.enabled = true;
        }
    }
}
