/*
 * Drives the in-game control hints and the pause-button animations. It shows either a touch-stick
 * hint or a left/right buttons hint for the chosen control type, loops that hint with DOTween
 * sequences, and then plays a frame-animated tap hint after a delay equal to one loop of the hint.
 * SwitchControlHintAnimation should run before PlayTapAnimation, because it sets tapDelayTime,
 * which PlayTapAnimation reads. The pause-button methods scale a separate image in and out.
 * Several methods turn DOTween's default time-scale independence on only while they build tweens,
 * so those tweens ignore Unity's time scale, and then turn it back off.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class InGameUI :  MonoBehaviour {

    public GameObject controlButtons;
    public GameObject controlTouchStick;

    public ImageAnimation tapAnimator;
    public GameObject image_left;
    public GameObject image_right;

    /// <summary>
    /// Stays true across PauseTapAnimation and is cleared only by StopTapAnimation, which is how
    /// ContinueTapAnimationIfPaused tells a pause from a stop.
    /// </summary>
    public bool IsPlayingTapHintAnimation { get { return isPlayingTapHintAnimation; } }

    public GameObject pauseButton;
    public ImageAnimation tapAnimatorForPauseButton;
    /// <summary>
    /// While true, Update enables the pause tap animator and calls Play on it every frame;
    /// RevealPauseButton clears it.
    /// </summary>
    public bool tapAnimatorForPauseButtonIsPlaying = false;
    public RectTransform pauseButtonImage;
    bool isPlayingTapHintAnimation = false;
    /// <summary>
    /// Reset to false by HidePauseButton's callback, by ForceHidePauseButton and by Start; nothing
    /// in this class sets it to true.
    /// </summary>
    public bool touchedPauseArea = false;
    Sequence joystickHintAnimation;
    Sequence buttonsHintAnimation;
    Sequence tapHintAnimation;
    Sequence decreaseAnimation;
    Sequence hidePauseAnimation;
    /// <summary>
    /// Holds the length of one loop of the current control hint, taken from its Duration without
    /// loops, or 4 s for the accelerometer. It stays 0 until a hint has been chosen.
    /// </summary>
    float tapDelayTime = 0;

    static InGameUI instance;
    /// <summary>
    /// Falls back to FindObjectOfType when Awake has not yet set the field, so the property also
    /// works when read before this object's Awake.
    /// </summary>
    public static InGameUI Instance {
        get {
            if (instance == null) {
                instance = FindObjectOfType<InGameUI>();
            }
            return instance;
        }
    }
    /// <summary>
    /// Waits prependTime seconds, shrinks the pause image to zero over 0.7 s, then hides it and
    /// re-enables the plain pause button's image. Any earlier hide sequence is killed first, so
    /// only the newest one's callback runs.
    /// </summary>
    public void HidePauseButton(float prependTime) {
        DOTween.defaultTimeScaleIndependent = true;
        hidePauseAnimation.Kill();
        hidePauseAnimation = DOTween.Sequence();
        hidePauseAnimation.PrependInterval(prependTime);
        hidePauseAnimation.Append(pauseButtonImage.DOScale(Vector2.zero, 0.7f));
        hidePauseAnimation.AppendCallback(() => {
            touchedPauseArea = false;
            pauseButtonImage.GetComponent<Image>().enabled = false;
            pauseButton.GetComponent<Image>().enabled = true;
            hidePauseAnimation.SetAutoKill();
        });
        hidePauseAnimation.Play();
        // Restored straight after the sequence is built, since the flag only affects tweens
        // created while it is set.
        DOTween.defaultTimeScaleIndependent = false;
    }
    /// <summary>
    /// Hides with no delay and also disables the Button component, so the pause button stays
    /// unclickable after this. The pause tap animator is also shrunk to zero over 0.5 s.
    /// </summary>
    public void HidePauseButtonNoReappearance() { 
        HidePauseButton(0);
        pauseButton.GetComponent<Button>().enabled = false;
        tapAnimatorForPauseButton.transform.DOScale(0f, 0.5f);
    }
    /// <summary>
    /// Reaches the same end state as HidePauseButton's callback, but at once, with the image scale
    /// set straight to zero.
    /// </summary>
    public void ForceHidePauseButton() {
        touchedPauseArea = false;
        pauseButtonImage.GetComponent<Image>().enabled = false;
        pauseButton.GetComponent<Image>().enabled = true;
        pauseButtonImage.localScale = Vector3.zero;
    }
    public void RevealPauseButton(float duration) {
        // Completing a pending hide ends it without its callback, which could otherwise fire later
        // and disable the image this method is about to show.
        hidePauseAnimation.Complete();
        // The pause tap animator is stopped, rewound and disabled, and its flag is cleared so
        // Update does not restart it.
        tapAnimatorForPauseButton.Stop();
        tapAnimatorForPauseButton.JumpToFirstFrame();
        tapAnimatorForPauseButton.enabled = false;
        tapAnimatorForPauseButtonIsPlaying = false;
        // Starting from zero lets a positive duration grow the image to full size; a zero or
        // negative duration shows it at full size at once.
        pauseButtonImage.localScale = Vector3.zero;
        pauseButtonImage.GetComponent<Image>().enabled = true;
        if (duration > 0) {
            DOTween.defaultTimeScaleIndependent = true;
            pauseButtonImage.DOScale(Vector3.one, duration);
            DOTween.defaultTimeScaleIndependent = false;
        }
        else {
            pauseButtonImage.localScale = Vector3.one;
        }
    }
    /// <summary>
    /// Completing the hint sequences snaps them to their end state. The stick's scale is set back
    /// to one because StopPlayingHintAnimation's shrink tween leaves it at zero.
    /// </summary>
    void DisableAllControlImagesAndAnimation() {
        if (joystickHintAnimation != null) {
            joystickHintAnimation.Complete();
        }
        if (buttonsHintAnimation != null) {
            buttonsHintAnimation.Complete();
        }
        controlTouchStick.SetActive(false);
        controlButtons.SetActive(false);
        controlTouchStick.GetComponent<RectTransform>().localScale = Vector3.one;
    }
    /// <summary>
    /// Acts only on hints that are visible. The joystick hint is completed, and the stick then
    /// shrinks to zero over 0.7 s after a 0.2 s wait and is deactivated. The buttons hint is only
    /// completed, so the buttons stay shown.
    /// </summary>
    public void StopPlayingHintAnimation() {
        if (joystickHintAnimation != null && controlTouchStick.activeInHierarchy) {
            joystickHintAnimation.Complete();
            decreaseAnimation = DOTween.Sequence();
            decreaseAnimation.PrependInterval(0.2f);
            decreaseAnimation.Append(controlTouchStick.GetComponent<RectTransform>().DOScale(Vector2.zero, 0.7f).SetEase(Ease.Linear));
            decreaseAnimation.AppendCallback(() => {
                controlTouchStick.gameObject.SetActive(false);
                decreaseAnimation.SetAutoKill();
            });
            decreaseAnimation.Play();
        }
        

        if (buttonsHintAnimation != null && controlButtons.activeInHierarchy) {
            buttonsHintAnimation.Complete();
        }
    }
    void PlayJoystickHintAnimation(float prependAnimationTime) {
        controlTouchStick.SetActive(true);
        controlButtons.SetActive(false);
        RectTransform joystickBounds = controlTouchStick.GetComponent<RectTransform>();
        RectTransform joystick = controlTouchStick.transform.GetChild(0).GetComponent<RectTransform>();
        float animationDuration = 0.55f;
        joystickHintAnimation = DOTween.Sequence();
        joystickHintAnimation.PrependInterval(prependAnimationTime);
        // All targets are read from the start position when the sequence is built. With a start x
        // of 0, the frame moves to -66, then +66, then back to 0, while the knob moves to -20, +20
        // and 0, at 0.55 s per step.
        joystickHintAnimation.Append(joystickBounds.DOAnchorPosX(joystickBounds.anchoredPosition.x - 66, animationDuration));
        joystickHintAnimation.Join(joystick.DOAnchorPosX(joystick.anchoredPosition.x - 20, animationDuration));
        joystickHintAnimation.Append(joystickBounds.DOAnchorPosX(joystickBounds.anchoredPosition.x + 66, animationDuration));
        joystickHintAnimation.Join(joystick.DOAnchorPosX(joystick.anchoredPosition.x + 20, animationDuration));
        joystickHintAnimation.Append(joystickBounds.DOAnchorPosX(joystickBounds.anchoredPosition.x, animationDuration));
        joystickHintAnimation.Join(joystick.DOAnchorPosX(joystick.anchoredPosition.x, animationDuration));
        joystickHintAnimation.AppendInterval(1.5f);
        // The int.MaxValue loop count keeps the hint running until
        // DisableAllControlImagesAndAnimation or StopPlayingHintAnimation completes it.
        joystickHintAnimation.SetLoops(int.MaxValue);
        joystickHintAnimation.Play();
        // One loop includes the prepended interval; with a prepend of 1 this gives 1 + 3 × 0.55 +
        // 1.5 = 4.15 s, so the tap hint waits one full loop.
        tapDelayTime = joystickHintAnimation.Duration(false);
    }
    void PlayButtonsHintAnimation(float prependAnimationTime) {
        controlButtons.SetActive(true);
        controlTouchStick.SetActive(false);
        RectTransform[] buttonRects = controlButtons.GetComponentsInChildren<RectTransform>();
        RectTransform left = image_left.GetComponent<RectTransform>(); 
        RectTransform right = image_right.GetComponent<RectTransform>();
        // Both images pulse up to 1.28 times the left image's scale. Their return targets are read
        // at build time, so each one goes back to its own starting scale; for example, 1 grows to
        // 1.28 and returns to 1.
        Vector2 maxScale = left.localScale * 1.28f;
        var animationDuration = 0.5f;
        buttonsHintAnimation = DOTween.Sequence();
        buttonsHintAnimation.PrependInterval(prependAnimationTime);
        buttonsHintAnimation.Append(left.DOScale(maxScale, animationDuration));
        buttonsHintAnimation.Append(left.DOScale(left.localScale, animationDuration));
        buttonsHintAnimation.Append(right.DOScale(maxScale, animationDuration));
        buttonsHintAnimation.Append(right.DOScale(right.localScale, animationDuration));
        buttonsHintAnimation.AppendInterval(1.5f);
        buttonsHintAnimation.SetLoops(int.MaxValue);
        buttonsHintAnimation.Play();
        // One loop lasts the prepend plus 4 × 0.5 + 1.5, that is the prepend plus 3.5 s.
        tapDelayTime = buttonsHintAnimation.Duration(false);
    }
    /// <summary>
    /// Restarts the tap frame animation from its first frame at 40 frames per second with step 2,
    /// looping.
    /// </summary>
    void PlayTapHintAnimation() {
        tapAnimator.JumpToFirstFrame();
        tapAnimator.framesPerSecond = 40;
        tapAnimator.step = 2;
        tapAnimator.loopType = ImageAnimation.LoopType.LOOP;
        tapAnimator.Play();
    }
    public void PlayTapAnimation() {
        PlayTapAnimationWithDelay(tapDelayTime);
    }
    /// <summary>
    /// Only schedules the hint: the flag is set at once, and the animator starts after the delay
    /// through the sequence callback.
    /// </summary>
    void PlayTapAnimationWithDelay(float initialDelayTime) {
        isPlayingTapHintAnimation = true;
        tapHintAnimation = DOTween.Sequence();
        tapHintAnimation.PrependInterval(initialDelayTime);
        tapHintAnimation.AppendCallback(() => {
            PlayTapHintAnimation();
        });
        tapHintAnimation.Play(); 
    }
    public void PauseTapAnimation() {
        if (tapHintAnimation != null) {
            // Completing the pending sequence ends it without its callback, so it won't call Play
            // on the animator later.
            tapHintAnimation.Complete();
        }
        tapAnimator.Stop();
        tapAnimator.JumpToFirstFrame();
    }
    /// <summary>
    /// Resumes after a fixed 1.5 s, and only when the tap hint was paused rather than stopped.
    /// </summary>
    public void ContinueTapAnimationIfPaused() {
        if (isPlayingTapHintAnimation) {
            PlayTapAnimationWithDelay(1.5f);
        }
    }
    public void StopTapAnimation() {
        // Clearing the flag first keeps ContinueTapAnimationIfPaused from bringing the hint back.
        isPlayingTapHintAnimation = false;
        PauseTapAnimation();
    }
    /// <summary>
    /// Clears both hints, then starts the one for the given control type. The accelerometer shows
    /// no hint and sets a fixed 4 s tap delay.
    /// </summary>
    public void SwitchControlHintAnimation(Settings.ControlType control_type, float prependAnimationTime){
        DOTween.defaultTimeScaleIndependent = true;
        DisableAllControlImagesAndAnimation();
        switch (control_type)
        {
            case Settings.ControlType.BUTTONS:
                PlayButtonsHintAnimation(prependAnimationTime);
                break;
            case Settings.ControlType.ACCELEROMETER:
                DisableAllControlImagesAndAnimation();
                tapDelayTime = 4;
                break;
            case Settings.ControlType.TOUCH_STICK:
                PlayJoystickHintAnimation(prependAnimationTime);
                break;

            default:
                DisableAllControlImagesAndAnimation();
                break;
        }
        DOTween.defaultTimeScaleIndependent = false;
    }
    void Awake() {
        instance = this;
        tapAnimatorForPauseButton.timeScaleIndependent = true;
    }
    // Use this for initialization
    void Start () {
        // DataManager.Init runs before containedData is read; a controls value of 0 shows the
        // buttons. The pause image starts at scale zero until RevealPauseButton grows it.
        DataManager.Init();
        controlButtons.SetActive(DataManager.containedData.controls == 0);
        pauseButtonImage.GetComponent<RectTransform>().localScale = Vector2.zero;
        touchedPauseArea = false;
    }

    // Update is called once per frame
    void Update () {

        // Reads through Instance rather than this object's own fields.
        if (InGameUI.Instance.tapAnimatorForPauseButtonIsPlaying) {
            InGameUI.Instance.tapAnimatorForPauseButton.enabled = true;
            InGameUI.Instance.tapAnimatorForPauseButton.Play();
        }
     
    }

   
}
