using UnityEngine;

/// <summary>
/// Shows a question prompt after maxDeaths deaths that happen while the character is inside this
/// trigger.
/// </summary>
public class AdvanceTutorialDeathCounter : MonoBehaviour {

    private int deathsCount = 0;
    public int maxDeaths = 3;
    private bool charactetIsDead = false;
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
            charactetIsDead = true;
        }
    }

    void OnTriggerExit2D(Collider2D col)
    {
        if (col.gameObject.tag.Equals("Character"))
        {
            charactetIsDead = false;
        }
    }

    void DeathCount()
    {
        if (charactetIsDead)
        {
            deathsCount++;

            // On reaching the limit the counter and flag are reset and the collider is switched
            // off, so the prompt appears only once.
            if (deathsCount >= maxDeaths)
            {
                questionObject.SetActive(true);

                questionObject.GetComponent<Animation>().Play();

                deathsCount = 0;
                charactetIsDead = false;
                gameObject.GetComponent<Collider2D>().enabled = false;

            }
        }
    }
}
