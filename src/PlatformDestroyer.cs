/*
 * Destroys this platform deathTime seconds after a swap that happens while it is the last platform
 * the character left, but only if the character's world no longer matches the platform's colour.
 * The handler unsubscribes itself before destroying.
 */
using UnityEngine;

public class PlatformDestroyer : MonoBehaviour
{

    Platform platform;

    public float deathTime = 0.3f;

    // Use this for initialization
    void Start () {
        platform = GetComponent<Platform>();
        Character.Instance.SwapEvent += SwapCheck;
    }

    public void SwapCheck()
    {
        if (Character.lastExitPlatform == platform  && Character.Instance.InBlackWorld != (platform.color == Materia.Colour.BLACK))
        {
            Character.Instance.SwapEvent -= SwapCheck;
           Destroy(gameObject, deathTime);
        }
    }
}
