/*
 * Counts entries of the character into this trigger rather than DeathEvent calls. On the
 * maxDeaths-th entry (default 3) it shows and resets the AltTutorialController that Start hid,
 * then deactivates itself.
 */
using UnityEngine;

public class DeathCounter : MonoBehaviour {
    
    public AltTutorialController tutorial;
    private bool tutorialIsActivated = false;
    private int deathsCount = 0;
    public int maxDeaths = 3;

    void Start () {
        tutorialIsActivated = false;
        tutorial.gameObject.SetActive(false);
    }

    void OnTriggerEnter2D(Collider2D col)
    {
        // tutorialIsActivated stops counting once the tutorial is shown; self-deactivation also
        // ends further trigger events.
        if (col.gameObject.tag.Equals("Character") && !tutorialIsActivated)
        {
            Death();
        }
    }
    
    void Death()
    {       
        deathsCount++;

        if (deathsCount >= maxDeaths)
        {
            ActivateTutorial();            
            deathsCount = 0;
        }
    }

    void ActivateTutorial()
    {
        deathsCount = 0;
        tutorialIsActivated = true;
        tutorial.gameObject.SetActive(true);
        tutorial.ResetTutorial();
        gameObject.SetActive(false);
    }
}
