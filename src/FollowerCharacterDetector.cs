/*
 * Relays the character's presence to followerObj's Follower. The stay callback calls
 * OnCharacterEnters on every physics step while the character is inside.
 */
using UnityEngine;

public class FollowerCharacterDetector : MonoBehaviour
{
    public GameObject followerObj;

    void OnTriggerStay2D(Collider2D col)
    {
        if (col.gameObject.tag == "Character")
        {
            followerObj.GetComponent<Follower>().OnCharacterEnters();
        }
    }

    void OnTriggerExit2D(Collider2D col)
    {
        if (col.gameObject.tag == "Character")
        {
            followerObj.GetComponent<Follower>().OnCharacterExits();
        }
    }
}
