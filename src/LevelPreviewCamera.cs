/*
 * Drives an orthographic preview camera from EasyTouch gestures: one-finger swipes pan, pinches
 * zoom between the two size limits, a double tap runs an animated zoom in or out, and a single tap
 * at full zoom-out toggles the LevelPreview UI. Awake caches the camera and transform in static
 * fields, builds the border rectangle from viewRect, sets the starting size and registers the
 * handlers in Init; OnDestroy removes them. Each gesture start saves the camera position and
 * screen start points, and _OnSwipe moves the camera from that saved state, clamping to the
 * border. isHiddenUI tracks whether the UI has been hidden so Show/Hide calls alternate.
 */
using DG.Tweening;
using HedgehogTeam.EasyTouch;
using UnityEngine;

public class LevelPreviewCamera : MonoBehaviour
{
    static LevelPreviewCamera instance;

    public static LevelPreviewCamera Instance { get { return instance; } }

    public static Camera cameraComponent;
    public static Transform transformComponent;

    /// <summary>
    /// Treated as a centre plus size: x and y are the centre, and the edges lie half a width or
    /// height away.
    /// </summary>
    public Rect viewRect;
    /// <summary>
    /// Smallest orthographic size, so the most zoomed-in view; minZoomValue is the largest size,
    /// the fully zoomed-out view.
    /// </summary>
    public float maxZoomValue;
    public float minZoomValue;
    public float minZoomValueForIPad;
    public float zoomSpeedPerUnit;
    public float scaleFactorPerPixel;
    public float translateFactorPerPixel;
    public bool disableCameraOnAwake = true;
    public bool isInputAllowed;

    float startTwoFingerDistance;
    float startOrthographicSize;
    Vector3 startPositionAtBeginGesture;
    Vector2 gestureStartPosition;
    Vector2 twoFingerGestureStartPosition;

    bool isHiddenUI;
    bool isDoingPinchGesture;

    Vector3 startPosition;
    Vector3[] borderPoints;
    public float finalZoomSpeedFactor = 0.02f;

    /// <summary>
    /// Removes the same eight handlers Init adds, including the cancel handler mapped to
    /// OnTouchStart, so EasyTouch's static events keep no reference to this component.
    /// </summary>
    void OnDestroy()
    {
        cameraComponent = null;
        EasyTouch.On_TouchUp2Fingers -= OnTouchEnd2Fingers;
        EasyTouch.On_TouchStart -= OnTouchStart;
        EasyTouch.On_Swipe -= OnSwipe;
        EasyTouch.On_Pinch -= OnPinch;
        EasyTouch.On_TouchStart2Fingers -= OnTouchStart2Fingers;
        EasyTouch.On_DoubleTap -= OnDoubleTap;
        EasyTouch.On_Cancel2Fingers -= OnTouchStart;
        EasyTouch.On_SimpleTap -= OnSimpleTap;
        instance = null;
    }

    /// <summary>
    /// Rebuilds the corners from the current viewRect on every editor redraw, so edits in the
    /// inspector show at once.
    /// </summary>
    void OnDrawGizmos()
    {
        Gizmos.color = Color.red;
        borderPoints = new Vector3[] {
            new Vector3(viewRect.x - viewRect.width/2f,viewRect.y - viewRect.height/2f,0),
            new Vector3(viewRect.x - viewRect.width/2f,viewRect.y + viewRect.height/2f,0),
            new Vector3(viewRect.x + viewRect.width/2f,viewRect.y + viewRect.height/2f,0),
            new Vector3(viewRect.x + viewRect.width/2f,viewRect.y - viewRect.height/2f,0),
        };
        Gizmos.DrawLine(borderPoints[0], borderPoints[1]);
        Gizmos.DrawLine(borderPoints[1], borderPoints[2]);
        Gizmos.DrawLine(borderPoints[2], borderPoints[3]);
        Gizmos.DrawLine(borderPoints[3], borderPoints[0]);
    }

