/*
 * Runs the level preview screen. It shows a vertical switcher of chapter icons, where indices 0–2
 * are playable chapters and index 3 loads the whole level as an additive scene with a zoomable
 * camera, next to a preview image or history text, a symbol indicator, a dots counter and back,
 * play and replay buttons. ShowPreview, FinishChapter, OnSwitchChapterButtonClick (also reached by
 * a right-edge swipe) and OnBackButtonPress are the entry points. Transitions are DOTween
 * sequences built from the Create...Animation helpers, with input blocked while they run. UpdateUI
 * then rebuilds the panel from indexOfFocusedChapter, currentLevel, historyButtonPressed,
 * shouldShowReplayButton and the saved progress.
 */
using DG.Tweening;
using SVGImporter;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Single-instance screen controller: Awake stores itself in the static Instance, so the last one
/// awakened is the one other code reaches.
/// </summary>
public class LevelPreview : MonoBehaviour
{

    /// <summary>
    /// Per-level list of preview textures, indexed by chapter; ActivateLevelPreview reads
    /// levelPreviewGraphics[currentLevel].previews[chapter].
    /// </summary>
    [Serializable]
    public struct LevelPreviewGraphics
    {
        public Texture[] previews;
    }

    /// <summary>
    /// Assigned only in Awake; null until this component has awakened.
    /// </summary>
    static LevelPreview instance;
    public static LevelPreview Instance
    {
        get
        {
            return instance;
        }
    }

    // Below are the UI elements of the info that appears in the chapter 4 background

    public GameObject backgroundUI;
    /// <summary>
    /// Active only when the focused chapter is 0–2, the history text is not shown and no replay
    /// button is pending.
    /// </summary>
    public GameObject previewImage;

    /// <summary>
    /// True while the history text replaces the preview image. ActivateText sets it,
    /// ActivateLevelPreview clears it, ToggleLevelPreviewOrText flips it, and ShowPreview resets it
    /// for each level.
    /// </summary>
    bool historyButtonPressed;
    public GameObject historyButtonNeg;
    float historyButtonAnimationTime;

    /// <summary>
    /// The two halves rotate to +45 and -45 degrees about Z to "open" the symbol and back to 0 to
    /// close it. symbolsHolder shows frame currentLevel * ChaptersPerLevel + chapter.
    /// </summary>
    public Transform symbolLeftHalf;
    public Transform symbolRightHalf;
    public SVGFrameAnimator symbolsHolder;

    /// <summary>
    /// Connector lines between chapter icons. Line i is shown only when chapter i + 1 is available,
    /// except the last, which follows switcher visibility in UpdateChapterSwitcher.
    /// </summary>
    public RectTransform[] lines;

    public Button historyButton;
    public ImageAnimation historyButtonAnimator;
    /// <summary>
    /// Anchored Y of the dots counter when readable and when slid down under
    /// whiteBlockToHideDotsInfoTextUnder.
    /// </summary>
    public float visibleDotsInfoTextY;
    public float unvisibleDotsInfoTextY;

    public GameObject playGameButton;

    public Transform rounds;

    public SVGFrameAnimator replayButtonAnim;
    /// <summary>
    /// Set by FinishChapter after a replayed chapter. While true, ActivateLevelPreview shows the
    /// replay animation instead of the preview image. Play, SwitchChapter, ToggleLevelPreviewOrText
    /// and ShowPreview clear it.
    /// </summary>
    bool shouldShowReplayButton;

    public RectTransform chapterSwitcherParent;
    public RectTransform backButton;
    public RectTransform chaptersInfo;
    /// <summary>
    /// Captured in Awake before any pulse runs, so OnBackButtonPress can restore the scale after
    /// killing the pulse.
    /// </summary>
    Vector3 backButtonInitialScale;

    public GameObject zoomTip;
    public SVGFrameAnimator zoomTipAnimation;
    /// <summary>
    /// The hidden X values are fixed, while the matching visible X values are read in Awake from
    /// the scene layout. The show and hide methods slide between each pair.
    /// </summary>
    const float zoomTipHiddenPositionX = -100f;
    float zoomTipVisiblePositionX;
    const float backButtonHiddenPositionX = -100f;
    float backButtonVisiblePositionX;
    const float chapterInfoHiddenPositionX = -140f;
    float chapterInfoVisiblePositionX;

    /// <summary>
    /// Minimum wait added in SwitchChapter when chapter 3 is entered or left, covering the window
    /// close and reopen.
    /// </summary>
    const float windowFullCloseOpenDuration = 0.5f;

    public RectTransform levelPicNegative;
    /// <summary>
    /// Side length of levelPicNegative while chapter 3 is focused; it is zero otherwise.
    /// </summary>
    public float levelPicNegativeScale = 126.4333f;
    public GameObject outlineHex;
    public SVGImage levelPic;
    public SVGFrameAnimator levelPicIcon;
    public Material previewMaterial;

    public Text dotsInfoText;

    public GameObject whiteBlockToHideDotsInfoTextUnder;
    // Above are the UI elements of the info that appears in the chapter 4 background

    public LevelPreviewGraphics[] levelPreviewGraphics;
    public RectTransform[] chapters;
    public RectTransform focus;

    /// <summary>
    /// Range 0–3. SwitchChapter changes it only after its animations end, so the Create...Animation
    /// helpers still see the old chapter while they build.
    /// </summary>
    public int indexOfFocusedChapter = 0;
    public RoundWindowController windowController;
    public Material negativeMaterial;

    public int currentLevel = 0;

    // Save some info at the start so that we can apply the right animations accordingly at the exit from the preview
    public int collectedSymbolsCountAtPreviewEnter;
    /// <summary>
    /// Snapshots taken in ShowPreview; OnBackButtonPress compares them with current progress to
    /// decide which celebration or focus moves to play.
    /// </summary>
    int maxAvailableLevelAtPreviewEnter;
    bool isGameFinishedAtPreviewEnter;

    /// <summary>
    /// Movement time for a switch to a neighbouring chapter; longer jumps add a third of it per
    /// extra step.
    /// </summary>
    public float normalSwitchDuration;
    public float slowSwitchSpeed;

    /// <summary>
    /// Null while no pulse exists. StartBackButtonPulseAnimationIfNeeded checks it so it does not
    /// start a second pulse, and the OnKill set in OnBackButtonPress sets it back to null.
    /// </summary>
    Sequence backButtonPulseAnimSeq;

    /// <summary>
    /// The order matters. The back button scale and the three visible X positions must be read
    /// before any show, hide or pulse tween moves them, and the dots panel starts in its "not all
    /// collected" state with the symbol hidden.
    /// </summary>
    private void Awake()
    {
        instance = this;

        backButtonInitialScale = backButton.localScale;

        currentLevel = 0;
        indexOfFocusedChapter = 0;

        UpdateDotsInfoManualValue(false);

        zoomTipVisiblePositionX = zoomTip.GetComponent<RectTransform>().anchoredPosition.x;
        backButtonVisiblePositionX = backButton.anchoredPosition.x;
        chapterInfoVisiblePositionX = chaptersInfo.anchoredPosition.x;

        symbolsHolder.gameObject.SetActive(false);
    }

    /// <summary>
    /// Only the newest unlocked level restricts chapters. Example: maxAvailableLevel 2,
    /// maxAvailableChapter 1, currentLevel 2 gives chapters 0–1 available and 2–3 locked, unless
    /// the game is finished. Every chapter of an older level is available.
    /// </summary>
    bool IsChapterAvailable(int chapterIndex)
    {
        bool isAvailable = true;
        if (DataManager.containedData.maxAvailableLevel == currentLevel)
        {
            isAvailable = DataManager.containedData.maxAvailableChapter >= chapterIndex || DataManager.containedData.isGameFinished;
        }
        return isAvailable;
    }

    /// <summary>
    /// Four yoyo loops of 0.7 s scale the history button up to 1.2, back, up and back again, 2.8 s
    /// in total, ending at the starting scale.
    /// </summary>
    Sequence CreateDotsButtonPulseAnimation()
    {
        Sequence seq = DOTween.Sequence();
        seq.Append(historyButton.transform.DOScale(1.2f, 0.7f).SetLoops(4, LoopType.Yoyo));
        return seq;
    }

