/*
 * Counts character deaths inside this trigger through Character.Instance.DeathEvent, which Start
 * subscribes to. After maxDeaths deaths (default 1) it shows the AltTutorialController that Start
 * hid, resets it to its help bubble and deactivates itself.
 */
using UnityEngine;

public class AltDeathCounter : MonoBehaviour {

    public AltTutorialController tutorial;
    private bool isCharacterInTrigger = false;
    private int deathsCount = 0;
    public int maxDeaths = 1;

    void Start()
    {
        Character.Instance.DeathEvent += Death;
        tutorial.gameObject.SetActive(false);
    }

    void OnTriggerEnter2D(Collider2D col)
    {
        if(col.gameObject.tag.Equals("Character"))
        {
            isCharacterInTrigger = true;
        }
    }

    void OnTriggerExit2D(Collider2D col)
    {
        if (col.gameObject.tag.Equals("Character"))
        {
            isCharacterInTrigger = false;
        }
    }

    void Death()
    {       
        // deathCount
        if (isCharacterInTrigger)
        {
            deathsCount++;

            if (deathsCount >= maxDeaths)
            {
                ActivateHelpBubble();
            }
        }
    }

    void ActivateHelpBubble()
    {
        deathsCount = 0;
        isCharacterInTrigger = false;
        tutorial.gameObject.SetActive(true);
        tutorial.ResetTutorial();
        // An inactive object gets no trigger events, so counting resumes only if the object is
        // reactivated and the character enters again.
        gameObject.SetActive(false);
    }    
}
