/*
 * Drives an orthographic camera that follows Character.Instance and eases its size toward a target
 * value. Awake caches the Camera component before Start reads it. Start adapts the normal size to
 * narrow screens, snaps to the target and, while a video is playing, blocks player input until
 * ActivateCamera runs. Each FixedUpdate moves the size toward newCameraSize, either in fixed-speed
 * steps (auto zoom) or by a lerp. It then damps the position so the target sits at 40% of the
 * screen height. BeginFinalZoom waits for level loading and the preview camera, then tweens onto
 * that camera and finishes the chapter.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;
using System;

public class MainCamera : MonoBehaviour
{    //Цель камеры
    public Transform target = null;
    /// <summary>
    /// The empty default handler lets FixedUpdate call this event without a null check.
    /// </summary>
    public event Action PositionChanged = () => { };
    public float dampTime = 0.15f;
	public bool CanMoveUp = true;
	[HideInInspector]
	public float deltaMultiplier = 1f;
	private Vector3 velocity = Vector3.zero;

	#region newZoom
    public string finalVideoScene = "";
    private int finalTargetIndex = 0; //Остановка на таргете под индексом 
    private float _newCameraSize;
    public bool collectedFinalSym = false; //Флаг показывающий что собран финальный символ
	public float normalCameraSize = 8.5f; //Обычый размер камеры

	public float cameraZoomInSpeed = 1f;//Скоест приближения камеры
	public float cameraZoomOutSpeed = 1f;//Скорость отдаления камеры

	private float cameraZoomSpeed = 1f;

	public float cameraZoomSpeedForSymbol = 1f;

	[HideInInspector]
	public float originalCameraZoomInSpeed;

	[HideInInspector]
	public float originalCameraZoomOutSpeed;

	private bool autoZoom = true; //Автоматическое приближение
	private bool controlZoom = true; //Кооректировать приближение
	#endregion

	public float newCameraSize
	{
		get{
			return _newCameraSize;
		}
		set{
			_newCameraSize = value;
		}
	}

	public Ease finalEase;

    public bool setPositionAsTargetAtStart = false;

    private Camera camera = null;

	/// Методы:
    public Camera GetCamera()
    {
        return camera;
    }

	private bool zoomWithSpeed = false;

	public void ResetCameraZoomSpeed(){
		zoomWithSpeed = false;
	}

    public void RecolorBackground(bool backgroundColorOnExitIsWhite)
    {
        if (camera.backgroundColor == Color.white)
        {
            camera.backgroundColor = Color.black;
        }
        else
        {
            camera.backgroundColor = Color.white;
        }

        if (backgroundColorOnExitIsWhite)
            camera.backgroundColor = Color.white;
    }

    #region AutoZoom
	/// <summary>
	/// Change auto zoom status
	/// </summary>
	public bool AutoZoom {
		get { return autoZoom; }
		// Turning auto zoom on is deferred: the size target resets to normal and FixedUpdate
		// enables it once the camera is within 0.2 of that size. Turning it off drops a pending
		// enable.
		set {
			if (value) { //Если автоматический зум TRUE, то:
				newCameraSize = normalCameraSize;
				waitForAutoZoom = true; //Установка точки в автозуме
			} else {
				autoZoom = value;
				waitForAutoZoom = false;
			}
		}
	}

	private bool waitForAutoZoom = false; //Ожидание установки автозума (точка)

    //Активация автозума
	private void ActivateAutoZoom () {
		autoZoom = true; //Активация
		waitForAutoZoom = false; //Деактивация точки
	}
	#endregion

	//Установка старта камеры
	public void SetupStartPosition(Transform viewTarget) {
		transform.position = new Vector3(viewTarget.position.x, viewTarget.position.y, transform.position.z);
	}

	public void Start()
	{
		// Both speeds are copied here because FixedUpdate overwrites them with
		// cameraZoomSpeedForSymbol once collectedFinalSym is set.
		originalCameraZoomInSpeed = cameraZoomInSpeed;
		originalCameraZoomOutSpeed = cameraZoomOutSpeed;

		// Screens narrower than about 16:12 get a larger size to keep the 16:9 width visible. For
		// example, a 4:3 aspect of 1.333 is below 1.433, so 8.5 becomes 8.5 × 1.778 / 1.333 ≈
		// 11.33.
		if (camera.aspect < 16f / 12 + 0.1f)
        {
            float aspect = 16f / 9;
            normalCameraSize *= aspect / camera.aspect;
        }

        newCameraSize = normalCameraSize;

        target = Character.Instance.transform;

        SetupStartPosition(target);
		
        if (camera && setPositionAsTargetAtStart)
        {
            Debug.LogError("vbbbbb");
			//Смещение камеры в сторону заготовленной позиции
			Vector3 viewportPos = camera.WorldToViewportPoint (target.position);
			// This is the world offset between the target and the viewport point (0.5, 0.4) at the
			// target's depth. Adding it to the camera puts the target at 40% of the screen height.
			Vector3 finalPos = target.position - camera.ViewportToWorldPoint (new Vector3 (0.5f, 0.4f, viewportPos.z));

			Vector3 targetCameraPos = transform.position + finalPos;
			transform.position = new Vector3 (targetCameraPos.x, targetCameraPos.y, transform.position.z);
        }

        if (VideoManager.Active != null)
        {
            Character.Instance.inputFromPlayer = false;
            // Player input stays off until the video's end event calls ActivateCamera, which also
            // unsubscribes.
            VideoManager.Active.PlaybackEndEvent += ActivateCamera;
        }
    }

    public void SetSize(float size)
    {
        AutoZoom = false;
        newCameraSize = size;
    }

    /// <summary>
    /// The speed multiplies the lerp factor only in the non-auto branch of FixedUpdate. It stays in
    /// effect until ResetCameraZoomSpeed clears it.
    /// </summary>
    public void SetSize(float size, float speed)
    {
        AutoZoom = false;
        newCameraSize = size;
        cameraZoomSpeed = speed;
		zoomWithSpeed = true;
    }

	public void EnableAutoZoom(bool enable = true, bool positive = true){
		// When enable is true, the AutoZoom setter replaces this value with normalCameraSize, so
		// the negative size remains only when enable is false.
		newCameraSize = normalCameraSize * (positive? 1:-1);
		this.AutoZoom = enable;
	}

	private void Awake()
	{
		camera=GetComponent<Camera>();
		Platform.isCollidersControls = true;
	}
	


	public void ActivateCamera()
    {
        if (VideoManager.Active != null)
        {
            VideoManager.Active.PlaybackEndEvent -= ActivateCamera;
        }
        // This expects an AudioSource and a Camera on this object, both of which Create adds.
        GetComponent<AudioSource>().enabled = true;
        GetComponent<Camera>().enabled = true;
        Character.Instance.inputFromPlayer = true;
    }

    public void Create()
    {
        Camera camera = gameObject.AddComponent<Camera>();

        gameObject.AddComponent<AudioListener>();
        gameObject.AddComponent<AudioSource>();

        camera.clearFlags = CameraClearFlags.SolidColor;
        camera.backgroundColor = Color.white;
        camera.orthographic = true;
        camera.orthographicSize = 7.5f;
        camera.depth = -1;
        // The camera is moved back 100 units along z so that it renders objects lying at z = 0 in
        // front of it.
        camera.transform.localPosition -= Vector3.forward * 100f;
    }

	IEnumerator FinalTargetControl(float animTime)
	{
		// Turning controlZoom off stops FixedUpdate from writing orthographicSize, so the
		// DOOrthoSize tween alone drives the size.
		controlZoom = false;

		transform.DOMove(LevelPreviewCamera.cameraComponent.transform.position, animTime).SetEase(finalEase);
		GetCamera().DOOrthoSize(LevelPreviewCamera.cameraComponent.orthographicSize, animTime).SetEase(finalEase);
        yield return new WaitForSeconds(animTime + 2f);
        LevelPreviewCamera.cameraComponent.enabled = true;
        MobileMenu.Instance.UnloadCurrentScene();
	}

	public float timeForAllowInputBeforeFinishingAnimation = 2f;

	private float timeBeforeWaitInput = 0;
	private bool showingInputButton = false;
	private bool isWaitInputAfterFinishing = false;
	public IEnumerator BeginFinalZoom()
    {
        Platform.isCollidersControls = false;

        if (MobileMenu.Instance.fullLevelLoadingAsyncOperation != null)
        {
            yield return new WaitUntil(() =>
            {
                return MobileMenu.Instance.fullLevelLoadingAsyncOperation.isDone;
            });
            // The operation is cleared once it is done, so a later call does not wait on it again.
            MobileMenu.Instance.fullLevelLoadingAsyncOperation = null;
        }

        yield return new WaitUntil(() =>
        {
            return LevelPreviewCamera.cameraComponent != null;
        });
        yield return new WaitUntil(() =>
        {
            return LevelPreviewCamera.Instance != null;
        });

        LevelPreviewCamera.Instance.isInputAllowed = false;
		// The animation time grows with the size gap. For example, a preview size of 20 against
		// 8.5 with a factor of 0.5 gives 5.75 seconds.
		float animTime = (LevelPreviewCamera.cameraComponent.orthographicSize - GetCamera().orthographicSize) * LevelPreviewCamera.Instance.finalZoomSpeedFactor;
		StartCoroutine(FinalTargetControl(animTime));

        float noInputTime = 0;
        noInputTime -= timeForAllowInputBeforeFinishingAnimation;
        if (noInputTime < 0) noInputTime = 0;
		// This wait matches the one in FinalTargetControl, so the chapter finishes about when the
		// preview camera is enabled.
		yield return new WaitForSeconds(animTime + 2f);
		MobileMenu.Instance.levelPreviewSection.FinishChapter();
		yield break;
	}

	void FixedUpdate()
	{
		// This completes a deferred AutoZoom = true once the current size is within 0.2 of the
		// normal size.
		if (waitForAutoZoom && Mathf.Abs(camera.orthographicSize - normalCameraSize) < 0.2f)
        {//Если установится ожидание автозума и разница между размером подгоняемой камеры и обычной камерой меньше 0.2f, то:
			ActivateAutoZoom(); //Активируем
		}


		if (isWaitInputAfterFinishing)
		{
            if (Input.GetKeyDown(KeyCode.Space) || Input.touchCount > 0)
            {
                isWaitInputAfterFinishing = false;
            }
		}

		float orthoSize = GetComponent<Camera>().orthographicSize;
		if (controlZoom) {
			if (AutoZoom) {

                // Within 0.8 of the goal the size lerps smoothly. Farther away it moves at a
                // constant speed, for example from 10 toward 8.5 with a 0.02 step and an in-speed
                // of 1 it goes to 9.98.
                if (Mathf.Abs(newCameraSize - orthoSize) < 0.8f)
                {
                    GetComponent<Camera>().orthographicSize = Mathf.Lerp(orthoSize, newCameraSize, Time.deltaTime); 
                }
                else if (newCameraSize > orthoSize)
                {
                    GetComponent<Camera>().orthographicSize += Time.deltaTime * cameraZoomOutSpeed;
                }
                else if (newCameraSize < orthoSize)
                {
                    GetComponent<Camera>().orthographicSize -= Time.deltaTime * cameraZoomInSpeed;
                }
			
			} else {
				// This lerps by deltaTime each step, or by deltaTime × cameraZoomSpeed after
				// SetSize(size, speed).
				GetComponent<Camera>().orthographicSize = Mathf.Lerp (orthoSize, newCameraSize, 
					Time.deltaTime * (zoomWithSpeed ? cameraZoomSpeed : 1));
			}
		}

		if (collectedFinalSym)
        {
			if (AutoZoom) {
				// The field is written directly because the setter would reset newCameraSize and
				// schedule a re-enable.
				autoZoom = false;
			}
			cameraZoomOutSpeed = cameraZoomInSpeed = cameraZoomSpeedForSymbol;
		} else if (camera)
        {
			Vector3 viewportPos = camera.WorldToViewportPoint (target.position);
			// deltaMultiplier scales the target's vertical screen position; at 1 the target is
			// kept at 40% of the height.
			Vector3 finalPos = target.position - GetComponent<Camera>().ViewportToWorldPoint (new Vector3 (0.5f, 0.4f  * deltaMultiplier, viewportPos.z));

			if (!CanMoveUp)
            {
				// Clamping the vertical offset to zero or below keeps the camera from moving up.
				finalPos = new Vector3(finalPos.x, Math.Min(finalPos.y, 0));
			}


			// z is dropped so that the camera keeps its depth while SmoothDamp moves it.
			finalPos = new Vector3 (finalPos.x, finalPos.y);
			
			Vector3 targetCameraPos = transform.position + finalPos;
			transform.position = Vector3.SmoothDamp(transform.position, targetCameraPos, ref velocity, dampTime);

			PositionChanged();
		}
	}
}