    /// <summary>
    /// Moves the history button between its two states. If all dots are collected and the animation
    /// is not on its last frame, it plays forward and the counter slides down out of view at frame
    /// 4. If dots are missing and the animation is past frame 0, it plays backward and the counter
    /// slides up into view at frame 9. In any other case the sequence is empty, because the button
    /// is already in the right state.
    /// </summary>
    Sequence CreateDotsPanelAnimation(int chapterIndex)
    {
        // This is a copy of the position, so only its Y is changed below and the counter keeps its
        // X.
        Vector2 dotsInfoTextPos = dotsInfoText.GetComponent<RectTransform>().anchoredPosition;
        Sequence seq = DOTweenUtil.NewSequence();
        // A step of 1 keeps the frame window checked by
        // RunActionOnCertainHistoryButtonAnimationFrame as narrow as possible.
        historyButtonAnimator.step = 1;
        historyButtonAnimator.framesPerSecond = 60;
        if (DataManager.IsCollectedAllDotsForChapter(currentLevel, chapterIndex))
        {
            if (historyButtonAnimator.currentFrame < historyButtonAnimator.FramesCount - 1)
            {
                historyButtonAnimator.loopType = ImageAnimation.LoopType.DEFAULT;
                dotsInfoTextPos.y = unvisibleDotsInfoTextY;
                seq.AppendCallback(() =>
                {
                    historyButtonAnimator.Play();
                    whiteBlockToHideDotsInfoTextUnder.SetActive(true);
                    dotsInfoText.gameObject.SetActive(true);
                    StartCoroutine(RunActionOnCertainHistoryButtonAnimationFrame(4, () =>
                    {
                        dotsInfoText.GetComponent<RectTransform>().DOAnchorPos(dotsInfoTextPos, 0.3f).OnComplete(() =>
                        {
                            dotsInfoText.gameObject.SetActive(false);
                            whiteBlockToHideDotsInfoTextUnder.SetActive(false);
                        });
                    }));
                });
                // The callback only starts the animation. This interval makes the enclosing
                // sequence wait for the button animation to finish.
                seq.AppendInterval(historyButtonAnimator.Duration());
            }
        } else if (historyButtonAnimator.currentFrame > 0)
        {
            whiteBlockToHideDotsInfoTextUnder.SetActive(true);
            // The counter is first placed at the hidden Y under the white block so it can slide up
            // into view.
            dotsInfoText.rectTransform.anchoredPosition = new Vector2(dotsInfoText.rectTransform.anchoredPosition.x, unvisibleDotsInfoTextY);
            dotsInfoText.gameObject.SetActive(true);
            UpdateDotsInfoText(chapterIndex);
            historyButtonAnimator.loopType = ImageAnimation.LoopType.BACKWARD;
            dotsInfoTextPos.y = visibleDotsInfoTextY;
            seq.AppendCallback(() =>
            {
                historyButtonNeg.SetActive(false);
                historyButtonAnimator.Play();
                StartCoroutine(RunActionOnCertainHistoryButtonAnimationFrame(9, () =>
                {
                    dotsInfoText.GetComponent<RectTransform>().DOAnchorPos(dotsInfoTextPos, 0.3f).OnComplete(() =>
                    {
                        whiteBlockToHideDotsInfoTextUnder.SetActive(false);
                    });
                }));
            });
            seq.AppendInterval(historyButtonAnimator.Duration());
        }

        return seq;
    }

    Sequence CreateDrawLineAnimation(int index, float duration)
    {
        Sequence seq = DOTween.Sequence();
        seq.AppendCallback(() =>
        {
            lines[index].gameObject.SetActive(true);
            lines[index].GetChild(0).gameObject.SetActive(true);
            lines[index].GetChild(1).gameObject.SetActive(true);
            // Vector2.right * 3 is (3, 0): full width, zero height, so the line grows from
            // nothing.
            lines[index].sizeDelta = Vector2.right * 3;
            lines[index].DOSizeDelta(new Vector2(3, index == 2 ? 143 : 205), duration).SetEase(Ease.Linear);
        });
        seq.AppendInterval(duration);
        if (index != 2)
        {
            seq.AppendCallback(() =>
            {
                lines[index].GetChild(2).gameObject.SetActive(true);
                lines[index].GetChild(3).gameObject.SetActive(true);
            });
        }
        return seq;
    }

    /// <summary>
    /// Resets the replay animation both now and when the callback runs, then waits its duration
    /// plus 0.5 s so later steps start after it settles.
    /// </summary>
    Sequence CreateReplayButtonAnimation()
    {
        Sequence seq = DOTween.Sequence();
        replayButtonAnim.JumpToFirstFrame();
        seq.AppendCallback(() =>
        {
            replayButtonAnim.JumpToFirstFrame();
            replayButtonAnim.gameObject.SetActive(true);
            replayButtonAnim.framesPerSecond = 60;
            replayButtonAnim.Play();
        });
        seq.AppendInterval(replayButtonAnim.Duration() + 0.5f);
        return seq;
    }

    /// <summary>
    /// When a replay button is showing, the shot effect plays first and the replay animation is
    /// swapped for the preview image at its midpoint (0.35 s of 0.7 s). MobileMenu.Play then starts
    /// the focused chapter and the dots fade out over 0.5 s.
    /// </summary>
    public void Play()
    {
        DisableInput();
        if (CheckpointManager.Instance != null)
        {
            CheckpointManager.Instance.LastCheckpoint = 0;
        }
        Sequence seq = DOTween.Sequence();
        if (shouldShowReplayButton)
        {
            shouldShowReplayButton = false;
            float switchDuration = 0.7f;
            seq.AppendCallback(() =>
            {
                windowController.PlayShotEffect(switchDuration);
            });
            seq.AppendInterval(switchDuration / 2f);
            seq.AppendCallback(() =>
            {
                replayButtonAnim.gameObject.SetActive(false);
                previewImage.SetActive(true);
            });
            seq.AppendInterval(switchDuration / 2f);
        }
        seq.AppendCallback(() =>
        {
            MobileMenu.Instance.Play(currentLevel, indexOfFocusedChapter, true, false);
            DotsManager.Instance.HideDots(0.5f);
        });
        // These run immediately, before the delayed callback above, so the saved and the live
        // checkpoint are both 0 when MobileMenu.Play is called.
        DataManager.containedData.lastCheckpoint = 0;
        if (CheckpointManager.Instance != null)
        {
            CheckpointManager.Instance.LastCheckpoint = 0;
        }
        seq.Play();
    }

    /// <summary>
    /// Recording the press stops FinishChapter from pulsing the history button for this chapter
    /// again. The preview and text swap happens at the midpoint of the 0.7 s shot effect, and
    /// UpdateUI runs at its end, which also re-enables input.
    /// </summary>
    public void SetupHistoryWindow()
    {
        DataManager.isPressedHistoryButton[currentLevel].isPressed[indexOfFocusedChapter] = true;
        DisableInput();
        Sequence seq = DOTween.Sequence();
        float switchDuration = 0.7f;
        seq.AppendCallback(() =>
        {
            windowController.PlayShotEffect(switchDuration);
        });
        seq.AppendInterval(switchDuration / 2f);
        seq.AppendCallback(() =>
        {
            ToggleLevelPreviewOrText();
        });
        seq.AppendInterval(switchDuration / 2f);
        seq.AppendCallback(() =>
        {
            UpdateUI();
        });
    }

    /// <summary>
    /// Runs only while the back button has never been pressed and no pulse exists. After `delay`,
    /// the button scales to 1.5 and back every 0.5 s with Int32.MaxValue yoyo loops, until
    /// OnBackButtonPress kills it.
    /// </summary>
    public void StartBackButtonPulseAnimationIfNeeded(float delay = 0.0f)
    {
        if (!DataManager.containedData.wasBackButtonOnLevelPreviewPressed && backButtonPulseAnimSeq == null)
        {
            backButtonPulseAnimSeq = DOTween.Sequence();
            backButtonPulseAnimSeq.AppendInterval(delay);

            Sequence pulseSeqInner = DOTween.Sequence();
            pulseSeqInner.Append(backButton.DOScale(1.5f, 0.5f));
            pulseSeqInner.SetLoops(Int32.MaxValue, LoopType.Yoyo);

            backButtonPulseAnimSeq.Append(pulseSeqInner);

            backButtonPulseAnimSeq.Play();
        }
    }

