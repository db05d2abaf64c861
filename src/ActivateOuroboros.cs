/*
 * Trigger zone that, when an object tagged Character enters, shows the uroboros and tells its
 * controller to follow either uroTarget or the character. It hides the uroboros at start and
 * deactivates itself once the controller raises UroborosTriggerEnter.
 */
using UnityEngine;

public class ActivateOuroboros : MonoBehaviour
{
    public GameObject uroboros;
    public Uroboros uroborosController;
    public MainCamera cameraController;
    public Transform uroTarget;
    public GameObject uroPath;

    public bool isActivated = false;

    void Start()
    {
        uroboros.SetActive(false);
    }

    void Disable()
    {
        uroborosController.UroborosTriggerEnter -= Disable;
        gameObject.SetActive(false);
    }

    void OnTriggerEnter2D(Collider2D col)
    {
        if (col.gameObject.CompareTag("Character"))
        {
            // A respawn is requested only when the uroboros was still hidden before this entry.
            if (!uroboros.activeSelf)
                uroborosController.needRespawn = true;

            uroboros.SetActive(true);
            if (!isActivated)
            {
                // Subscribes only on the first entry, so repeated entries add no extra handlers;
                // Disable removes itself before deactivating.
                uroborosController.UroborosTriggerEnter += Disable;
            }

            if (cameraController != null)
            {
                uroPath.SetActive(true);
                uroborosController.FollowTarget(uroTarget);
            }
            else
            {
                uroborosController.FollowCharacter();
            }

            isActivated = true;
        }
    }
}
