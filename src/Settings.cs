/*
 * Drives a settings menu: it switches between tabbed sections and runs a picker of three
 * control-type cards with a looping demo animation for the focused card. ActivateSection shows one
 * section, swaps its tab button's highlight, and starts the card layout whenever the first section
 * is shown. FastSwitchControlType places the cards at once, while SwitchControlType tweens them
 * over animationTime and also stores the choice in DataManager. Both go through StopAllAnimations
 * and then ControlSequence, which share the sequence and tapAnimator fields. Start restores the
 * saved choice and, on the first-launch select-controls screen, hides navigation until
 * HideFirstLaunchSelectControlsScreen brings it back.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;

public class Settings : MonoBehaviour
{
    private static Settings instance;
    /// <summary>
    /// Returns the instance Awake stored, or searches the scene once if Awake has not run yet.
    /// </summary>
    public static Settings Instance
    {
        get
        {
            if (instance == null)
            {
                instance = FindObjectOfType<Settings>();
            }
            return instance;
        }
    }

    public enum ControlType    { NONE = -1, BUTTONS = 0, ACCELEROMETER = 1, TOUCH_STICK = 2}
    /// <summary>
    /// Static, so the current choice is shared across scenes. NONE means no card is focused.
    /// </summary>
    public static ControlType controlType;


    /// <summary>
    /// Duration of the card tweens. It is also the delay at the start of each demo sequence, so the
    /// demo starts after the cards settle.
    /// </summary>
    [Range(0.1f, 1f)]    private float animationTime = 0.6f;

    public Transform tiltControlsGraphics;
    public RectTransform joystick;
    /// <summary>
    /// Expected to hold at least two button graphics; the BUTTONS demo pulses index 1, then index
    /// 0.
    /// </summary>
    public RectTransform[] controlButtons;

    GameObject activeSection;
    public GameObject[] sections;
    public GameObject controlsSection;
    public GameObject buttonsPanel;
    public GameObject[] buttons;
    public GameObject backButton;
    public GameObject confirmControlTypeButton;
    public GameObject debugSectionButton;
    /// <summary>
    /// The three cards, indexed like ControlType: 0 buttons, 1 accelerometer, 2 touch stick.
    /// </summary>
    public RectTransform[] controlTypes;
    public RectTransform controlTypeFocus;
    public GameObject chooseControlModeText;


    /// <summary>
    /// The one looping demo sequence. A new one replaces it on each ControlSequence call, after
    /// StopAllAnimations has completed the old one.
    /// </summary>
    Sequence sequence;


    ImageAnimation tapAnimator;

    float startAnimationTime;
    bool isInitialized;
    bool isInSwitchControlType;

    /// <summary>
    /// typeIndex must be 0, 1 or 2, because the card is looked up before the switch and -1 would
    /// index out of range. The sequence is built in a window where DOTween's default is set to
    /// ignore Time.timeScale, so the demo also plays while the game is paused. The default is then
    /// reset so tweens created elsewhere are not affected.
    /// </summary>
    private void ControlSequence(int typeIndex)
    {
        tapAnimator = controlTypes[typeIndex].GetComponentInChildren<ImageAnimation>();
        tapAnimator.timeScaleIndependent = true;
        DOTween.defaultTimeScaleIndependent = true;
        switch (typeIndex)
        {
            case 0:
                sequence = DOTween.Sequence();
                // The prepended interval belongs to the sequence, so every loop waits
                // animationTime before the demo repeats.
                sequence.PrependInterval(animationTime);
                // Each button grows from 25 to 32 units and back, 0.25 s each way: button 1 first,
                // then button 0, for 1 s of pulsing.
                sequence.Append(controlButtons[1].DOSizeDelta(Vector2.one * 32f, 0.25f));
                sequence.Append(controlButtons[1].DOSizeDelta(Vector2.one * 25f, 0.25f));
                sequence.Append(controlButtons[0].DOSizeDelta(Vector2.one * 32f, 0.25f));
                sequence.Append(controlButtons[0].DOSizeDelta(Vector2.one * 25f, 0.25f));
                sequence.AppendCallback(() => { tapAnimator.JumpToFirstFrame(); tapAnimator.Play(); });
                sequence.AppendInterval(1.2f);
                // int.MaxValue loops keeps the demo repeating until StopAllAnimations completes
                // it.
                sequence.SetLoops(int.MaxValue);
                sequence.Play();
                break;
            case 1:
                sequence = DOTween.Sequence();
                sequence.PrependInterval(animationTime);
                // Tilts to +15 degrees, then -8 degrees (0.4 s each), fires the tap animation, and
                // returns to level in 0.25 s.
                sequence.Append(tiltControlsGraphics.DORotate(Vector3.forward * 15f, 0.4f));
                sequence.Append(tiltControlsGraphics.DORotate(Vector3.forward * -8f, 0.4f));
                sequence.AppendCallback(() => { tapAnimator.JumpToFirstFrame(); tapAnimator.Play(); });
                sequence.Append(tiltControlsGraphics.DORotate(Vector3.zero, 0.25f));
                sequence.AppendInterval(1.2f);
                sequence.SetLoops(int.MaxValue);
                sequence.Play();
                break;
            case 2:
                sequence = DOTween.Sequence();
                sequence.PrependInterval(animationTime);
                // The stick base moves left to x = -77, right to -33, then back to -55, the
                // midpoint of the two. Each move is joined with its first child (the knob)
                // shifting to -7, +7, then 0, so the knob leads the drag.
                sequence.Append(joystick.DOAnchorPos(new Vector2(-77f, -28f), 0.35f));
                sequence.Join(joystick.GetChild(0).GetComponent<RectTransform>().DOAnchorPos(new Vector2(-7f, 0f), 0.35f));
                sequence.Append(joystick.DOAnchorPos(new Vector2(-33f, -28f), 0.35f));
                sequence.Join(joystick.GetChild(0).GetComponent<RectTransform>().DOAnchorPos(new Vector2(7f, 0f), 0.35f));
                sequence.Append(joystick.DOAnchorPos(new Vector2(-55f, -28f), 0.35f));
                sequence.Join(joystick.GetChild(0).GetComponent<RectTransform>().DOAnchorPos(new Vector2(0f, 0f), 0.35f));
                sequence.AppendCallback(() => { tapAnimator.JumpToFirstFrame(); tapAnimator.Play(); });
                sequence.AppendInterval(1.5f);
                sequence.SetLoops(int.MaxValue);
                sequence.Play();
                break;
        }
        DOTween.defaultTimeScaleIndependent = false;
    }



    /// <summary>
    /// Applies the same layout as SwitchControlType at once, with no tweens. Only x is changed, and
    /// each card keeps its y. For example, with index 0 card 0 is scaled 1.85 at x = -400 and card
    /// 1 is pushed from 0 to 60 to make room. Index 2 mirrors this, with card 2 at 400 and card 1
    /// at -60. -1 spaces all three evenly at -440, 0 and 440 at scale 1, and skips storing the type
    /// and the demo.
    /// </summary>
    public void FastSwitchControlType(int typeIndex)
    {
        StopAllAnimations();
        switch (typeIndex)
        {
            case -1:
                controlTypes[0].anchoredPosition = new Vector3(-440f, controlTypes[0].anchoredPosition.y);
                controlTypes[1].anchoredPosition = new Vector3(0f,    controlTypes[1].anchoredPosition.y);
                controlTypes[2].anchoredPosition = new Vector3(440f,  controlTypes[2].anchoredPosition.y);
                controlTypes[0].localScale = Vector3.one;
                controlTypes[1].localScale = Vector3.one;
                controlTypes[2].localScale = Vector3.one;
                break;
            case 0:
                controlTypes[0].localScale = Vector3.one * 1.85f;
                controlTypes[0].anchoredPosition = new Vector3(-400f, controlTypes[0].anchoredPosition.y);
                controlTypes[1].anchoredPosition = new Vector3(60f, controlTypes[1].anchoredPosition.y);
                controlTypes[2].anchoredPosition = new Vector3(440f, controlTypes[2].anchoredPosition.y);
                controlTypes[1].localScale = Vector3.one;
                controlTypes[2].localScale = Vector3.one;
                break;
            case 1:
                controlTypes[1].localScale = Vector3.one * 1.85f;
                controlTypes[1].anchoredPosition = new Vector3(0f, controlTypes[1].anchoredPosition.y);
                controlTypes[0].anchoredPosition = new Vector3(-440f, controlTypes[0].anchoredPosition.y);
                controlTypes[2].anchoredPosition = new Vector3(440f, controlTypes[2].anchoredPosition.y);
                controlTypes[0].localScale = Vector3.one;
                controlTypes[2].localScale = Vector3.one;
                break;
            case 2:
                controlTypes[2].localScale = Vector3.one * 1.85f;
                controlTypes[2].anchoredPosition = new Vector3(400f, controlTypes[2].anchoredPosition.y);
                controlTypes[1].anchoredPosition = new Vector3(-60f, controlTypes[1].anchoredPosition.y);
                controlTypes[0].anchoredPosition = new Vector3(-440f, controlTypes[0].anchoredPosition.y);
                controlTypes[1].localScale = Vector3.one;
                controlTypes[0].localScale = Vector3.one;
                break;
        }
        if (typeIndex != -1)
        {
            controlType = (ControlType)typeIndex;
            ControlSequence(typeIndex);
        }
    }

    /// <summary>
    /// Resets the state that both switch paths depend on. The tap frame goes back to the start,
    /// in-flight card tweens are killed so new ones don't fight them, and the old demo sequence is
    /// completed.
    /// </summary>
    public void StopAllAnimations()
    {
        if (tapAnimator)
        {
            tapAnimator.Stop();
            tapAnimator.JumpToFirstFrame();
        }

        foreach (var transform in controlTypes)
        {
            transform.DOKill();
        }

        if (sequence != null)
        {
            sequence.Complete();
        }
    }


    object switchControlTypeLock = new System.Object();
    /// <summary>
    /// Unlike FastSwitchControlType, this path also writes the choice into
    /// DataManager.containedData.controls and notifies InGameUI. It expects 0, 1 or 2. The flag
    /// makes a call that arrives while a switch is still running return without doing anything. It
    /// is cleared at the end.
    /// </summary>
    public void SwitchControlType(int typeIndex)
    {
        lock (switchControlTypeLock)
        {
            if (isInSwitchControlType)
            {
                return;
            }
            isInSwitchControlType = true;
        }

        StopAllAnimations();

        // The card tweens are created while the default ignores Time.timeScale, so they animate
        // even when the game is paused.
        DOTween.defaultTimeScaleIndependent = true;
        switch (typeIndex)
        {
            case 0:
                controlTypes[0].DOScale(1.85f, animationTime);
                controlTypes[0].DOAnchorPos(new Vector2(-400f, controlTypes[0].anchoredPosition.y), animationTime);
                controlTypes[1].DOAnchorPos(new Vector2(60f, controlTypes[1].anchoredPosition.y), animationTime);
                controlTypes[2].DOAnchorPos(new Vector2(440f, controlTypes[2].anchoredPosition.y), animationTime);
                controlTypes[1].DOScale(1f, animationTime);
                controlTypes[2].DOScale(1f, animationTime);
                break;
            case 1:
                controlTypes[1].DOScale(1.85f, animationTime);
                controlTypes[1].DOAnchorPos(new Vector2(0f, controlTypes[1].anchoredPosition.y), animationTime);
                controlTypes[0].DOAnchorPos(new Vector2(-440f, controlTypes[0].anchoredPosition.y), animationTime);
                controlTypes[2].DOAnchorPos(new Vector2(440f, controlTypes[2].anchoredPosition.y), animationTime);
                controlTypes[0].DOScale(1f, animationTime);
                controlTypes[2].DOScale(1f, animationTime);
                break;
            case 2:
                controlTypes[2].DOScale(1.85f, animationTime);
                controlTypes[2].DOAnchorPos(new Vector2(400f, controlTypes[2].anchoredPosition.y), animationTime);
                controlTypes[1].DOAnchorPos(new Vector2(-60f, controlTypes[1].anchoredPosition.y), animationTime);
                controlTypes[0].DOAnchorPos(new Vector2(-440f, controlTypes[0].anchoredPosition.y), animationTime);
                controlTypes[1].DOScale(1f, animationTime);
                controlTypes[0].DOScale(1f, animationTime);
                break;
        }
        // Reset before ControlSequence, which sets and clears the default on its own.
        DOTween.defaultTimeScaleIndependent = false;
        ControlSequence(typeIndex);
        // Stored in memory only; Save writes it to the local data file.
        DataManager.containedData.controls = typeIndex;
        controlType = (ControlType)typeIndex;
        if (InGameUI.Instance != null)
            InGameUI.Instance.SwitchControlHintAnimation(controlType, 2f);

        // On the first-launch screen Start shrinks this button to zero scale, so it grows into
        // view only after a type is picked.
        if (confirmControlTypeButton.activeSelf)
        {
            Debug.Log("confirmControlTypeButton scale up");
            confirmControlTypeButton.GetComponent<RectTransform>().DOScale(1f, 1f);
        }

        isInSwitchControlType = false;
    }

    public void ActivateControlsAnimation()
    {
        FastSwitchControlType((int)controlType);
    }

    /// <summary>
    /// section must be an element of sections, or the index search runs past the end of the array
    /// and throws. Choosing the section that is already open returns early, without replaying the
    /// controls layout.
    /// </summary>
    public void ActivateSection(GameObject section)
    {
        if (section.Equals(activeSection))
        {
            return;
        }
        StopAllAnimations();

        // Each tab button has two children: child 0 is shown when the tab is not selected and
        // child 1 when it is. The previous tab is set back to child 0 before the new index is
        // found.
        buttons[selectedSectionIndex].transform.GetChild(0).gameObject.SetActive(true);
        buttons[selectedSectionIndex].transform.GetChild(1).gameObject.SetActive(false);

        selectedSectionIndex = 0;
        while (!sections[selectedSectionIndex].Equals(section))
        {
            selectedSectionIndex++;
        }

        buttons[selectedSectionIndex].transform.GetChild(0).gameObject.SetActive(false);
        buttons[selectedSectionIndex].transform.GetChild(1).gameObject.SetActive(true);

        if (activeSection == null || !activeSection.Equals(section))
        {
            foreach (var item in sections)
            {
                item.SetActive(false);
            }
        }

        section.SetActive(true);

        activeSection = section;


        // sections[0] is treated as the controls section; showing it re-lays out the cards for the
        // stored controlType.
        if (sections[0].Equals(activeSection))
        {
            ActivateControlsAnimation();
        }
    }

    #region SwitchButtonAnimation
    int selectedSectionIndex;

    public void Save()
    {
        DataManager.UpdateLocalDataFile();
    }

    #endregion



    void Awake()
    {
        // Sets the singleton here so Instance does not need a scene search after this object
        // wakes.
        instance = this;
    }

    void Start()
    {
        // If the scene already has a section open, that one is kept; otherwise the first section
        // is opened.
        bool isExistActiveScreen = false;
        foreach (var item in sections)
        {
            if (item.activeSelf)
            {
                isExistActiveScreen = true;
                break;
            }
        }
        if (!isExistActiveScreen)
        {
            ActivateSection(sections[0]);
        }
        // Restores the saved control type with no tween, which also starts its demo.
        FastSwitchControlType(DataManager.containedData.controls);

        if (DataManager.containedData.isDebug == true)
            debugSectionButton.SetActive(true);
        else
            debugSectionButton.SetActive(false);

        // The first-launch select-controls mode hides the navigation and the back button, so the
        // player must pick a type and confirm it.
        if (MobileMenu.Instance.isShowingSelectControlScreen)
        {
            buttonsPanel.SetActive(false);
            backButton.SetActive(false);
            confirmControlTypeButton.GetComponent<RectTransform>().localScale = Vector3.zero;
            confirmControlTypeButton.SetActive(true);
            chooseControlModeText.SetActive(true);
            // NONE lays the cards out evenly without focusing any. ActivateSection skips the
            // controls section when it is already open, so the layout is applied here as well.
            Settings.controlType = Settings.ControlType.NONE;
            ActivateSection(controlsSection);
            ActivateControlsAnimation();
        }
        else
        {
            buttonsPanel.SetActive(true);
            backButton.SetActive(true);
            confirmControlTypeButton.SetActive(false);
            chooseControlModeText.SetActive(false);
        }
        isInitialized = true;
    }

    /// <summary>
    /// Leaves first-launch mode: clears the MobileMenu flag, hides its sections, and brings back
    /// the navigation that Start hid.
    /// </summary>
    public void HideFirstLaunchSelectControlsScreen()
    {
        MobileMenu.Instance.isShowingSelectControlScreen = false;
        MobileMenu.Instance.HideAllSections();
        buttonsPanel.SetActive(true);
        backButton.SetActive(true);
        confirmControlTypeButton.SetActive(false);
        chooseControlModeText.SetActive(false);
    }



}