    /// <summary>
    /// Invoke finds the method by name, so the string must match FinishChapter exactly.
    /// </summary>
    public void FinishChapterDelayed(float delay)
    {
        Invoke("FinishChapter", delay);
    }

    /// <summary>
    /// Called when a played chapter ends. If a new level was just opened, focus moves one chapter
    /// on, the UI slides back in and the zoom tip or back-button pulse starts. Otherwise the window
    /// closes, the dots change, the symbol and dots animations play and an optional pulse runs.
    /// After that either the connector line is drawn and the switcher moves to the next chapter,
    /// for a newly opened chapter, or the replay button appears.
    /// </summary>
    public void FinishChapter()
    {
        // When the first level has just unlocked chapter 1, the switcher is rebuilt with every
        // connector hidden, so the new connector can be drawn by CreateDrawLineAnimation.
        if (DataManager.containedData.maxAvailableLevel == 0 && DataManager.containedData.maxAvailableChapter == 1 && CheckpointManager.Instance.JustOpenedNewChapter)
        {
            UpdateChapterSwitcher(false);
        }
        DisableInput();
        MobileMenu.Instance.ActivateSection(gameObject);
        MobileMenu.Instance.Pause();
        backgroundUI.SetActive(false);

        if (CheckpointManager.Instance.JustOpenedNewLevel)
        {
            ++indexOfFocusedChapter;
            // A time of 0 hides instantly without scheduling EnableInput; the UI then slides back
            // in over 1 s.
            HideUIForPreviewMode(0.0f);
            UpdateUI();
            ShowUIForPreviewMode(1.0f);

            if (!DataManager.containedData.wasZoomUsed)
            {
                zoomTipAnimation.JumpToFirstFrame();
                RectTransform rt = zoomTip.GetComponent<RectTransform>();
                float posY = rt.anchoredPosition.y;
                // The tip is placed at the hidden X, slides in over 1 s, and starts its own
                // animation only on arrival.
                rt.anchoredPosition = new Vector2(zoomTipHiddenPositionX, posY);
                zoomTip.SetActive(true);
                rt.DOAnchorPosX(zoomTipVisiblePositionX, 1.0f).OnComplete(() =>
                {
                    zoomTipAnimation.Play();
                });
            }
            else
            {
                StartBackButtonPulseAnimationIfNeeded();
            }
            return;
        }
        
        // The chapter info is snapped off-screen first so its 1.5 s slide-in starts from the
        // hidden position.
        HideChaptersInfo(true);
        HideUIForPreviewMode(0.0f);
        ShowChaptersInfo(duration: 1.5f);
        ShowUIForPreviewMode(1.5f);

        // The preview circle starts at zero scale before the window close animation plays.
        windowController.circlePreview.localScale = Vector3.zero;

        Sequence seq = DOTween.Sequence();
        seq.AppendCallback(() =>
        {
            UpdateDotsInfoText(indexOfFocusedChapter);
            windowController.PlayClose(MobileMenu.Instance.durationToOpenChapter);
        });
        seq.AppendInterval(MobileMenu.Instance.durationToOpenChapter);
        seq.AppendCallback(() =>
        {
            DotsManager.Instance.ChangeChapter(0.5f, currentLevel, indexOfFocusedChapter);
        });
        seq.AppendInterval(0.5f);
        seq.Append(CreateCollectedSymbolAnimation(indexOfFocusedChapter, 1.0f));
        seq.Append(CreateDotsPanelAnimation(indexOfFocusedChapter));
        // The history button pulses only when the chapter's dots are complete and its history
        // button has not been pressed yet.
        if (DataManager.IsCollectedAllDotsForChapter(currentLevel, indexOfFocusedChapter) &&
                !DataManager.isPressedHistoryButton[currentLevel].isPressed[indexOfFocusedChapter])
        {
                seq.Append(CreateDotsButtonPulseAnimation());
        }
        if (CheckpointManager.Instance.JustOpenedNewChapter)
        {
            // The line after the finished chapter is drawn over 1 s. Only then does the switch to
            // the next chapter begin, without an onFinish callback.
            seq.Append(CreateDrawLineAnimation(indexOfFocusedChapter, 1.0f));
            seq.AppendCallback(() =>
            {
                SwitchChapter(indexOfFocusedChapter + 1);
            });
        }
        else
        {
            // Set before the sequence runs, so the UpdateUI at its end lets ActivateLevelPreview
            // show the replay button instead of the preview image.
            shouldShowReplayButton = true;
            seq.Append(CreateReplayButtonAnimation());
            seq.AppendCallback(() =>
            {
                UpdateUI();
            });
        }

        seq.Play();
    }

    /// <summary>
    /// The first call stores that zoom was used, saves it and slides the tip out over 0.6 s before
    /// deactivating it. Later calls do nothing.
    /// </summary>
    public void StopZoomTipAnimation()
    {
        if (!DataManager.containedData.wasZoomUsed)
        {
            DataManager.containedData.wasZoomUsed = true;
            DataManager.UpdateLocalDataFile();
            zoomTipAnimation.Stop();
            RectTransform rt = zoomTip.GetComponent<RectTransform>();
            rt.DOAnchorPosX(zoomTipHiddenPositionX, 0.6f).OnComplete(() =>
            {
                zoomTip.SetActive(false);
            });
        }
    }

    /// <summary>
    /// DOKill stops any running hide tween first, so its end value cannot override this move. The
    /// switcher slides from x 200 to 0 and the back button from the hidden to the visible X over
    /// `time`. The back-button pulse waits the same time, and only if zoom was already used.
    /// </summary>
    public void ShowUIForPreviewMode(float time = 1f)
    {
        chapterSwitcherParent.DOKill();
        backButton.DOKill();
        chapterSwitcherParent.anchoredPosition = new Vector2(200, 0);
        chapterSwitcherParent.DOAnchorPos(Vector2.zero, time);
        backButton.anchoredPosition = new Vector2(backButtonHiddenPositionX, backButton.anchoredPosition.y);
        backButton.DOAnchorPosX(backButtonVisiblePositionX, time);
        isVisibleUI = true;
        if (DataManager.containedData.wasZoomUsed)
        {
            StartBackButtonPulseAnimationIfNeeded(time);
        }
    }

    /// <summary>
    /// When time &gt; 0, input is blocked and EnableInput is scheduled after `time`. When time is 0
    /// the input state is left alone. Both elements snap to their visible positions and then slide
    /// out, mirroring ShowUIForPreviewMode.
    /// </summary>
    public void HideUIForPreviewMode(float time = 1f)
    {
        if (time > 0)
        {
            DisableInput();
            if (LevelPreviewCamera.Instance != null)
            {
                LevelPreviewCamera.Instance.isInputAllowed = true;
            }
            Invoke("EnableInput", time);
        }
        chapterSwitcherParent.DOKill();
        backButton.DOKill();
        chapterSwitcherParent.anchoredPosition = Vector2.zero;
        chapterSwitcherParent.DOAnchorPos(new Vector2(200, 0), time);
        backButton.anchoredPosition = new Vector2(backButtonVisiblePositionX, backButton.anchoredPosition.y);
        // Back to the position the show path starts from.
        backButton.DOAnchorPosX(backButtonHiddenPositionX, time);
        isVisibleUI = false;
    }

    /// <summary>
    /// A forced hide snaps the info off-screen with Y reset to 0; otherwise it slides there over
    /// 0.5 s.
    /// </summary>
    void HideChaptersInfo(bool force = false)
    {
        if (force)
        {
            chaptersInfo.anchoredPosition = new Vector2(chapterInfoHiddenPositionX, 0);
        }
        else
        {
            chaptersInfo.DOAnchorPos(new Vector2(chapterInfoHiddenPositionX, 0), 0.5f);
        }
    }

    /// <summary>
    /// Running tweens are killed first so a pending hide cannot pull the info back out. A forced
    /// show snaps to the visible X and keeps the current Y.
    /// </summary>
    void ShowChaptersInfo(bool force = false, float duration = 0.5f)
    {
        chaptersInfo.DOKill();
        if (!force)
        {
            chaptersInfo.DOAnchorPosX(chapterInfoVisiblePositionX, duration);
        } else
        {
            chaptersInfo.anchoredPosition = new Vector2(chapterInfoVisiblePositionX, chaptersInfo.anchoredPosition.y);
        }
    }