    void Awake()
    {
        // Corners in order bottom-left, top-left, top-right, bottom-right; _OnSwipe reads 0 for
        // the bottom and left edges, 1 for the top and 2 for the right.
        borderPoints = new Vector3[] {
            new Vector3(viewRect.x - viewRect.width/2f,viewRect.y - viewRect.height/2f,0),
            new Vector3(viewRect.x - viewRect.width/2f,viewRect.y + viewRect.height/2f,0),
            new Vector3(viewRect.x + viewRect.width/2f,viewRect.y + viewRect.height/2f,0),
            new Vector3(viewRect.x + viewRect.width/2f,viewRect.y - viewRect.height/2f,0),
        };

        transformComponent = transform;
        cameraComponent = GetComponent<Camera>();
        startPosition = transform.position;
        // Tagging it MainCamera lets Unity's Camera.main find this camera.
        gameObject.tag = "MainCamera";
        cameraComponent.enabled = !disableCameraOnAwake;

        // For example 1024x768 gives 1.333, under the threshold, so the iPad size is used;
        // 1920x1080 gives 1.778 and keeps minZoomValue.
        var realAspect = ((float)Screen.width) / Screen.height;
        if (realAspect < 1.4333333333333333)
        {
            minZoomValue = minZoomValueForIPad;
        }

        cameraComponent.orthographicSize = minZoomValue;

        instance = this;
        Init();
    }

    void Zoom(float zoomValue, Gesture gesture, bool isAnimatedZoom = false)
    {
        if (!enabled || !isInputAllowed || !cameraComponent.enabled)
            return;

        LevelPreview.Instance.StopZoomTipAnimation();
        if (zoomValue < 0)
        {
            zoomValue = 0;
        }
        else if (zoomValue > 1)
        {
            zoomValue = 1;
        }
        // Maps 0 to minZoomValue and 1 to maxZoomValue; with min 10 and max 4, zoomValue 0.5 gives
        // 10 - 6 * 0.5 = 7.
        var newSize = minZoomValue - (minZoomValue - maxZoomValue) * zoomValue;

        if (isAnimatedZoom)
        {
            // Stops any running tween on the camera so a new double tap doesn't fight the previous
            // one.
            cameraComponent.DOKill();
            // Length scales with the size change: going from 10 to 4 with zoomSpeedPerUnit 0.1
            // takes 0.6 seconds.
            var duration = Mathf.Abs(cameraComponent.orthographicSize - newSize) * zoomSpeedPerUnit;
            cameraComponent.DOOrthoSize(newSize, duration).SetEase(Ease.Linear);

            if (zoomValue == 0)
            {
                // Zooming fully out also moves the camera back to the position it had in Awake.
                transformComponent.DOLocalMove(startPosition, duration).SetEase(Ease.Linear);
                if (isHiddenUI)
                {
                    isHiddenUI = false;
                    if (LevelPreview.Instance)
                    {
                        LevelPreview.Instance.ShowUIForPreviewMode();
                    }
                }
            }
            else if (zoomValue == 1)
            {
                // Zooming fully in centres on the tapped world point; z is restored so the camera
                // keeps its depth.
                var point = gesture.GetTouchToWorldPoint(startPosition);
                point.z = startPosition.z;
                transformComponent.DOLocalMove(point, duration).SetEase(Ease.Linear);
                if (!isHiddenUI)
                {
                    isHiddenUI = true;
                    if (LevelPreview.Instance)
                    {
                        LevelPreview.Instance.HideUIForPreviewMode();
                    }
                }
            }
        }
        else
        {
            cameraComponent.orthographicSize = newSize;
        }
    }

    void TwoFingerZoom(float twoFingerDistanceRatio, Gesture gesture)
    {
        if (!enabled || !isInputAllowed || !cameraComponent.enabled)
            return;

        LevelPreview.Instance.StopZoomTipAnimation();
        // Size is inverse to finger spread: spreading to twice the starting distance (ratio 2)
        // halves the starting size.
        var newSize = startOrthographicSize / twoFingerDistanceRatio;
        if (newSize < maxZoomValue)
        {
            newSize = maxZoomValue;
        }
        else if (newSize > minZoomValue)
        {
            newSize = minZoomValue;
        }
        cameraComponent.orthographicSize = newSize;

        if (newSize == minZoomValue)
        {
            if (isHiddenUI)
            {
                isHiddenUI = false;
                if (LevelPreview.Instance)
                {
                    LevelPreview.Instance.ShowUIForPreviewMode();
                }
            }
            // At a limit, the size and finger distance become the new baseline, so reversing the
            // pinch reacts at once.
            startOrthographicSize = cameraComponent.orthographicSize;
            startTwoFingerDistance = gesture.twoFingerDistance;
        }
        else
        {
            if (!isHiddenUI)
            {
                isHiddenUI = true;
                if (LevelPreview.Instance)
                {
                    LevelPreview.Instance.HideUIForPreviewMode();
                }
            }
            if (newSize == maxZoomValue)
            {
                startOrthographicSize = cameraComponent.orthographicSize;
                startTwoFingerDistance = gesture.twoFingerDistance;
            }
        }

        if (Input.touchCount > 1)
        {
            // Pans with the midpoint of the two touches, so the view follows both fingers while
            // zooming.
            _OnSwipe((Input.touches[0].position + Input.touches[1].position) / 2, true);
        }
    }

