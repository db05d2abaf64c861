/*
 * When the character enters, starts AltSlowMotionTrigger's one-second ease back to a time scale of
 * 1, with the pause button disabled meanwhile.
 */
using UnityEngine;
using DG.Tweening;

public class ResetTimeScaleTrigger : MonoBehaviour {

    void OnTriggerEnter2D(Collider2D col)
    {
        if (col.gameObject.tag.Equals("Character"))
        {
            AltSlowMotionTrigger.ScaleTimeToRealtime();
        }
    }

}