    /// <summary>
    /// Moves the focus ring onto the focused icon. Chapter 3 shows the full-size negative overlay
    /// instead of the hex outline. The focused icon is scaled 1.5 (or 1.1 for chapter 3) and every
    /// other icon is reset to 1.
    /// </summary>
    public void UpdateChapterSwitcherFocus()
    {
        focus.anchoredPosition = chapters[indexOfFocusedChapter].anchoredPosition;
        if (indexOfFocusedChapter == 3)
        {
            levelPicNegative.sizeDelta = Vector2.one * levelPicNegativeScale;
            levelPicNegative.gameObject.SetActive(true);
            outlineHex.SetActive(false);
        }
        else
        {
            levelPicNegative.sizeDelta = Vector2.zero;
            levelPicNegative.gameObject.SetActive(false);
            outlineHex.SetActive(true);
        }
        float focusedChapterScaleMultiplier = indexOfFocusedChapter != 3 ? 1.5f : 1.1f;
        for (int i = 0; i < chapters.Length; ++i)
        {
            chapters[i].localScale = Vector3.one * (i == indexOfFocusedChapter ? focusedChapterScaleMultiplier : 1.0f);
        }
    }

    /// <summary>
    /// The callback starts the three tweens and the interval makes the sequence last `duration`.
    /// The end state matches what UpdateSymbolInfo sets directly for a collected symbol: ±45
    /// degrees and scale 0.04.
    /// </summary>
    Sequence CreateSymbolOpenAnimation(float duration)
    {
        Sequence seq = DOTween.Sequence();
        seq.AppendCallback(() =>
        {
            symbolLeftHalf.DORotate(Vector3.forward * 45, duration);
            symbolRightHalf.DORotate(-Vector3.forward * 45, duration);
            symbolsHolder.transform.DOScale(0.04f, duration);
        });
        seq.AppendInterval(duration);
        return seq;
    }

    /// <summary>
    /// Reverses the open animation: rotations back to 0 and the holder scaled to 0. The holder
    /// stays active.
    /// </summary>
    Sequence CreateSymbolCloseAnimation(float duration)
    {
        Sequence seq = DOTween.Sequence();
        seq.AppendCallback(() =>
        {
            symbolLeftHalf.DORotate(Vector3.zero, duration);
            symbolRightHalf.DORotate(Vector3.zero, duration);
            symbolsHolder.transform.DOScale(0f, duration);
        });
        seq.AppendInterval(duration);
        return seq;
    }

    /// <summary>
    /// With the holder visible: a collected symbol on a different frame closes, switches frame and
    /// reopens, each half taking half of `duration`; the same frame gives an empty sequence; an
    /// uncollected symbol just closes. With the holder hidden, only a collected symbol opens. If
    /// ChaptersPerLevel is 3, level 1 chapter 2 uses frame 5.
    /// </summary>
    Sequence CreateCollectedSymbolAnimation(int chapterIndex, float duration)
    {
        Sequence seq = DOTweenUtil.NewSequence();
        bool isCollected = DataManager.GetSymbol(currentLevel, chapterIndex);
        if (symbolsHolder.gameObject.activeSelf)
        {
            if (isCollected)
            {
                int symbolIndex = currentLevel * DataManager.ChaptersPerLevel + chapterIndex;
                if (symbolsHolder.currentFrame != symbolIndex)
                {
                    seq.Append(CreateSymbolCloseAnimation(duration / 2f));
                    seq.AppendCallback(() =>
                    {
                        symbolsHolder.GoToFrame(currentLevel * DataManager.ChaptersPerLevel + chapterIndex);
                    });
                    seq.Append(CreateSymbolOpenAnimation(duration / 2f));
                }
            }
            else
            {
                seq.Append(CreateSymbolCloseAnimation(duration));
            }
        }
        else if (isCollected)
        {
            // This happens while the sequence is built, not when it plays, so the holder is
            // already active on its new frame before the open animation starts.
            symbolsHolder.gameObject.SetActive(true);
            symbolsHolder.GoToFrame(currentLevel * DataManager.ChaptersPerLevel + chapterIndex);
            seq.Append(CreateSymbolOpenAnimation(duration));
        }
        return seq;
    }

    /// <summary>
    /// Builds the visual move of the focus ring from the current chapter to chapterIndex, with
    /// content swapped at the midpoint. Movement time grows with distance: with
    /// normalSwitchDuration 0.6, a switch from 0 to 3 takes 0.6 + 2 * 0.2 = 1.0 s.
    /// </summary>
    Sequence CreateSwitchChapterAnimation(int chapterIndex)
    {
        Sequence seq = DOTweenUtil.NewSequence();
        if (chapterIndex == indexOfFocusedChapter)
        {
            return seq;
        }

        int deltaChapters = Mathf.Abs(chapterIndex - indexOfFocusedChapter);
        bool isNeighbourSwitch = (deltaChapters == 1);
        float movementDuration = normalSwitchDuration + (deltaChapters - 1) * (normalSwitchDuration / 3f);

        seq.AppendCallback(() =>
        {
            // Icons strictly between the two chapters lose their material while the ring passes
            // over them. ResetChapterButtonsNegMaterial in UpdateChapterSwitcher restores it for
            // chapters 0–2.
            DisableMidChapterButtonsNegMaterial(chapterIndex, indexOfFocusedChapter);
        });

        // Three cases: entering chapter 3 loads the full-level view, leaving it restores preview
        // or text for the target, and a move between chapters 0–2 plays the shot effect. The zoom
        // tip tweens start while the sequence is being built.
        if (chapterIndex == 3)
        {
            seq.AppendCallback(() =>
            {
                SetEnabledForPreviewMode();
            });

            if (zoomTip.activeSelf)
            {
                zoomTip.GetComponent<RectTransform>().DOAnchorPosX(zoomTipVisiblePositionX, movementDuration);
            }
        }
        else if (indexOfFocusedChapter == 3)
        {
            seq.AppendCallback(() =>
            {
                SetEnabledForPreviewMode(false, chapterIndex);
            });

            if (zoomTip.activeSelf)
            {
                zoomTip.GetComponent<RectTransform>().DOAnchorPosX(zoomTipHiddenPositionX, movementDuration);
            }
        }
        else
        {
            seq.AppendCallback(() =>
            {
                windowController.PlayShotEffect(movementDuration);
            });
        }

        // Leaving chapter 3 for 0–2 brings the hex outline back and shrinks the negative overlay
        // over the first half of the movement.
        if (chapterIndex <= 2 && levelPicNegative.gameObject.activeSelf)
        {
            seq.AppendCallback(() =>
            {
                outlineHex.SetActive(true);
                levelPicNegative.DOSizeDelta(Vector2.zero, movementDuration / 2f).OnComplete(() =>
                {
                    levelPicNegative.gameObject.SetActive(false);
                });
            });
        }

        seq.AppendCallback(() =>
        {
            // indexOfFocusedChapter still holds the previous chapter here, so this shrinks the old
            // icon back to 1.
            chapters[indexOfFocusedChapter].DOScale(1, movementDuration / 2f).SetEase(Ease.OutQuad);
        });

        // For jumps of two or more chapters, a separate sequence re-parents the ring's draw order
        // at 20 % and at 60 % of the movement. When focus and rounds are adjacent siblings, each
        // call swaps them, so the ring passes to the other side of rounds and then returns.
        if (!isNeighbourSwitch)
        {
            Sequence swapOrderSeq = DOTween.Sequence();
            swapOrderSeq.AppendInterval(movementDuration * 0.2f);
            swapOrderSeq.AppendCallback(() =>
            {
                focus.SetSiblingIndex(rounds.GetSiblingIndex());
            });
            swapOrderSeq.AppendInterval(movementDuration * 0.4f);
            swapOrderSeq.AppendCallback(() =>
            {
                focus.SetSiblingIndex(rounds.GetSiblingIndex());
            });

            seq.AppendCallback(() =>
            {
                swapOrderSeq.Play();
            });
        }

        seq.AppendCallback(() =>
        {
            // Dots move to the target only for chapters 0–2 of levels other than the last;
            // otherwise they fade out over the movement time.
            if (chapterIndex < 3 && currentLevel < DataManager.LevelsCount - 1)
            {
                DotsManager.Instance.ChangeChapter(movementDuration, currentLevel, chapterIndex);
            }
            else
            {
                DotsManager.Instance.HideDots(movementDuration);
            }
            replayButtonAnim.gameObject.SetActive(false);
        });

        seq.AppendCallback(() =>
        {
            // The ring position tween runs over the whole movement, while the appended size tweens
            // shrink the ring to 25 in the first half and grow it to 75 in the second.
            focus.DOAnchorPos(chapters[chapterIndex].anchoredPosition, movementDuration);
        });
        seq.Append(focus.DOSizeDelta(Vector2.one * 25, movementDuration / 2f).SetEase(Ease.OutQuad));
        // Runs at the midpoint of the movement, when the ring is smallest. The current scene is
        // unloaded and the target's content is shown.
        seq.AppendCallback(() =>
        {
            MobileMenu.Instance.UnloadCurrentScene();
            if (chapterIndex == 3)
            {
                levelPicNegative.gameObject.SetActive(true);
                levelPicNegative.DOSizeDelta(Vector2.one * levelPicNegativeScale, movementDuration / 2f).OnComplete(() =>
                    {
                        outlineHex.SetActive(false);
                    });
                backgroundUI.SetActive(false);
            }
            else if (indexOfFocusedChapter < 3)
            {
                if (historyButtonPressed && DataManager.IsCollectedAllDotsForChapter(currentLevel, chapterIndex))
                {
                    ActivateText(chapterIndex);
                }
                else
                {
                    ActivateLevelPreview(chapterIndex);
                }
            }
            if (Character.Instance != null && Character.Instance.mainCamera != null)
            {
                Character.Instance.mainCamera.gameObject.SetActive(false);
            }
            chapters[chapterIndex].DOScale(chapterIndex > 2 ? 1.1f : 1.5f, movementDuration / 2f).SetEase(Ease.InQuad);
        });
        seq.Append(focus.DOSizeDelta(Vector2.one * 75, movementDuration / 2f).SetEase(Ease.InQuad));
        return seq;
    }