    void OnTouchStart2Fingers(Gesture gesture)
    {
        if (!enabled || !isInputAllowed || !cameraComponent.enabled)
            return;

        // Baseline size and distance that OnPinch divides against for the whole pinch.
        startOrthographicSize = cameraComponent.orthographicSize;
        startTwoFingerDistance = gesture.twoFingerDistance;
        _OnTouchStart((Input.touches[0].position + Input.touches[1].position) / 2, true);
        // While set, OnSwipe ignores one-finger swipes; it is cleared only on two-finger touch-up.
        isDoingPinchGesture = true;
    }

    void OnTouchEnd2Fingers(Gesture gesture)
    {
        if (!enabled || !isInputAllowed || !cameraComponent.enabled)
            return;
        isDoingPinchGesture = false;
    }

    void OnPinch(Gesture gesture)
    {
        if (!enabled || !isInputAllowed || !cameraComponent.enabled)
            return;

        // Passes the current spread as a ratio of the spread at two-finger start.
        TwoFingerZoom(gesture.twoFingerDistance / startTwoFingerDistance, gesture);
    }

    /// <summary>
    /// Needs Awake to have run, since it reads the static instance and cached components.
    /// </summary>
    public static void Reset()
    {
        cameraComponent.orthographicSize = instance.minZoomValue;
        transformComponent.position = instance.startPosition;
    }

    void OnSimpleTap(Gesture gesture)
    {
        if (Instance == null || !Instance.enabled || !isInputAllowed || !cameraComponent.enabled)
            return;

        // UI toggling on a single tap only happens at full zoom-out; at any other size the tap
        // does nothing.
        if (cameraComponent.orthographicSize == minZoomValue)
        {
            if (isHiddenUI)
            {
                isHiddenUI = false;
                if (LevelPreview.Instance)
                {
                    LevelPreview.Instance.ShowUIForPreviewMode();
                }
            }
            else
            {
                isHiddenUI = true;
                if (LevelPreview.Instance)
                {
                    LevelPreview.Instance.HideUIForPreviewMode();
                }
            }
        }
    }

    void OnDoubleTap(Gesture gesture)
    {
        if (!enabled || !isInputAllowed || !cameraComponent.enabled)
            return;
        // Compares exact floats; maxZoomValue is matched exactly only when a size was clamped or
        // tweened to that value.
        if (cameraComponent.orthographicSize != maxZoomValue)//不是放大状态
        {
            // Both branches animate, so this is the only path that moves the camera with a tween.
            Zoom(1, gesture, true);
        }
        else
        {
            Zoom(0, gesture, true);
        }
    }

    void OnSwipe(Gesture gesture)
    {
        if (!enabled || !isInputAllowed || !cameraComponent.enabled)
            return;
        if (!isDoingPinchGesture && gesture.touchCount == 1)
        { 
         _OnSwipe(gesture.position);
        }
    }

    Vector2 ScreenToWorld(Vector2 v)
    {
        var wp = cameraComponent.ScreenToWorldPoint(new Vector3(v.x, v.y));
        return new Vector2(wp.x, wp.y);
    }

