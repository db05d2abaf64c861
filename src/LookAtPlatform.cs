using UnityEngine;

public class LookAtPlatform : MonoBehaviour
{
    private Transform target;
    private Platform other;

    private void Start()
    {
        other = GetComponent<Platform>();
        other.fusionWithMovingPlatform = true;

        // Turns to face the linked platform every physics step.
        target = other.other.transform;
    }

    void FixedUpdate()
    {
        transform.right = (target.position - transform.position).normalized;
    }
}