    /// <summary>
    /// Ignores indices outside 0..ChaptersPerLevel, and on the last level anything below chapter 2.
    /// Taps during a running switch only overwrite nextChapterToSwitchTo, so after several taps
    /// only the last one is kept. When the switch ends, the queued chapter is started if it differs
    /// from the new focus and is available.
    /// </summary>
    public void OnSwitchChapterButtonClick(int chapterIndex)
    {
        if (chapterIndex < 0 || chapterIndex > DataManager.ChaptersPerLevel)
        {
            return;
        }
        if (currentLevel == DataManager.LevelsCount - 1 && chapterIndex < 2)
        {
            return;
        }
        if (isSwitchingChaptersRightNow)
        {
            nextChapterToSwitchTo = chapterIndex;
        } else
        {
            isSwitchingChaptersRightNow = true;
            nextChapterToSwitchTo = -1;
            SwitchChapter(chapterIndex, () =>
            {
                bool needsToSwitchToAnotherChapter = (nextChapterToSwitchTo >= 0
                        && nextChapterToSwitchTo != indexOfFocusedChapter && IsChapterAvailable(nextChapterToSwitchTo));
                if (needsToSwitchToAnotherChapter)
                {
                    // Input is blocked again before the flag is cleared, because SwitchChapter's
                    // UpdateUI has just re-enabled it and the chained switch is about to start.
                    DisableInput();
                }
                isSwitchingChaptersRightNow = false;
                if (needsToSwitchToAnotherChapter)
                {
                    OnSwitchChapterButtonClick(nextChapterToSwitchTo);
                }
            });

            // Re-enables the available chapter buttons right after SwitchChapter's DisableInput,
            // so chapter taps during a switch can reach the queueing branch above.
            for (int i = 0; i <= 3; ++i)
            {
                chapters[i].GetComponent<Button>().enabled = IsChapterAvailable(i);
            }
        }
    }

    /// <summary>
    /// Plays every animation for the switch at the same time and waits for the longest one. For
    /// chapter 3 it waits at least 0.5 s + normalSwitchDuration / 2, for example 0.8 s at 0.6. It
    /// then waits until the full-level view has finished loading before committing
    /// indexOfFocusedChapter, calling UpdateUI and running onFinish.
    /// </summary>
    void SwitchChapter(int chapterIndex, Action onFinish = null)
    {
        if (chapterIndex == indexOfFocusedChapter)
        {
            if (onFinish != null)
            {
                onFinish();
            }
            return;
        }
        DisableInput();
        shouldShowReplayButton = false;

        var animations = new System.Collections.Generic.List<Sequence>();
        animations.Add(CreateSwitchChapterAnimation(chapterIndex));
        // Symbol and dots animations exist only for chapters 0–2 of levels other than the last,
        // matching the dots branch in CreateSwitchChapterAnimation.
        if (chapterIndex < 3 && currentLevel < DataManager.LevelsCount - 1)
        {
            animations.Add(CreateCollectedSymbolAnimation(chapterIndex, 0.65f));
            animations.Add(CreateDotsPanelAnimation(chapterIndex));
        }
        float maxAnimationDuration = 0.0f;
        foreach (var anim in animations)
        {
            // includeLoops counts every loop, so looping parts are not cut short by the wait
            // below.
            maxAnimationDuration = Mathf.Max(maxAnimationDuration, anim.Duration(includeLoops: true));
        }
        if ((chapterIndex == 3 || indexOfFocusedChapter == 3))
        {
            maxAnimationDuration = Mathf.Max(maxAnimationDuration, windowFullCloseOpenDuration + normalSwitchDuration / 2f);
        }

        Sequence seq = DOTween.Sequence();
        seq.AppendCallback(() =>
        {
            // An exception is caught and logged so the wait and the final callback still run.
            // Animations after the failing one in the list are not started.
            try
            {
                foreach (var anim in animations)
                {
                    anim.Play();
                }
            } catch (Exception e) { Debug.LogWarning("Exception while playing animation in SwitchChapter: " + e); }
        });
        seq.AppendInterval(maxAnimationDuration);
        seq.AppendCallback(() =>
        {
            // loadingFullLevelView is true only from SetEnabledForPreviewMode(true) until
            // ActivatePreviewScene clears it, so other switches pass straight through.
            WaitAndRunAction(new WaitWhile(() => loadingFullLevelView), () =>
                {
                    indexOfFocusedChapter = chapterIndex;
                    UpdateUI();
                    if (onFinish != null)
                    {
                        onFinish();
                    }
                });
        });
        seq.Play();
    }

    /// <summary>
    /// Polls every frame until the animator is within step / 2 frames of actionFrame, so a frame
    /// skipped by a larger step still matches, then runs the action once.
    /// </summary>
    IEnumerator RunActionOnCertainHistoryButtonAnimationFrame(int actionFrame, Action action)
    {
        yield return new WaitUntil(() => historyButtonAnimator.currentFrame >= actionFrame - historyButtonAnimator.step / 2 &&
                historyButtonAnimator.currentFrame <= actionFrame + historyButtonAnimator.step / 2);
        action();
    }

    /// <summary>
    /// Returns null when the requested level scene is already loaded. Another loaded preview scene
    /// is unloaded first. The name is recorded before the load starts, and loading runs additively
    /// at low background priority.
    /// </summary>
    AsyncOperation ShowPreviewScene()
    {
        string sceneName = MobileMenu.GetFullLevelSceneName(currentLevel);
        if (!string.IsNullOrEmpty(loadedPreviewSceneName))
        {
            if (loadedPreviewSceneName.Equals(sceneName))
            {
                return null;
            }
            else
            {
                UnloadPreviewScene();
            }
        }
        loadedPreviewSceneName = sceneName;
        Application.backgroundLoadingPriority = ThreadPriority.Low;
        return SceneManager.LoadSceneAsync(loadedPreviewSceneName, LoadSceneMode.Additive);
    }

    /// <summary>
    /// The name is cleared at once, so a second call returns null instead of unloading the scene
    /// again.
    /// </summary>
    public AsyncOperation UnloadPreviewScene()
    {
        if (!string.IsNullOrEmpty(loadedPreviewSceneName))
        {
            var unloadSceneOperation = SceneManager.UnloadSceneAsync(loadedPreviewSceneName);
            loadedPreviewSceneName = string.Empty;
            return unloadSceneOperation;
        }
        return null;
    }

