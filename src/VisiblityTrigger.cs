/*
 * Forwards this renderer's became-visible and became-invisible callbacks to the assigned
 * LightParticles handlers.
 */
using UnityEngine;

public class VisiblityTrigger : MonoBehaviour
{
    public LightParticles particles;

    void OnBecameInvisible()
    {
        particles.OnBecameInvisibleHandler();
    }

    void OnBecameVisible()
    {
        particles.OnBecameVisibleHandler();
    }
}
