/*
 * Raises the static enableHint flag when the character enters; AltTutorialController.Update
 * consumes and clears it. It can destroy itself so it fires only once.
 */
using UnityEngine;

public class DetectCharacter : MonoBehaviour {

    public bool destroyAfterDetect;

    public static bool enableHint = false;
    void OnTriggerEnter2D(Collider2D col)
    {
        if (col.gameObject.tag == "Character")
        {
            enableHint = true;
            if(destroyAfterDetect)
            {
                Destroy(gameObject);
            }
        }
    }    
}