    /// <summary>
    /// Resets and enables the preview camera, hides the 2D background and opens the ring over 0.5
    /// s. Only after that does it clear loadingFullLevelView, which releases SwitchChapter's final
    /// step.
    /// </summary>
    void ActivatePreviewScene()
    {
        LevelPreviewCamera.Reset();
        LevelPreviewCamera.cameraComponent.enabled = true;
        backgroundUI.SetActive(false);

        windowController.KillAllTweeners();
        windowController.circlePreview.localScale = Vector2.zero;
        windowController.PlayOpenRing(0.5f, Ease.InQuad);
        
        Sequence seq = DOTween.Sequence();
        seq.AppendInterval(0.5f);
        seq.AppendCallback(() =>
        {
            loadingFullLevelView = false;
        });
    }

    /// <summary>
    /// Generic helper: waits on any custom yield instruction, then runs the action. It is a
    /// coroutine on this component, so disabling the object stops the pending action.
    /// </summary>
    IEnumerator WaitAndRunActionImpl(CustomYieldInstruction yieldInstruction, Action action)
    {
        yield return yieldInstruction;
        action();
    }

    void WaitAndRunAction(CustomYieldInstruction yieldInstruction, Action action)
    {
        StartCoroutine(WaitAndRunActionImpl(yieldInstruction, action));
    }

    /// <summary>
    /// Enabling flags the load, starts the additive scene, closes the window over half a switch and
    /// activates the scene once loading is done. Disabling slides the chapter info back, closes the
    /// window over 0.5 s, restores the background and the preview or text for chapterIndex, then
    /// reopens the window. The play button and preview camera change immediately in both cases.
    /// </summary>
    public void SetEnabledForPreviewMode(bool enabled = true, int chapterIndex = -1)
    {
        if (enabled)
        {
            loadingFullLevelView = true;
            var loading = ShowPreviewScene();

            var seq = DOTween.Sequence();
            seq.AppendCallback(() =>
            {
                windowController.PlayShotClose(normalSwitchDuration / 2f, Ease.OutQuad);
            });
            seq.AppendInterval(normalSwitchDuration / 2f);
            seq.AppendCallback(() =>
            {
                HistoryManager.Instance.textBlock.enabled = false;
                // A null operation means the scene was already loaded, so the view is activated
                // without waiting.
                if (loading != null)
                {
                    WaitAndRunAction(new WaitUntil(() => loading.isDone), ActivatePreviewScene);
                }
                else
                {
                    ActivatePreviewScene();
                }
            });
            seq.Play();

            HideChaptersInfo();
        }
        else
        {
            ShowChaptersInfo(duration: 0.5f);
            Sequence seq = DOTween.Sequence();
            seq.AppendCallback(() =>
            {
                windowController.PlayShotClose(0.5f, Ease.OutQuad);
            });
            seq.AppendInterval(0.5f);
            seq.AppendCallback(() =>
            {
                backgroundUI.SetActive(true);

                if (historyButtonPressed && DataManager.IsCollectedAllDotsForChapter(currentLevel, chapterIndex))
                {
                    ActivateText(chapterIndex);
                }
                else
                {
                    ActivateLevelPreview(chapterIndex);
                }
            });
            seq.AppendCallback(() =>
            {
                windowController.PlayShotOpen(normalSwitchDuration / 2f, Ease.InQuad);
            });
            seq.Play();
        }

        playGameButton.SetActive(!enabled);

        if (LevelPreviewCamera.Instance != null)
        {
            LevelPreviewCamera.Instance.enabled = enabled;
            LevelPreviewCamera.Instance.isInputAllowed = enabled;
        }
    }
    /// <summary>
    /// Updated by UpdateUI. Update calls UpdateUI again once 2 s have passed on a frame with input
    /// allowed and no touch.
    /// </summary>
    float lastUpdateUITime;
    const float UPDATE_UI_INTERVAL = 2.0f;

    /// <summary>
    /// Handles chapter swipes, the periodic UI refresh and three progress keys. A swipe must start
    /// and end in the rightmost sixth of the screen. Screen Y grows upward, so an upward swipe
    /// moves to the next index, for example chapter 1 to 2. On chapter 3, swipes count only while
    /// the side UI is visible.
    /// </summary>
    void Update()
    {
        if (isInputAllowed)
        {
            bool canSwipeOnSide = indexOfFocusedChapter < 3 || isVisibleUI;
            if (canSwipeOnSide && Input.touchCount > 0)
            {
                Touch touch = Input.touches[0];
                if (touch.phase == TouchPhase.Began)
                {
                    // On a 1080-pixel-wide screen this means x > 900.
                    if (touch.position.x > Screen.width - Screen.width / 6f)
                    {
                        beginTouchPositionForChapterSwipe = touch.position;
                    }
                } else if (touch.phase == TouchPhase.Ended)
                {
                    if (touch.position.x > Screen.width - Screen.width / 6f && beginTouchPositionForChapterSwipe != Vector2.zero)
                    {
                        // Equal Y values are skipped because Mathf.Sign(0) returns 1, which would
                        // treat a tap as an upward swipe.
                        if (touch.position.y != beginTouchPositionForChapterSwipe.y)
                        {
                            int newChapter = indexOfFocusedChapter +
                                    (int)Mathf.Sign(touch.position.y - beginTouchPositionForChapterSwipe.y);
                            if (newChapter >= 0 && newChapter <= DataManager.ChaptersPerLevel)
                            {
                                if (IsChapterAvailable(newChapter))
                                {
                                    OnSwitchChapterButtonClick(newChapter);
                                }
                            }
                        }
                    }
                    // Cleared on every touch end, so the next swipe needs a new start in the side
                    // strip.
                    beginTouchPositionForChapterSwipe = Vector2.zero;
                }
            }
            else if (Time.time - lastUpdateUITime > UPDATE_UI_INTERVAL)
            {
                UpdateUI();
            }
        }
        
        if (Input.GetKeyDown(KeyCode.O)) // Key to "close" the last available chapter
        {
            // On an older level the limit is pulled back to chapter 2 of this level; on the newest
            // level it drops one chapter. Focus is then clamped to the new limit.
            if (currentLevel < DataManager.containedData.maxAvailableLevel)
            {
                DataManager.containedData.maxAvailableLevel = currentLevel;
                DataManager.containedData.maxAvailableChapter = 2;
            }
            else
            {
                --DataManager.containedData.maxAvailableChapter;
            }
            indexOfFocusedChapter = Math.Min(indexOfFocusedChapter, DataManager.containedData.maxAvailableChapter);
            UpdateUI();
        }
        else if (Input.GetKeyDown(KeyCode.P)) // Key to "open" the next available chapter
        {
            // Only on the newest level: the limit advances 0 → 1 → 2, then moves to chapter 0 of
            // the next level.
            if (currentLevel == DataManager.containedData.maxAvailableLevel)
            {
                if (DataManager.containedData.maxAvailableChapter < 2)
                {
                    ++DataManager.containedData.maxAvailableChapter;
                }
                else
                {
                    ++DataManager.containedData.maxAvailableLevel;
                    DataManager.containedData.maxAvailableChapter = 0;
                }
            }
            UpdateUI();
        }
        else if (Input.GetKeyDown(KeyCode.F) && indexOfFocusedChapter < 3) // Key to finish the chapter without playing (after 3secs delay)
        {
            // Starts the chapter, then 3 s later marks it finished in CheckpointManager and runs
            // this screen's FinishChapter.
            Play();
            Sequence seq = DOTween.Sequence();
            seq.AppendInterval(3.0f);
            seq.AppendCallback(() =>
            {
                CheckpointManager.FinishChapter();
                FinishChapter();
            });
        }
    }

    /// <summary>
    /// On the newest level, focus goes to the furthest unlocked chapter; on older levels it goes to
    /// chapter 0; on the last level it is always chapter 2. The progress snapshots are taken before
    /// UpdateUI. If the last level is not finished yet, it is launched straight away with input
    /// blocked.
    /// </summary>
    public void ShowPreview(int levelIndex)
    {
        MobileMenu.Instance.isLaunchingChapterFromLevelPreview = true;
        currentLevel = levelIndex;

        bool isCurrentLevelAvailable = currentLevel == DataManager.containedData.maxAvailableLevel;
        if (isCurrentLevelAvailable)
        {
            indexOfFocusedChapter = DataManager.containedData.maxAvailableChapter;
        }
        else
        {
            indexOfFocusedChapter = 0;
        }
        if (currentLevel == DataManager.LevelsCount - 1)
        {
            indexOfFocusedChapter = 2;
        }

        collectedSymbolsCountAtPreviewEnter = DataManager.GetSymbolsCount(levelIndex);
        maxAvailableLevelAtPreviewEnter = DataManager.containedData.maxAvailableLevel;
        isGameFinishedAtPreviewEnter = DataManager.containedData.isGameFinished;
        shouldShowReplayButton = false;
        historyButtonPressed = false;

        UpdateUI();

        if (levelIndex == DataManager.LevelsCount - 1 && !DataManager.containedData.isGameFinished)
        {
            DisableInput();
            MobileMenu.Instance.PlayFinalLevel();
        }
    }

