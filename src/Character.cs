/*
 * Drives the playable Unity character. It turns touch, accelerometer, button or axis input into
 * horizontal speed. On a swap press it makes its circle collider a trigger so it can pass through
 * platform edges. When it leaves a platform trigger, a ray-crossing parity test (IntoContour)
 * decides whether it ended inside that platform's contour, and InBlackWorld then flips gravity,
 * materials and the Pimpa object. Death and respawn are timers checked in FixedUpdate and chained
 * through DeathEvent and RespawnEvent. LateUpdate mirrors the body and drives a post-processing
 * fluid effect from the swap state, while trigger tags handle checkpoints, symbols, dots and
 * finishing a chapter.
 */
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using Color = UnityEngine.Color;
using Debug = UnityEngine.Debug;

using Random = UnityEngine.Random;
using System.Linq;

/// <summary>
/// The state setter, Death and Respawn switch this collider between solid, trigger and disabled;
/// Awake also fetches the Rigidbody2D that most of the physics code uses.
/// </summary>
[RequireComponent(typeof (CircleCollider2D))]
public class Character : MonoBehaviour
{
    #region Public Members

    /// <summary>
    /// Stages of the fluid effect run by BoolqueProcessing: ZERO is off, FIRST ramps intensity up,
    /// SECOND ramps it down (or back up while the swap is held), and THIRD fades it out and keeps
    /// CAN_SWAP from restarting it.
    /// </summary>
    private enum BoolquePhase { ZERO, FIRST, SECOND, THIRD }

    /// <summary>
    /// Static, so shared by every Character including duplicates; it is set on each platform
    /// trigger exit, and ActivateCollider tests it as a fallback contour after leaving a light.
    /// </summary>
    public static Platform lastExitPlatform;

    /// <summary>
    /// Raised by OnDeath; Awake subscribes Death to it for the non-duplicate instance only, so a
    /// duplicate's death runs only handlers added elsewhere.
    /// </summary>
    public event Action DeathEvent;
    /// <summary>
    /// Raised by OnRespawn once the death timer in FixedUpdate expires; Awake subscribes Respawn
    /// for the non-duplicate instance.
    /// </summary>
    public event Action RespawnEvent;
    /// <summary>
    /// Raised at the end of OnTriggerExit2D when that exit changed InBlackWorld.
    /// </summary>
    public event Action SwapEvent;
    /// <summary>
    /// Raised on entering a FinalSymbol trigger, after the symbol animation and the shrink and move
    /// tweens have started.
    /// </summary>
    public event Action CollectedFinalSymbolEvent;

    /// <summary>
    /// Master switch that SwapCheck tests before any other swap condition.
    /// </summary>
    [HideInInspector]
    public bool canSwap = true;

    /// <summary>
    /// Chooses a material set for pimpa.SetMaterial; the body uses graphics[0] with BLACK,
    /// graphics[1] with WHITE and graphics[2] with NEGATIVE at the same points.
    /// </summary>
    public enum GraphicState { BLACK, WHITE, NEGATIVE };

    /// <summary>
    /// Held through the CharacterState property, whose setter has side effects; SwapCheck refuses a
    /// swap while the state is NO_SWAP.
    /// </summary>
    public enum State { IDLE, CAN_SWAP, NO_SWAP, DEATH };

    public GameObject visualBody;

    /// <summary>
    /// Compared with the wall-clock time since the final symbol was entered; once it is exceeded,
    /// FixedUpdate returns before camera zoom and z-locking.
    /// </summary>
    public double finalSymAnimationLengthMillisec = 9000;

    /// <summary>
    /// When the wall-clock time since Death passes this, FixedUpdate clears the death flag and
    /// calls OnRespawn.
    /// </summary>
    public double deathLengthMillisec = 500;

    /// <summary>
    /// Time after Respawn during which FixedUpdate holds velocity at zero; after it the rigidbody
    /// is made non-kinematic again.
    /// </summary>
    public double respawnLengthMillisec = 1130;

    /// <summary>
    /// Filled in Awake; its gravityScale sign encodes the world: positive in the white world,
    /// negative in the black one.
    /// </summary>
    [HideInInspector]
    public Rigidbody2D rigidbody;

    public Animator animCharacter;

    public Pimpa pimpa;

    public MainCamera mainCamera;

    /// <summary>
    /// Found or created in Awake only when enableBoolque or enableOnlyMedusaBoolque is set at that
    /// moment; the trigger handlers skip the animation while it is null.
    /// </summary>
    [HideInInspector]
    public Boolque boolque;

    public Shader normalShader;

    public Shader negativeShader;

    /// <summary>
    /// Last platform whose trigger was entered or stayed in; OnTriggerEnter2D skips NO_SWAP
    /// platforms but OnTriggerStay2D records them too, and the NO_SWAP entry branch tests this
    /// platform's contour.
    /// </summary>
    [HideInInspector]
    public Platform lastEnteredPlatform;

    /// <summary>
    /// The z that positions are pinned to: SetPosition, Respawn and the end of FixedUpdate write it
    /// into transform.position.z.
    /// </summary>
    [SerializeField]
    private float defaultCharacterZPosition;

    #endregion

    #region Private Members

    /// <summary>
    /// Set by any collision stay and cleared by any collision exit, whether or not the other object
    /// is a platform.
    /// </summary>
    [HideInInspector]
    public bool isGrounded;

    /// <summary>
    /// Static gate shared by all instances; while it is false, most code here leaves Pimpa's state
    /// alone. Hinge-light contact clears it, and contact with other platforms sets it again.
    /// </summary>
    public static bool isAllowControlPimpa = true;

    #region Serialized Public Members

    /// <summary>
    ///     Whether to show the character's bubble or not
    /// </summary>
    public bool showBubble;

    /// <summary>
    ///     Whether to show boolque effect for character or not
    /// </summary>
    public bool enableBoolque;

    /// <summary>
    ///     Whether to not show full boolque effect, i.e. whether to hide the 'bool' robot image but show its animation
    /// </summary>
    public bool enableOnlyMedusaBoolque;

    /// <summary>
    ///     Can character be controlled with the input or not
    /// </summary>
    public bool inputFromPlayer;

    /// <summary>
    ///     Can character be controlled from AI script
    /// </summary>
    public bool inputFromAI;

    /// <summary>
    ///     If enabled, movements will be reverted
    /// </summary>
    public bool inverseControl;

    /// <summary>
    ///     Is this character instance a duplicate
    /// </summary>
    public bool duplicate;

    /// <summary>
    ///     To prevent staying at 'Can swap' state short time after respawn
    /// </summary>
    [HideInInspector]
    public bool isRespawned;

    /// <summary>
    ///     If enabled, level will be started with inactive HUD elements and character's controls
    /// </summary>
    public bool inTutorial;

    /// <summary>
    ///     Is active at the final level
    /// </summary>
    public bool inFinal;

    /// <summary>
    /// Applied through InBlackWorld at the end of Start's setup, so the starting gravity and
    /// materials follow it.
    /// </summary>
    public bool initiallyInBlackWorld;

    public GameObject playButtonAnim;

    public float timeForDeath = 100;

    /// <summary>
    ///     Player's speed
    /// </summary>
    public float characterSpeed = 12f;

    /// <summary>
    /// Per-second blend factor for Movement's velocity lerp; the fraction applied per step is
    /// Time.deltaTime times this.
    /// </summary>
    public float smoothSpeedUpCoeff = 3f;

    public float jumpForce = 10f;

    /// <summary>
    /// Scales how far speed widens the camera: FixedUpdate adds magnitude × cameraZoomSize ×
    /// cameraAutoZoomFactor to the normal size.
    /// </summary>
    public float cameraZoomSize = 0.2f;

    /// <summary>
    /// Uniform body scale applied in LateUpdate, with y negated in the black world.
    /// </summary>
    public float bodyScale = 1;

    /// <summary>
    /// Tween time for shrinking the bubble on platform contact and for regrowing it after an exit
    /// that left the world unchanged.
    /// </summary>
    public float bubbleScaleDownDuration = 0.2f;

    /// <summary>
    /// Set on entering a FinalSymbol trigger; FixedUpdate compares the elapsed time against
    /// finalSymAnimationLengthMillisec.
    /// </summary>
    public bool IsPlayingFinalSymAnimation { get; private set; }

    /// <summary>
    /// Last non-duplicate Character to run Awake.
    /// </summary>
    public static Character Instance { get; private set; }

    /// <summary>
    /// Reads the instance's debugMode, so a non-duplicate Character must have run Awake first;
    /// before that Instance is null.
    /// </summary>
    public static bool IsDebugMode
    {
        get { return Instance.debugMode; }
    }

    #endregion

    /// <summary>
    /// Disc child built by CreateBubble and hidden at scale zero until CAN_SWAP scales it to one;
    /// the trigger handlers shrink it again and swap its material against the body's.
    /// </summary>
    private GameObject bubble;

    /// <summary>
    /// Collected dots flying toward the character. It is index-aligned with dotsPositions, so both
    /// lists must be added to and removed from together.
    /// </summary>
    private readonly List<Transform> dots = new List<Transform>();

    /// <summary>
    /// For each entry in dots, x and y hold the pickup point and z holds lerp progress from 0
    /// toward the character; DotsMovement advances z by 2.5 per second of fixed time.
    /// </summary>
    private readonly List<Vector3> dotsPositions = new List<Vector3>();

    /// <summary>
    /// Size of gravity; InBlackWorld sets the rigidbody to +7 in the white world and −7 in the
    /// black one.
    /// </summary>
    private readonly float gravityScale = 7;

    /// <summary>
    /// FixedUpdate compares speed with this; above it Update ramps the camera auto-zoom factor up,
    /// and below it the factor decays.
    /// </summary>
    private readonly float minMagnitude = 0.5f;

    public float boolqueHeight = 0.35f;

    /// <summary>
    /// Rate of the velocity lerp toward zero during death. The entry handlers set it from impact
    /// speed: 20 units/s gives 50 × 20 / 25 = 40, and anything under 12.5 clamps to 25.
    /// </summary>
    private float slowdownWhileDeath = 50;

    private Renderer boolqueRenderer;

    private MeshFilter boolqueMeshFilter;

    private Tweener bubbleScaleUpTweener;

    private Tweener bubbleScaleDownTweener;

    private Mesh mesh;

    /// <summary>
    /// Backing field of CharacterState; BoolqueProcessing reads it directly rather than through the
    /// property.
    /// </summary>
    private Character.State state;

    /// <summary>
    /// Wall-clock start of the death phase. The three phase timers use DateTime.Now, so they count
    /// real time whatever Time.timeScale is.
    /// </summary>
    private DateTime deathStartTime;

    private DateTime finalSymAnimationStartTime;

    private DateTime respawnStartTime;

    private Vector2 characterStartPosition;

    /// <summary>
    /// Platform trigger last exited through the STATIC/JUMPER/HINGE_LIGHT branch; ControlColorCheck
    /// re-tests this collider's contour.
    /// </summary>
    private Collider2D controlCollider;

