/*
 * On Start, marks its Platform for fusion with a moving platform. Then, each physics step, it
 * turns its x axis toward the linked other platform.
 */
using UnityEngine;

public class LookAtPlatform : MonoBehaviour
{
    private Transform target;
    private Platform platform;

    private void Start()
    {
        platform = GetComponent<Platform>();
        platform.fusionWithMovingPlatform = true;

        target = platform.other.transform;
    }

    void FixedUpdate()
    {
        transform.right = (target.position - transform.position).normalized;
    }
}