    /// <summary>
    /// Leaves the preview: both scenes are unloaded, the dots are hidden and the spiral returns to
    /// this level. The first press stores that back was used, kills the pulse (its OnKill resets
    /// the field to null) and restores the button scale. The follow-up actions are chained into one
    /// delegate that runs either directly or after the all-symbols animation.
    /// </summary>
    public void OnBackButtonPress()
    {
        DisableInput();
        MobileMenu.Instance.UnloadCurrentScene();
        UnloadPreviewScene();
        if (!DataManager.containedData.wasBackButtonOnLevelPreviewPressed)
        {
            DataManager.containedData.wasBackButtonOnLevelPreviewPressed = true;
            DataManager.UpdateLocalDataFile();
            backButtonPulseAnimSeq.OnKill(() =>
            {
                backButtonPulseAnimSeq = null;
            });
            backButtonPulseAnimSeq.Kill(false);
            backButton.localScale = backButtonInitialScale;
        }
        DotsManager.Instance.HideDots(0f);
        MobileMenu.Instance.ShowMainScreen();
        Spiral.Instance.FocusOnLevel(currentLevel);
        Action socialUserAuthenticateOrNotAction = () => { };
        // Compares with the snapshot from ShowPreview, so it is true only if this visit unlocked a
        // further level.
        bool hasOpenedNewLevel = maxAvailableLevelAtPreviewEnter < DataManager.containedData.maxAvailableLevel;
        if (hasOpenedNewLevel)
        {
            socialUserAuthenticateOrNotAction += () =>
            {
                Spiral.Instance.FocusOnNextLevel();
            };
        }
        socialUserAuthenticateOrNotAction += () =>
        {
            if (hasOpenedNewLevel)
            {
                MobileMenu.Instance.SocialUserAuthenticateDelayed(2.0f);
            }
            else
            {
                MobileMenu.Instance.SocialUserAuthenticate();
            }
        };

        // The celebration plays only if the level's symbols are all collected now but were not
        // when the preview opened.
        if (DataManager.IsAllSymbolsCollected(currentLevel) && collectedSymbolsCountAtPreviewEnter < DataManager.SymbolsPerLevel(currentLevel))
        {
            LevelInfoAnimationController.Instance.PlayAllSymbolsCollectedAnimation(currentLevel, socialUserAuthenticateOrNotAction);
        } else
        {
            socialUserAuthenticateOrNotAction();
        }
    }

    /// <summary>
    /// Affects only icons strictly between the two indices: chapters 0 and 3 affect icons 1 and 2,
    /// neighbours affect none.
    /// </summary>
    void DisableMidChapterButtonsNegMaterial(int chapter1, int chapter2)
    {
        for (int i = 0; i < chapters.Length; ++i)
        {
            if (Math.Min(chapter1, chapter2) < i && i < Math.Max(chapter1, chapter2))
            {
                chapters[i].GetChild(0).GetComponent<SVGImage>().material = null;
            }
        }
    }

    /// <summary>
    /// Restores the material on icons 0–2 only; icon 3 keeps whatever it has.
    /// </summary>
    void ResetChapterButtonsNegMaterial()
    {
        for (int i = 0; i < 3; ++i)
        {
            chapters[i].GetChild(0).GetComponent<SVGImage>().material = negativeMaterial;
        }
    }

    /// <summary>
    /// Rebuilds the whole panel from the current state and re-enables input. Chapter 3 shows the
    /// back button, hides the chapter info, clears the window and gives the camera input. Chapters
    /// 0–2 show the side UI if it was hidden and place the dots, back button and chapter info for
    /// the level. The zoom tip is parked at its hidden X and the window is reset. The preview
    /// camera stays enabled only on chapter 3.
    /// </summary>
    public void UpdateUI()
    {
        lastUpdateUITime = Time.time;
        SetInputAllowed(true);
        UpdateChapterSwitcher();
        UpdateChapterSwitcherFocus();
        UpdateLevelPreviewOrText();
        UpdateChapterInfo();

        if (indexOfFocusedChapter == 3)
        {
            backButton.gameObject.SetActive(true);
            HideChaptersInfo(true);
            windowController.ForceClear();
            LevelPreviewCamera.Instance.isInputAllowed = true;
        }
        else
        {
            if (!isVisibleUI)
            {
                ShowUIForPreviewMode(0.6f);
            }
            if (currentLevel == DataManager.LevelsCount - 1)
            {
                DotsManager.Instance.HideDots(0f);
                // On the last level the back button appears only once the game is finished.
                backButton.gameObject.SetActive(DataManager.containedData.isGameFinished);
            }
            else
            {
                DotsManager.Instance.ChangeChapter(0f, currentLevel, indexOfFocusedChapter);
                backButton.gameObject.SetActive(true);
                ShowChaptersInfo(true, duration: 0.5f);
            }
            windowController.Reset();
            zoomTip.GetComponent<RectTransform>().anchoredPosition = new Vector2(zoomTipHiddenPositionX, zoomTip.GetComponent<RectTransform>().anchoredPosition.y);
            // Hide it at the start if wasZoomUsed is already true/ Also hide it here if just opened a new chapter/level
        }

        if (LevelPreviewCamera.Instance != null)
        {
            LevelPreviewCamera.Instance.enabled = (indexOfFocusedChapter == 3);
        }
    }

