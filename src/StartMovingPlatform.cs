using UnityEngine;

/// <summary>
/// Starts the platform moving on the first touch by the character, and takes away player input
/// while it moves.
/// </summary>
public class StartMovingPlatform : MonoBehaviour
{
    private bool moveStarted = false;
    private bool inputGivenBack = false;
    private GameObject character;

    private void OnCollisionEnter2D(Collision2D col)
    {
        if (col.gameObject.tag == "Character" && !moveStarted)
        {
            character = col.gameObject;
            character.GetComponent<Character>().inputFromPlayer = false;
            gameObject.GetComponent<Platform>().BeginMovement();
            moveStarted = true;
        }
    }

    void Update()
    {
        // Input is given back once, when the platform's playAnimationAtStart flag is off; after that
        // the platform keeps shrinking toward zero.
        if (!gameObject.GetComponent<Platform>().playAnimationAtStart && character != null)
        {
            if (!inputGivenBack)
                character.GetComponent<Character>().inputFromPlayer = inputGivenBack = true;
            transform.localScale = Vector3.Lerp(transform.localScale, Vector3.zero, Time.deltaTime);
        }
    }

}