    /// <summary>
    /// Partner collider of the last entered hinge light. It may be disabled on entry in the black
    /// world, and Death re-enables it.
    /// </summary>
    private Collider2D lastLightEdge;

    /// <summary>
    /// Hinge light most recently entered; exiting a different light returns early, and every
    /// platform exit clears this field.
    /// </summary>
    private Platform lastEnteredLight;

    /// <summary>
    /// Horizontal input, about −1 to 1. GetInput fills it each frame for the player, or SetMovement
    /// for AI, and Movement scales it by characterSpeed.
    /// </summary>
    private float movement;

    /// <summary>
    /// Rigidbody speed sampled each fixed step, used for camera zoom.
    /// </summary>
    private float magnitude;

    /// <summary>
    /// Ramped between about 0 and 1 at 0.15 per second in Update, so full auto-zoom needs roughly
    /// 6.7 s of fast motion.
    /// </summary>
    private float cameraAutoZoomFactor;

    /// <summary>
    /// Screen x the virtual stick measures from; it is dragged along when the finger passes
    /// maxStickSlide.
    /// </summary>
    private float zeroX;

    /// <summary>
    /// Stick travel that gives full input, an eighth of the screen width, e.g. 100 px on an 800 px
    /// screen.
    /// </summary>
    private float maxStickSlide;

    /// <summary>
    /// Finger id the stick follows while isScreenTouching is true.
    /// </summary>
    private int touchID;

    /// <summary>
    /// Whether speed exceeded minMagnitude in the last fixed step; Update uses it to ramp
    /// cameraAutoZoomFactor.
    /// </summary>
    private bool cameraAutoZoomFactorEnabled;

    private bool inBlackWorld;

    /// <summary>
    /// Set when a jumper starts Jump and cleared on platform exit, so OnTriggerStay2D doesn't
    /// launch again each step.
    /// </summary>
    private bool isJump;

    /// <summary>
    /// True from Death until the death timer fires OnRespawn; FixedUpdate skips normal processing
    /// in the meantime.
    /// </summary>
    private bool deathAnimationIsPlayed;

    /// <summary>
    /// True from Respawn until respawnLengthMillisec has passed; it also blocks swapping in
    /// SwapCheck.
    /// </summary>
    private bool respawnIsPlayed;

    /// <summary>
    /// Whether the virtual stick has claimed a left-half finger.
    /// </summary>
    private bool isScreenTouching;

    /// <summary>
    /// Set by contact with a NO_SWAP platform; it blocks swaps and the CAN_SWAP effects. It is
    /// rechecked against the platform from OnCollisionStay2D before those uses.
    /// </summary>
    private bool touchingNoSwapPlatform;

    /// <summary>
    /// Armed only by an exit whose contour test agreed with the current world; ControlColorCheck
    /// does nothing unless it is set, and each platform exit disarms it first.
    /// </summary>
    private bool canControlColorCheck;

    /// <summary>
    /// Set on entering the black world through a black hinge light; while it is set, leaving a
    /// plain black platform's contour doesn't send the character to the white world.
    /// ResetTempValues clears it on death.
    /// </summary>
    private bool inBlackLight;

    [SerializeField]
    private bool debugMode;

    /// <summary>
    /// Start replaces this with three new materials: 0 black, 1 white, 2 the negative shader.
    /// </summary>
    public Material[] graphics;

    /// <summary>
    /// Makes the CAN_SWAP branch swap the body and bubble materials once per swap; the IDLE state
    /// resets it.
    /// </summary>
    private bool isSwitchingColor;

    /// <summary>
    ///     Game object of the platform, last entered in OnCollisionStay2D method
    /// </summary>
    private GameObject currentCollisionStayPlatform;

    /// <summary>
    /// Current fluid-effect phase. FinalSymbol and platform exits made outside a swap set THIRD,
    /// and BoolqueProcessing resets it to ZERO when the effect ends.
    /// </summary>
    private BoolquePhase curBoolquePhase;

    // fluid effect vars
    public float fluidPlatformDistanceMeshSize = 2;
    /// <summary>
    /// Current fluid threshold, written to the post-processing material on each frame the effect
    /// runs.
    /// </summary>
    public double fluidCurIntensity;
    /// <summary>
    /// Total length in seconds of the up-then-down intensity curve; the peak comes at half of it.
    /// </summary>
    public double fluidDuration = 0.3f;
    /// <summary>
    /// Peak intensity, reached at fluidDuration / 2.
    /// </summary>
    public double fluidIntensity = 0.02f;
    public float fluidSize = 6;
    /// <summary>
    /// Exponent of the intensity curve; 1 gives a linear ramp.
    /// </summary>
    public int fluidIntensityTimePower = 1;
    public float fluidTimeScale = 1;
    /// <summary>
    /// Z of the aura; the alpha quad goes to fluidZ + 1, and the platform distance meshes use this
    /// value too.
    /// </summary>
    public float fluidZ = -9;
    /// <summary>
    /// Set inside a DisableFluidEffectArea trigger; BoolqueProcessing holds the effect at zero
    /// while it is set.
    /// </summary>
    private bool inDisableFluidEffectArea = false;
    private bool secondBoolquePhase;

    public Material fluidPlatformDistanceMeshMaterial;
    public GameObject fluidOvoAura;
    public GameObject fluidSetAlphaQuad;
    public Material fluidEffectPostProcessingMaterial;

    /// <summary>
    /// True from the frame the effect starts until BoolqueProcessing resets it; the effect keeps
    /// running while this is set and less than fluidDuration has passed.
    /// </summary>
    private bool fluidActive;
    /// <summary>
    /// Time.time when the effect started; it is pushed forward in SECOND while the swap is held.
    /// </summary>
    private double fluidStartTime;
    /// <summary>
    /// Found by name in Awake; switched on when the fluid effect starts and off in Respawn.
    /// </summary>
    private GameObject clearAlphaObj;
    private bool _enableFluidEffect;

    #endregion

    /// <summary>
    /// Start resets the same flag later in the Unity lifecycle.
    /// </summary>
    public Character()
    {
        IsPlayingFinalSymAnimation = false;
    }

    /// <summary>
    /// Each assignment reapplies its side effects even if the value is unchanged, so callers
    /// compare first where a repeat would restart tweens or raise OnDeath again.
    /// </summary>
    public State CharacterState
    {
        get { return state; }
        set
        {
            state = value;
            switch (state)
            {
                case State.CAN_SWAP:
                    // The flag can be left over from an earlier NO_SWAP contact, so it is dropped
                    // when the collider now in contact isn't NO_SWAP.
                    if (touchingNoSwapPlatform && currentCollisionStayPlatform != null)
                    {
                        var stayPlatform = currentCollisionStayPlatform.GetComponent<Platform>();
                        if (stayPlatform && stayPlatform.Type != Platform.PlatformType.NO_SWAP)
                        {
                            touchingNoSwapPlatform = false;
                        }
                    }

                    if (!touchingNoSwapPlatform)
                    {
                        if (isAllowControlPimpa)
                        {
                            pimpa.PimpaState = Pimpa.State.FADEOUT;
                        }

                        // A trigger collider gets no physical response, so the character passes
                        // through platform edges; OnTriggerExit2D then decides the new world.
                        gameObject.GetComponent<CircleCollider2D>().isTrigger = true;

                        if (showBubble)
                        {
                            // Running shrink tweens are killed before the bubble is shown at full
                            // size, or they would keep scaling it down.
                            bubble.transform.DOKill();
                            bubble.transform.localScale = Vector3.one;

                            // Inverts the usual pair: in the black world the body turns black and
                            // the bubble white, the reverse of what InBlackWorld sets.
                            if (!isSwitchingColor)
                            {
                                isSwitchingColor = true;
                                if (InBlackWorld)
                                {
                                    visualBody.GetComponent<Renderer>().material = graphics[0];
                                    bubble.GetComponent<Renderer>().material = graphics[1];
                                }
                                else
                                {
                                    visualBody.GetComponent<Renderer>().material = graphics[1];
                                    bubble.GetComponent<Renderer>().material = graphics[0];
                                }
                            }
                        }
                    }
                    break;
                case State.IDLE:
                    // Lets the next CAN_SWAP swap materials again and makes the collider solid.
                    isSwitchingColor = false;
                    gameObject.GetComponent<CircleCollider2D>().isTrigger = false;

                    // Pimpa fades back in only while the bubble is visible and not already
                    // shrinking.
                    if (showBubble && bubble.transform.localScale != Vector3.zero)
                    {
                        if (bubbleScaleDownTweener == null || !bubbleScaleDownTweener.IsPlaying())
                        {
                            if (isAllowControlPimpa && pimpa.PimpaState == Pimpa.State.FADEOUT)
                            {
                                pimpa.PimpaState = Pimpa.State.FADEIN;
                            }
                        }
                    }
                    break;
                case State.DEATH:
                    // A visible bubble shrinks over 0.1 s unless a shrink is already running, then
                    // DeathEvent is raised.
                    if (bubble.transform.localScale != Vector3.zero &&
                        (bubbleScaleDownTweener == null || !bubbleScaleDownTweener.IsPlaying()))
                    {
                        bubbleScaleDownTweener = bubble.transform.DOScale(0f, 0.1f);
                    }
                    OnDeath();
                    break;
            }
        }
    }

    /// <summary>
    /// Materials and gravity change only on a real transition, but every assignment also sets the
    /// state to IDLE, which ends a swap in progress.
    /// </summary>
    public bool InBlackWorld
    {
        get { return inBlackWorld; }
        set
        {
            // Leaving the black world turns the body black and Pimpa BLACK; entering it turns the
            // body white.
            if (inBlackWorld && !value)
            {
                visualBody.GetComponent<Renderer>().material = graphics[0];
                pimpa.SetMaterial(GraphicState.BLACK);
            }
            else if (!inBlackWorld && value)
            {
                visualBody.GetComponent<Renderer>().material = graphics[1];
                pimpa.SetMaterial(GraphicState.WHITE);
            }

            if (inBlackWorld && !value)
            {
                // Gravity points down in the white world and up in the black one; e.g. 7 becomes
                // −7 on entering black.
                rigidbody.gravityScale = gravityScale;
            }
            else if (!inBlackWorld && value)
            {
                rigidbody.gravityScale = -gravityScale;
            }

            inBlackWorld = value;
            CharacterState = State.IDLE;
        }
    }

    #region Unity Events

