/*
 * Action swaps levels: it shows finalLevel, hides originalLevel and disables this component.
 */
using UnityEngine;

public class Civil1Final : MonoBehaviour
{
    public GameObject originalLevel;
    public GameObject finalLevel;

    public void Action()
    {
        finalLevel.SetActive(true);
        originalLevel.SetActive(false);
        enabled = false;
    }
}
