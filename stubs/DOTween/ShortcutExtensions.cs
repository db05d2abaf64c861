// Stand-in for DOTween's shortcut extensions (DG.Tweening ShortcutExtensions and the uGUI ShortcutExtensions46)
// (real: each makes a stand-in tween of the property, targeted at the component or material; start values
// are read when the tween starts). `snapping` is accepted but not applied (the game never sets it).
using UnityEngine;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
            => DOTween.Make(target, () => target.position, x => target.position = x, endValue, duration, DOTween.LerpV3);

        public static Tweener DOMoveY(this Transform target, float endValue, float duration, bool snapping = false)
            => DOTween.Make(target, () => target.position.y, y => { var p = target.position; p.y = y; target.position = p; },
                endValue, duration, DOTween.LerpF);

        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
            => DOTween.Make(target, () => target.localPosition, x => target.localPosition = x, endValue, duration, DOTween.LerpV3);

        public static Tweener DOLocalMoveX(this Transform target, float endValue, float duration, bool snapping = false)
            => DOTween.Make(target, () => target.localPosition.x, x => { var p = target.localPosition; p.x = x; target.localPosition = p; },
                endValue, duration, DOTween.LerpF);

        public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration, bool snapping = false)
            => DOTween.Make(target, () => target.localPosition.y, y => { var p = target.localPosition; p.y = y; target.localPosition = p; },
                endValue, duration, DOTween.LerpF);

        public static Tweener DOScale(this Transform target, float endValue, float duration)
            => target.DOScale(new Vector3(endValue, endValue, endValue), duration);

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
            => DOTween.Make(target, () => target.localScale, x => target.localScale = x, endValue, duration, DOTween.LerpV3);

        /// <summary>
        /// The mode argument is ignored: every call takes the shortest way on each axis, which
        /// DOTween does only for RotateMode.Fast, and its other modes do not exist in this stub.
        /// </summary>
        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
            => DOTween.Make(target, () => target.eulerAngles, x => target.eulerAngles = x, endValue, duration, DOTween.LerpAngles);

        /// <summary>
        /// As with DORotate, mode is ignored and the shortest way is always taken.
        /// </summary>
        public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
            => DOTween.Make(target, () => target.localEulerAngles, x => target.localEulerAngles = x, endValue, duration, DOTween.LerpAngles);

        public static Tweener DOColor(this Camera target, Color endValue, float duration)
            => DOTween.Make(target, () => target.backgroundColor, x => target.backgroundColor = x, endValue, duration, DOTween.LerpC);

        public static Tweener DOOrthoSize(this Camera target, float endValue, float duration)
            => DOTween.Make(target, () => target.orthographicSize, x => target.orthographicSize = x, endValue, duration, DOTween.LerpF);

        public static Tweener DOOffset(this Material target, Vector2 endValue, float duration)
            => DOTween.Make(target, () => target.mainTextureOffset, x => target.mainTextureOffset = x, endValue, duration, DOTween.LerpV2);

        public static Tweener DOTiling(this Material target, Vector2 endValue, float duration)
            => DOTween.Make(target, () => target.mainTextureScale, x => target.mainTextureScale = x, endValue, duration, DOTween.LerpV2);

        // Kills (after completing them, if asked) the running tweens targeted at it; returns how many.
        public static int DOKill(this Component target, bool complete = false) => DOTween.KillTarget(target, complete);

        public static int DOKill(this Material target, bool complete = false) => DOTween.KillTarget(target, complete);
    }

    public static class ShortcutExtensions46
    {
        public static Tweener DOAnchorPos(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
            => DOTween.Make(target, () => target.anchoredPosition, x => target.anchoredPosition = x, endValue, duration, DOTween.LerpV2);

        public static Tweener DOAnchorPosX(this RectTransform target, float endValue, float duration, bool snapping = false)
            => DOTween.Make(target, () => target.anchoredPosition.x, x => { var p = target.anchoredPosition; p.x = x; target.anchoredPosition = p; },
                endValue, duration, DOTween.LerpF);

        public static Tweener DOSizeDelta(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
            => DOTween.Make(target, () => target.sizeDelta, x => target.sizeDelta = x, endValue, duration, DOTween.LerpV2);
    }
}
