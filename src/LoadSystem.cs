/*
 * Shows or hides a group of level parts. Parts start hidden unless active is set. When the
 * character enters this trigger, its own parts are shown and the parts of previousParts, if one is
 * set, are hidden.
 */
using UnityEngine;

public class LoadSystem : MonoBehaviour
{
    public bool active = false;

    public LoadSystem previousParts;
    public GameObject[] parts;

    private void Start()
    {
        if (!active)
        {
            DisactivateParts();
        }
    }

    public void ActivateParts()
    {
        foreach(GameObject part in parts)
        {
            part.SetActive(true);
        }

        active = true;
    }

    public void DisactivateParts()
    {
        foreach (GameObject part in parts)
        {
            part.SetActive(false);
        }

        active = false;
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        if (other.gameObject.tag.Equals("Character"))
        {
            ActivateParts();

            if (previousParts != null)
            {
                previousParts.DisactivateParts();
            }
        }
    }
}