    void _OnSwipe(Vector2 touchPosition, bool isTwoFinger = false)
    {
        var point = isTwoFinger ? twoFingerGestureStartPosition : gestureStartPosition;
        // Both points use the same camera, so the difference depends only on the screen drag and
        // the size: at size 5 on a 1000-pixel-high screen, dragging 100 pixels up gives delta.y -1
        // and the camera moves down 1.
        var delta = ScreenToWorld(point) - ScreenToWorld(touchPosition);

        var expectedCameraPosition = startPositionAtBeginGesture + new Vector3(delta.x, delta.y, 0f);

        // Each flag tests one edge of the view against the border; orthographicSize is half the
        // view height and size times aspect is half the width.
        var topPointOut = expectedCameraPosition.y + cameraComponent.orthographicSize > borderPoints[1].y;
        var bottomPointOut = expectedCameraPosition.y - cameraComponent.orthographicSize < borderPoints[0].y;
        var rightPointOut = expectedCameraPosition.x + cameraComponent.orthographicSize * cameraComponent.aspect > borderPoints[2].x;
        var leftPointOut = expectedCameraPosition.x - cameraComponent.orthographicSize * cameraComponent.aspect < borderPoints[0].x;

        // When the view overflows on all four sides, the camera is left where it is.
        if (topPointOut && bottomPointOut && rightPointOut && leftPointOut)
        {
            return;
        }
        else
        {
            if (topPointOut ^ bottomPointOut)
            {
                if (topPointOut)
                {
                    expectedCameraPosition.y = borderPoints[1].y - cameraComponent.orthographicSize;
                }
                else if (bottomPointOut)
                {
                    expectedCameraPosition.y = borderPoints[0].y + cameraComponent.orthographicSize;
                }

                // After clamping, the saved position and the start point on that axis are moved to
                // the current state, so dragging back responds at once instead of first undoing
                // the overshoot.
                startPositionAtBeginGesture.y = expectedCameraPosition.y;
                point.y = touchPosition.y;
            }
            // If the view is at least as tall as the border, or spills out on both sides, it is
            // centred vertically on viewRect.
            if ((topPointOut && bottomPointOut) || 2 * cameraComponent.orthographicSize >= viewRect.height)
            {
                expectedCameraPosition.y = viewRect.y;

                startPositionAtBeginGesture.y = expectedCameraPosition.y;
                point.y = touchPosition.y;
            }

            if (rightPointOut ^ leftPointOut)
            {
                if (rightPointOut)
                {
                    expectedCameraPosition.x = borderPoints[2].x - cameraComponent.orthographicSize * cameraComponent.aspect;
                }
                else if (leftPointOut)
                {
                    expectedCameraPosition.x = borderPoints[0].x + cameraComponent.orthographicSize * cameraComponent.aspect;
                }

                startPositionAtBeginGesture.x = expectedCameraPosition.x;
                point.x = touchPosition.x;
            }
            // Same centring on the horizontal axis, using view width against viewRect.width.
            if ((rightPointOut && leftPointOut) || 2 * cameraComponent.orthographicSize * cameraComponent.aspect >= viewRect.width)
            {
                expectedCameraPosition.x = viewRect.x;

                startPositionAtBeginGesture.x = expectedCameraPosition.x;
                point.x = touchPosition.x;
            }
        }
        // Only x and y change; the camera keeps its z depth.
        transform.position = new Vector3(expectedCameraPosition.x, expectedCameraPosition.y, transform.position.z);
        if (isTwoFinger)
        {
            // The possibly rebased start point is stored back in whichever field was read at the
            // top of this method.
            twoFingerGestureStartPosition = point;
        }
        else
        {
            gestureStartPosition = point;
        }
    }

    void OnTouchStart(Gesture gesture)
    {
        // The this == null check uses Unity's override, which reports a destroyed component as
        // null.
        if (this == null || !enabled || !isInputAllowed || !cameraComponent.enabled)
            return;

        // Also handles two-finger cancel, so the finger left on the screen pans from where it is
        // now.
        _OnTouchStart(Input.touches[0].position);
    }

    /// <summary>
    /// Every pan is measured from this snapshot of the camera position and the screen start point.
    /// </summary>
    void _OnTouchStart(Vector2 position, bool isTwoFinger = false)
    {
        startPositionAtBeginGesture = transform.position;
        gestureStartPosition = position;
        if (isTwoFinger)
        {
            twoFingerGestureStartPosition = position;
        }
    }



    /// <summary>
    /// Called once from Awake; every handler checks enabled, isInputAllowed and the camera's
    /// enabled state itself.
    /// </summary>
    void Init()
    {
        EasyTouch.On_TouchUp2Fingers += OnTouchEnd2Fingers;
        EasyTouch.On_TouchStart += OnTouchStart;
        EasyTouch.On_Swipe += OnSwipe;
        EasyTouch.On_Pinch += OnPinch;
        EasyTouch.On_TouchStart2Fingers += OnTouchStart2Fingers;
        EasyTouch.On_Cancel2Fingers += OnTouchStart;
        EasyTouch.On_DoubleTap += OnDoubleTap;
        EasyTouch.On_SimpleTap += OnSimpleTap;
    }

}
