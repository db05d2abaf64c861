/*
 * Lays out a ring of level buttons along a golden-ratio spiral on a UI canvas, and lets the player
 * scroll them by turning a finger around a control circle. A single float, actualScrollValue,
 * drives everything. InputControl turns angle changes into scroll steps, and DoScroll adds them,
 * repositions every button, plays tick sounds and updates the level info animation. DoScrollEnd or
 * FocusOnButton then hand over to a DOTween tween, which eases the value onto a whole button and
 * fires LevelChangedEvent. Buttons are the direct children of this object, grouped into
 * amountOfButtonsCycles repeats of the level list, so a button index maps to a level by modulo
 * numLevels. SpiralRenderer reads the same geometry through GetRendererPoint.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using SVGImporter;
using UnityEngine;
using UnityEngine.UI;

public class Spiral : MonoBehaviour
{
    /// <summary>
    /// Number of times the level list repeats among the buttons; Awake divides buttons.Count by it,
    /// so it must be nonzero.
    /// </summary>
    [SerializeField] private int amountOfButtonsCycles;
    /// <summary>
    /// Quarter-turn sections spanned by the spiral position range 0..1; a position p lies in
    /// section floor(p * this).
    /// </summary>
    [SerializeField] private int amountOfGgoldenRatioSections;
    [SerializeField] private RectTransform mainCanvasRectTransform;
    [SerializeField] private RectTransform controlCircleAnchor;
    [SerializeField] private RectTransform spiralAnchor;
    [SerializeField] private SpiralRenderer spiralRenderer;
    /// <summary>
    /// Scroll units per degree of finger rotation around the control circle, applied before
    /// clamping to maxScrollStep.
    /// </summary>
    [SerializeField, Range(0, 1)] private float scrollSensitivity;
    [SerializeField] private float maxScrollStep;
    /// <summary>
    /// Buttons per spiral section; with 5 sections and a factor of 2, scrollStepBetweenButtons is 1
    /// / 10 = 0.1.
    /// </summary>
    [SerializeField] private float buttonsDistanceFactor;
    [SerializeField] private float firstScaleFactor;
    [SerializeField] private float secondScaleFactor;
    /// <summary>
    /// Bends progress inside a section: the fractional part f becomes f^(1/positionFactor), so a
    /// value of 1 keeps it linear.
    /// </summary>
    [SerializeField] private float positionFactor;
    [SerializeField] private float radius;
    /// <summary>
    /// Deceleration for release inertia, in scroll units per second squared; CalculateScrollInertia
    /// divides by it.
    /// </summary>
    [SerializeField] private float acceleration;
    /// <summary>
    /// Lower bound on the speed that sets the snap duration, so a slow release still reaches its
    /// button promptly.
    /// </summary>
    [SerializeField] private float magnetEffectSpeed;
    [SerializeField] private float autoScrollSpeed;
    /// <summary>
    /// How many buttons ahead of the selected one, counted forward with wrap-around, respond to a
    /// click by scrolling to themselves.
    /// </summary>
    [SerializeField] private int numClickableLevels;

    /// <summary>
    /// Focusing level n sets this to -n * scrollStepBetweenButtons, so moving toward higher button
    /// indices makes it more negative.
    /// </summary>
    private float actualScrollValue;
    private float previousTouchAngle;
    private float previousTotalAngle;
    /// <summary>
    /// Set to false once the scroll leaves a button's snap band, so the tick plays once when the
    /// scroll comes back within it.
    /// </summary>
    private bool hasPlayedSoundForCurrentButton = true;
    /// <summary>
    /// int.MaxValue marks that no reference point exists yet; HandleScrollSound seeds it on its
    /// first call.
    /// </summary>
    private float scrollValueLastTimePlayedSound = int.MaxValue;
    private bool allowInput = true;
    /// <summary>
    /// Whether the current touch has moved, and whether its Began killed a running tween; either
    /// one makes release snap to a button.
    /// </summary>
    private bool hasTouchMoved;
    private bool hasTouchStoppedTweenerScroll;

    /// <summary>
    /// Ring buffer of recent drag samples; their average speed gives the release inertia.
    /// </summary>
    private ScrollInfo scrollInfo;
    private Tweener scrollTweener;

    private Vector2 screenSpaceToCanvasSpace;
    private Vector2 previousTouchPosition;

    private List<GameObject> buttons;
    /// <summary>
    /// Distance in scroll units between neighbouring buttons, set in Awake.
    /// </summary>
    private float scrollStepBetweenButtons;

    /// <summary>
    /// Scroll value at the last layout; the tween setter compares against it to size the spiral
    /// wave.
    /// </summary>
    private float previousScrollValue;
    private int numLevels;

    #region secret code
    private const string DEBUG_CODE = "20142014";
    /// <summary>
    /// Holds the newest DEBUG_CODE.Length clicked digits for comparison with DEBUG_CODE.
    /// </summary>
    private Queue<string> pressedButtonsSeq = new Queue<string>(DEBUG_CODE.Length);
    public GameObject settingsDebugButton;
    #endregion

    public Button settingsButton;

    /// <summary>
    /// The last Spiral to run Awake; it is set there and not cleared in this class.
    /// </summary>
    public static Spiral Instance { get; private set; }

    public event Action<int> LevelChangedEvent;
    public event Action BeganScrollEvent;

    /// <summary>
    /// Gates drag and click handling and the settings button together; OnButtonClick turns it off
    /// when it opens a level preview.
    /// </summary>
    public void SetInputState(bool allowInput)
    {
        this.allowInput = allowInput;

        settingsButton.enabled = allowInput;
    }

    /// <summary>
    /// Maps time in 0..1 to a canvas point on the spiral, with the radius modulated by a sine wave
    /// for the animated line. Each completed section moves the arc centre by 0.38 of the current
    /// radius in that section's CenterDirection and shrinks the radius by 0.62. The angle turns
    /// centerAngle degrees per section. With 4 sections and positionFactor 1, time 0.6 gives gr
    /// 2.4, two shrinks and an angle of 180 - 90 * 2.4 = -36 degrees.
    /// </summary>
    public Vector2 GetRendererPoint(float time, float timeScaler, float sinHeight, float moveTime, float pow,
    float extraTimeScaler, bool modifySinHeight, Func<float, float> heightFunc, float centerAngle = 90)
    {
        
        float gr = amountOfGgoldenRatioSections * time;
        var gri = Mathf.FloorToInt(gr);
        // Only the fractional part is bent, so section boundaries stay at whole numbers.
        gr = gri + Mathf.Pow(gr - gri, 1 / positionFactor);

        var spiralPosition = spiralAnchor.anchoredPosition;
        var periodRadius = radius;

        for (int i = 0; i < gri; i++)
        {
            spiralPosition += CenterDirection(i + 1) * (periodRadius * 0.38f);
            periodRadius *= 0.62f;

            // Dividing by 0.62 while the radius is multiplied by 0.62 keeps the wave's absolute
            // size, radius * sinHeight, the same in every section.
            if (modifySinHeight)
                sinHeight /= 0.62f;
        }

        // The wave fades to nothing at time 1, the innermost end, and is scaled by
        // extraTimeScaler.
        sinHeight *= (1 - time) * extraTimeScaler;

        sinHeight *= heightFunc(time);

            float angle = 180 - centerAngle * gr;
        // timeScaler sets how many full sine periods span time 0..1 after the pow curve. moveTime
        // is added in radians and shifts the wave along the line.
        periodRadius *= (1 + Mathf.Sin(Mathf.Deg2Rad * Mathf.Pow(time,pow) * 360 * timeScaler + moveTime) * sinHeight);
        return spiralPosition + new Vector2(Mathf.Cos(Mathf.Deg2Rad * angle), Mathf.Sin(Mathf.Deg2Rad * angle)) * periodRadius;
    }

    private void Awake()
    {
        // InitButtons must run before numLevels, which divides the button count; with 24 buttons
        // and 2 cycles there are 12 levels.
        Instance = this;
        InitButtons();
        scrollStepBetweenButtons = 1f / (amountOfGgoldenRatioSections * buttonsDistanceFactor);
        numLevels = buttons.Count / amountOfButtonsCycles;

        // Keeps the level info animation in step whenever a tween or a focus call announces a new
        // level.
        LevelChangedEvent += (arg) => UpdateLevelInfoAnimation();
    }

    public void Start()
    {
        // Initializes DataManager if nothing has yet, since input and focus calls here read
        // DataManager.containedData.
        if (DataManager.IsInitialized == false)
            DataManager.Init();
    }

    public void UpdateState()
    {
        // Re-applies lock icons from the current unlock level; DoScroll(0) then lays the buttons
        // out again without moving them.
        UpdateLockedStateForButtons();
        DoScroll(0);
    }

    private void Update()
    {
        // Drag input is read only while input is allowed; OnButtonClick turns it off when opening
        // a preview.
        if (allowInput)
            InputControl();

        //test trick!
        if (Input.GetKeyDown(KeyCode.N) && DataManager.containedData.maxAvailableLevel < DataManager.LevelsCount - 1)
        {
            // N unlocks the next level, up to the last one, then relocks the buttons and jumps to
            // that level.
            DataManager.containedData.maxAvailableLevel += 1;
            UpdateLockedStateForButtons();
            FocusOnLastUnlockedButton();
        }
    }

    public void OnApplicationPause(bool pauseStatus)
    {
        // On resume, runs the release path so the scroll eases onto a whole button.
        if (pauseStatus == false)
            DoScrollEnd();
    }

    private void OnLevelChanged()
    {
        // Reports the level, not the button index, so listeners receive a value in 0..numLevels-1.
        if (LevelChangedEvent != null)
            LevelChangedEvent.Invoke(GetSelectedLevelIndex());
    }

    private void OnBeganScroll()
    {
        if (BeganScrollEvent != null)
            BeganScrollEvent.Invoke();
    }


    /// <summary>
    /// Returns the point's angle around the control circle's centre in degrees, 0..360,
    /// counter-clockwise from the right; a point straight below gives -90 + 360 = 270.
    /// </summary>
    private float GetTouchAngle(Vector2 pointOnControlCircle)
    {
        var angle = Mathf.Atan2(pointOnControlCircle.y, pointOnControlCircle.x) * Mathf.Rad2Deg;
        if (angle < 0)
            angle += 360;
        return angle;
    }


    private float GetScrollStep(float angleDiff)
    {
        // Clamps the step to ±maxScrollStep, so a large jump in angle within one frame moves the
        // scroll by at most one capped step.
        float scrollStep = angleDiff * scrollSensitivity;
        if (scrollStep > maxScrollStep)
            scrollStep = maxScrollStep;
        else if (scrollStep < -maxScrollStep)
            scrollStep = -maxScrollStep;

        return scrollStep;
    }

    private void InputControl()
    {
        // A frame with no touch reads the mouse instead.
        if (Input.touchCount == 0 && !Input.GetMouseButton(0) && !Input.GetMouseButtonUp(0))
            return;

        Vector2 position;
        float deltaTime;
        TouchPhase phase;

        // Only the first touch drives the spiral; extra fingers are ignored.
        if (Input.touchCount > 0)
        {
            var touch = Input.touches[0];
            position = touch.position;
            deltaTime = touch.deltaTime;
            phase = touch.phase;
        }
        else
        {
            position = Input.mousePosition;
            deltaTime = Time.deltaTime;
            // Mouse input gets a synthesized phase: release ends, press begins, and otherwise the
            // phase is Stationary or Moved by comparison with last frame's position.
            if (Input.GetMouseButtonUp(0))
                phase = TouchPhase.Ended;
            else if (Input.GetMouseButtonDown(0))
                phase = TouchPhase.Began;
            else
                phase = position == previousTouchPosition ? TouchPhase.Stationary : TouchPhase.Moved;
        }

        // The touch is taken relative to screen centre, scaled into canvas units and then made
        // relative to the control circle; on a 1080-pixel-wide screen with a 540-unit canvas, each
        // pixel is 0.5 units.
        var point = position - new Vector2(Screen.width / 2f, Screen.height / 2f);
        //screen space to canvas space
        screenSpaceToCanvasSpace = new Vector2(mainCanvasRectTransform.sizeDelta.x / Screen.width,
                                               mainCanvasRectTransform.sizeDelta.y / Screen.height);
        var pointOnCanvas = new Vector2(point.x * screenSpaceToCanvasSpace.x,
                                        point.y * screenSpaceToCanvasSpace.y);

        var pointOnControlCircle = new Vector2(pointOnCanvas.x - controlCircleAnchor.anchoredPosition.x,
                                               pointOnCanvas.y - controlCircleAnchor.anchoredPosition.y);
        var touchAngle = GetTouchAngle(pointOnControlCircle);

        switch (phase)
        {
            case TouchPhase.Began:
                hasTouchMoved = false;

                // Touching stops a running auto-scroll, and its OnKill clears scrollTweener and
                // reports the level. The flag lets a tap that halted a tween still snap on
                // release.
                if (scrollTweener != null)
                {
                    scrollTweener.Kill();
                    hasTouchStoppedTweenerScroll = true;
                }
                else
                {
                    hasTouchStoppedTweenerScroll = false;
                }

                previousTouchAngle = touchAngle;
                break;

            case TouchPhase.Stationary:
                // A zero-time sample is skipped by GetAverageSpeed but still overwrites an old
                // one, so holding still for ten frames leaves no speed and the release has no
                // inertia.
                scrollInfo.Update(0, 0);
                break;
            case TouchPhase.Moved:
                if (!hasTouchMoved)
                    OnBeganScroll();

                hasTouchMoved = true;

                // Positive when the finger turns clockwise, which increases actualScrollValue. The
                // wrap step turns a jump from 1 to 359 degrees (-358) into +2.
                var angleDiff = previousTouchAngle - touchAngle;
                if (Mathf.Abs(angleDiff) > 180)//from 359 to 1, for example
                    angleDiff -= Mathf.Sign(angleDiff) * 360;

                var scrollStep = GetScrollStep(angleDiff);
                // The step is stored with its frame time so that the release can derive a speed.
                scrollInfo.Update(scrollStep, deltaTime);

                DoScroll(scrollStep);
                break;

            case TouchPhase.Ended:
                // A plain tap leaves the scroll where it is so OnButtonClick can act; only a drag,
                // or a tap that stopped a tween, snaps.
                if (hasTouchMoved || hasTouchStoppedTweenerScroll)
                {
                    DoScrollEnd();
                }
                scrollInfo.Clear();
                break;
        }

        // Stored for the next frame's angle difference and mouse phase test.
        previousTouchAngle = touchAngle;
        previousTouchPosition = position;
    }


    public void DoScrollEnd()
    {
        float endingScrollDuration, endingScrollValue;
        // Inertia chooses the target and the duration; OutQuad then eases the value there.
        CalculateScrollInertia(out endingScrollDuration, out endingScrollValue);
        DoAutoScroll(endingScrollValue, endingScrollDuration, Ease.OutQuad);
    }

    /// <summary>
    /// Projects where the scroll would stop under constant deceleration, rounds that to a whole
    /// button and picks a duration. With speed 0.5, acceleration 1 and step 0.1, the time is 0.5 s
    /// and the travel is 0.5 * 0.5 - 1 * 0.25 / 2 = 0.125. From 0.03, the target 0.155 rounds to
    /// button 2 at 0.2, and the duration is |0.2 - 0.03| * 2 / max(0.5, magnetEffectSpeed).
    /// </summary>
    private void CalculateScrollInertia(out float endingScrollDuration, out float endingScrollValue)
    {
        var avgSpeed = scrollInfo.GetAverageSpeed();

        endingScrollDuration = Math.Abs(avgSpeed / acceleration);
        endingScrollValue = actualScrollValue + avgSpeed * endingScrollDuration -
                            (Mathf.Sign(avgSpeed) * acceleration * endingScrollDuration * endingScrollDuration) / 2f;


        // Convert.ToInt32 rounds to the nearest integer with ties to even, so 2.5 buttons becomes
        // 2.
        int buttonIndex = Convert.ToInt32(endingScrollValue/scrollStepBetweenButtons);
        endingScrollValue = buttonIndex * scrollStepBetweenButtons;

        var magnetEffectSpeedModule = Mathf.Max(Mathf.Abs(avgSpeed), magnetEffectSpeed);
        // Twice the distance over the speed matches a linear slow-down from that speed to zero; a
        // near-zero release uses magnetEffectSpeed instead.
        endingScrollDuration = Mathf.Abs((endingScrollValue - actualScrollValue) * 2 / magnetEffectSpeedModule);
    }

    /// <summary>
    /// Adds scrollStep, places every button on the spiral from its wrapped position, then refreshes
    /// sound and level info; DoScroll(0) is used throughout to re-layout without moving.
    /// </summary>
    private void DoScroll(float scrollStep)
    {
        actualScrollValue += scrollStep;
        spiralRenderer.UpdateHeight(Mathf.Abs(scrollStep));
        spiralRenderer.moveTime = -actualScrollValue * spiralRenderer.speedMultiplier;

        for (int i = 0; i < buttons.Count; i++)
        {
            // Button i starts i steps ahead of the scroll. With 20 buttons, step 0.1 and scroll
            // -0.5, button 3 starts at -0.2, below -0.1, so the loop below moves it to -0.5 + 1 +
            // 0.2 + 0.3 = 1.0. Button 17 starts at 1.2, its backward value -0.8 is rejected, and
            // it stays at 1.2, where UpdateButtonPosition gives it zero scale.
            var forwardButtonPosition = actualScrollValue + i * scrollStepBetweenButtons;

            // Past the end, the button is tried on the other side of the ring by counting back
            // from the scroll; that value is kept only if it is above -0.1.
            if (forwardButtonPosition > 1)
            {
                var backwardButtonPosition = actualScrollValue - (buttons.Count - i) * scrollStepBetweenButtons;
                if (backwardButtonPosition > -0.1f)
                {
                    forwardButtonPosition = backwardButtonPosition;

                    int cycleIndex = 1;
                    while (forwardButtonPosition > 1)
                    {
                        // Each further cycle subtracts 1 plus two extra steps, until the value is
                        // at most 1.
                        forwardButtonPosition = actualScrollValue - cycleIndex - scrollStepBetweenButtons * (cycleIndex * 2)
                                             - (buttons.Count - i) * scrollStepBetweenButtons;
                        cycleIndex += 1;
                    }
                }
            }

            int cycleIndex2 = 1;
            // Buttons behind the start are pushed ahead by 1 plus two steps per cycle, until the
            // value is at least -0.1.
            while (forwardButtonPosition < -0.1f)
            {
                forwardButtonPosition = actualScrollValue + cycleIndex2
                                     + (scrollStepBetweenButtons * (cycleIndex2 * 2)) + i * scrollStepBetweenButtons;
                cycleIndex2 += 1;
            }

            // On iPad, buttons just behind the start are placed 1.7 times farther back.
            if (forwardButtonPosition < 0 && MobileMenu.Instance.IsIPad)
                forwardButtonPosition *= 1.7f;

            UpdateButtonPosition(buttons[i].GetComponent<RectTransform>(), forwardButtonPosition);
            previousScrollValue = actualScrollValue;
        }
        
        // Sound and level info are refreshed from the new scroll value after every layout.
        HandleScrollSound();
        UpdateLevelInfoAnimation();
    }

    /// <summary>
    /// Plays the spiral tick when the scroll comes back within a fifth of a step of a button after
    /// leaving that band. It also plays the tick, with false, each time the scroll has moved more
    /// than one step since the last tick. With step 0.1 the band is ±0.02.
    /// </summary>
    private void HandleScrollSound()
    {
        var scrollDeviation = Mathf.Abs(GetScrollDeviationFromCurrentButton());

        if (scrollDeviation > scrollStepBetweenButtons / 5f && hasPlayedSoundForCurrentButton)
            hasPlayedSoundForCurrentButton = false;
        
        if (scrollDeviation < scrollStepBetweenButtons / 5f && hasPlayedSoundForCurrentButton == false)
        {
            SoundManager.Instance.PlaySoundEffect("spiral");
            scrollValueLastTimePlayedSound = actualScrollValue;
            hasPlayedSoundForCurrentButton = true;
        }

        if (scrollValueLastTimePlayedSound < int.MaxValue)
        {
            if (Mathf.Abs(scrollValueLastTimePlayedSound - actualScrollValue) > scrollStepBetweenButtons)
            {
                SoundManager.Instance.PlaySoundEffect("spiral", false);
                scrollValueLastTimePlayedSound = actualScrollValue;
            }
        }
        // First call only: seeds the reference point with the current scroll.
        if (scrollValueLastTimePlayedSound == int.MaxValue)
            scrollValueLastTimePlayedSound = actualScrollValue;
    }

    /// <summary>
    /// Blends the level info between the selected level and the neighbour the scroll leans toward.
    /// The neighbour wraps, so level 0 leaning back with 12 levels gives (0 - 1 + 12) % 12 = 11.
    /// Progress is the distance from the selected button in steps: 0 at a button and 0.5 halfway.
    /// </summary>
    private void UpdateLevelInfoAnimation()
    {
        var scrollDeviation = GetScrollDeviationFromCurrentButton();
        int firstLevelIndex = GetSelectedLevelIndex();
        int secondLevelIndex = (firstLevelIndex + Math.Sign(scrollDeviation) + numLevels) % numLevels;

        var animationTransitionPercentage = Mathf.Abs(scrollDeviation) / scrollStepBetweenButtons;
        if (DataManager.IsAllSymbolsCollected(firstLevelIndex) && DataManager.IsAllSymbolsCollected(secondLevelIndex))
        {
            // When both levels are complete, the halfway point maps to 1, and a single level is
            // passed with -1 as the other argument.
            animationTransitionPercentage *= 2;
            
            if (animationTransitionPercentage < 1)
            {
                LevelInfoAnimationController.Instance.SetAnimationProgress(1 - animationTransitionPercentage,
                                                                           firstLevelIndex,
                                                                           -1,
                                                                           false);
            }
            else
            {
                LevelInfoAnimationController.Instance.SetAnimationProgress(animationTransitionPercentage - 1,
                                                                           secondLevelIndex,
                                                                           -1,
                                                                           false);
            }
        }
        else if (DataManager.IsAllSymbolsCollected(firstLevelIndex))
        {
            // Only the selected level is complete, so progress is 1 at its button and drops as the
            // scroll leaves it.
            LevelInfoAnimationController.Instance.SetAnimationProgress(1 - animationTransitionPercentage,
                                                                       firstLevelIndex,
                                                                       secondLevelIndex,
                                                                       true);
        }
        else if (DataManager.IsAllSymbolsCollected(secondLevelIndex))
        {
            // Only the neighbour is complete, so progress grows as the scroll approaches it.
            LevelInfoAnimationController.Instance.SetAnimationProgress(animationTransitionPercentage,
                                                                       secondLevelIndex,
                                                                       firstLevelIndex,
                                                                       true);
        }
        else
        {
            // Neither level is complete: progress is 0, with the selected level in both slots.
            LevelInfoAnimationController.Instance.SetAnimationProgress(0,
                                                                       firstLevelIndex,
                                                                       firstLevelIndex,
                                                                       true);
        }
    }

    /// <summary>
    /// Scale shrinks with distance along the spiral and is zero from position 1 on. At 0 it is
    /// firstScaleFactor; at 0.5, with 4 sections and secondScaleFactor 1, it is 0.5 *
    /// firstScaleFactor * 0.62^2.
    /// </summary>
    private void UpdateButtonPosition(RectTransform button, float positionValue)
    {
        var scale = Vector3.one * (1 - positionValue) * firstScaleFactor
                  * Mathf.Pow(0.62f, amountOfGgoldenRatioSections * positionValue * secondScaleFactor);
        if (scale.x < 0)
            scale = Vector3.zero;
        button.transform.localScale = scale;

        button.anchoredPosition = GetButtonPosition(positionValue);
        // The button's object name shows its current spiral position.
        button.name = positionValue.ToString();
    }

    /// <summary>
    /// Direction in which the arc centre moves when the given 1-based section is completed. The
    /// loop brings the number into 1..4, giving up, right, down and left for 1, 2, 3 and 4, then
    /// repeating, so section 6 moves right.
    /// </summary>
    private Vector2 CenterDirection(int section)
    {
        for (; section > 4; section -= 4)
            { };
        if (section % 4 == 0)
            return Vector2.left;
        if (section % 3 == 0)
            return Vector2.down;
        if (section % 2 == 0)
            return Vector2.right;
        return Vector2.up;
    }

    //https://upload.wikimedia.org/wikipedia/commons/0/04/GoldenRec.svg -- 500px - 152px - 62.4px
    private Vector2 GetButtonPosition(float positionValue)
    {
        // Same geometry as GetRendererPoint without the wave, at a fixed quarter turn per section.
        // With 4 sections and radius 100, position 0.5 gives gr 2. The centre moves up 38 and
        // right 23.56 and the radius becomes 38.44, so the angle of 0 puts the button 38.44 to the
        // right of that centre.
        float gr = amountOfGgoldenRatioSections * positionValue;
        var gri = Mathf.FloorToInt(gr);
        gr = gri + Mathf.Pow(gr - gri, 1 / positionFactor);

        var periodRadius = radius;

        var spiralPosition = spiralAnchor.anchoredPosition;

        for (int i = 0; i < gri; i++)
        {
            spiralPosition += CenterDirection(i + 1) * (periodRadius * 0.38f);
            periodRadius *= 0.62f;
        }

        int centerAngle = 90;
        float angle = 180 - centerAngle * gr;
        spiralPosition += new Vector2(Mathf.Cos(Mathf.Deg2Rad * angle), Mathf.Sin(Mathf.Deg2Rad * angle)) * periodRadius;

        return spiralPosition;
    }

    #region view methods
    /// <summary>
    /// Buttons whose level index is at most maxAvailableLevel are the unlocked ones, so this jumps
    /// to the highest of them.
    /// </summary>
    public void FocusOnLastUnlockedButton()
    {
        FocusOnLevel(DataManager.containedData.maxAvailableLevel);
    }

    public void FocusOnLevel(int level)
    {
        // Jumps without a tween. Resetting the sound reference keeps the jump distance from
        // triggering the drift tick; layout and LevelChangedEvent follow.
        actualScrollValue = -level * scrollStepBetweenButtons;
        scrollValueLastTimePlayedSound = actualScrollValue;
        DoScroll(0);
        OnLevelChanged();
    }

    /// <summary>
    /// In each cycle, locks every button whose index within the cycle exceeds maxAvailableLevel.
    /// With 12 levels per cycle and maxAvailableLevel 3, cycle 1 keeps buttons 12..15 open and
    /// locks 16..23.
    /// </summary>
    public void UpdateLockedStateForButtons()
    {
        for (int i = 0; i < amountOfButtonsCycles; i++)
        {
            int lvlsInCycle = buttons.Count / amountOfButtonsCycles;
            int lockIndex = i * lvlsInCycle + DataManager.containedData.maxAvailableLevel;

            for (int j = i * lvlsInCycle; j < (i + 1) * lvlsInCycle; j++)
            {
                bool shouldLock = j > lockIndex;
                SetLockStateForButton(buttons[j], shouldLock);
            }
        }
    }

    private void SetLockStateForButton(GameObject button, bool lockState)
    {
        // An unlocked button shows its first child's SVG image; a locked one shows that child's
        // own first child instead.
        button.transform.GetChild(0).GetComponent<SVGImage>().enabled = !lockState;
        button.transform.GetChild(0).GetChild(0).gameObject.SetActive(lockState);
    }

    private void InitButtons()
    {
        buttons = new List<GameObject>();
        // Every direct child, in hierarchy order, is treated as a button, so the child order sets
        // the button indices.
        foreach (Transform button in transform)
            buttons.Add(button.gameObject);
    }

    private int GetSelectedButtonIndex()
    {
        // Rounds to the nearest button and then wraps, since C# % keeps the sign. With 24 buttons,
        // step 0.1 and scroll 0.25, -2.5 rounds to -2, and -2 % 24 = -2 becomes 22.
        var buttonIndex = Convert.ToInt32(-actualScrollValue / scrollStepBetweenButtons);
        var modButtonIndex = buttonIndex % buttons.Count;

        if (modButtonIndex < 0)
            modButtonIndex += buttons.Count;

        return modButtonIndex;
    }

    public int GetSelectedLevelIndex()
    {
        return GetSelectedButtonIndex() % numLevels;
    }

    private float GetScrollDeviationFromCurrentButton()
    {
        // Signed offset from the nearest button in scroll units, from -step/2 to step/2; a
        // positive value means the scroll has passed that button toward the next index.
        var accumulatedScrollStep = -actualScrollValue;

        var buttonIndex = Convert.ToInt32(accumulatedScrollStep / scrollStepBetweenButtons);
        return accumulatedScrollStep - buttonIndex * scrollStepBetweenButtons;
    }

    private int CalcButtonIndicesDiff(int index1, int index2)
    {
        // Forward distance with wrap-around: with 24 buttons, going from 22 to 1 is 24 - 22 + 1 =
        // 3, and equal indices give 0.
        return index1 <= index2 ?
               index2 - index1 :
               buttons.Count - index1 + index2;
    }

    private bool IsButtonClickable(int buttonIndex)
    {
        var diff = CalcButtonIndicesDiff(GetSelectedButtonIndex(), buttonIndex);
        return diff < numClickableLevels;
    }

    private void FocusOnButton(int buttonIndex)
    {
        OnBeganScroll();

        var diff = CalcButtonIndicesDiff(GetSelectedButtonIndex(), buttonIndex);

        // Subtracting the current deviation lands exactly on the target button. Higher indices lie
        // at lower scroll values, hence the minus on the next line.
        var buttonPositionDelta = diff * scrollStepBetweenButtons - GetScrollDeviationFromCurrentButton();

        var endingScrollValue = actualScrollValue - buttonPositionDelta;
        // The duration is one step's time, whatever the number of buttons crossed.
        float tweeningDuration = scrollStepBetweenButtons / autoScrollSpeed;

        DoAutoScroll(endingScrollValue, tweeningDuration, Ease.OutQuad);
    }
    
    private void DoAutoScroll(float scrollValue, float scrollDuration, Ease easeType)
    {
        // The tween drives the scroll through DoScroll, so sounds, positions and level info stay
        // in sync. A scroll still running is stopped first, so only one tween drives the scroll.
        if (scrollTweener != null)
            scrollTweener.Kill();
        scrollTweener = DOTween.To(() => actualScrollValue,
                                   x =>
                                   {
                                       actualScrollValue = x;
                                       // The setter sizes the wave from the change since the last
                                       // layout, before DoScroll(0) redraws everything.
                                       spiralRenderer.UpdateHeight(Mathf.Abs(previousScrollValue - actualScrollValue));
                                       spiralRenderer.moveTime = -actualScrollValue * spiralRenderer.speedMultiplier;
                                       DoScroll(0);
                                   }, scrollValue, scrollDuration)
                                   .SetEase(easeType);
        scrollTweener.OnComplete(delegate
        {
            scrollTweener = null;
            spiralRenderer.UpdateHeight(0);
            OnLevelChanged();
        }).OnKill(delegate
        {
            // A completed tween is then auto-killed: OnComplete has already settled it.
            if (scrollTweener == null)
                return;
            scrollTweener = null;
            spiralRenderer.UpdateHeight(0);
            OnLevelChanged();
        });
    }
    #endregion

    public void OnButtonClick(GameObject buttonObj)
    {
        // Clicks are ignored while SetInputState(false) is in effect.
        if (allowInput == false)
            return;

        var buttonIndex = buttons.IndexOf(buttonObj);
        // A button's level repeats every numLevels buttons, so with 12 levels, buttons 3 and 15
        // open the same level.
        var levelIndex = buttonIndex % numLevels;

        #region konami code
        // Each click appends the last digit of the one-based level number, so level index 9 adds
        // 0; the queue keeps only the newest DEBUG_CODE.Length digits.
        pressedButtonsSeq.Enqueue( ( ( levelIndex + 1) % 10).ToString() );
        if (pressedButtonsSeq.Count > DEBUG_CODE.Length)
            pressedButtonsSeq.Dequeue();
        var str = string.Concat(pressedButtonsSeq.ToArray());
        // A match activates the debug settings button, sets isDebug and calls UpdateLocalDataFile.
        if (str.Equals(DEBUG_CODE))
        {
            settingsDebugButton.SetActive(true);
            DataManager.containedData.isDebug = true;
            DataManager.UpdateLocalDataFile();
        }            
        #endregion

        // Clicking the selected button opens its preview only if its level is unlocked; clicking a
        // nearby button ahead scrolls to that button instead.
        if (buttonIndex == GetSelectedButtonIndex())
        {
            if (levelIndex <= DataManager.containedData.maxAvailableLevel)
            {
                // Input stays off until SetInputState(true) is called again.
                SetInputState(false);
                SoundManager.Instance.PlaySoundEffect("button");
                MobileMenu.Instance.ShowLevelPreviewScreen(levelIndex);
            }
        }
        else if (IsButtonClickable(buttonIndex))
        {
            FocusOnButton(buttonIndex);
        }
    }

    public void FocusOnNextLevel()
    {
        // Wraps from the last button to the first.
        FocusOnButton((GetSelectedButtonIndex() + 1) % buttons.Count);
    }

    /// <summary>
    /// Ring buffer of the last ten (step, frame time) drag samples, stored as the x and y of a
    /// Vector2; the array is created on first use. It is a mutable struct held in a field, so its
    /// methods change that field in place.
    /// </summary>
    private struct ScrollInfo
    {
        private int index;
        private Vector2[] data;

        public void Update(float scrollStep, float deltaTime)
        {
            if (data == null || data.Length == 0)
                data = new Vector2[10];

            data[index++] = new Vector2(scrollStep, deltaTime);
            if (index >= data.Length)
                index = 0;
        }

        public float GetAverageSpeed()
        {
            var validSampleCount = 0;
            float sum = 0;

            if (data != null)
            {
                foreach (var pair in data)
                {
                    var safe_dt = pair.y;
                    // Skips empty slots and zero-time Stationary samples. Steps of 0.02 and 0.01
                    // over 0.016 s average to (1.25 + 0.625) / 2 = 0.9375 units per second.
                    if (safe_dt > float.Epsilon)
                    {
                        sum += pair.x/safe_dt;
                        validSampleCount++;
                    }
                }
            }

            if (validSampleCount > 0)
                return sum/validSampleCount;

            return 0f;
        }

        public void Clear()
        {
            data = new Vector2[10];
            index = 0;
        }
    }
}
