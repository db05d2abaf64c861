/*
 * Handles keyboard and joystick shortcuts for a level. It hides the mouse cursor after
 * mouseMovingLength milliseconds without movement; F2/F1 or joystick buttons 7/6 step the
 * checkpoint index and respawn; R respawns and reloads the scene; Q quits; C respawns. Awake
 * caches the character and counts the Checkpoints children, and Start falls back to
 * CheckpointManager's children when no Checkpoints transform was assigned.
 */
using UnityEngine;
using System;

public class LevelController : MonoBehaviour
{

    public float timeScale = 1;
    private Canvas pauseCanvas;
    private Canvas mainCanvas;
    public double mouseMovingLength = 1000f;
    private bool enableCanvas = true;
    private GameObject music;
    public Transform Checkpoints;
    private Transform character;
    private int checkpointLenght;
    private DateTime mouseMovingStartTime;
    private ushort nextCheckpoint;

    void Start()
    {
        if (Checkpoints == null)
        {
            Checkpoints = CheckpointManager.Instance.transform;
            checkpointLenght = Checkpoints.transform.childCount;
        }
    }

    public void GoToNextCheckpoint()
    {
        // nextCheckpoint is not assigned in this class, so it stays 0 and the step is skipped only
        // when checkpointLenght is 0.
        if (nextCheckpoint != checkpointLenght)
        {
            CheckpointManager.Instance.LastCheckpoint++;
            character.GetComponent<Character>().Respawn();
        }
    }

    public void GoToPreviousCheckpoint()
    {

        CheckpointManager.Instance.LastCheckpoint--;
        character.GetComponent<Character>().Respawn();
    }

    public void Restart()
    {
        FindObjectOfType<Character>().Respawn();
        Application.LoadLevel(Application.loadedLevel);
    }

    void Awake()
    {
        // Awake runs before Start and Update, so the cached character transform is ready before
        // any checkpoint key is handled.
        character = FindObjectOfType<Character>().transform;
        if (Checkpoints != null)
        {
            checkpointLenght = Checkpoints.transform.childCount;
        }
        if (music != null)
        {
            music.gameObject.SetActive(false);
        }
        // Each canvas is looked up by name and stays null if that object is absent.
        if (GameObject.Find("PauseMenuCanvas"))
        {
            pauseCanvas = GameObject.Find("PauseMenuCanvas").GetComponent<Canvas>();
        }
        if (GameObject.Find("MainCanvas"))
        {
            mainCanvas = GameObject.Find("MainCanvas").GetComponent<Canvas>();
        }
    }

    void Update()
    {
        if (Input.GetAxis("Mouse X") != 0 || Input.GetAxis("Mouse Y") != 0)
        {
            Cursor.visible = true;
            // Any mouse movement shows the cursor and restarts the idle clock.
            // mouseMovingStartTime starts as DateTime.MinValue, so the cursor is hidden from the
            // first frame until the mouse moves.
            mouseMovingStartTime = System.DateTime.Now;
        }
        if ((System.DateTime.Now.Subtract(mouseMovingStartTime).TotalMilliseconds) >= mouseMovingLength)
        {
            Cursor.visible = false;
        }

        if (Input.GetKeyDown(KeyCode.F2) || Input.GetKeyDown(KeyCode.JoystickButton7))
        {
            GoToNextCheckpoint();
        }
        if (Input.GetKeyDown(KeyCode.F1) || Input.GetKeyDown(KeyCode.JoystickButton6))
        {
            GoToPreviousCheckpoint();
        }
        if (Input.GetKeyDown(KeyCode.R))
        {
            Restart();
        }
        if (Input.GetKeyDown(KeyCode.Q))
        {
            Application.Quit();
        }
        if (Input.GetKeyDown(KeyCode.C))
        {
            FindObjectOfType<Character>().Respawn();
        }

    }
}