    /// <summary>
    /// Runs before Start, so the graphics materials don't exist yet and nothing here may assign
    /// InBlackWorld.
    /// </summary>
    private void Awake()
    {
        if (Game.Instance != null)
        {
            debugMode = Game.IsDebugMode;
        }

        // Only the main character becomes Instance and wires its own death and respawn handlers;
        // duplicates skip both.
        if (!duplicate)
        {
            Instance = this;

            DeathEvent += Death;
            RespawnEvent += Respawn;
        }

        // Looked up by object name when not assigned in the inspector; BoolqueProcessing and
        // Respawn use both objects.
        if (fluidSetAlphaQuad == null)
        {
            fluidSetAlphaQuad = GameObject.Find("SetAlpha");
        }

        if (clearAlphaObj == null)
        {
            clearAlphaObj = GameObject.Find("ClearAlpha");
        }

        CreateBubble();

        if (enableBoolque ||
            enableOnlyMedusaBoolque)
        {
            CreateBoolque();
        }

        rigidbody = GetComponent<Rigidbody2D>();

        if (inTutorial)
        {
            // Tutorial levels put the character at z −9; SetPosition reapplies the current x and y
            // with that z.
            SetDefaultCharacterZPosition(-9);
            SetPosition(transform.position);

            if (playButtonAnim != null)
            {
                // The play-button animation shows only when the chapter was launched from the
                // level preview.
                playButtonAnim.SetActive(MobileMenu.Instance.isLaunchingChapterFromLevelPreview);
            }
        }

        gameObject.SetActive(true);
    }

    /// <summary>
    /// Builds a radius-0.5 disc child with the Negative shader, drawn at render queue 3002, one
    /// unit along −z from the character, rotated 180° and hidden at scale zero.
    /// </summary>
    private void CreateBubble()
    {
        bubble = GetGameObject(GetCircleMesh(0.5f));
        bubble.name = "Bubble";

        bubble.GetComponent<Renderer>().material.renderQueue = 3002;
        bubble.transform.SetParent(transform);
        bubble.transform.localPosition = -Vector3.forward;
        bubble.transform.localScale = Vector3.zero;
        bubble.transform.localEulerAngles = Vector3.forward * 180f;
    }

    private void CreateBoolque()
    {
        // Reuses a Boolque already in the scene; otherwise it builds one with the renderer and
        // Animation components and calls Init.
        boolque = FindObjectOfType<Boolque>();
        if (!boolque)
        {
            var boolqueObject = new GameObject("Boolque");
            boolqueObject.AddComponent<SkinnedMeshRenderer>();
            boolqueObject.AddComponent<Animation>();
            boolque = boolqueObject.AddComponent<Boolque>();
            boolque.Init();
        }
    }

    /// <summary>
    /// Puts a mesh on a new object with a new material on the Negative shader; each call creates a
    /// separate material instance.
    /// </summary>
    public static GameObject GetGameObject(Mesh mesh)
    {
        var gameObject = new GameObject();
        gameObject.AddComponent<MeshFilter>().mesh = mesh;
        gameObject.AddComponent<MeshRenderer>().material = new Material(Shader.Find("Negative"));
        return gameObject;
    }

    /// <summary>
    /// Builds a triangle fan from vertsCount rim points plus the centre, which is stored last at
    /// index vertsCount, giving vertsCount triangles.
    /// </summary>
    public static Mesh GetCircleMesh(float radius = 0.5f, int vertsCount = 50)
    {
        var mesh = new Mesh();
        var verts = new Vector3[vertsCount + 1];
        int[] tris = new int[vertsCount * 3];
        verts[vertsCount] = Vector3.zero;
        for (var i = 0; i < vertsCount; i++)
        {
            // The angle is 360/vertsCount × i degrees, 7.2° apart for 50 points; x takes the sine
            // and y the cosine, so vertex 0 sits at the top, (0, radius).
            float cos = Mathf.Cos(Mathf.Deg2Rad * (360f / vertsCount * i));
            float sin = Mathf.Sin(Mathf.Deg2Rad * (360f / vertsCount * i));
            verts[i].y = cos * radius;
            verts[i].x = sin * radius;
            verts[i].z = 0;
            // Triangle i joins rim i, the centre and rim i+1; the last one wraps to rim 0 to close
            // the disc, e.g. (49, 50, 0) for 50 points.
            tris[i * 3] = i;
            tris[i * 3 + 1] = vertsCount;
            tris[i * 3 + 2] = i < vertsCount - 1 ? i + 1 : 0;
        }
        mesh.vertices = verts;
        mesh.triangles = tris;

        mesh.RecalculateNormals();
        return mesh;

    }
    /// <summary>
    /// Runs after every Awake, so the materials built here exist before the first InBlackWorld
    /// assignment.
    /// </summary>
    private void Start()
    {
        Time.fixedDeltaTime = TimeUtil.DefaultFixedTimeStep;
        visualBody.transform.localPosition = Vector3.zero;
        rigidbody.gravityScale = gravityScale;
        rigidbody.constraints = RigidbodyConstraints2D.FreezeRotation;
        rigidbody.collisionDetectionMode = CollisionDetectionMode2D.Continuous;
        rigidbody.interpolation = RigidbodyInterpolation2D.Interpolate;

        // Respawn falls back to this point when no checkpoint is stored.
        characterStartPosition = transform.position;

        IsPlayingFinalSymAnimation = false;

        // Integer division of the pixel width, e.g. 1080 gives 135.
        maxStickSlide = Screen.width / 8;

        graphics = new Material[3];
        graphics[0] = new Material(normalShader);
        graphics[0].color = Color.black;

        graphics[1] = new Material(normalShader);
        graphics[1].color = Color.white;

        graphics[2] = new Material(negativeShader);

        // Set before InBlackWorld because the setter changes materials and gravity only on a
        // transition; starting in the white world keeps this material and the gravity set above.
        visualBody.GetComponent<Renderer>().material = graphics[0];

        InBlackWorld = initiallyInBlackWorld;

        mainCamera.SetupStartPosition(transform);

        // Resources.FindObjectsOfTypeAll also returns inactive objects, so debug mode switches on
        // every level controller.
        if (Game.IsDebugMode)
        {
            LevelController[] levels = Resources.FindObjectsOfTypeAll<LevelController>();
            foreach (var controller in levels)
            {
                controller.gameObject.SetActive(true);
                controller.enabled = true;
            }
        }

        // With no MobileMenu, physics simulation and the camera are switched on directly.
        if (!MobileMenu.Instance)
        {
            rigidbody.simulated = true;
            mainCamera.enabled = true;
        }

        if (MobileMenu.Instance != null)
        {
            // Invoke finds the method by its name string, so renaming ActivateUICamera breaks this
            // call without an error; the UI background appears 3 s after start.
            Invoke("ActivateUICamera", 3);
        }
    }

    private void ActivateUICamera()
    {
        MobileMenu.Instance.backgroundUI.SetActive(true);
    }

    public void OnDeath()
    {
        // Logs only when at least one handler is subscribed and was called.
        if (DeathEvent != null)
        {
            DeathEvent();

            if (Game.IsDebugMode)
            {
                Game.LogMessage(this, "Death");
            }
        }
    }

    public void OnSwap()
    {
        if (SwapEvent != null)
        {
            SwapEvent();
        }
    }

    public void OnRespawn()
    {
        if (RespawnEvent != null)
        {
            RespawnEvent();

            if (Game.IsDebugMode)
            {
                Game.LogMessage(this, "Respawn");
            }
        }

        inDisableFluidEffectArea = false;  // to prevent getting to the bad effect zone while respawning
    }

    /// <summary>
    ///     Reset temporarily variables
    /// </summary>
    private void ResetTempValues()
    {
        inBlackLight = false;
    }

    /// <summary>
    /// Flies each collected dot from its pickup point to the character using the stored progress;
    /// with a 0.02 s fixed step, progress grows 0.05 per step and reaches the character within 20
    /// steps.
    /// </summary>
    private void DotsMovement()
    {
        int n = 0;
        foreach (Transform dot in dots)
        {
            // 2.5 - светлячок очень медленно перемещается
            dotsPositions[n] = new Vector3(dotsPositions[n].x, dotsPositions[n].y, dotsPositions[n].z + Time.fixedDeltaTime * 2.5f);
            Vector3 dotPosition = Vector2.Lerp(new Vector2(dotsPositions[n].x, dotsPositions[n].y), new Vector2(transform.position.x, transform.position.y), dotsPositions[n].z);
            dotPosition.z = dot.position.z;
            dot.position = dotPosition;
            // A dot within 0.2 units has arrived: its sound plays by tag, it is hidden and removed
            // from both lists at index n.
            if (new Vector2(transform.position.x - dot.position.x, transform.position.y - dot.position.y).magnitude < 0.2f)
            {
                if (dot.CompareTag("Dot_1"))
                {
                    SoundManager.Instance.PlaySoundEffect("dot_collected_0");
                }
                else if (dot.CompareTag("Dot_2"))
                {
                    SoundManager.Instance.PlaySoundEffect("dot_collected_1");
                }
                dot.gameObject.SetActive(false);
                dots.Remove(dot); dotsPositions.RemoveAt(n);
                // The break is needed because the foreach over dots can't go on after the list
                // changed, so at most one dot finishes per fixed step.
                break;
            }
            n++;
        }
    }

    /// <summary>
    /// Movement and dots run on every step. The death, respawn and final-symbol phases can then
    /// return early, skipping camera zoom and z-locking.
    /// </summary>
    private void FixedUpdate()
    {
        Movement();
        if (dots.Count > 0)
        {
            DotsMovement(); // телепортация светлячков в позицию
        }

        if (deathAnimationIsPlayed)
        {
            if (rigidbody)
            {
                // Vector3.Lerp clamps its factor, so with slowdown 40 and a 0.02 s step, velocity
                // loses 80% per step; at 50 or more it stops at once.
                rigidbody.velocity = Vector3.Lerp(rigidbody.velocity, Vector3.zero, Time.deltaTime*slowdownWhileDeath);
            }

            if (DateTime.Now.Subtract(deathStartTime).TotalMilliseconds >= deathLengthMillisec)
            {
                deathAnimationIsPlayed = false;
                OnRespawn();
            }

            return;
        }

        if (respawnIsPlayed)
        {
            if (rigidbody)
            {
                // Velocity stays zero for the whole respawn animation, and then the rigidbody is
                // made dynamic again.
                rigidbody.velocity=Vector2.zero;
            }

            if (DateTime.Now.Subtract(respawnStartTime).TotalMilliseconds >= respawnLengthMillisec)
            {
                respawnIsPlayed = false;
                if (rigidbody)
                {
                    rigidbody.isKinematic = false;
                }
            }

            return;
        }

        // The step carries on until the final animation length has passed; after that the method
        // returns on every step.
        if (IsPlayingFinalSymAnimation)
        {
            if (DateTime.Now.Subtract(finalSymAnimationStartTime).TotalMilliseconds >= finalSymAnimationLengthMillisec)
            {
                return;
            }
        }

        if (rigidbody != null)
        {
            magnitude = rigidbody.velocity.magnitude;
        }

        cameraAutoZoomFactorEnabled = magnitude > minMagnitude;

        if (!mainCamera.collectedFinalSym &&
            mainCamera.AutoZoom)
        {
            // E.g. speed 10, cameraZoomSize 0.2 and factor 0.5 make the target size 1 larger than
            // normal; this is skipped once the final symbol is collected.
            mainCamera.newCameraSize = mainCamera.normalCameraSize + magnitude*(cameraZoomSize*cameraAutoZoomFactor);
        }

        // Physics or tweens can change z, so the character is pinned back to its default z plane.
        if (transform.position.z != defaultCharacterZPosition)
        {
            transform.position = new Vector3(transform.position.x, transform.position.y, defaultCharacterZPosition);
        }
    }

