/*
 * Counts character deaths that happen while the character stands inside this trigger, and on the
 * maxDeaths-th such death shows questionObject and plays its animation. The trigger enter and exit
 * events keep isCharacterInside current, and Start subscribes DeathCount to
 * Character.Instance.DeathEvent.
 */
using UnityEngine;

public class AdvanceTutorialDeathCounter : MonoBehaviour {

    private int deathsCount = 0;
    public int maxDeaths = 3;
    private bool isCharacterInside = false;
    public GameObject questionObject;

    void Start()
    {
        Character.Instance.DeathEvent += DeathCount;
        questionObject.SetActive(false);
    }

    void Update()
    {

    }

    void OnTriggerEnter2D(Collider2D col)
    {
        if (col.gameObject.tag.Equals("Character"))
        {
            isCharacterInside = true;
        }
    }

    void OnTriggerExit2D(Collider2D col)
    {
        if (col.gameObject.tag.Equals("Character"))
        {
            isCharacterInside = false;
        }
    }

    void DeathCount()
    {
        if (isCharacterInside)
        {
            deathsCount++;

            if (deathsCount >= maxDeaths)
            {
                questionObject.SetActive(true);

                questionObject.GetComponent<Animation>().Play();

                deathsCount = 0;
                isCharacterInside = false;
                // With the collider off, no more enter events arrive and isCharacterInside stays
                // false, so no later deaths are counted unless the collider is switched on again.
                gameObject.GetComponent<Collider2D>().enabled = false;

            }
        }
    }
}
