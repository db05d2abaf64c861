/*
 * Plays the opening animation and then hands control to the player. Init, which Start calls only
 * when MobileMenu.Instance is null, freezes the character on checkpoint 0, hides or shrinks the
 * play graphics and starts the sprite animation. Update watches that animation and at 80% of its
 * frames calls ScaleDown, which shrinks this object; if the character was frozen, it wakes the
 * character after 1 s and lets the camera move up after 2 s. WakeupCharacter restores rendering,
 * physics, camera and input, then deactivates this object. Instance is a static handle set in
 * Awake and cleared on destroy.
 */
using UnityEngine;
using DG.Tweening;

/// <summary>
/// Анимация, проигрывающаяся при первом старте меню
/// </summary>
public class TutorialStartAnimation : MonoBehaviour {

    public Character character;
    public SpriteAnimation anim;
    public Transform playGraphics;
    private bool isCharacterFrozen = false;
    private bool isWaitingForScaleDown = true;

    public static TutorialStartAnimation Instance {
        get;
        private set;
    }

    void Awake()
    {
        Instance = this;
    }

    void OnDestroy()
    {
        Instance = null;
    }

    void Start () {

        if (MobileMenu.Instance == null)
        {
            Init();
        }
    }


    // Init
    public void Init()
    {
        // Если это первый запуск - заморозка персонажа
        if (CheckpointManager.Instance.LastCheckpoint == 0)
        {
            isCharacterFrozen = true;
            character.gameObject.GetComponent<Rigidbody2D>().isKinematic = true;            
        }

        // Анимация, если первый запуск
        Sequence seq = DOTween.Sequence();

        // On the first game start the play graphics vanish at once. Otherwise the sequence waits
        // 0.35 s, starts a 0.5 s shrink without waiting for it and pauses 0.4 s, so the sprite
        // animation starts about 0.75 s in.
        if(MobileMenu.isFirstGameStart)
        {
            playGraphics.localScale = Vector3.zero;
        }
        else
        {
            seq.AppendInterval(0.35f);
            seq.AppendCallback(() => playGraphics.DOScale(0f, 0.5f));            
            seq.AppendInterval(0.4f);
        }

        seq.AppendCallback(() => anim.Play());

        seq.Play();

        // CanMoveUp is turned back on only by SetCameraCanMoveUp, which ScaleDown schedules on the
        // frozen path.
        Character.Instance.mainCamera.CanMoveUp = false;
    }


    // ScaleDown
    public void ScaleDown()
    {
        transform.DOScale(Vector3.one * 0.345f, 1f);
        
        if (isCharacterFrozen)
        {
            // Invoke uses scaled time, and both timers start together, so the camera unlock comes
            // 1 s after the wake-up.
            Invoke("WakeupCharacter", 1f);
            Invoke("SetCameraCanMoveUp", 2f);
        }
    }
	

    void Update()
    {
        // Fires once, when the animation passes 80 % of its frames, e.g. past frame 40 of 50;
        // isWaitingForScaleDown blocks any repeat.
        if (isWaitingForScaleDown && anim.currentFrame > anim.FramesCount*0.8f)
        {
            isWaitingForScaleDown = false;
            ScaleDown();
        }
    }


    // WakeupCharacter
    private void WakeupCharacter()
    {
        if(MobileMenu.isFirstGameStart)
        {
            Character.Instance.SetDefaultCharacterZPosition(-9);
        }

        if(MobileMenu.Instance)
        {
            MobileMenu.Instance.ShowInGameUIElements(true);
        }        

        Character.Instance.visualBody.SetActive(true);
        character.SetDefaultCharacterZPosition(-9);
        character.inputFromPlayer = true;

        Renderer[] r = Character.Instance.transform.GetComponentsInChildren<Renderer>();

        foreach (Renderer rend in r)
        {
            rend.enabled = true;
        }

        // Init made the Rigidbody2D kinematic; clearing that hands the character back to physics.
        character.rigidbody.isKinematic = false;
        Character.Instance.mainCamera.enabled = true;
        character.pimpa.PimpaState = Pimpa.State.FADEIN;
        Character.Instance.transform.GetChild(0).GetComponent<Animator>().enabled = true;
        isCharacterFrozen = false;
        gameObject.SetActive(false);

        Character.Instance.inputFromPlayer = true;

        // The tap hint plays on the very first launch, and the flag is then cleared and saved.
        // Later launches replay it only if InGameUI reports it is still playing.
        if (DataManager.containedData.isFirstGameLaunch)
        {
            InGameUI.Instance.PlayTapAnimation();
            DataManager.containedData.isFirstGameLaunch = false;
            DataManager.UpdateLocalDataFile();
        }
        else if (InGameUI.Instance.IsPlayingTapHintAnimation)
        {
            InGameUI.Instance.PlayTapAnimation();
        }
    }


    // SetCameraCanMoveUp
    private void SetCameraCanMoveUp()
    {
        Character.Instance.mainCamera.CanMoveUp = true;
    }
}