    /// <summary>
    /// Adds 16 impulses of 0.8 (12.8 in total) on consecutive fixed steps: toward +y in the black
    /// world and −y in the white one.
    /// </summary>
    private IEnumerator Jump()
    {
        float force = (inBlackWorld ? 1 : -1)*0.8f;
        for (int i = 0; i < 16; i++)
        {
            rigidbody.AddForce(Vector2.up*force, ForceMode2D.Impulse);
            yield return new WaitForFixedUpdate();
        }
    }
    /// <summary>
    /// Stops player control, opens the symbol, pulls the character into it while shrinking over 0.5
    /// s, and records the symbol for the current level and chapter; the caller restores input
    /// afterwards.
    /// </summary>
    private void CollectSymbol(Collider2D col) //для сбора символа
    {
        inputFromPlayer = false;
        MobileMenu.Instance.pauseButton.GetComponent<Button>().enabled = false;

        // Leaving a swap here makes the collider solid again and lets the fluid effect end.
        if (CharacterState == State.CAN_SWAP) CharacterState = State.IDLE;
        if (Game.IsDebugMode)
        {
            Game.LogMessage(this, "Collect Symbol");
        }
        col.gameObject.GetComponent<ObjectSimpleMotions>().enabled = false;
        col.enabled = false;
        col.gameObject.GetComponent<SVGImporter.SVGRenderer>().enabled = true;
        Animator anim = col.gameObject.GetComponentInChildren<Animator>();
        anim.CrossFade("openSymbol", 0f);
        anim.SetBool("symbolOpened", true);
        // Unparenting keeps the animated object from inheriting the zero scale set on the symbol
        // two lines below.
        anim.transform.parent = null;
        transform.DOScale(0.0001f, 0.5f);
        rigidbody.velocity = Vector3.zero;
        rigidbody.isKinematic = true;
        transform.DOMove(col.transform.position, 0.5f);
        col.transform.localScale = Vector3.zero;
        col.transform.DOLocalMoveY(col.transform.localPosition.y + 2, 1.0f);
        col.transform.DOScale(1.5f, 1.0f);
        DataManager.CollectSymbol(CheckpointManager.Instance.chapterInfo.levelNumber, CheckpointManager.Instance.chapterInfo.chapterNumber);
    }

    /// <summary>
    /// Platforms are handled first (materials, Pimpa gating, the boolque animation, type-specific
    /// effects), then tags; a platform collider also goes through the tag switch.
    /// </summary>
    private void OnTriggerEnter2D(Collider2D col)
    {
        var platform = col.gameObject.GetComponent<Platform>();
        if (platform != null)
        {
            var platformType = platform.type;

            // On a swap-enabled platform the body and bubble swap colours and the bubble starts
            // shrinking; on NO_SWAP the body just returns to the world's normal colour.
            if (showBubble)
            {
                if (platform.type == Platform.PlatformType.NO_SWAP)
                {
                    if (InBlackWorld)
                    {
                        visualBody.GetComponent<Renderer>().material = graphics[1];
                    }
                    else
                    {
                        visualBody.GetComponent<Renderer>().material = graphics[0];
                    }
                }
                else
                {
                    if (InBlackWorld)
                    {
                        visualBody.GetComponent<Renderer>().material = graphics[0];
                        bubble.GetComponent<Renderer>().material = graphics[1];
                    }
                    else
                    {
                        visualBody.GetComponent<Renderer>().material = graphics[1];
                        bubble.GetComponent<Renderer>().material = graphics[0];
                    }
                    bubbleScaleDownTweener = bubble.transform.DOScale(0, bubbleScaleDownDuration);
                }
            }

            // Contact with a platform that has no hinge light, as type or modifier, gives Pimpa
            // control back.
            if (platform.type != Platform.PlatformType.HINGE_LIGHT &&
                platform.extraModificator != Platform.PlatformType.HINGE_LIGHT)
            {
                isAllowControlPimpa = true;
            }

            // A hinge-light modifier makes the body negative even when the platform's type is
            // something else.
            if (platform.extraModificator == Platform.PlatformType.HINGE_LIGHT)
            {
                pimpa.PimpaState = Pimpa.State.FADEOUT;
                isAllowControlPimpa = false;
                visualBody.GetComponent<Renderer>().material = graphics[2];
                pimpa.SetMaterial(GraphicState.NEGATIVE);
            }

            // Medusa-only mode reacts only to platforms whose object name is exactly Medusa.
            if (boolque != null &&
                (enableBoolque ||
                 enableOnlyMedusaBoolque && platform.name.Equals("Medusa")))
            {
                boolque.PlayAnimation(InBlackWorld, platform);
            }

            switch (platformType)
            {
                case Platform.PlatformType.NO_SWAP:
                    // Hitting NO_SWAP mid-swap settles the world from the last different
                    // platform's contour: inside it the world matches that platform's colour,
                    // outside it is the opposite, e.g. outside a black one gives the white world.
                    // A recheck is queued 0.035 s later and acts only if armed.
                    if (CharacterState == State.CAN_SWAP && lastEnteredPlatform != null)
                    {
                        if (!lastEnteredPlatform.Equals(platform))
                        {
                            if (!IntoContour(lastEnteredPlatform.gameObject.GetComponent<EdgeCollider2D>()))
                            {
                                InBlackWorld = !(lastEnteredPlatform.color == Materia.Colour.BLACK);
                            }
                            else
                            {
                                InBlackWorld = lastEnteredPlatform.color == Materia.Colour.BLACK;
                            }
                        }
                        System.GC.Collect();
                        this.Invoke("ControlColorCheck", 0.035f);
                    }
                    // The swap ends here even when no world change was made.
                    CharacterState = State.IDLE;

                    if (isAllowControlPimpa)
                    {
                        pimpa.PimpaState = Pimpa.State.FADEIN;
                    }
                    touchingNoSwapPlatform = true;
                    break;
                case Platform.PlatformType.JUMPER:
                    // A jumper launches only when its colour matches the current world.
                    if ((platform.color == Materia.Colour.BLACK && InBlackWorld) ||
                        (platform.color == Materia.Colour.WHITE && !InBlackWorld))
                    {
                        StartCoroutine(Jump());
                        isJump = true;
                    }
                    break;
                case Platform.PlatformType.HINGE_LIGHT:
                    pimpa.PimpaState = Pimpa.State.FADEOUT;
                    isAllowControlPimpa = false;
                    visualBody.GetComponent<Renderer>().material = graphics[2];
                    pimpa.SetMaterial(GraphicState.NEGATIVE);
                    lastEnteredLight = platform;
                    if (platform.other != null)
                    {
                        lastLightEdge = platform.other;

                        // In the black world a black light disables its partner collider; the
                        // light's exit or Death re-enables it.
                        if (platform.color == Materia.Colour.BLACK && InBlackWorld)
                        {
                            lastLightEdge.enabled = false;
                        }
                    }
                    break;

                case Platform.PlatformType.DEATH:
                    // Faster deaths stop harder: 20 units/s gives 40, while 10 gives 20, which
                    // clamps to 25.
                    slowdownWhileDeath = 50 * (rigidbody.velocity.magnitude / 25);
                    if (slowdownWhileDeath < 25)
                        slowdownWhileDeath = 25; 
                    CharacterState = State.DEATH;
                    break;
            }
            // NO_SWAP platforms stay out of lastEnteredPlatform, so the NO_SWAP branch can test
            // the platform passed just before.
            if (platform.Type != Platform.PlatformType.NO_SWAP)
            {
                lastEnteredPlatform = platform;
            }
        }

        // Tags are matched for every trigger, platform or not.
        switch (col.gameObject.tag)
        {
            case "SwapTrigger":
                CharacterState = State.CAN_SWAP;
                break;
            case "Death":
                if (platform != null)
                {
                    // Death-tagged colliders that are not platforms use a gentler slowdown of 8.
                    slowdownWhileDeath = 50*(rigidbody.velocity.magnitude/25);
                    if (slowdownWhileDeath < 25)
                        slowdownWhileDeath = 25;
                }
                else
                {
                    slowdownWhileDeath = 8;
                }
                CharacterState = State.DEATH;
                // Inside a MovingSnake hierarchy the body is also made kinematic.
                if (col.transform.GetComponentInParent<MovingSnake>() != null)
                {
                    rigidbody.isKinematic = true;
                }
                break;
            case "Stebel":
                col.gameObject.GetComponentInChildren<Animator>().CrossFade("FlowerLift", 0f);
                break;
            case "Flowers":
                var follower = col.gameObject.GetComponentInChildren<Follower>();
                if (follower != null&&!follower.FlowerRespawnAnimationIsPlayed)
                {
                    follower.FlowerStartCondition();
                    follower.FlowerRespawn();
                }
                break;
            case "BeatifulBranches":
                col.gameObject.GetComponent<Animator>().enabled = true;
                break;
            case "NaturalPendulum":
                col.gameObject.GetComponent<Rigidbody2D>().isKinematic = false;
                break;
            case "Checkpoint":
                // Duplicates don't save checkpoints.
                if (!duplicate)
                {
                    if (col.GetComponentInChildren<Animator>() != null)
                    {
                        col.GetComponentInChildren<Animator>().SetTrigger("collision");
                    }
                    CheckpointManager.SaveProgress(col.transform);
                }
                break;
            case "Symbols": //для сбора символа
                // The animator's symbolOpened bool marks opened symbols, so each symbol is
                // collected once.
                if (!col.gameObject.GetComponentInChildren<Animator>().GetBool("symbolOpened"))
                {
                    this.CollectSymbol(col);
                    var finalScript = col.GetComponent<FinalScript>();
                    // A FinalScript symbol ends the game: progress is saved and the pause button
                    // returns at once. Other symbols hide the UI, and
                    // ShowCharacterAfterCollectSymbol restores the character 4.5 s later.
                    if (finalScript)
                    {
                        MobileMenu.Instance.pauseButton.GetComponent<Button>().enabled = true;

                        finalScript.OnCharacterEnter();
                        DataManager.containedData.isGameFinished = true;
                        DataManager.UpdateLocalDataFile();
                    }
                    else
                    {
                        MobileMenu.Instance.HideInGameUIElements(0.7f);
                        MobileMenu.Instance.CollectSymbol(col.gameObject);
                        StartCoroutine(ShowCharacterAfterCollectSymbol());
                    }
                }
                break;
            case "FinalSymbol":
                // THIRD lets the fluid effect fade; the collider is disabled and the body made
                // kinematic, so nothing else triggers while the character is pulled into the
                // symbol.
                curBoolquePhase = BoolquePhase.THIRD;
                fluidActive = false;
                CharacterState = State.IDLE;

                CheckpointManager.FinishChapter();

                if (col.gameObject.GetComponent<Animator>() != null)
                {
                    col.gameObject.GetComponent<Animator>().CrossFade("Symbol_activate", 0f);
                }
                inputFromPlayer = false;
                GetComponent<Collider2D>().enabled = false;
                rigidbody.isKinematic = true;
                finalSymAnimationStartTime = DateTime.Now;
                IsPlayingFinalSymAnimation = true;

                if (isAllowControlPimpa)
                {
                    pimpa.PimpaState = Pimpa.State.FADEOUT;
                }

                transform.DOScale(0.0001f, 1.0f);
                rigidbody.velocity = Vector3.zero;
                rigidbody.isKinematic = true;

                Vector3 endPosition = col.transform.position;
                LightParticles lightParticles = col.gameObject.GetComponent<LightParticles>();

                if (lightParticles)
                {
                    // With LightParticles, the end point sits half its action radius above the
                    // symbol and the body takes its particle material.
                    endPosition.y += lightParticles.maxActionRadius/2;
                    visualBody.GetComponent<Renderer>().material = lightParticles.particleMaterial;
                }

                transform.DOMove(endPosition, 1.0f);

                if (col.GetComponent<Civil1Final>() != null)
                {
                    col.GetComponent<Civil1Final>().Action();
                }

                if (CollectedFinalSymbolEvent != null)
                {
                    CollectedFinalSymbolEvent();
                }

                // Only the last chapter of a just-opened level plays the final zoom and loads the
                // full level; other chapters finish through the menu after 0.3 s.
                if (CheckpointManager.Instance.chapterInfo.chapterNumber == DataManager.ChaptersPerLevel - 1 &&
                    CheckpointManager.Instance.JustOpenedNewLevel)
                {
                    mainCamera.collectedFinalSym = true;
                    StartCoroutine(mainCamera.BeginFinalZoom());
                    if (MobileMenu.Instance)
                    {
                        MobileMenu.Instance.LoadFullLevel();
                        MobileMenu.Instance.HideInGameUIElements(0.7f);
                    }
                }
                else
                {
                    mainCamera.deltaMultiplier = 1.25f;

                    float delay = 0;
                    if (MobileMenu.Instance)
                    {
                        delay = .3f;
                        MobileMenu.Instance.HideInGameUIElements(delay);
                        MobileMenu.Instance.levelPreviewSection.FinishChapterDelayed(delay);
                    }
                }
                
                break;
            case "Group":
                var group = col.gameObject.GetComponent<Group>();

                if (group)
                {
                    group.Activate();
                }
                else if (Game.IsDebugMode)
                {
                    Game.LogMessage(this, "Object " + col.name + " has no component Group");
                }
                break;
            case "SceneLoader":
                col.transform.parent.gameObject.GetComponent<SceneLoader>().Crossing(col.transform);
                break;
            case "Dot_1":
                if (MorseCodeManager.Instance)
                {
                    MorseCodeManager.Instance.CollectDot(col.transform);
                }
                // Registered dots join the fly-in lists with progress 0, and disabling the
                // collider prevents a second pickup.
                dots.Add(col.transform);
                dotsPositions.Add(new Vector3(col.transform.position.x, col.transform.position.y, 0));
                col.enabled = false;
                break;

            case "Dot_2":
                if (MorseCodeManager.Instance)
                {
                    MorseCodeManager.Instance.CollectDot(col.transform);
                }
                dots.Add(col.transform);
                dotsPositions.Add(new Vector3(col.transform.position.x, col.transform.position.y, 0));
                col.enabled = false;
                break;

            case "BoolqueTrigger":
                enableBoolque = true;
                break;

            case "DottedLineSegment":
                col.transform.DOScale(0.0f, 0.05f);
                break;
            
            case "DisableFluidEffectArea":
                inDisableFluidEffectArea = true;
                break;
        }
    }

