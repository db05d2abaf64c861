/*
 * Drives the slow-motion step of the alt tutorial. Entering the trigger drops time to
 * slowMotionTimeScale and shows the tap and hold-right hints. A space press or touch swap while
 * still slowed moves to followTrajectoryTimeScale and hides the step; leaving without tapping
 * eases time back to 1 and resets the tutorial. ScaleTimeToRealtime and ScaleTime are static and
 * run on Character.Instance, so the ease keeps going after this object is deactivated.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;

public class AltSlowMotionTrigger : MonoBehaviour {

    public AltTutorialController tutorialController;
    public bool ovoInSlowMotion = false;

    private int tapHintFramesPerSecond;


    void OnTriggerEnter2D(Collider2D col)
    {
        if(col.gameObject.tag.Equals("Character"))
        {
            TimeUtil.SetTimeScaleAndChangeFixedTimeStep(tutorialController.slowMotionTimeScale);
            ovoInSlowMotion = true;
            tutorialController.tapHint.SetActive(true);
            // The hint's own frame rate is divided by the time scale so it looks normal in slow
            // motion, e.g. 12 fps at 0.1 becomes 120, on every entry alike.
            if (tapHintFramesPerSecond == 0)
                tapHintFramesPerSecond = tutorialController.tapHint.GetComponent<SVGImporter.SVGFrameAnimator>().framesPerSecond;
            tutorialController.tapHint.GetComponent<SVGImporter.SVGFrameAnimator>().framesPerSecond = (int)(tapHintFramesPerSecond / tutorialController.slowMotionTimeScale);
            tutorialController.holdRightHint.transform.localScale = Vector3.zero;
            tutorialController.holdRightHint.SetActive(true);
            // The hint grows from zero. At a time scale of 0.1 the 0.5 s tween lasts 0.05 scaled
            // seconds, which is about half a second of real time.
            tutorialController.holdRightHint.transform.DOScale(1f, 0.5f * tutorialController.slowMotionTimeScale);
        }
    }

    void OnTriggerExit2D(Collider2D col)
    {
        if (col.gameObject.tag.Equals("Character"))
        {
            // A successful tap clears ovoInSlowMotion and deactivates this trigger, so this reset
            // runs only when the character leaves without tapping.
            if(ovoInSlowMotion)
            {
                ScaleTimeToRealtime();
                ovoInSlowMotion = false;
                tutorialController.ResetTutorial();
            }
        }        
    }

    void Update()
    {
        // Update polls even before the character enters; the ovoInSlowMotion check makes presses
        // outside the slow zone do nothing.
        if (Character.Instance.inputFromPlayer)
        {
            if (Input.GetKeyDown(KeyCode.Space) || Character.Instance.TouchSwap())
            {
                if (ovoInSlowMotion)
                {
                    TimeUtil.SetTimeScaleAndChangeFixedTimeStep(tutorialController.followTrajectoryTimeScale);
                    ovoInSlowMotion = false;
                    // Deactivating this object stops both Update polling and the exit event, so
                    // the exit reset does not follow a tap.
                    gameObject.SetActive(false);
                    tutorialController.slowMotionArea.SetActive(false);
                    tutorialController.tapHint.SetActive(false);
                    tutorialController.holdRightHint.SetActive(false);
                }
            }
        }
    }


    // ScaleTimeToRealtime
    public static void ScaleTimeToRealtime()
    {
        // Pause Button Disable
        if (MobileMenu.Instance != null)
        {
            MobileMenu.Instance.pauseButton.GetComponent<UnityEngine.UI.Button>().enabled = false;
        }

        // Eases from the current time scale to 1 over one real second. The pause button stays
        // disabled until the callback turns it back on.
        Character.Instance.StartCoroutine(ScaleTime(Time.timeScale, 1f, 1f, new System.Action(() => {

            // Pause Button Enable
            if (MobileMenu.Instance != null)
            {
                MobileMenu.Instance.pauseButton.GetComponent<UnityEngine.UI.Button>().enabled = true;
            }
        })));
    }


    // ScaleTime
    public static IEnumerator ScaleTime(float start, float end, float time, System.Action onFinish)
    {
        // Scaled time runs slowly during the ease, so elapsed time is taken from
        // realtimeSinceStartup. For example, with start 0.1, end 1 and time 1, after 0.5 real
        // seconds the scale is 0.55.
        float lastTime = Time.realtimeSinceStartup;
        float timer = 0;
        while (timer < time)
        {
            TimeUtil.SetTimeScaleAndChangeFixedTimeStep(Mathf.Lerp(start, end, timer / time));
            timer += Time.realtimeSinceStartup - lastTime;
            lastTime = Time.realtimeSinceStartup;
            yield return new WaitForSecondsRealtime(0.01f);
        }

        // The loop exits without applying the final value, so end is set here and then onFinish
        // runs; onFinish must not be null.
        TimeUtil.SetTimeScaleAndChangeFixedTimeStep(end);
        onFinish();
    }
}
