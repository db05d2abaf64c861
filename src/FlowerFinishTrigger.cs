/*
 * When a collider tagged FlowerCollider enters, finds its Follower in its parents or else its
 * children and calls End toward target, which falls back to this transform.
 */
using UnityEngine;

[RequireComponent(typeof(BoxCollider2D))]
public class FlowerFinishTrigger : MonoBehaviour {
    public Transform target;

    void Awake() {
        GetComponent<BoxCollider2D>().isTrigger = true;
    }

    void Start() {
        if (!target) {
            target = transform;
        }
    }

    void OnTriggerEnter2D(Collider2D col) {
        if (col.CompareTag("FlowerCollider")) {
            Follower follower = col.gameObject.GetComponentInParent<Follower>();
            if (!follower) {
                follower = col.GetComponentInChildren<Follower>();
            }
            if (follower) {
                follower.End(target);
            }
        }
    }
}
