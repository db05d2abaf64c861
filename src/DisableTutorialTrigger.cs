/*
 * When the character enters, sets the time scale straight to 1 and shrinks the trajectory markers
 * over half a second, with the coroutine running on this object.
 */
using UnityEngine;
using DG.Tweening;

public class DisableTutorialTrigger : MonoBehaviour {

    public AltTutorialController tutorialController;

	void OnTriggerEnter2D(Collider2D col)
    {
        if(col.gameObject.tag.Equals("Character"))
        {
            TimeUtil.SetTimeScaleAndChangeFixedTimeStep(1f);
            StartCoroutine(tutorialController.ShowHideTrajectory(0.5f, false));
        }
    }
}
