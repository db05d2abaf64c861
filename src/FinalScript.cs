/*
 * Runs the end-of-game sequence as a chain of tweens and Invoke calls. OnCharacterEnter starts it:
 * the camera follows a target that rises linearly, the Uroboros target travels to its first
 * destination, and the platforms drop away. After one second the character is reparented. When the
 * Uroboros arrives it is parented to the camera target and Complete is scheduled. Complete hands
 * the Uroboros to the final moving platform and schedules HideTitle and LoadMenu, which swap the
 * titles, fade out, finish the chapter and load the menu. Every stage is timed from the public
 * fields, so changing one can reorder stages.
 */
using DG.Tweening;
using SVGImporter;
using UnityEngine;
using UnityEngine.UI;

public class FinalScript : MonoBehaviour {
    public Transform cameraTarget;
    public Transform uroTarget;
    public Transform uroBody;
    public Transform firstUroDestination;
    public Transform secondUroDestination;
    public Transform lastUroDestination;
    public Transform cameraDestinationPoint;
    public Platform finalMovingPlatform;
    public SVGRenderer firstTitleRenderer;
    public SVGRenderer secondTitleRenderer;
    public Transform characterParent;
    public Transform platforms;
    public BordersInFinal borders;
    public GameObject creditsTopLevelObject;

    public float delayBetwenFadeinPimpaAndActivationPhysics = 0.5f;
    public float durationOfCameraMoving = 40;
    public float timeUroborosFromSymbolToStart = 5;
    public float timeUroborosFromStartToEndOfTitles = 25;
    public float timeUroborosFromEndOfTitlesToFinish = 4;
    public float timeToScaleUro = 2.5f;
    public float fullSizeUro = 0.8f;
    public float timeForMoveToFinalMovingPlatform = 2;
    public float delayBeforeChangeTitle = 2;
    public float fadeoutTime = 1;

    /// <summary>
    /// GetWorldCorners fills the corners in the order bottom-left, top-left, top-right,
    /// bottom-right. Index 0 therefore gives the origin, and index 2 minus index 0 gives the size,
    /// all in world coordinates.
    /// </summary>
    public Rect GetScreenCoordinates(RectTransform uiElement)
    {
	Vector3[] corners = new Vector3[4];
	uiElement.GetWorldCorners(corners);
    
        return new Rect(
	    corners[0].x,
	    corners[0].y,
	    corners[2].x - corners[0].x,
	    corners[2].y - corners[0].y);
    }

    void LoadMenu() {
        // Nothing in OnComplete runs until the second title has faded to black over fadeoutTime.
        DOTween.To(() => secondTitleRenderer.color, x => secondTitleRenderer.color = x, Color.black, fadeoutTime)
            .OnComplete(() => {
                CheckpointManager.FinishChapter();
                var mainCamera = Character.Instance.mainCamera;
                mainCamera.collectedFinalSym = true;
                mainCamera.GetCamera().DOColor(Color.white, 2);
                StartCoroutine(mainCamera.BeginFinalZoom());
                MobileMenu.Instance.LoadFullLevel();
                creditsTopLevelObject.SetActive(false);
                // Recolour areas are found by scene search at this moment and reset to their
                // default platform colours.
                foreach (var area in FindObjectsOfType<RecolorArea>()) {
                    area.SetDefaultColorOnlyPlatforms();
                }
            });
    }

    void Complete() {
        // This detaches the Uroboros' parent from the camera target it was attached to in
        // OnCharacterEnter's callback, so it stops riding upward.
        Uroboros.Instance.transform.parent.parent = null;
        Uroboros.Instance.canControlTarget = false;
        // Reparenting first makes DOLocalMove to zero slide the target onto the platform's origin,
        // even while the platform itself moves.
        uroTarget.transform.SetParent(finalMovingPlatform.transform);
        uroTarget.DOLocalMove(Vector3.zero, timeForMoveToFinalMovingPlatform);
        finalMovingPlatform.BeginMovement();
        MobileMenu.Instance.HideInGameUIElements(0.7f);
        // Both delays count from this call, so the title swap and the menu load are timed
        // independently; with the defaults the menu load starts after the title swap's fades end.
        Invoke("HideTitle", delayBeforeChangeTitle);
        Invoke("LoadMenu", timeUroborosFromEndOfTitlesToFinish);
    }

    void HideTitle() {
        // The second title is enabled only inside OnComplete, after the first has become fully
        // transparent, so the two titles never show together.
        DOTween.To(() => firstTitleRenderer.color, x => firstTitleRenderer.color = x, new Color(0, 0, 0, 0), fadeoutTime * 0.75f)
            .OnComplete(() => {
                firstTitleRenderer.gameObject.SetActive(false);
                secondTitleRenderer.gameObject.SetActive(true);
                DOTween.To(() => secondTitleRenderer.color, x => secondTitleRenderer.color = x, Color.white, fadeoutTime);
            });
    }

    public void OnCharacterEnter() {
        InGameUI.Instance.HidePauseButtonNoReappearance();
        Character.Instance.mainCamera.GetComponent<BordersInFinal>().enabled = true;
        borders.enabled = false;
        Character.Instance.mainCamera.target = cameraTarget;
        // With the default of 40 s, the linear ease gives the camera a constant climb speed.
        cameraTarget.DOMoveY(cameraDestinationPoint.position.y, durationOfCameraMoving).SetEase(Ease.Linear);
        // With the defaults, the Uroboros arrives after 5 s and Complete runs 25 s later, at 30 s.
        uroTarget.DOMove(firstUroDestination.position, timeUroborosFromSymbolToStart).OnComplete(() => {
                // Parenting to the camera target makes the Uroboros rise together with the camera.
                Uroboros.Instance.transform.parent.SetParent(cameraTarget);
                Invoke("Complete", timeUroborosFromStartToEndOfTitles);
            })
            .SetEase(Ease.Linear);
        uroBody.DOScale(fullSizeUro, timeToScaleUro);
        Uroboros.Instance.canControlTarget = true;
        // Platforms sink 10 units over 3 s.
        platforms.DOMoveY(platforms.position.y - 10, 3);
        // The character is reparented after a one-second delay.
        Invoke("SetCharacterPosition", 1);
        GameCenterArchievements.ReportAchievement("finish_game");
    }

    void SetCharacterPosition() {
        Character.Instance.transform.SetParent(characterParent);
        Character.Instance.transform.localPosition = Vector3.zero;
    }
}
