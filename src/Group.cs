/*
 * Keeps a group's direct children hidden until Activate is called, and shows them frozen once the
 * final symbol is collected. Awake records the children, deactivates them, and caches components
 * from the whole subtree. FinalActivate disables motion scripts, colliders, platforms, lightning
 * and animators, and makes rigidbodies kinematic. It then activates the children, unsubscribes and
 * disables the component. Activate and Deactivate only toggle the direct children.
 */
using UnityEngine;

public class Group : MonoBehaviour {
    private GameObject[] objs;

    private ObjectSimpleMotions[] objectSimpleMotionsChildren;
    private Rigidbody2D[] rigidbodiesChildren;
    private Collider2D[] collidersChildren;
    private Platform[] platformsChildren;
    private Lightning[] lightningChildren;
    private Animator[] animatorChildren;

    void Awake() {
        gameObject.tag = "Group";
        // A collider is optional, but if one exists it must be a trigger.
        if (GetComponent<Collider2D>()) {
            GetComponent<Collider2D>().isTrigger = true;
        }
        // Children are snapshotted at Awake, so children added later are not toggled.
        objs = new GameObject[transform.childCount];
        for (int i = 0; i < transform.childCount; i++) {
            objs[i] = transform.GetChild(i).gameObject;
        }
        // The children are already inactive when the caches fill below, which is why each search
        // passes includeInactive true.
        Deactivate();

        Character.Instance.CollectedFinalSymbolEvent += FinalActivate;
        objectSimpleMotionsChildren = GetComponentsInChildren<ObjectSimpleMotions>(true);
        rigidbodiesChildren = GetComponentsInChildren<Rigidbody2D>(true);
        collidersChildren = GetComponentsInChildren<Collider2D>(true);
        platformsChildren = GetComponentsInChildren<Platform>(true);
        lightningChildren = GetComponentsInChildren<Lightning>(true);
        animatorChildren = GetComponentsInChildren<Animator>(true);
    }

    public void FinalActivate() {
        if (objectSimpleMotionsChildren != null) {
            foreach (var item in objectSimpleMotionsChildren) {
                item.enabled = false;
            }
        }

        if (rigidbodiesChildren != null) {
            foreach (var item in rigidbodiesChildren) {
                item.isKinematic = true;
            }
        }

        if (collidersChildren != null) {
            foreach (var item in collidersChildren) {
                item.enabled = false;
            }
        }

        if (platformsChildren != null)
        {
            foreach (var item in platformsChildren)
            {
                item.enabled = false;
            }
        }

        if (lightningChildren != null) {
            foreach (var item in lightningChildren) {
                item.enabled = false;
            }
        }

        if (animatorChildren != null) {
            foreach (var item in animatorChildren) {
                item.enabled = false;
            }
        }

        // Children are activated only after their components are disabled, so they appear frozen.
        SwitchActivity(true);
        // Unsubscribing makes FinalActivate run at most once per Group.
        Character.Instance.CollectedFinalSymbolEvent -= FinalActivate;
        this.enabled = false;
    }


    public void Activate() {
        SwitchActivity(true);
    }

    public void Deactivate() {
        SwitchActivity(false);
    }

    private void SwitchActivity(bool activity) {
        if (objs != null && objs.Length > 0) {
            foreach (var item in objs) {
                item.SetActive(activity);
            }
        }
    }
}