    /// <summary>
    /// 4.5 s in total: wait 3.5 s, regrow over 0.5 s, become dynamic, wait 0.5 s, then input and UI
    /// return.
    /// </summary>
    private IEnumerator ShowCharacterAfterCollectSymbol()
    {
        yield return new WaitForSeconds(3.5f);

        // For this one level and chapter pair the white world is forced before the character
        // reappears.
        if (CheckpointManager.Instance.chapterInfo.levelNumber == 7 &&
            CheckpointManager.Instance.chapterInfo.chapterNumber == 0)
        {
            InBlackWorld = false;
        }

        transform.DOScale(0.65f, 0.5f);
        yield return new WaitForSeconds(0.5f);

        rigidbody.isKinematic = false;
        pimpa.transform.localPosition = Vector3.up * 0.577f;
        yield return new WaitForSeconds(0.5f);

        inputFromPlayer = true;
        MobileMenu.Instance.pauseButton.GetComponent<Button>().enabled = true;
        MobileMenu.Instance.ShowInGameUIElements(false);
    }

    /// <summary>
    /// Entry point for AI control; while inputFromPlayer is set, Update overwrites movement each
    /// frame.
    /// </summary>
    public void SetMovement(float mov)
    {
        movement = mov;
    }

    /// <summary>
    /// Reapplies contact effects on each physics step: keeps the bubble shrinking, forces IDLE on
    /// NO_SWAP, and retries a jumper until a jump has started.
    /// </summary>
    private void OnTriggerStay2D(Collider2D collider)
    {
        var platform = collider.gameObject.GetComponent<Platform>();
        if (platform != null)
        {
            var platformType = platform.type;

            if (showBubble &&
                platform.type != Platform.PlatformType.NO_SWAP)
            {
                bool tweenerIsActive = bubbleScaleDownTweener != null && bubbleScaleDownTweener.IsPlaying();

                if (!tweenerIsActive)
                {
                    bubbleScaleDownTweener = bubble.transform.DOScale(0, bubbleScaleDownDuration);
                }
            }
            switch (platformType)
            {
                case Platform.PlatformType.NO_SWAP:
                    if (CharacterState != State.IDLE)
                    {
                        CharacterState = State.IDLE;
                    }
                    break;
                case Platform.PlatformType.JUMPER:
                    if (!isJump)
                    {
                        if ((platform.color == Materia.Colour.BLACK && InBlackWorld) ||
                            (platform.color == Materia.Colour.WHITE && !InBlackWorld))
                        {
                            StartCoroutine(Jump());
                            isJump = true;
                        }
                    }
                    break;
            }
            if (boolque != null &&
                (enableBoolque ||
                 enableOnlyMedusaBoolque && platform.name.Equals("Medusa")))
            {
                boolque.PlayAnimation(InBlackWorld, platform);
            }
            // Unlike OnTriggerEnter2D, this records NO_SWAP platforms too.
            lastEnteredPlatform = platform;
        }
    }

    /// <summary>
    /// Point-in-polygon by parity: counts how many times a ray from the character crosses the edge,
    /// and an odd count means inside. From inside a closed loop the ray crosses once (true); from
    /// outside, 0 or 2 times (false). A null edge gives false.
    /// </summary>
    public bool IntoContour(Collider2D edge, bool second = false)
    {
        if (edge == null)
        {
            return false;
        }

        // The edge and any connected partner are enabled and moved to the TempPlatform layer so
        // the raycast hits only them; everything is restored before returning.
        bool wasEnabled = edge.enabled;
        edge.enabled = true;

        int edgeLayer = edge.gameObject.layer;
        edge.gameObject.layer = LayerMask.NameToLayer("TempPlatform");

        var platform = edge.GetComponent<Platform>();
        int otherLayer = edgeLayer;
        // Connected platforms form one contour, so the partner's crossings are counted too.
        if (platform.connectedWithOtherPlatform)
        {
            otherLayer = platform.other.gameObject.layer;
            platform.other.gameObject.layer = LayerMask.NameToLayer("TempPlatform");
        }

        bool rayLeftContour = false;
        int crossings = 0;
        var origin = new Vector2(transform.position.x, transform.position.y);
        RaycastHit2D hit;
        // The ray points at a moving platform's pivot, to the right for a second check, or
        // otherwise along the velocity; zero velocity falls back to the right.
        Vector2 direction = platform.Type == Platform.PlatformType.MOVING
            ? new Vector2(edge.transform.position.x, edge.transform.position.y) - origin
            : second ? Vector2.right : rigidbody.velocity.normalized;

        if (direction == Vector2.zero)
        {
            direction = Vector2.right;
        }

        Vector2 lastHitPoint = origin;
        do
        {
            // Each hit restarts the ray just past the hit point until nothing is hit.
            hit = Physics2D.Raycast(origin, direction, float.PositiveInfinity, 1 << LayerMask.NameToLayer("TempPlatform"));
            if (hit)
            {
                // The nudge is doubled when the hit lies at the origin itself, so the next ray
                // starts clear of the edge.
                float step = 0.0005f;
                if (hit.point.Equals(origin))
                {
                    step *= 2f;
                }

                // If the ray keeps hitting the same point after two crossings, or crossings pass
                // 40, the direction is turned toward (3, 1) to get out of a corner or a grazing
                // line.
                if (crossings++ > 1 && hit.point.Equals(lastHitPoint) || crossings > 40)
                {
                    direction += new Vector2(3f, 1f).normalized;
                    direction.Normalize();
                }

                origin = hit.point + direction * step;
                lastHitPoint = hit.point;
            }
            else
            {
                rayLeftContour = true;
            }
        } while (!rayLeftContour);

        edge.gameObject.layer = edgeLayer;
        if (platform.connectedWithOtherPlatform)
        {
            platform.other.gameObject.layer = otherLayer;
        }
        edge.enabled = wasEnabled;

        // Counts above 35 queue ControlColorCheck 0.02 s later; it acts only if an exit armed it.
        if (crossings > 35)
        {
            Invoke("ControlColorCheck", 0.02f);
        }

        return crossings % 2 != 0;
    }

    /// <summary>
    /// Re-enables a platform's edge 0.1 s after a light exit disabled it. If the character is then
    /// outside that edge but inside a black partner or a black lastExitPlatform, it moves to the
    /// black world.
    /// </summary>
    private IEnumerator ActivateCollider(Platform platform)
    {
        yield return new WaitForSeconds(0.1f);
        var edge = platform.gameObject.GetComponent<EdgeCollider2D>();
        edge.enabled = true;


        if (!IntoContour(edge))
        {
            if ((platform.other != null &&
                 platform.other.GetComponent<Platform>().color == Materia.Colour.BLACK &&
                 IntoContour(platform.other)) ||
                (lastExitPlatform.color == Materia.Colour.BLACK &&
                 lastExitPlatform.GetComponent<EdgeCollider2D>() != null &&
                 IntoContour(lastExitPlatform.GetComponent<EdgeCollider2D>())))
            {
                InBlackWorld = true;
            }
        }
    }

