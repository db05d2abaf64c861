/*
 * Animates a circular preview window, a textured renderer framed by two UICircle rings, between
 * small, normal and large states using DOTween. UpdateValues runs on Start and OnValidate and
 * derives a base texture tiling and centred offset from the canvas scale. Every animated state
 * moves the tiling by the same ratio as the preview's scale. Only PlayShotClose and PlayShotOpen
 * store ring tweens in fields and kill earlier tweens first; the other methods start new tweens on
 * top of any still running.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI.Extensions;
using UnityEngine.UI;

public class RoundWindowController : MonoBehaviour {

    public Transform circlePreview;
    public RectTransform circleFrame;
	public UICircle whiteRing;
    public UICircle blackRing;

	/// <summary>
	/// Each thickness pair is indexed with the black and white constants: x holds the black ring's
	/// value and y the white ring's.
	/// </summary>
	public Vector2 normalThickness = new Vector2(0.0f, 28.0f);
	public Vector2 largeThickness = new Vector2(14f, 42f);
	public Vector2 smallThickness = new Vector2(-14f, 14f);
    
	public float normalPreviewWidth = 1;
	public float largePreviewWigth = 2;
	public float smallPreviewWidth = 0.5f;

    const int black = 0;
    const int white = 1;

    public Canvas canvas;

    [Range(0, 5)]
    public float refStartTilingValue = 5;

    private float startTilingValue;
    private float startOffsetValue;

	private Tweener blackRingTweener;
	private Tweener whiteRingTweener;

	void Start () {
        UpdateValues();
	}

	void OnValidate(){
        UpdateValues();
    }

    private void UpdateValues(){
        // Divides by the canvas scale relative to its reference height. For example, 5 on a
        // 2160-high canvas with a reference y of 1080 gives 5 / 2 = 2.5.
        startTilingValue = refStartTilingValue / (canvas.rectTransform().rect.height / canvas.GetComponent<CanvasScaler>().referenceResolution.y);
        // Both branches equal (1 - t) / 2, which keeps UV 0.5 at the quad's centre. For example, t
        // = 2.5 gives an offset of -0.75, so the UVs span -0.75 to 1.75.
        startOffsetValue = startTilingValue >= 1 ? -(startTilingValue - 1) / 2 : (1 - startTilingValue) / 2;
        // sharedMaterial is changed in place, so every renderer that uses this material shows the
        // new tiling.
        Material shotMaterial = circlePreview.GetComponent<Renderer>().sharedMaterial;
        shotMaterial.mainTextureOffset = Vector2.one * startOffsetValue;
        shotMaterial.mainTextureScale = Vector2.one * startTilingValue;
    }

    public void ForceClear(){
		// Zero scale is the hidden state, which the Shot methods detect through localScale.x == 0.
		circlePreview.localScale = Vector3.zero;
		blackRing.Thickness = largeThickness[black];
		whiteRing.Thickness = largeThickness[white];
    }

	public void PlayClose(float time, bool onlyRing = false, System.Action onComplete = null)
    {
		blackRing.Thickness = largeThickness[black];
		whiteRing.Thickness = largeThickness[white];

		var tw = DOTween.To(() => blackRing.Thickness, x => blackRing.Thickness = x, normalThickness[black], time);
		// tw is reassigned, so onComplete is attached to the white ring's tween only. Neither ring
		// tween is kept in a field, so KillAllTweeners won't stop them.
		tw = DOTween.To(() => whiteRing.Thickness, x => whiteRing.Thickness = x, normalThickness[white], time);

		tw.OnComplete(() => {
			if(onComplete != null)
                onComplete();
		});

		if (!onlyRing){
			circlePreview.DOScale(normalPreviewWidth, time);
			Material currentMaterial = circlePreview.GetComponent<Renderer>().sharedMaterial;
			currentMaterial.DOTiling(Vector2.one * startTilingValue, time);
			currentMaterial.DOOffset(Vector2.one * startOffsetValue, time);
		} else {
			circlePreview.localScale = Vector3.zero;
		}
	}

	public void KillAllTweeners(){
		if (blackRingTweener != null)
			blackRingTweener.Kill();
		if (whiteRingTweener != null)
			whiteRingTweener.Kill();
		// DOKill on the transform and on the material stops scale, tiling and offset tweens
		// started by any method here.
		circlePreview.DOKill();
		circlePreview.GetComponent<Renderer>().sharedMaterial.DOKill();
	}

	public void PlayShotClose(float time, Ease ease){

		KillAllTweeners();

		// A preview hidden at zero scale stays hidden, because its scale tween then targets 0.
		var isInvisibleCircle = circlePreview.localScale.x == 0;

        blackRingTweener = DOTween.To(() => blackRing.Thickness, x => blackRing.Thickness = x, smallThickness[black], time);
		blackRingTweener.SetEase(ease);

        whiteRingTweener = DOTween.To(() => whiteRing.Thickness, x => whiteRing.Thickness = x, smallThickness[white], time);
		whiteRingTweener.SetEase(ease);

		circlePreview.DOScale(isInvisibleCircle ? 0 : smallPreviewWidth, time).SetEase(ease);

		Material currentMaterial = circlePreview.GetComponent<Renderer>().sharedMaterial;
        // Tiling shrinks by the same ratio as the scale, so texels keep their on-screen size while
        // the window shrinks. With the defaults 1 and 0.5, tiling 2.5 becomes 1.25 and the offset
        // becomes -0.125.
        float normTilingValue = startTilingValue / (normalPreviewWidth / smallPreviewWidth);
        float normOffsetValue = normTilingValue >= 1 ? -(normTilingValue - 1) / 2 : (1 - normTilingValue) / 2;
        currentMaterial.DOTiling(Vector2.one * normTilingValue, time).SetEase(ease);
        currentMaterial.DOOffset(Vector2.one * normOffsetValue, time).SetEase(ease);
    }

    public void PlayShotOpen(float time, Ease ease){

		KillAllTweeners();

		var isInvisibleCircle = circlePreview.localScale.x == 0;

		blackRingTweener = DOTween.To(() => blackRing.Thickness, x => blackRing.Thickness = x, normalThickness[black], time);
        blackRingTweener.SetEase(ease);

		whiteRingTweener = DOTween.To(() => whiteRing.Thickness, x => whiteRing.Thickness = x, normalThickness[white], time);
        whiteRingTweener.SetEase(ease);

		// A hidden preview first snaps to the small size, so it grows from there rather than from
		// zero.
		if (isInvisibleCircle)
            circlePreview.localScale = Vector3.one * smallPreviewWidth;
        circlePreview.DOScale(normalPreviewWidth, time).SetEase(ease);

        Material currentMaterial = circlePreview.GetComponent<Renderer>().sharedMaterial;
        currentMaterial.DOTiling(Vector2.one * startTilingValue, time).SetEase(ease);
        currentMaterial.DOOffset(Vector2.one * startOffsetValue, time).SetEase(ease);
    }

    public void PlayShotEffect(float time){

		// Runs a close and then an open, each taking half of time: OutQuad toward the small state,
		// then InQuad back to normal, started from each first tween's OnComplete. Earlier tweens
		// are not killed.
		var isInvisibleCircle = circlePreview.localScale.x == 0;

		Tweener tw = DOTween.To(() => blackRing.Thickness, x => blackRing.Thickness = x, smallThickness[black], time * 0.5f);
		tw.SetEase(Ease.OutQuad);
		tw.OnComplete(() => {
			DOTween.To(() => blackRing.Thickness, x => blackRing.Thickness = x, normalThickness[black], time * 0.5f)
				.SetEase(Ease.InQuad);
		});

		tw = DOTween.To(() => whiteRing.Thickness, x => whiteRing.Thickness = x, smallThickness[white], time * 0.5f);
		tw.SetEase(Ease.OutQuad);
		tw.OnComplete(() => {
			DOTween.To(() => whiteRing.Thickness, x => whiteRing.Thickness = x, normalThickness[white], time * 0.5f)
				.SetEase(Ease.InQuad);
		});

		tw = circlePreview.DOScale(isInvisibleCircle ? 0 : smallPreviewWidth, time * 0.5f);
		tw.SetEase(Ease.OutQuad);
		// A hidden preview stays at 0 for the first half, then jumps to small and ends at normal
		// size.
		tw.OnComplete(() => {
			if (isInvisibleCircle)
				circlePreview.localScale = Vector3.one * smallPreviewWidth;
			circlePreview.DOScale(normalPreviewWidth, time * 0.5f).SetEase(Ease.InQuad);
		});

        Material mat = circlePreview.GetComponent<Renderer>().sharedMaterial;
        float normTilingValue = startTilingValue / (normalPreviewWidth / smallPreviewWidth);
        float normOffsetValue = normTilingValue >= 1 ? -(normTilingValue - 1) / 2 : (1 - normTilingValue) / 2;
		tw = mat.DOTiling(Vector2.one * normTilingValue, time * 0.5f);
		tw.SetEase(Ease.OutQuad);
		tw.OnComplete(() => {
			mat.DOTiling(Vector2.one * startTilingValue, time * 0.5f).SetEase(Ease.InQuad);
		});

		tw = mat.DOOffset(Vector2.one * normOffsetValue, time * 0.5f);
		tw.SetEase(Ease.OutQuad);
		tw.OnComplete(() => {
			mat.DOOffset(Vector2.one * startOffsetValue, time * 0.5f).SetEase(Ease.InQuad);
		});
    }

    public void Reset(){
		// Start recomputes tiling and offset from the current canvas. Tweens still running are not
		// stopped, so they keep writing over these values.
		Start();
        circlePreview.localScale = Vector3.one * normalPreviewWidth;
        Material mat = circlePreview.GetComponent<Renderer>().sharedMaterial;
        mat.mainTextureOffset = Vector2.one * startOffsetValue;
        mat.mainTextureScale = Vector2.one * startTilingValue;
        blackRing.Thickness = normalThickness[black];
        whiteRing.Thickness = normalThickness[white];

    }

    public void PlayOpenRing(float time, Ease ease = Ease.Unset){
		var tw = DOTween.To(() => blackRing.Thickness, x => blackRing.Thickness = x, largeThickness[black], time);
        if (ease != Ease.Unset)
            tw.SetEase(ease);

		tw = DOTween.To(() => whiteRing.Thickness, x => whiteRing.Thickness = x, largeThickness[white], time);
        if (ease != Ease.Unset)
            tw.SetEase(ease);
    }

    public void PlayFullOpen(float time)
    {
        try {

            PlayOpenRing(time);

            circlePreview.DOScale(largePreviewWigth, time);
            Material mat = circlePreview.GetComponent<Renderer>().sharedMaterial;

            // Tiling grows with the scale ratio. With the defaults 2 / 1, tiling 2.5 becomes 5 and
            // the offset becomes -2.
            float tillingValue = startTilingValue * (largePreviewWigth / normalPreviewWidth);
            float offsetValue = tillingValue >= 1 ? -(tillingValue - 1) / 2 : (1 - tillingValue) / 2;
            mat.DOTiling(Vector2.one * tillingValue, time);
            mat.DOOffset(Vector2.one * offsetValue, time);
        } catch (System.Exception exc) {
            Debug.LogError("Exception: " + exc);
        }
    }

    /// <summary>
    /// Touches only the rings, and neither kills nor stores earlier tweens.
    /// </summary>
    public void PlayCloseRing(float time, Ease ease){
		DOTween.To(() => blackRing.Thickness, x => blackRing.Thickness = x, smallThickness[black], time).SetEase(ease);
		DOTween.To(() => whiteRing.Thickness, x => whiteRing.Thickness = x, smallThickness[white], time).SetEase(ease);
    }
}
