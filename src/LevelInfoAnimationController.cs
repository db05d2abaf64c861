/*
 * Animates the level info panel. A two-part symbol opens by rotating its halves 45° apart and
 * shrinking, the count text slides between visible and hidden Y positions, a panel frame animation
 * plays, and a per-level tracery symbol and a per-level frame animation under holder appear. The
 * sequence can run on timers (PlayAllSymbolsCollectedAnimation and the open/revert methods) or be
 * scrubbed from a 0..1 progress value (SetAnimationProgress). Awake records the default scales
 * that the other methods restore, and SetAnimationProgress does nothing before Awake has run.
 */
using System;
using SVGImporter;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class LevelInfoAnimationController : MonoBehaviour {
    /// <summary>
    /// Set in Awake, so the most recently awakened instance is the one returned.
    /// </summary>
    public static LevelInfoAnimationController Instance { get; private set; }

    public Transform symbol;
    public RectTransform text;
    public SVGFrameAnimator panel;
    public SVGFrameAnimator tracerySymbol;

    public float textHiddenYPosition;
    public float textVisibleYPosition;
    public float symbolHiddenYPosition;
    public float symbolVisibleYPosition;

    public RectTransform holder;

    private Vector3 symbolDefaultScale;
    private Vector3 tracerySymbolDefaultScale;
    bool isInitialized;

    void Awake() {
        Instance = this;

        // Captured once, so ResetAll and SetAnimationProgress can return to these scales after
        // tweens have shrunk them to zero.
        symbolDefaultScale = symbol.localScale;
        tracerySymbolDefaultScale = tracerySymbol.gameObject.transform.localScale;
        isInitialized = true;
    }

    void Start() {
    }

    void Update() {
        // Keyboard shortcuts that run the open and revert animations with a 1 s duration.
        if (Input.GetKeyDown(KeyCode.Q)) {
            StartOpenSymbolAnimation(1);
        }
        else if (Input.GetKeyDown(KeyCode.W)) {
            RevertOpenSymbolAnimation(1);
        }
    }

    /// <summary>
    /// The children of holder are indexed by level number in the methods below.
    /// </summary>
    public void DisableAllAnimationObjects() {
        for (var i = 0; i < holder.childCount; i++) {
            holder.GetChild(i).gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Returns to the unopened state: halves unrotated, symbol at its default scale, shell shown,
    /// panel at its first frame and text at its visible Y, with the tracery and per-level
    /// animations hidden.
    /// </summary>
    public void ResetAll() {
        DisableAllAnimationObjects();
        tracerySymbol.gameObject.SetActive(false);
        symbol.GetChild(0).localRotation = Quaternion.Euler(Vector3.zero);
        symbol.GetChild(1).localRotation = Quaternion.Euler(Vector3.zero);
        symbol.localScale = symbolDefaultScale;
        SetActiveForSymbolShellAndStuff(true);
        panel.JumpToFirstFrame();
        text.anchoredPosition = new Vector2(text.anchoredPosition.x, textVisibleYPosition);
    }

    public void SetCollectedSymbolsCount(int level) {
        // The last level, LevelsCount - 1, shows no count. Every other level shows the two
        // DataManager counts joined by a slash, for example "3/7".
        if (level == DataManager.LevelsCount-1){
            text.GetComponent<Text>().text = string.Empty;
        }else{
            text.GetComponent<Text>().text = DataManager.GetSymbolsCount(level) + "/" + DataManager.SymbolsPerLevel(level);
        }
    }

    /// <summary>
    /// Spiral input is turned off for the whole run. After a 0.2 s wait, the open animation starts
    /// and the tracery symbol grows from zero to its default scale with an ease-in over 1 s. At 1.2
    /// s the level's frame animation is shown and played.
    /// </summary>
    public void PlayAllSymbolsCollectedAnimation(int currentLevel, Action onFinishAnimation = null) {
        Debug.Log("LevelInfoAnimationController.PlayAllSymbolsCollectedAnimation");
        ResetAll();

        Spiral.Instance.SetInputState(false);
        
        SetCollectedSymbolsCount(currentLevel);

        // The level's animator is rewound and hidden until the second callback shows it.
        var animator = holder.GetChild(currentLevel).GetComponent<SVGFrameAnimator>();
        animator.JumpToFirstFrame();
        animator.gameObject.SetActive(false);

        var sequence = DOTween.Sequence();
        sequence.AppendInterval(0.2f);

        float tracerySymbolShowAnimationDuration = 1;

        sequence.AppendCallback(() => {
            StartOpenSymbolAnimation(1);

            tracerySymbol.transform.localScale = Vector3.zero;
            tracerySymbol.GetComponent<SVGFrameAnimator>().GoToFrame(currentLevel);
            tracerySymbol.gameObject.SetActive(true);
            tracerySymbol.transform.DOScale(tracerySymbolDefaultScale, tracerySymbolShowAnimationDuration).SetEase(Ease.InQuad);
        });

        sequence.AppendInterval(tracerySymbolShowAnimationDuration);

        sequence.AppendCallback(() => {
            animator.gameObject.SetActive(true);
            animator.Play();
            // Input is turned back on and the caller is told only when the animator pauses, which
            // is taken to be the end of its animation; the handler then removes itself.
            System.Action onPause = null;
            onPause = () => {
                animator.PauseEvent -= onPause;
                Spiral.Instance.SetInputState(true);
                if (onFinishAnimation != null) {
                    onFinishAnimation();
                }
            };
            animator.PauseEvent += onPause;
        });

        sequence.Play();
    }

    /// <summary>
    /// Sets the current progress (normalized 0 .. 1 value plus the level number) of the level info animation.
    /// </summary>
    /// <param name="progress">Progress.</param>
    /// <param name="level">Level.</param>
    public void SetAnimationProgress(float progress, int level, int prevLevel = -1, bool showSymbolShell = false) {
        if (!isInitialized) {
            return ;
        }
        // The first part of the progress range shows the tracery symbol: half the range when the
        // shell is shown, a tenth otherwise. The rest drives the level animation's frames.
        float tracerySymbolShowAnimationProgress = showSymbolShell ? 0.5f : 0.1f;

        tracerySymbol.gameObject.SetActive(true);
        tracerySymbol.GoToFrame(level);

        if (progress <= tracerySymbolShowAnimationProgress) {
            DisableAllAnimationObjects();

            // With the shell shown, progress 0.25 gives normProgress 0.5. The tracery scale is
            // then 0.25 of its default, the halves sit at 22.5°, the symbol is at half scale and
            // the text is halfway to hidden.
            float normProgress = progress / tracerySymbolShowAnimationProgress;

            if (showSymbolShell){
                tracerySymbol.gameObject.transform.localScale = tracerySymbolDefaultScale * normProgress * normProgress;

                SetActiveForSymbolShellAndStuff(true);

                var angle = normProgress*45;
                symbol.GetChild(0).localRotation = Quaternion.Euler(Vector3.forward * angle);
                symbol.GetChild(1).localRotation = Quaternion.Euler(-Vector3.forward * angle);

                symbol.localScale = symbolDefaultScale * (1 - normProgress);

                float textYPosition = textVisibleYPosition + (textHiddenYPosition - textVisibleYPosition) * normProgress;
                text.anchoredPosition = new Vector2(text.anchoredPosition.x, textYPosition);

                // During the shell phase the count shown is prevLevel's, not level's.
                SetCollectedSymbolsCount(prevLevel);
                // Convert.ToInt32 rounds normProgress × FramesCount to the nearest whole frame.
                panel.GoToFrame(Convert.ToInt32(normProgress * panel.FramesCount));
            } else{
                tracerySymbol.gameObject.transform.localScale = tracerySymbolDefaultScale * normProgress;

                SetActiveForSymbolShellAndStuff(false);
            }
        } else {
            SetActiveForSymbolShellAndStuff(false);
            tracerySymbol.gameObject.transform.localScale = tracerySymbolDefaultScale;

            var animator = holder.GetChild(level).GetComponent<SVGFrameAnimator>();
            // Switching only when the target is inactive avoids hiding and reshowing it on every
            // call while scrubbing.
            if (!animator.gameObject.activeSelf) {
                DisableAllAnimationObjects();
                animator.gameObject.SetActive(true);
            }
                
            // Without the shell, progress 0.55 gives (0.55 - 0.1) / 0.9 = 0.5, which lands on the
            // middle frame.
            float normWaveTime = (progress - tracerySymbolShowAnimationProgress) / (1 - tracerySymbolShowAnimationProgress);
            int frame = Convert.ToInt32(normWaveTime * animator.FramesCount);
            animator.GoToFrame(frame);
        }
    }

    void SetActiveForSymbolShellAndStuff(bool active){
        symbol.gameObject.SetActive(active);
        text.gameObject.SetActive(active);
        panel.gameObject.SetActive(active);
    }

    /// <summary>
    /// Over the given duration, with linear easing, the halves rotate 45° in opposite directions,
    /// the symbol shrinks to zero and the text moves to its hidden Y. A running panel animation is
    /// stopped before the panel is played with STOP_AT_LAST_FRAME.
    /// </summary>
    [ContextMenu("Hide")]
    public void StartOpenSymbolAnimation(float duration) {
        const float angle = 45;
        symbol.GetChild(0).DOLocalRotate(Vector3.forward * angle, duration).SetEase(Ease.Linear);
        symbol.GetChild(1).DOLocalRotate(-Vector3.forward * angle, duration).SetEase(Ease.Linear);
        symbol.DOScale(0, duration).SetEase(Ease.Linear);
        text.DOAnchorPos(new Vector2(text.anchoredPosition.x, textHiddenYPosition), duration).SetEase(Ease.Linear);

        if (panel.IsPlaying) {
            panel.Stop();
        }

        panel.loopType = SVGFrameAnimator.LoopType.STOP_AT_LAST_FRAME;
        panel.Play();
    }

    /// <summary>
    /// Tweens the halves back to zero rotation, the symbol to its default scale and the text to its
    /// visible Y over the given duration. The panel is then played with STOP_AT_FIRST_FRAME.
    /// </summary>
    [ContextMenu("Show")]
    public void RevertOpenSymbolAnimation(float duration) {
        symbol.GetChild(0).DOLocalRotate(Vector3.zero, duration).SetEase(Ease.Linear);
        symbol.GetChild(1).DOLocalRotate(Vector3.zero, duration).SetEase(Ease.Linear);
        symbol.DOScale(symbolDefaultScale, duration).SetEase(Ease.Linear);
        text.DOAnchorPos(new Vector2(text.anchoredPosition.x, textVisibleYPosition), duration).SetEase(Ease.Linear);

        if (panel.IsPlaying) {
            panel.Stop();
        }

        panel.loopType = SVGFrameAnimator.LoopType.STOP_AT_FIRST_FRAME;
        panel.Play();
    }

}
