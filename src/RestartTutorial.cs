/*
 * When the character enters, returns the alt tutorial to its help-bubble state and deactivates
 * itself; ActivateTutorial switches it back on.
 */
using UnityEngine;

public class RestartTutorial : MonoBehaviour {

    public AltTutorialController tutorialController;

	void OnTriggerEnter2D(Collider2D col)
    {
        if(col.gameObject.tag.Equals("Character"))
        {
            tutorialController.ResetTutorial();
            gameObject.SetActive(false);
        }
    }
}
