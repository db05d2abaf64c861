/*
 * Plays a frame animation attached to the character at the start of a chapter, holding the
 * character still until the animator pauses. Init reparents this object onto the character, makes
 * its rigidbody kinematic and starts the animator. On PauseEvent, the camera, physics, the
 * character's animator and player input are switched on, and this object is destroyed, which
 * clears Instance.
 */
using UnityEngine;
using DG.Tweening;
using SVGImporter;

public class StartChapterAnimation : MonoBehaviour
{
    [SerializeField] private float delayBeforeCharacterActivation;

    #region fields for scale tween
    private const float ANIMATOR_SCALE = 0.34f;
    #endregion


    public static StartChapterAnimation Instance {get; private set;}

    void Awake()
    {
        Instance = this;
    }

    private void Start()
    {
        // With no MobileMenu instance it starts itself; otherwise it waits for an Init call.
        if (MobileMenu.Instance == null)
            Init();
    }

    void OnDestroy()
    {
        Instance = null;
    }

    public void Init()
    {
        if (transform.parent != Character.Instance.transform)
            transform.SetParent(Character.Instance.transform);

        if (!Character.Instance.rigidbody.isKinematic)
            Character.Instance.rigidbody.isKinematic = true;

        transform.localPosition = Vector3.zero;
        transform.localScale = Vector3.one * ANIMATOR_SCALE;

        ApplyStartScript();
    }

    private void ApplyStartScript()
    {
        var animator = GetComponent<SVGFrameAnimator>();
        animator.PauseEvent += () =>
        {
            ActivateCharacter();
            Destroy(this.gameObject);
        };

        animator.Play();
    }

    private void ActivateCharacter()
    {
        var defValue = Character.Instance.mainCamera.dampTime;
        Character.Instance.mainCamera.dampTime = 1;
        // The camera follows with damping 1 at first, then eases back to its previous damping over
        // one second.
        DOTween.To(() => Character.Instance.mainCamera.dampTime,
                   x => Character.Instance.mainCamera.dampTime = x,
                   defValue,
                   1);

        Character.Instance.mainCamera.enabled = true;

        Character.Instance.rigidbody.isKinematic = false;

        if (MobileMenu.Instance)
        {
            MobileMenu.Instance.ShowInGameUIElements(false);
        }

        // The character's first child holds the Animator that is switched back on.
        Character.Instance.transform.GetChild(0).GetComponent<Animator>().enabled = true;
        Character.Instance.inputFromPlayer = true;
    }
}
