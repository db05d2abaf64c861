/*
 * Makes an eye look toward the character while the character is inside this object's trigger, and
 * ease back to rest once it leaves. The two trigger callbacks only set isActive, and FixedUpdate
 * reads it on each physics step. While active, the pupil moves toward a point actionRadius away
 * from the centre in the character's direction, the optional lids move toward ±eyeLidWonderCoef,
 * and a cat eye narrows; otherwise each part eases back. Collecting the final symbol disables the
 * component, which stops FixedUpdate.
 */
using UnityEngine;

[RequireComponent(typeof(BoxCollider2D))]
public class Eye : MonoBehaviour {
    public Transform eye;
    public Transform eyeLidUpper;
    public Transform eyeLidLower;
    public float eyeLidWonderCoef;
    public bool catEye;
    public float actionRadius = 1;
    public float lerpCoef = 4;

    private bool isActive = false;

    private Vector3 eyeLidUpperOldPosition;
    private Vector3 eyeLidLowerOldPosition;

    void Start() {
        GetComponent<Collider2D>().isTrigger = true;
        // Rest positions are recorded only when both lids are assigned, and FixedUpdate checks the
        // same pair before moving them.
        if (eyeLidUpper != null && eyeLidLower != null) {
            eyeLidUpperOldPosition = eyeLidUpper.localPosition;
            eyeLidLowerOldPosition = eyeLidLower.localPosition;
        }
        Character.Instance.CollectedFinalSymbolEvent += () => {
            this.enabled = false;
        };
    }

    public void OnTriggerEnter2D(Collider2D col) {
        if (col.CompareTag("Character")) {
            isActive = true;
        }
    }

    public void OnTriggerExit2D(Collider2D col) {
        if (col.CompareTag("Character")) {
            isActive = false;
        }
    }

    private void FixedUpdate() {
        if (isActive) {
            // For example, a character offset of (3,4) with actionRadius 1 gives a target of
            // (0.6,0.8). The target is always on that circle, whatever the distance.
            Vector3 target = (Character.Instance.transform.position - transform.position).normalized * actionRadius;
            // Lerp covers a fixed fraction of the remaining gap on each step, so the pupil slows
            // as it arrives. With a 0.02 s step and lerpCoef 4, that fraction is 8%.
            eye.localPosition = Vector3.Lerp(eye.localPosition, target, Time.fixedDeltaTime * lerpCoef);
            if (eyeLidUpper != null && eyeLidLower != null) {
                eyeLidUpper.localPosition = Vector3.Lerp(eyeLidUpper.localPosition, new Vector3(0, eyeLidWonderCoef, -3), Time.fixedDeltaTime * 1.4f);
                eyeLidLower.localPosition = Vector3.Lerp(eyeLidLower.localPosition, new Vector3(0, -eyeLidWonderCoef, -3), Time.fixedDeltaTime);
            }
            if (catEye) {
                Vector3 currentEyeScale = eye.localScale;
                currentEyeScale.x -= Time.fixedDeltaTime;
                // The x scale drops by fixedDeltaTime per step and is clamped to 0.5–1, so a full
                // narrowing takes half a second. The y and z scales are overwritten as 0.7 and 0
                // each time.
                eye.localScale = new Vector3(Mathf.Clamp(currentEyeScale.x, 0.5f, 1), 0.7f, 0);
            }
        } else {
            // The pupil returns to centre at half the tracking rate.
            eye.localPosition = Vector3.Lerp(eye.localPosition, new Vector3(0, 0, -1), Time.fixedDeltaTime * lerpCoef * 0.5f);
            if (eyeLidUpper != null && eyeLidLower != null) {
                // The lids use a fixed 0.02 factor that ignores the timestep.
                eyeLidUpper.localPosition = Vector3.Lerp(eyeLidUpper.localPosition, eyeLidUpperOldPosition, 0.02f);
                eyeLidLower.localPosition = Vector3.Lerp(eyeLidLower.localPosition, eyeLidLowerOldPosition, 0.02f);
            }
            if (catEye) {
                Vector3 currentEyeScale = eye.localScale;
                currentEyeScale.x += Time.fixedDeltaTime;
                eye.localScale = new Vector3(Mathf.Clamp(currentEyeScale.x, 0.5f, 1), 0.7f, 0);
            }
        }
    }
}
