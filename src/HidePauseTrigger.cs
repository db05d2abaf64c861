/*
 * Hides the pause button, passing 2, when a Character-tagged object enters.
 */
using UnityEngine;

public class HidePauseTrigger : MonoBehaviour
{
    private void OnTriggerEnter2D(Collider2D collider)
    {
        if (collider.gameObject.tag.Equals("Character"))
        {
            InGameUI.Instance.HidePauseButton (2);
        }
    }
}
