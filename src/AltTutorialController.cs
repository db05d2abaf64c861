/*
 * Holds the objects of the alt tutorial and moves them between two states. ResetTutorial hides
 * every child, replays the help bubble and shrinks the trajectory markers to zero. When
 * DetectCharacter.enableHint is raised, Update consumes it and ActivateTutorial turns on the
 * slow-motion area and the restart, reset and pass triggers, then grows the trajectory in. The
 * trigger scripts call ResetTutorial and ShowHideTrajectory and read the two time scales.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;

public class AltTutorialController : MonoBehaviour
{
    public GameObject helpBubble;
    public GameObject slowMotionArea;
    public GameObject tapHint;
    public GameObject restartTutorial;
    public GameObject holdRightHint;
    public GameObject momentumHint;
    public GameObject trajectory;
    public GameObject resetTimeScaleTrigger;
    public GameObject tutorialPassedTrigger;
    public float slowMotionTimeScale = 0.1f;
    public float followTrajectoryTimeScale = 0.2f;

    public float timer = 3f;
    private float timer_;
    private bool enableButton = true;
    public static bool enabledTutorialHint = false;

    void Awake()
    {
        timer_ = timer;
    }

    void ActivateTutorial()
    {
        // enabledTutorialHint is static, so it outlives this instance; this class never clears it.
        enabledTutorialHint = true;
        slowMotionArea.SetActive(true);       
        restartTutorial.SetActive(true);
        resetTimeScaleTrigger.SetActive(true);
        tutorialPassedTrigger.SetActive(true);
        helpBubble.SetActive(false);
        momentumHint.SetActive(false);
        StartCoroutine(ShowHideTrajectory(1f, true));        
    }

    public void ResetTutorial()
    {
        SetActiveChildren(false);
        helpBubble.SetActive(true);
        helpBubble.GetComponent<Animation>().Play();
        ResetTrajectory();
    }

    public void ResetTrajectory()
    {
        for (int i = 0; i < trajectory.transform.childCount; i++)
        {
            // Markers stay active at zero scale so that ShowHideTrajectory can grow them from
            // nothing.
            trajectory.transform.GetChild(i).localScale = Vector3.zero;
            trajectory.transform.GetChild(i).gameObject.SetActive(true);
        }
    }

    public IEnumerator ShowHideTrajectory(float animDuration, bool show)
    {
        trajectory.SetActive(true);
        Vector3 targetScale = Vector3.one * (show ? 1f : 0f);

        for (int i = 0; i < trajectory.transform.childCount; i++)
        {
            // Markers already at the target are skipped without waiting. With 10 changing markers
            // and animDuration 1, each grows over 0.1 s and the next starts 0.1 s later;
            // WaitForSeconds uses scaled time, so at a scale of 0.2 this takes five times as long
            // in real time.
            if (trajectory.transform.GetChild(i).localScale != targetScale)
            {
                trajectory.transform.GetChild(i).DOScale(targetScale, animDuration / trajectory.transform.childCount);
                yield return new WaitForSeconds(animDuration / trajectory.transform.childCount);
            }
        }        
    }

    void SetActiveChildren(bool active)
    {
        for (int i = 0; i < transform.childCount; i++)
        {
            transform.GetChild(i).gameObject.SetActive(active);
        }
    }

    void Update()
    {
        // Reading and clearing the static flag in the same step makes one detection run
        // ActivateTutorial once. With several controllers, only the first to update sees the flag.
        if (DetectCharacter.enableHint)
        {
            DetectCharacter.enableHint = false;
            ActivateTutorial();            
        }        
    }

    void FixedUpdate()
    {

    }
}