    /// <summary>
    /// Everything is activated first and then hidden selectively, so no state from a previous level
    /// remains. The full switcher layout is used when this is not the newest level or the game is
    /// finished. Otherwise a spread-out three-icon layout is used without the level picture, and on
    /// the last level the whole switcher is hidden.
    /// </summary>
    void UpdateChapterSwitcher(bool drawLines = true)
    {
        bool isCurrentLevelAvailable = currentLevel == DataManager.containedData.maxAvailableLevel;
        bool isSwitcherVisible = !isCurrentLevelAvailable || DataManager.containedData.isGameFinished;
        chapterSwitcherParent.gameObject.SetActive(true);
        levelPic.gameObject.SetActive(true);
        for (int i = 0; i < rounds.childCount; ++i)
        {
            rounds.GetChild(i).gameObject.SetActive(true);
        }
        for (int i = 0; i < lines.Length; ++i)
        {
            lines[i].gameObject.SetActive(true);
        }
        foreach (var chap in chapters)
        {
            chap.gameObject.SetActive(true);
        }
        if (currentLevel == DataManager.LevelsCount - 1)
        {
            if (isSwitcherVisible)
            {
                for (int i = 0; i < 2; ++i)
                {
                    rounds.GetChild(i).gameObject.SetActive(false);
                    lines[i].gameObject.SetActive(false);
                    chapters[i].gameObject.SetActive(false);
                }
                // The last level shows only chapter 2, at y -150, with the level picture at y 150
                // and one 270-high line starting at y -135.
                Vector2 focusPos = new Vector2(0, -150);
                rounds.GetChild(2).GetComponent<RectTransform>().anchoredPosition = focusPos;
                chapters[2].anchoredPosition = focusPos;
                levelPic.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 150);
                lines[2].anchoredPosition = new Vector2(0, focusPos.y + 15);
                lines[2].sizeDelta = new Vector2(3, 270);
            }
            else
            {
                chapterSwitcherParent.gameObject.SetActive(false);
            }
        }
        else
        {
            for (int i = 0; i < 3; ++i)
            {
                var rt = rounds.GetChild(i).GetComponent<RectTransform>();
                // Example for i = 1: y = -120 in the full layout and 0 in the spread layout.
                Vector2 cpos = Vector2.up * (isSwitcherVisible ? (-300 + i * 180) : (-225 + i * 225));
                chapters[i].anchoredPosition = cpos;
                rt.anchoredPosition = cpos;
                chapters[i].GetComponent<Button>().enabled = IsChapterAvailable(i);
            }
            if (isSwitcherVisible)
            {
                levelPic.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 275);
            }
            else
            {
                levelPic.gameObject.SetActive(false);
            }
            for (int i = 0; i < lines.Length; ++i)
            {
                if (i < lines.Length - 1)
                {
                    int nextChapterIndex = i + 1;
                    lines[i].gameObject.SetActive(IsChapterAvailable(nextChapterIndex));
                }
                else
                {
                    lines[i].gameObject.SetActive(isSwitcherVisible);
                }
                lines[i].anchoredPosition = Vector2.up * (isSwitcherVisible ? (-285 + i * 180) : (-215 + i * 225));
                lines[i].sizeDelta = new Vector2(3, isSwitcherVisible ? 150 : 205);
            }
        }
        levelPicIcon.GoToFrame(currentLevel);
        focus.gameObject.SetActive(true);
        focus.anchoredPosition = chapters[indexOfFocusedChapter].anchoredPosition;
        ResetChapterButtonsNegMaterial();
        // drawLines false hides every connector after layout, leaving them to
        // CreateDrawLineAnimation.
        if (!drawLines)
        {
            for (int i = 0; i < lines.Length; ++i)
            {
                lines[i].gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Shows either the preview image or the replay animation, depending on shouldShowReplayButton,
    /// and hides the history text.
    /// </summary>
    void ActivateLevelPreview(int chapter)
    {
        previewImage.SetActive(!shouldShowReplayButton);
        // Setting mainTexture on this Material changes every object that uses it.
        previewMaterial.mainTexture = levelPreviewGraphics[currentLevel].previews[chapter];
        replayButtonAnim.gameObject.SetActive(shouldShowReplayButton);
        playGameButton.SetActive(true);

        HistoryManager.Instance.textBlock.enabled = false;
        historyButtonPressed = false;
        historyButtonNeg.SetActive(false);
    }

    /// <summary>
    /// Replaces the preview image, play button and replay animation with the history message for
    /// this level and chapter.
    /// </summary>
    void ActivateText(int chapter)
    {
        previewImage.SetActive(false);
        playGameButton.SetActive(false);
        replayButtonAnim.gameObject.SetActive(false);

        HistoryManager.Instance.textBlock.enabled = true;
        HistoryManager.Instance.ShowMessage(currentLevel, chapter);
        historyButtonPressed = true;
        historyButtonNeg.SetActive(true);
    }

    /// <summary>
    /// Clearing the replay flag means that leaving the text view shows the preview image rather
    /// than the replay button.
    /// </summary>
    void ToggleLevelPreviewOrText()
    {
        historyButtonPressed = !historyButtonPressed;
        shouldShowReplayButton = false;
        UpdateLevelPreviewOrText();
    }

    void UpdateLevelPreviewOrText()
    {
        // Chapter 3 has no preview or text; both are switched off along with the play button.
        if (indexOfFocusedChapter < 3)
        {
            if (historyButtonPressed)
            {
                ActivateText(indexOfFocusedChapter);
            }
            else
            {
                ActivateLevelPreview(indexOfFocusedChapter);
            }
        }
        else
        {
            previewImage.SetActive(false);
            playGameButton.SetActive(false);
            HistoryManager.Instance.textBlock.enabled = false;
        }
    }

    /// <summary>
    /// The last level has no chapter info. On chapter 3 of other levels, the info stays visible
    /// with the symbol and dots of the last chapter shown.
    /// </summary>
    void UpdateChapterInfo()
    {
        if (currentLevel < DataManager.LevelsCount - 1)
        {
            chaptersInfo.gameObject.SetActive(true);
            if (indexOfFocusedChapter < 3)
            {
                UpdateSymbolInfo();
                UpdateDotsInfo();
            }
        }
        else
        {
            chaptersInfo.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Shows the count as "collected/max", for example "7/12". The maximum comes from a flat table
    /// indexed by level * ChaptersPerLevel + chapter.
    /// </summary>
    void UpdateDotsInfoText(int chapterIndex)
    {
        int currentDotsCount = MorseCodeManager.GetDotsCount(DataManager.GetDotsBitcode(currentLevel, chapterIndex));
        int maxDotsCount = DataManager.maxDotsCount[currentLevel * DataManager.ChaptersPerLevel + chapterIndex];
        dotsInfoText.text = currentDotsCount + "/" + maxDotsCount;
    }

    /// <summary>
    /// Without all dots, the history button is disabled, its animation is parked on the first frame
    /// and the counter is visible. With all dots, the button is enabled, parked on the last frame,
    /// and the counter is hidden. The white cover block is hidden in both states.
    /// </summary>
    void UpdateDotsInfoManualValue(bool isCollectedAllDots)
    {
        if (!isCollectedAllDots)
        {
            historyButton.enabled = false;
            historyButtonAnimator.Stop();
            historyButtonAnimator.JumpToFirstFrame();
            UpdateDotsInfoText(indexOfFocusedChapter);
            dotsInfoText.gameObject.SetActive(true);
            dotsInfoText.rectTransform.anchoredPosition = new Vector2(dotsInfoText.rectTransform.anchoredPosition.x, visibleDotsInfoTextY);
        }
        else
        {
            historyButton.enabled = true;
            historyButtonAnimator.Stop();
            historyButtonAnimator.JumpToLastFrame();
            dotsInfoText.gameObject.SetActive(false);
        }
        whiteBlockToHideDotsInfoTextUnder.SetActive(false);
    }

    void UpdateDotsInfo()
    {
        UpdateDotsInfoManualValue(DataManager.IsCollectedAllDotsForChapter(currentLevel, indexOfFocusedChapter));
    }

    /// <summary>
    /// Sets the end state of CreateSymbolOpenAnimation or CreateSymbolCloseAnimation directly,
    /// without animating, except that a missing symbol also deactivates the holder.
    /// </summary>
    void UpdateSymbolInfo()
    {
        if (!DataManager.GetSymbol(currentLevel, indexOfFocusedChapter))
        {
            symbolLeftHalf.rotation = Quaternion.Euler(Vector3.zero);
            symbolRightHalf.rotation = Quaternion.Euler(Vector3.zero);
            symbolsHolder.gameObject.SetActive(false);
        }
        else
        {
            symbolLeftHalf.rotation = Quaternion.Euler(Vector3.forward * 45);
            symbolRightHalf.rotation = Quaternion.Euler(-Vector3.forward * 45);
            symbolsHolder.GoToFrame(currentLevel * DataManager.ChaptersPerLevel + indexOfFocusedChapter);
            symbolsHolder.transform.localScale = Vector3.one * 0.04f;
            symbolsHolder.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Tracks whether ShowUIForPreviewMode or HideUIForPreviewMode ran last. UpdateUI reshows the
    /// UI when this is false, and Update allows chapter-3 swipes only when it is true.
    /// </summary>
    private bool isVisibleUI = true;

    // Block input while small and huge chapter icons animate
    bool isInputAllowed = true;

    /// <summary>
    /// Empty while no preview scene is loaded; ShowPreviewScene and UnloadPreviewScene keep it in
    /// step with the additive load and unload.
    /// </summary>
    public string loadedPreviewSceneName;
    /// <summary>
    /// Gates the last step of SwitchChapter while the full-level scene loads.
    /// </summary>
    bool loadingFullLevelView;

    /// <summary>
    /// -1 means no chapter is queued behind the running switch.
    /// </summary>
    int nextChapterToSwitchTo = -1;
    bool isSwitchingChaptersRightNow;
    /// <summary>
    /// Vector2.zero means no swipe start was recorded in the side strip.
    /// </summary>
    Vector2 beginTouchPositionForChapterSwipe = Vector2.zero;

    void DisableInput()
    {
        SetInputAllowed(false);
    }

    void EnableInput()
    {
        SetInputAllowed(true);
    }

    /// <summary>
    /// Toggles every Button under this object together with the flag and the preview camera's
    /// input. GetComponentsInChildren without includeInactive skips buttons on inactive objects, so
    /// those keep their previous state.
    /// </summary>
    void SetInputAllowed(bool value)
    {
        isInputAllowed = value;
        Button[] buttonList = gameObject.GetComponentsInChildren<Button>();
        foreach (Button button in buttonList)
        {
            button.enabled = value;
        }
        if (LevelPreviewCamera.Instance != null)
        {
            LevelPreviewCamera.Instance.isInputAllowed = value;
        }
    }
}