    /// <summary>
    /// Delayed second test after an exit that didn't change the world: reruns IntoContour on the
    /// remembered collider with a rightward ray. For a black platform, inside means the black world
    /// and outside the white; a white platform gives the reverse.
    /// </summary>
    private void ControlColorCheck()
    {
        if (canControlColorCheck)
        {
            bool into = IntoContour(controlCollider.gameObject.GetComponent<EdgeCollider2D>(), true);
            var platform = controlCollider.gameObject.GetComponent<Platform>();
            bool colorUnchanged = false;

            if (platform.color == Materia.Colour.BLACK)
            {
                if (into && !InBlackWorld)
                {
                    InBlackWorld = true;
                }
                else if (!into && InBlackWorld)
                {
                    InBlackWorld = false;
                }
                else
                {
                    colorUnchanged = true;
                }
            }
            else if (platform.color == Materia.Colour.WHITE)
            {
                if (into && InBlackWorld)
                {
                    InBlackWorld = false;
                }
                else if (!into && !InBlackWorld)
                {
                    InBlackWorld = true;
                }
                else
                {
                    colorUnchanged = true;
                }
            }

            // If that changed nothing and the platform is a hinge light with a partner, being
            // outside the light but inside the partner moves the character to the partner's
            // colour.
            if (colorUnchanged &&
                platform.Type == Platform.PlatformType.HINGE_LIGHT &&
                platform.other)
            {
                bool intoOther = IntoContour(platform.other);
                if (!into && intoOther)
                {
                    if (platform.other.GetComponent<Platform>().color == Materia.Colour.BLACK)
                    {
                        if (!InBlackWorld)
                        {
                            InBlackWorld = true;
                        }
                    }
                    else if (InBlackWorld)
                    {
                        InBlackWorld = false;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Settles the world after passing through a platform edge, then updates Pimpa, the fluid phase
    /// and the last-exit record; SwapEvent is raised if InBlackWorld changed.
    /// </summary>
    private void OnTriggerExit2D(Collider2D collider)
    {
        // Set from Death until Respawn, so exits caused by the death are ignored.
        if (isRespawned)
        {
            return;
        }

        var platform = collider.gameObject.GetComponent<Platform>();
        // Saved so a world change can be detected at the end.
        var oldInBlackWorld = InBlackWorld;

        if (platform)
        {
            // Disarms any pending ControlColorCheck left by an earlier exit.
            canControlColorCheck = false;

            switch (platform.type)
            {
                case Platform.PlatformType.STATIC:
                case Platform.PlatformType.JUMPER:
                case Platform.PlatformType.HINGE_LIGHT:
                    bool isLight = false;
                    touchingNoSwapPlatform = false;
                    if (platform.type == Platform.PlatformType.HINGE_LIGHT)
                    {
                        isLight = true;
                        // Exiting a light other than the last one entered only records it; the
                        // early return skips the world check, SwapEvent and the rest.
                        if ((lastEnteredLight == null) || (lastEnteredLight != platform))
                        {
                            lastEnteredLight = null;
                            lastExitPlatform = platform;
                            return;
                        }

                        // When the light's colour matches the world and the character is outside
                        // the light, its partner is re-enabled. Otherwise a plain last-exited
                        // platform's edge is disabled and restored 0.1 s later by
                        // ActivateCollider.
                        if (platform.color == Materia.Colour.BLACK && InBlackWorld ||
                            platform.color == Materia.Colour.WHITE && !InBlackWorld)
                        {
                            if (platform.other != null &&
                                !IntoContour(platform.gameObject.GetComponent<EdgeCollider2D>()))
                            {
                                platform.other.enabled = true;
                                lastLightEdge = null;
                            }
                            else if (lastExitPlatform != null &&
                                     lastExitPlatform.type != Platform.PlatformType.HINGE_LIGHT)
                            {
                                lastExitPlatform.gameObject.GetComponent<EdgeCollider2D>().enabled = false;
                                StartCoroutine(ActivateCollider(lastExitPlatform));
                            }
                        }
                    }
                    // Core rule: inside a black contour means the black world, outside it the
                    // white, and the reverse for white. E.g. swapping in the white world through a
                    // black platform and ending inside it sets black. If the test agrees with the
                    // current world, ControlColorCheck is armed for 0.05 s later.
                    var into = IntoContour(collider);
                    if (platform.color == Materia.Colour.BLACK)
                    {
                        if (into && !InBlackWorld)
                        {
                            InBlackWorld = true;

                            if (isLight == true)
                            {
                                if (lastLightEdge != null)
                                {
                                    lastLightEdge.enabled = false;
                                }

                                inBlackLight = true;
                            }
                        }
                        else if (!into && InBlackWorld)
                        {
                            // Leaving a black contour: a black light checks its partner, and a
                            // same-coloured partner that still contains the character keeps the
                            // black world. A plain platform returns to white only when not inside
                            // a black light.
                            if (isLight)
                            {
                                inBlackLight = false;
                                if (platform.other)
                                {
                                    if (platform.color == platform.other.GetComponent<Platform>().color)
                                    {
                                        if (!IntoContour(platform.other))
                                        {
                                            InBlackWorld = false;
                                        }
                                    }
                                    else
                                    {
                                        InBlackWorld = false;
                                    }
                                }
                                else
                                {
                                    InBlackWorld = false;
                                }
                            }
                            else if (!inBlackLight)
                            {
                                InBlackWorld = false;
                            }
                        }
                        else
                        {
                            canControlColorCheck = true;
                            this.Invoke("ControlColorCheck", 0.05f);
                        }
                    }
                    else if (platform.color == Materia.Colour.WHITE)
                    {
                        if (into && InBlackWorld)
                        {
                            InBlackWorld = false;
                        }
                        else if (!into && !InBlackWorld)
                        {
                            InBlackWorld = true;
                        }
                        else
                        {
                            canControlColorCheck = true;
                            this.Invoke("ControlColorCheck", 0.05f);
                        }
                    }
                    // Remembered for ControlColorCheck.
                    controlCollider = collider;
                    // Outside a light's partner of the opposite colour, the light's own colour
                    // wins: a black light over a white partner gives black, and a white light over
                    // a black partner gives white.
                    if (platform.other != null &&
                        platform.type == Platform.PlatformType.HINGE_LIGHT &&
                        !IntoContour(platform.other))
                    {
                        if (platform.color == Materia.Colour.BLACK &&
                            platform.other.gameObject.GetComponent<Platform>().color == Materia.Colour.WHITE)
                        {
                            InBlackWorld = true;
                        }

                        if (platform.color == Materia.Colour.WHITE &&
                            platform.other.gameObject.GetComponent<Platform>().color == Materia.Colour.BLACK)
                        {
                            InBlackWorld = false;
                        }
                    }
                    isJump = false;

                    // With no world change the bubble grows back to full size; then body and
                    // bubble both take the world's normal body colour, and the bubble's scale
                    // becomes (0, 0, 1), which hides it.
                    if (oldInBlackWorld == InBlackWorld)
                    {
                        if (bubbleScaleDownTweener.IsPlaying()) bubbleScaleDownTweener.Pause();
                        bubble.transform.DOKill();
                        bubbleScaleDownTweener = bubble.transform.DOScale(1f, bubbleScaleDownDuration);
                        bubbleScaleDownTweener.OnComplete(() =>
                                                          {
                                                              if (!InBlackWorld)
                                                              {
                                                                  visualBody.GetComponent
                                                                      <Renderer>().material = graphics[
                                                                          0];
                                                                  bubble.GetComponent
                                                                      <Renderer>().material = graphics[
                                                                          0];
                                                              }
                                                              else
                                                              {
                                                                  visualBody.GetComponent
                                                                      <Renderer>().material = graphics[
                                                                          1];
                                                                  bubble.GetComponent
                                                                      <Renderer>().material = graphics[
                                                                          1];
                                                              }
                                                              bubble.transform.localScale = Vector3.forward;
                                                          }
                            );
                    }
                    break;
                // Moving platforms use the same colour rule, without the ambiguity recheck or
                // light handling.
                case Platform.PlatformType.MOVING:
                    touchingNoSwapPlatform = false;
                    var inContour = IntoContour(collider);
                    if (platform.color == Materia.Colour.BLACK)
                    {
                        if (inContour && !InBlackWorld)
                        {
                            InBlackWorld = true;
                        }
                        else if (!inContour && InBlackWorld)
                        {
                            InBlackWorld = false;
                        }
                    }
                    else if (platform.color == Materia.Colour.WHITE)
                    {
                        if (inContour && InBlackWorld)
                        {
                            InBlackWorld = false;
                        }
                        else if (!inContour && !InBlackWorld)
                        {
                            InBlackWorld = true;
                        }
                    }
                    break;
            }
            lastExitPlatform = platform;

            // Pimpa fades back in unless a swap is still running.
            if (CharacterState != State.CAN_SWAP && isAllowControlPimpa)
            {
                pimpa.PimpaState = Pimpa.State.FADEIN;
            }

            // Once the effect has started, leaving a platform outside a swap sends it into its
            // fading phase.
            if (curBoolquePhase != BoolquePhase.ZERO && CharacterState != State.CAN_SWAP)
            {
                curBoolquePhase = BoolquePhase.THIRD;
            }

            lastEnteredLight = null;
        }
        else
        {
            switch (collider.tag)
            {
                case "Group":
                    var group = collider.gameObject.GetComponent<Group>();

                    if (group)
                    {
                        group.Deactivate();
                    }
                    else if (Game.IsDebugMode)
                    {
                        Game.LogMessage(this, "Object " + collider.name + " has no component Group");
                    }
                    break;

                case "BoolqueTrigger":
                    enableBoolque = false;
                    break;
                
                case "DisableFluidEffectArea":
                    inDisableFluidEffectArea = false;
                    break;
            }
        }

        // Any world change made above, whichever branch made it, raises SwapEvent.
        if (oldInBlackWorld != InBlackWorld)
        {
            OnSwap();
        }
    }

    /// <summary>
    /// On solid contact, MovingPlatform-tagged platforms start moving on first touch, and others
    /// record whether they are NO_SWAP. Both paths give Pimpa control back unless a hinge light is
    /// involved.
    /// </summary>
    private void OnCollisionEnter2D(Collision2D collision)
    {
        var platform = collision.gameObject.GetComponent<Platform>();
        if (platform)
        {
            if (collision.gameObject.CompareTag("MovingPlatform"))
            {
                if (!platform.isMoving)
                {
                    platform.BeginMovement();

                    if (!isAllowControlPimpa)
                    {
                        if (platform.extraModificator != Platform.PlatformType.HINGE_LIGHT)
                        {
                            isAllowControlPimpa = true;
                        }

                        FadeInPimpa();
                    }
                }
            }
            else
            {
                touchingNoSwapPlatform = platform.Type == Platform.PlatformType.NO_SWAP;

                if (platform.type != Platform.PlatformType.HINGE_LIGHT &&
                    platform.extraModificator != Platform.PlatformType.HINGE_LIGHT &&
                    !isAllowControlPimpa)
                {
                    isAllowControlPimpa = true;
                    FadeInPimpa();
                }
            }
        }
    }

    /// <summary>
    /// Fires for any solid contact; SwapCheck and the CAN_SWAP setter read the recorded object to
    /// drop a stale NO_SWAP flag.
    /// </summary>
    private void OnCollisionStay2D(Collision2D collision)
    {
        isGrounded = true;
        currentCollisionStayPlatform = collision.collider.gameObject;
    }

    private void OnCollisionExit2D(Collision2D collision)
    {
        isGrounded = false;
        var platform = collision.gameObject.GetComponent<Platform>();
        if (platform)
        {
            touchingNoSwapPlatform = false;
        }
    }

    public void FadeInPimpa()
    {
        if (isAllowControlPimpa)
        {
            pimpa.PimpaState = Pimpa.State.FADEIN;
        }
    }

    /// <summary>
    /// Makes the body kinematic with zero velocity; in this class, FixedUpdate's respawn timer and
    /// the symbol coroutine make it dynamic again.
    /// </summary>
    public void FreezePhysics()
    {
        if (rigidbody)
        {
            rigidbody.isKinematic = true;
            rigidbody.velocity = Vector3.zero;
        }
    }

    /// <summary>
    /// Recursively counts a hierarchy. It returns the subtree size including the root, plus text
    /// listing each non-leaf object as its indented name and descendant count, largest children
    /// first. A leaf counts 1 and adds no text, so a root with two leaf children returns 3 and
    /// "root 2".
    /// </summary>
    private KeyValuePair<int, string> PrintGOCounts(Transform root, string prefix = "")
    {
        if(root.childCount == 0)
        {
            return new KeyValuePair<int, string>(1, String.Empty);
        }

        var children_count = 0;

        var builder = new StringBuilder();

        var keyValuePairs = new List<KeyValuePair<int, string>>();

        for (var i = 0; i < root.childCount; i++)
        {
            keyValuePairs.Add(PrintGOCounts(root.GetChild(i), prefix + "  "));
        }

        // The comparer y − x sorts by subtree size in descending order.
        keyValuePairs.Sort((x, y) => y.Key - x.Key);

        foreach (var keyValuePair in keyValuePairs)
        {
            children_count += keyValuePair.Key;
            builder.Append(keyValuePair.Value);
        }

        return new KeyValuePair<int, string>(
            key: children_count + 1, 
            value: prefix + root.name + " " + children_count + "\n" + builder
        );
    }

    /// <summary>
    ///     Sets character on start position
    /// </summary>
    public void Respawn()
    {
        // IDLE makes the collider solid, FreezePhysics holds the body until FixedUpdate's respawn
        // timer releases it, and InBlackWorld = false restores downward gravity.
        CharacterState = State.IDLE;

        FreezePhysics();

        InBlackWorld = false;

        // If the death zoom left the camera tighter than normal, the zoom-out speed is multiplied
        // by twice the gap and tweened back over 2 s; normal 5 and current 2.5 multiply it by 5.
        if (mainCamera.GetCamera().orthographicSize < mainCamera.normalCameraSize)
        {
            mainCamera.cameraZoomOutSpeed *= (mainCamera.normalCameraSize - mainCamera.GetCamera().orthographicSize)*2;
            DOTween.To(() => mainCamera.cameraZoomOutSpeed, x => mainCamera.cameraZoomOutSpeed = x,
                       mainCamera.originalCameraZoomOutSpeed, 2f);
        }
        mainCamera.cameraZoomInSpeed = mainCamera.originalCameraZoomInSpeed;

        // Resets the target size's magnitude but keeps its sign.
        mainCamera.newCameraSize = mainCamera.normalCameraSize*Mathf.Sign(mainCamera.newCameraSize);

        if (CheckpointManager.Instance)
        {
            var lastCheckpoint = CheckpointManager.Instance.GetLastCheckpointTransform();
            // The cast to Vector2 drops the checkpoint's z before the default z is applied.
            Vector3 position = lastCheckpoint == null ? characterStartPosition : (Vector2) lastCheckpoint.position;
            position.z = defaultCharacterZPosition;

            transform.position = position;
        }

        respawnIsPlayed = true;
        respawnStartTime = DateTime.Now;
        visualBody.transform.localPosition = Vector3.zero;
        if (animCharacter)
        {
            animCharacter.CrossFade("CharacterRespawn", 0f);
        }

        if (pimpa.PimpaState == Pimpa.State.FADEOUT)
        {
            FadeInPimpa();
        }

        // Re-enables the exit handling and swapping that Death blocked.
        isRespawned = false;
        touchingNoSwapPlatform = false;
        GetComponent<CircleCollider2D>().enabled = true;
        // The setter changes the material only on a world transition, so the negative death
        // material is replaced here explicitly.
        visualBody.GetComponent<Renderer>().material = graphics[0];
        pimpa.SetMaterial(GraphicState.BLACK);

        clearAlphaObj.SetActive(false);
    }

    /// <summary>
    /// Runs through DeathEvent. It blocks swaps and trigger exits, shows the negative material and
    /// disables the collider. Unless a death is already running, it starts the death animation and
    /// timer, halves the camera size, restores a disabled light edge and counts the death.
    /// </summary>
    public void Death()
    {
        ResetTempValues();

        pimpa.PimpaState = Pimpa.State.FADEOUT;

        if (!mainCamera.target.Equals(transform))
        {
            mainCamera.target = transform;
        }

        isRespawned = true;

        visualBody.GetComponent<Renderer>().material = graphics[2];
        pimpa.SetMaterial(GraphicState.NEGATIVE);
        GetComponent<CircleCollider2D>().enabled = false;

        // A repeated call stops here, after the visual changes, so the timer and death counter
        // aren't restarted.
        if (deathAnimationIsPlayed)
        {
            return;
        }

        if (animCharacter)
        {
            animCharacter.CrossFade("CharacterDeath", 0f);
        }
        mainCamera.cameraZoomInSpeed = 5f;
        mainCamera.newCameraSize = mainCamera.GetCamera().orthographicSize*0.5f;
        deathStartTime = DateTime.Now;
        deathAnimationIsPlayed = true;

        if (lastLightEdge != null &&
            !lastLightEdge.enabled)
        {
            lastLightEdge.enabled = true;
        }

        TwinkleLight.Reset();

        DataManager.containedData.deathCount++;
        DataManager.UpdateLocalDataFile();
        // Testing for equality reports the achievement once, on the hundredth death.
        if (DataManager.containedData.deathCount == 100)
        {
            GameCenterArchievements.ReportAchievement("die_100_times");
        }
    }

    public void SetPosition(Vector3 position)
    {
        transform.position = new Vector3(position.x, position.y, defaultCharacterZPosition);
    }

    public void SetDefaultCharacterZPosition(float newZ)
    {
        Debug.Log("SetDefaultCharacterZPosition: " + newZ);
        defaultCharacterZPosition = newZ;
    }

    /// <summary>
    /// A right-half touch stops the tap hint in any phase, but only a touch that began this frame
    /// counts as a swap press.
    /// </summary>
    public bool TouchSwap()
    {
        if (Input.touches.Length > 0)
        {
            foreach (var touch in Input.touches)
            {
                if (touch.position.x > Screen.width / 2)
                {
                    InGameUI.Instance.StopTapAnimation();
                    if (touch.phase == TouchPhase.Began) return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Enters CAN_SWAP on Space or a right-half tap. Swapping must be enabled and not blocked by a
    /// NO_SWAP contact, the NO_SWAP state, or a death or respawn in progress. This method never
    /// leaves CAN_SWAP itself.
    /// </summary>
    private void SwapCheck()
    {
        if (touchingNoSwapPlatform)
        {
            if (currentCollisionStayPlatform)
            {
                var stayPlatform = currentCollisionStayPlatform.GetComponent<Platform>();
                if (stayPlatform)
                {
                    if (stayPlatform.Type != Platform.PlatformType.NO_SWAP)
                    {
                        touchingNoSwapPlatform = false;
                    }
                }
            }
        }

        var desktopSwap = Input.GetKeyDown(KeyCode.Space);

        var mobileSwap = TouchSwap();

        if (desktopSwap || mobileSwap)
        {
            if (canSwap)
            {
                if (!touchingNoSwapPlatform)
                {
                    if (CharacterState != State.NO_SWAP &&
                        !respawnIsPlayed &&
                        !isRespawned)
                    {
                        if (CharacterState != State.CAN_SWAP)
                        {
                            CharacterState = State.CAN_SWAP;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Eases horizontal velocity toward movement × characterSpeed; with a 0.02 s step, coefficient
    /// 3 and target 12, the first step goes from 0 to 0.72. Zero input leaves velocity to physics.
    /// </summary>
    private void Movement()
    {
        if (movement != 0)
        {
            if (inputFromPlayer || inputFromAI)
            {
                var velocity = rigidbody.velocity;
                velocity.x = Mathf.Lerp(velocity.x, movement*characterSpeed, Time.deltaTime*smoothSpeedUpCoeff);
                rigidbody.velocity = velocity;

                // Above 4 units/s the movement hint is dismissed.
                if (Mathf.Abs(velocity.x) > 4 && InGameUI.Instance != null)
                {
                    InGameUI.Instance.StopPlayingHintAnimation();
                }
            }
        }
    }

    /// <summary>
    /// On CAN_SWAP, intensity rises as diff^p × m to fluidIntensity at half of fluidDuration, then
    /// falls, where m = fluidIntensity / (fluidDuration/2)^p. With duration 0.3, intensity 0.02 and
    /// p 1, m ≈ 0.133, giving 0.01 at 0.075 s, 0.02 at 0.15 s and 0.01 at 0.225 s.
    /// </summary>
    private void BoolqueProcessing()
    {
        if (inDisableFluidEffectArea)
        {
            fluidCurIntensity = 0;
            fluidActive = false;
            fluidEffectPostProcessingMaterial.SetFloat("_FluidThreshold", 0);
            curBoolquePhase = BoolquePhase.ZERO;
            return;
        }

        // Runs while swapping (unless already fading) or until fluidDuration has passed since the
        // start; otherwise everything resets to ZERO.
        if (state == State.CAN_SWAP && (curBoolquePhase != BoolquePhase.THIRD) || 
            fluidActive && (Time.time - fluidStartTime) < fluidDuration)
        {
            // On the first frame: switch on the alpha clear, place the quads, stamp the start time
            // and pick the colour from the current world.
            if (!fluidActive)
            {
                clearAlphaObj.SetActive(true);

                fluidSetAlphaQuad.transform.position = new Vector3(fluidSetAlphaQuad.transform.position.x, 
                                                                   fluidSetAlphaQuad.transform.position.y, 
                                                                   fluidZ + 1);
                fluidOvoAura.transform.position = new Vector3(fluidOvoAura.transform.position.x, 
                                                              fluidOvoAura.transform.position.y, 
                                                              fluidZ);

                fluidStartTime = Time.time;
                fluidActive = true;
                fluidEffectPostProcessingMaterial.SetFloat("_OvoColor", inBlackWorld ? 0f : 1f);

                fluidOvoAura.transform.localScale = new Vector3(fluidSize, fluidSize, 0);
                curBoolquePhase = BoolquePhase.FIRST;
                fluidCurIntensity = 0;
            }

            // Holding the swap in SECOND moves the start 1.45 times faster than the clock, so diff
            // shrinks by 0.45 s per second and intensity climbs again, about 0.06 per second with
            // the defaults.
            if (curBoolquePhase == BoolquePhase.SECOND && state == State.CAN_SWAP)
            {
                fluidStartTime += Time.deltaTime * 1.45f;
            }
            double diff = Time.time - fluidStartTime;
            var intensityMultiplier = fluidIntensity / System.Math.Pow(fluidDuration / 2, fluidIntensityTimePower);

            switch (curBoolquePhase)
            {
                case BoolquePhase.FIRST:
                    if (diff < fluidDuration / 2)
                    {
                        fluidCurIntensity = System.Math.Pow(diff, fluidIntensityTimePower) * intensityMultiplier;
                    } else
                    {
                        curBoolquePhase = BoolquePhase.SECOND;
                        fluidCurIntensity = System.Math.Pow(fluidDuration - diff, fluidIntensityTimePower) * intensityMultiplier;
                    }
                    break;

                case BoolquePhase.SECOND:
                    fluidCurIntensity = System.Math.Pow(fluidDuration - diff, fluidIntensityTimePower) * intensityMultiplier;
                    break;
                case BoolquePhase.THIRD:
                    fluidCurIntensity = System.Math.Pow(fluidDuration - diff, fluidIntensityTimePower) * intensityMultiplier;
                    break;
            }

            // Shader inputs: the character's normalized screen position, the aspect, the size, and
            // the camera zoom relative to normal.
            Camera activeCamera = Camera.main;
            if (activeCamera != null)
            {
                Vector3 screenPos = activeCamera.WorldToScreenPoint(transform.position);

                fluidEffectPostProcessingMaterial.SetFloat("_OvoX", screenPos.x / activeCamera.pixelWidth);
                fluidEffectPostProcessingMaterial.SetFloat("_OvoY", screenPos.y / activeCamera.pixelHeight);
                fluidEffectPostProcessingMaterial.SetFloat("_AspectRatio", activeCamera.aspect);
                fluidEffectPostProcessingMaterial.SetFloat("_FluidSize", fluidSize);
                fluidEffectPostProcessingMaterial.SetFloat("_CameraZoomCoeff",
                                                           mainCamera.GetComponent<Camera>().orthographicSize / mainCamera.normalCameraSize
                );

                fluidEffectPostProcessingMaterial.SetFloat("_FluidThreshold", (float)fluidCurIntensity);
            }
        }
        else
        {
            fluidCurIntensity = 0;
            fluidActive = false;
            fluidEffectPostProcessingMaterial.SetFloat("_FluidThreshold", 0);
            curBoolquePhase = BoolquePhase.ZERO;
        }
    }

    /// <summary>
    /// Only a change does work: turning on builds distance meshes for JUMPER, STATIC and
    /// MULTIPLATFORM platforms, turning off removes them from all platforms, and the
    /// post-processing component follows the flag.
    /// </summary>
    public bool enableFluidEffect {
        get 
        {
            return this._enableFluidEffect; 
        }
        set
        {
            if (this._enableFluidEffect != value)
            {
                Debug.Log("Setting new value for enableFluidEffect: " + value);

                this._enableFluidEffect = value;

                Platform[] platforms = FindObjectsOfType(typeof(Platform)) as Platform[];
                Debug.Log("Found " + platforms.Length + " platforms");
                foreach (var platform in platforms)
                {
                    if (this._enableFluidEffect)
                    {
                        if (
                            platform.Type == Platform.PlatformType.JUMPER ||
                            platform.Type == Platform.PlatformType.STATIC ||
                            platform.Type == Platform.PlatformType.MULTIPLATFORM
                        )
                        {
                            platform.GenerateDistanceMesh(fluidPlatformDistanceMeshSize, fluidPlatformDistanceMeshMaterial, fluidZ);
                        }
                    } else
                    {
                        platform.RemoveDistanceMesh();
                    }

                }

                var fluidEffectPostProcessing = (FluidEffectPostProcessing)FindObjectOfType(typeof(FluidEffectPostProcessing));
                fluidEffectPostProcessing.enabled = this._enableFluidEffect;
            }
        }
    }

    #region Input

    /// <summary>
    ///     For accessing offered touch area
    /// </summary>
    /// <returns>Virtual joystick result</returns>
    private float GetStickMovement()
    {
        // Virtual stick on the left half of the screen: the first touch to begin there sets the
        // anchor and returns 0, and after that the same finger's offset divided by maxStickSlide
        // is the input. If no touch is handled, tracking resets.
        if (Input.touches.Length > 0)
        {
            foreach (var touch in Input.touches)
            {
                if (!isScreenTouching)
                {
                    if (touch.phase == TouchPhase.Began)
                    {
                        if (touch.position.x < Screen.width / 2)
                        {
                            isScreenTouching = true;
                            zeroX = touch.position.x;
                            touchID = touch.fingerId;
                            return 0f;
                        }
                    }
                }
                else
                {
                    if (touch.fingerId == touchID)
                    {
                        if (touch.phase == TouchPhase.Began)
                        {
                            return 0f;
                        }
                        if (touch.phase == TouchPhase.Moved || touch.phase == TouchPhase.Stationary)
                        {
                            var x = touch.position.x - zeroX;

                            // Past the limit the input is ±1 and the anchor follows the finger by
                            // the excess, so reversing responds at once: on an 800 px screen,
                            // anchor 300 and finger 450 return 1 and move the anchor to 350.
                            if (Mathf.Abs(x) > maxStickSlide)
                            {
                                var overs = Mathf.Abs(x) - maxStickSlide;
                                x = x > 0 ? 1 : -1;

                                zeroX += x*overs;

                                return x;
                            }

                            // Tilt in the same direction boosts the stick by up to 0.25, capped at
                            // ±1; e.g. 0.5 with acceleration.x 0.1 becomes 0.65.
                            float accelerate = (Mathf.Clamp(Input.acceleration.x*6, -1, 1))/4;

                            var result = 1/maxStickSlide*x;
                            if (accelerate > 0 && result > 0)
                            {
                                result += accelerate;
                                if (result > 1) result = 1;
                            }
                            else if (accelerate < 0 && result < 0)
                            {
                                result += accelerate;
                                if (result < -1) result = -1;
                            }
                                
                            return result;
                        }
                        if (touch.phase == TouchPhase.Ended)
                        {
                            isScreenTouching = false;
                            return 0f;
                        }
                    }
                }
            }
        }
        isScreenTouching = false;
        return 0f;
    }

    public float GetInput()
    {
        // Button mode adds the two button inputs; accelerometer mode multiplies tilt by 6 and
        // clamps it, so 0.1 gives 0.6 and 0.2 or more gives 1.
        float result = 0;
        switch (Settings.controlType)
        {
            case Settings.ControlType.BUTTONS:
                result = MobileMenu.Instance.buttonsInput.x + MobileMenu.Instance.buttonsInput.y;
                break;
            case Settings.ControlType.ACCELEROMETER:
                if (Input.acceleration.x != 0)
                {
                    result = Mathf.Clamp(Input.acceleration.x*6, -1, 1);
                }
                break;
            case Settings.ControlType.TOUCH_STICK:
                result = GetStickMovement();
                break;
            default:
                result = Input.GetAxis("Horizontal");
                break;
        }

        if (inverseControl)
        {
            result *= -1;
        }

        return result;
    }
    #endregion
    private void Update()
    {
        // Only the player path reads input here; AI sets movement through SetMovement.
        if (inputFromPlayer)
        {
            movement = GetInput();
            SwapCheck();
        }

        #region CameraZoom

        // The factor moves 0.15 per second and can overshoot 1 or 0 by one frame's step.
        if (cameraAutoZoomFactorEnabled)
        {
            if (cameraAutoZoomFactor < 1f)
            {
                cameraAutoZoomFactor += Time.deltaTime*0.15f;
            }
        }
        else if (cameraAutoZoomFactor > 0f)
        {
            cameraAutoZoomFactor -= Time.deltaTime*0.15f;
        }
        #endregion

        if (inputFromPlayer || inputFromAI)
        {
            // Switching into the movement state multiplies Pimpa's angle by 7 once per switch, and
            // only when control is allowed.
            if (movement != 0 && pimpa.PimpaState != Pimpa.State.MOVEMENT)
            {
                if (isAllowControlPimpa)
                {
                    pimpa.PimpaState = Pimpa.State.MOVEMENT;
                }
                if (pimpa.PimpaState == Pimpa.State.MOVEMENT)
                {
                    pimpa.angle *= 7.0f;
                }
            }
        }

        // In debug mode, key N jumps to the first unopened symbol, or else just above the final
        // symbol.
        if (debugMode && Input.GetKeyDown(KeyCode.N))
        {
            var symbols = new List<GameObject>(GameObject.FindGameObjectsWithTag("Symbols"));
            var endGameSymbol = GameObject.FindGameObjectWithTag("EndGameSymbol");
            if (endGameSymbol != null)
            {
                symbols.Add(endGameSymbol);
            }

            bool foundSymbol = false;
            foreach (var symbol in symbols)
            {
                var symbolAnimator = symbol.GetComponentInChildren<Animator>();
                if (symbolAnimator != null && !symbolAnimator.GetBool("symbolOpened"))
                {
                    transform.position = symbol.transform.position;
                    foundSymbol = true;
                    break;
                }
            }

            if (!foundSymbol)
            {
                var finalSymbol = GameObject.FindGameObjectWithTag("FinalSymbol");
                if (finalSymbol != null)
                {
                    transform.position = new Vector3(finalSymbol.transform.position.x,
                                                     finalSymbol.transform.position.y + 1f,
                                                     transform.position.z);
                }
            }
        }

        // In debug mode, key M jumps to the first remaining dot, preferring Dot_2, or else to the
        // final symbol if there is one.
        if (debugMode && Input.GetKeyDown(KeyCode.M))
        {
            GameObject[] firstDots = GameObject.FindGameObjectsWithTag("Dot_1");
            GameObject[] secondDots = GameObject.FindGameObjectsWithTag("Dot_2");
            bool foundFirstDot = false;
            bool foundSecondDot = false;

            if (firstDots.Length > 0)
            {
                transform.position = firstDots[0].transform.position;
                foundFirstDot = true;
            }

            if (secondDots.Length > 0)
            {
                transform.position = secondDots[0].transform.position;
                foundSecondDot = true;
            }

            if (!foundFirstDot && !foundSecondDot)
            {
                var finalSymbol = GameObject.FindGameObjectWithTag("FinalSymbol");
                if (finalSymbol != null)
                {
                    transform.position = finalSymbol.transform.position;
                }
            }
        }
    }

    private void LateUpdate()
    {
        // A body scaled to zero stays hidden; otherwise its y is mirrored in the black world. The
        // fluid effect then runs after Update's state changes for the frame.
        if (visualBody.transform.localScale != Vector3.zero)
        {
            visualBody.transform.localScale = new Vector3(1, inBlackWorld ? -1 : 1, 1) * bodyScale;
        }

        BoolqueProcessing();
    }
    #endregion
}
