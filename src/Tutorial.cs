/*
 * Runs a demo with a duplicate character. When the player's character enters, player input is
 * turned off, the camera follows the duplicate, and the CharacterHandController replays its
 * script; Update turns that script into -1, 0 or 1 horizontal input each frame. When the script
 * ends, the hand controller calls DeactivateDuplicate. That returns input and camera to the
 * player, puts the duplicate back at its start position and world, and replays the help bubble.
 */
using UnityEngine;

public class Tutorial : MonoBehaviour {

    public Character character;
    public CharacterHandController handController;
    public GameObject helpBubble;
    private bool isHandControllerActivated = false;
    private Vector3 startPosition;
    private bool inBlackWorld;

    void Awake()
    {
        // Start position and world are recorded here so every replay starts from the same state.
        // handController.tutorial is hidden from the Inspector, so it is wired up in code.
        character.gameObject.SetActive(false);
        handController.tutorial = this;
        startPosition = character.transform.position;
        inBlackWorld = character.InBlackWorld;
        SetActiveChildren(false);
    }

    void OnTriggerEnter2D(Collider2D col)
    {
        // The flag blocks re-entry while a replay runs; DeactivateDuplicate clears it so the next
        // entry replays again.
        if (!isHandControllerActivated)
        {
            if (col.gameObject.tag.Equals("Character"))
            {
                ActivateDuplicate();
            }
        }
    }

    void Update()
    {
        float horizontal = 0;

        if (handController.currentAction == CharacterHandController.ControlType.LEFT)
        {
            horizontal = -1;
        }
        else if (handController.currentAction == CharacterHandController.ControlType.RIGHT)
        {
            horizontal = 1;
        }

        // Called every frame, even while the duplicate is inactive, with 0 when the action is
        // NONE.
        character.SetMovement(horizontal);
    }

    void ActivateDuplicate()
    {
        Character.Instance.inputFromPlayer = false;
        Character.Instance.mainCamera.target = character.transform;
        character.gameObject.SetActive(true);
        isHandControllerActivated = true;
        handController.Activate();
        // Children are shown only during a replay; Awake and DeactivateDuplicate hide them.
        SetActiveChildren(true);
        helpBubble.SetActive(false);
    }

    public void DeactivateTutorial()
    {
        gameObject.SetActive(false);
    }

    public void DeactivateDuplicate()
    {
        Character.Instance.inputFromPlayer = true;
        Character.Instance.mainCamera.target = Character.Instance.transform;
        character.gameObject.SetActive(false);
        isHandControllerActivated = false;
        character.transform.position = startPosition;
        character.InBlackWorld = inBlackWorld;
        SetActiveChildren(false);
        helpBubble.SetActive(true);
        helpBubble.GetComponent<Animation>().Play();
    }

    void SetActiveChildren(bool active)
    {
        for (int i = 0; i < transform.childCount; i++)
        {
            transform.GetChild(i).gameObject.SetActive(active);
        }
    }
}
