/*
 * Builds a procedurally skinned mesh on a chain of bones that sways in IDLE, leans toward the
 * character's velocity or horizontal input in MOVEMENT, and hides or shows itself by playing
 * precomputed deformed meshes. Start scales the length, calls Create to build the meshes, bones
 * and bind poses, and adds a trigger collider; Update then drives StateController every frame.
 * When control is allowed, Platform overlaps set PimpaState to FADEOUT and leaving sets FADEIN.
 * The property setter starts the Hide coroutine, and a show ends by tweening bones back up and
 * returning to MOVEMENT. The angle field is shared by the sway, the lean and the realignment.
 */
using DG.Tweening;
using System.Collections;
using UnityEngine;

public class Pimpa : MonoBehaviour
{
    /// <summary>
    /// Used both as a duration in seconds (bone tweens, the delay before MOVEMENT, the FADEOUT
    /// wait) and as the rate per second at which IDLE grows bones back to pimpaLength.
    /// </summary>
    public float fadeOutSpeed = 0.15f;
    public float minVelocityMagnitude = 0.1f;
    /// <summary>
    /// Local Y height that bones regrow to; Start multiplies it by 1.5 times the Y scale, so 0.2 at
    /// scale 1 becomes 0.3.
    /// </summary>
    public float pimpaLength = 0.2f;
    public Character character;
    /// <summary>
    /// Degrees per second at which MOVEMENT steers angle toward destination; speed below is the
    /// rate for the IDLE sway and for realignment during fades.
    /// </summary>
    float reaction = 700f;
    float speed = 55.0f;
    public float maxIdleAngle = 10.0f;
    /// <summary>
    /// Sway direction: true makes IDLE increase angle, false decreases it.
    /// </summary>
    bool right = true;
    /// <summary>
    /// Current lean in degrees; IDLE, MOVEMENT and Alignment derive bone rotations from it.
    /// </summary>
    [HideInInspector]
    public float angle;
    public enum State
    {
        IDLE = 0,
        MOVEMENT = 1,
        NONE = 2,
        FADEOUT = 3,
        FADEIN = 4,
        HIDE = 5
    }
    [SerializeField]
    public State pimpaState = State.MOVEMENT;
    [SerializeField]
    public State previousState = State.NONE;
    private SkinnedMeshRenderer skinnedMesh;
    private Transform[] bones;
    public Mesh originalMesh;
    private float destination;
    private Mesh mesh;

    private void Fadein()
    {
        for (int i = 0; i < bones.Length; i++)
            if (i > 0 && i < 6)
                bones[i].DOLocalMoveY(pimpaLength, fadeOutSpeed);

        Invoke("SetupMovement", fadeOutSpeed);
    }

    private void SetupMovement()
    {
        pimpaState = State.MOVEMENT;
    }

    /// <summary>
    /// Changing state goes through here so that fades start their tweens and coroutines; code that
    /// writes pimpaState directly skips all of this.
    /// </summary>
    public State PimpaState
    {
        get { return pimpaState; }
        set
        {
            // MOVEMENT is refused during a fade, so a fade-in ends in MOVEMENT only through
            // SetupMovement writing the field. Leaving MOVEMENT for FADEOUT divides angle by 7,
            // the same factor MOVEMENT applies per bone, because Alignment then applies the full
            // angle to the bones.
            if (value == State.MOVEMENT && (pimpaState == State.FADEOUT || pimpaState == State.FADEIN))
                return;
            else if (pimpaState == State.MOVEMENT && value == State.FADEOUT)
                angle /= 7;

            if (Game.IsDebugMode) Game.LogMessage(this, "New Pimpa State: " + value.ToString());
            previousState = pimpaState;
            pimpaState = value;
            // Setting the current state again stops here, so a repeat does not restart tweens or
            // the coroutine; previousState then equals the current state.
            if (previousState == pimpaState)
                return;

            if (value == State.FADEIN)
            {
                // Cancels a pending SetupMovement and any running Hide before playing the frames
                // in reverse.
                CancelInvoke();
                StopAllCoroutines();
                StartCoroutine(Hide(false));
            }
            else if (value == State.FADEOUT)
            {
                CancelInvoke();
                StopAllCoroutines();

                // Flattens every bone over fadeOutSpeed (X and rotation to zero, and Y for bones
                // 1-5) while Hide starts swapping meshes after three quarters of that time.
                for (int i = 0; i < bones.Length; i++)
                {
                    bones[i].DOLocalMoveX(0, fadeOutSpeed, false);
                    if (i > 0 && i < 6)
                        bones[i].DOLocalMoveY(0, fadeOutSpeed, false);

                    bones[i].DOLocalRotate(Vector3.zero, fadeOutSpeed);
                }

                finishPimpa = true;
                StartCoroutine(Hide(true, fadeOutSpeed * 0.75f));
            }

            // HIDE shows the last, fully collapsed fadeout frame; leaving HIDE restores the
            // working mesh.
            if (value == State.HIDE)
                skinnedMesh.sharedMesh = fadeout[fadeout.Length - 1];
            else if (previousState == State.HIDE)
                skinnedMesh.sharedMesh = mesh;
        }
    }

    /// <summary>
    /// Mirrors the object by turning it 180 degrees about Y.
    /// </summary>
    void Swap()
    {
        transform.localEulerAngles += Vector3.up * 180;
    }
    
    /// <summary>
    /// Runs during fades to ease angle back to zero at speed degrees per second, after applying the
    /// current angle to bones 1-7. If a step crosses zero, angle is set to 0 and reapplied; e.g.
    /// angle 1, speed 55 and deltaTime 0.02 give 1 - 1.1 = -0.1, which becomes 0. right is set to
    /// point back toward zero.
    /// </summary>
    private void Alignment()
    {
        for (int k = 1; k <= 7; k++)
        {
            bones[k].localEulerAngles = (Vector3.forward * angle);
        }

        float tmpAngle = angle;
        if (angle < 0)
            angle += Time.deltaTime * speed;
        else
            angle -= Time.deltaTime * speed;

        if (angle == 0)
            return;
        else
        {
            if (angle > 0 && right)
                right = false;
            else if (angle < 0 && !right)
                right = true;

            if ((tmpAngle > 0 && angle < 0) || (tmpAngle < 0 && angle > 0))
            {
                angle = 0;
                for (int k = 1; k <= 7; k++)
                {
                    bones[k].localEulerAngles = (Vector3.forward * angle);
                }
            }
        }
    }

    /// <summary>
    /// Called every frame from Update; during fades only the realignment runs, because the FADEIN
    /// and FADEOUT cases do nothing.
    /// </summary>
    private void StateController()
    {
        if (angle != 0 && (pimpaState == State.FADEIN || pimpaState == State.FADEOUT))
            Alignment();

        switch (pimpaState)
        {
            case State.IDLE:
                for (int i = 1; i <= 7; i++)
                {
                    // Bone 7 turns by three quarters of angle; X shifts opposite to the lean, e.g.
                    // maxIdleAngle 10 and angle 10 give -(10 * 10) * 0.0001 = -0.01.
                    bones[i].localEulerAngles = Vector3.forward * (i == 7 ? angle * 0.75f : angle);
                    pos = bones[i].localPosition;
                    pos.x = -(100f / maxIdleAngle * angle) * 0.0001f;
                    bones[i].localPosition = pos;

                    if (bones[i].localPosition.y < pimpaLength)
                    {
                        // Bones shorter than pimpaLength regrow at fadeOutSpeed per second; an
                        // overshoot replaces the whole local position with (0, pimpaLength, 0).
                        bones[i].localPosition += Vector3.up * Time.deltaTime * fadeOutSpeed;
                        if (bones[i].localPosition.y > pimpaLength)
                            bones[i].localPosition = Vector3.up * pimpaLength;
                    }
                }

                // Sways at speed degrees per second and reverses once angle passes plus or minus
                // maxIdleAngle.
                if (right)
                    angle += Time.deltaTime * speed;
                else
                    angle -= Time.deltaTime * speed;

                if (angle > maxIdleAngle)
                    right = false;
                else if (angle < -maxIdleAngle)
                    right = true;
                break;
            case State.MOVEMENT:
                // Destination comes from velocity when faster than minVelocityMagnitude, else from
                // horizontal input, else 0; in the last case a grounded character drops to IDLE by
                // writing the field directly.
                Vector2 direction = character.GetComponent<Rigidbody2D>().velocity.normalized;
                if (direction != Vector2.zero && character.GetComponent<Rigidbody2D>().velocity.magnitude > minVelocityMagnitude)
                    destination = Vector2.Angle(Vector2.up, direction);
                else if (Input.GetAxis("Horizontal") != 0)
                {
                    direction = Vector2.right * Input.GetAxis("Horizontal");
                    destination = Vector2.Angle(Vector2.up, direction);
                }
                else
                {
                    destination = 0;
                    if (character.isGrounded)
                        pimpaState = State.IDLE;
                }

                Debug.DrawRay(character.transform.position, direction);
                Debug.DrawRay(character.transform.position, Vector2.up);
                // Vector2.Angle gives 0-180 degrees from up, folded here into 0-90 and signed by
                // horizontal direction; e.g. velocity (-1, -1) gives 135, folded to 45, then -45.
                if (destination > 90)
                    destination = 180 - destination;
                if (direction.x < 0)
                    destination = -destination;
                
                float tmpAngle = angle;
                float multiplier = 0.1f;
                // Each condition reduces to angle < destination or angle > destination, so angle
                // steps toward it by reaction degrees per second, e.g. 700 * 0.016 = 11.2 in one
                // frame.
                if ((destination >= 0 && angle < destination) || (destination <= 0 && angle < destination))
                    angle += Time.deltaTime * reaction;
                else if ((destination <= 0 && angle > destination) || (destination >= 0 && angle > destination))
                    angle -= Time.deltaTime * reaction;
                
                // At a full 90-degree lean on the matching side, bone X offsets follow with lerp
                // factor 0.8 instead of 0.1.
                if ((angle >= 0 && destination == 90) || (angle < 0 && destination == -90))
                    multiplier = 0.8f;

                // An overshoot past a nonzero destination is clamped; with destination 0, crossing
                // zero pulls angle a quarter of the way back and sets right so the sway keeps
                // going the way angle was moving.
                if ((destination > 0 && angle > destination) || (destination < 0 && angle < destination))
                    angle = destination;
                else if (destination == 0)
                {
                    if ((tmpAngle > 0 && angle < 0) || (tmpAngle < 0 && angle > 0))
                    {
                        angle = Mathf.Lerp(angle, 0, 0.25f);
                        if (tmpAngle < 0)
                            right = true;
                        else
                            right = false;
                    }
                }

                for (int i = 1; i <= 7; i++)
                {
                    pos = bones[i].localPosition;
                    // The X target equals -0.000111 * |angle| times the sign of destination; e.g.
                    // destination 45 and angle 45 give about -0.005. Rotation per bone is angle /
                    // 7, or angle / 9.3 for bone 7.
                    if (destination != 0)
                        pos.x = Mathf.Lerp(pos.x, 0.000111f * Mathf.Abs(destination) * -Mathf.Abs(angle) / destination,
                            multiplier);
                    else
                        pos.x = Mathf.Lerp(pos.x, 0, 0.25f);
                    bones[i].localPosition = pos;
                    bones[i].localEulerAngles = Vector3.forward * (angle / (i == 7 ? 9.3f : 7f));
                }

                // Reaching exactly zero switches to IDLE.
                if (angle == 0)
                    pimpaState = State.IDLE;

                // Entering IDLE from this case scales angle by 0.12857144, e.g. 35 becomes 4.5,
                // since IDLE rotates bones by the full angle while MOVEMENT used angle / 7.
                if (pimpaState == State.IDLE)
                    angle *= 0.12857144f;
                break;
            case State.FADEIN:
                break;
            case State.FADEOUT:
                break;
        }
    }

    void Update()
    {
        StateController();
    }

    /// <summary>
    /// Reorders vertices so each is followed by its nearest later vertex, remapping triangle
    /// indices so the faces stay the same. It then rewrites vertices 95-150 into an evenly spaced
    /// half sine arc of height 0.21 starting at vertex 95. The working mesh and every fadeout frame
    /// go through this before FadeOutMesh and Create index vertices by fixed numbers, so those
    /// indices depend on this order. The nearest-vertex search is quadratic in the vertex count.
    /// </summary>
    void Modify(Mesh mesh)
    {
        Vector3[] vertices = mesh.vertices;
        int[] triangles = mesh.triangles;
        for (int i = 0; i < vertices.Length; i++)
        {
            if (i < vertices.Length - 1)
            {
                float minDist = Vector3.Distance(vertices[i], vertices[i + 1]);
                int index = i + 1;

                for (int j = i + 2; j < vertices.Length; j++)
                {
                    if (minDist > Vector3.Distance(vertices[i], vertices[j]))
                    {
                        minDist = Vector3.Distance(vertices[i], vertices[j]);
                        index = j;
                    }
                }

                if (index == i + 1)
                    continue;

                Vector3 tmp = vertices[i + 1];
                vertices[i + 1] = vertices[index];
                vertices[index] = tmp;
                for (int j = 0; j < triangles.Length; j++)
                {
                    if (triangles[j] == i + 1)
                        triangles[j] = index;
                    else if (triangles[j] == index)
                        triangles[j] = i + 1;
                }
            }
        }

        // 55 steps span indices 95 to 150; e.g. i = 122 gives sin(pi * 27 / 55), about 0.9996,
        // near the top of the arc.
        float xStep = Mathf.Abs(vertices[150].x - vertices[95].x) / 55;
        for (int i = 95; i <= 150; i++)
        {
            float angle = Mathf.PI / 55 * (i - 95.0f);
            vertices[i] = new Vector3(vertices[95].x + xStep * (i - 95), vertices[95].y + Mathf.Sin(angle) * 0.21f, vertices[i].z);
        }

        mesh.triangles = triangles;
        mesh.vertices = vertices;
    }
    
    /// <summary>
    /// Precomputed frames from slightly deformed to fully collapsed; Hide steps through them and
    /// HIDE shows the last.
    /// </summary>
    Mesh[] fadeout;
    bool finishPimpa = false;
    Vector3 pos;
    /// <summary>
    /// Deforms one fadeout frame for progress in (0, 1.5]: the collapse uses progress clamped to 1,
    /// and the part above 1 drives a second pass on vertices 18-52. First, every vertex is scaled
    /// by localScale.x / 1.5 and vertices 0-71 are lowered by 0.15.
    /// </summary>
    void FadeOutMesh(Mesh mesh, float progress)
    {
        float tmpProgress = progress;
        if (progress > 1) progress = 1;

        Vector3[] vertices = mesh.vertices;
        for (int i = 0; i < vertices.Length; i++)
            vertices[i] *= transform.localScale.x / 1.5f;

        for (int i = 0; i <= 71; i++)
            vertices[i].y -= 0.15f;

        Vector3 start = vertices[53];
        Vector3 target = vertices[95];

        // legs down
        float k = Mathf.Abs(target.x - start.x) / Mathf.Abs(target.y - start.y);
        for (int i = 71; i < 80; i++)
            vertices[i].y = vertices[80].y;

        for (int i = 165; i <= 172; i++)
            vertices[i].y = vertices[164].y;

        for (int i = 54; i < 93; i++)
        {
            float shift = Mathf.Abs(vertices[i].x - start.x);
            // dy is the distance from start outside X, so shift grows by k per unit of it, k being
            // the X-over-Y slope from start to target.
            float dy = Mathf.Sqrt(Mathf.Pow(Vector3.Distance(vertices[i], start), 2) - shift * shift);
            shift += dy * k;
            // The horizontal shift ramps in as progress * 1.4 up to progress 0.7 and is full after
            // that; e.g. progress 0.5 applies 70% of it.
            vertices[i].x -= shift * (progress < 0.7f ? progress * 1.4f : 1);
        }

        float ky = UnityEngine.Mathf.Abs(target.x - vertices[150].x);
        start = vertices[19];
        target = vertices[150];
        k = Mathf.Abs(target.x - start.x) / Mathf.Abs(target.y - start.y);
        for (int i = 153; i < vertices.Length; i++)
        {
            float shift = Mathf.Abs(vertices[i].x - start.x);
            float dy = Mathf.Sqrt(Mathf.Pow(Vector3.Distance(vertices[i], start), 2) - shift * shift);
            shift += dy * k;
            vertices[i].x += shift * (progress < 0.7f ? progress * 1.4f : 1);
        }

        for (int i = 0; i < 19; i++)
        {
            float shift = Mathf.Abs(vertices[i].x - start.x);
            float dy = Mathf.Sqrt(Mathf.Pow(Vector3.Distance(vertices[i], start), 2) - shift * shift);
            shift += dy * k;
            vertices[i].x += shift * (progress < 0.7f ? progress * 1.4f : 1);
        }

        // +- line
        k = 0.02f;
        // ky is the X distance from vertex 95 to vertex 150, so the sine covers half a period
        // across that span.
        float t = Mathf.PI / ky;
        for (int i = 0; i < 18; i++)
        {
            float value = Mathf.Abs(vertices[i].x - target.x);
            // Each vertex drops by progress times its gap to the line target.y + 0.02 * sin(...),
            // so at progress 1 a vertex above the line lands on it; vertices 18-52 drop by the
            // same amount as vertex 17.
            float prog = Mathf.Abs(vertices[i].y - (target.y + Mathf.Sin(value * t) * k)) * progress;
            vertices[i].y -= prog;

            if (i == 17)
            {
                for (int j = 18; j < 53; j++)
                    vertices[j].y -= prog;
            }
        }

        for (int i = 53; i < 95; i++)
        {
            float value = Mathf.Abs(vertices[i].x - target.x);
            vertices[i].y -= Mathf.Abs(vertices[i].y - (target.y + Mathf.Sin(value * t) * k)) * progress;
        }

        for (int i = 151; i < vertices.Length; i++)
        {
            float value = Mathf.Abs(vertices[i].x - target.x);
            vertices[i].y -= Mathf.Abs(vertices[i].y - (target.y + Mathf.Sin(value * t) * k)) * progress;
        }

        // second circle
        if ((progress = tmpProgress) > 1)
        {
            progress = progress - 1;
            progress *= 2;
            for (int i = 18; i < 53; i++)
            {
                if (i == 35)
                    continue;

                float value = Mathf.Abs(vertices[i].x - target.x);
                float otherProgress = Mathf.Abs(vertices[i].y - (target.y + Mathf.Sin(value * t) * k));

                float middle = Mathf.Abs(vertices[35].y - (target.y + Mathf.Sin(Mathf.Abs(vertices[35].x - target.x) * t) * k)) * progress;
                if (otherProgress < middle)
                    vertices[i].y -= otherProgress;
                else vertices[i].y -= middle;
            }

            vertices[35].y -= Mathf.Abs(vertices[35].y - (target.y + Mathf.Sin(Mathf.Abs(vertices[35].x - target.x) * t) * k)) * progress;
        }

        mesh.vertices = vertices;
    }

    /// <summary>
    /// Picks a material from Character.Instance.graphics by the enum's integer value; does nothing
    /// before Create has added the renderer.
    /// </summary>
    public void SetMaterial(Character.GraphicState fillType)
    {
        if (skinnedMesh != null && Character.Instance && Character.Instance.graphics != null && Character.Instance.graphics.Length > 0)
        {
            skinnedMesh.material = Character.Instance.graphics[(int)fillType];
        }
    }
    /// <summary>
    /// Must run before Update and the trigger handlers, which use bones, skinnedMesh and fadeout;
    /// Start calls it. It builds the fadeout frames, the working mesh, a black-material
    /// SkinnedMeshRenderer and the bone hierarchy with weights and bind poses.
    /// </summary>
    void Create()
    {
        if (originalMesh == null)
            originalMesh = Resources.Load<Mesh>("Pimpa");

        mesh = Instantiate(originalMesh);

        fadeout = new Mesh[20];
        for (int i = 0; i < fadeout.Length; i++)
        {
            fadeout[i] = Instantiate(originalMesh);
            Modify(fadeout[i]);
            // (i + 1) * 1.5 / 20 gives 0.075 for frame 0 and 1.5 for frame 19, so only the later
            // frames include the second pass.
            FadeOutMesh(fadeout[i], (i + 1f) * (1.5f / fadeout.Length));
        }

        Modify(mesh);

        skinnedMesh = gameObject.AddComponent<SkinnedMeshRenderer>();
        Material skinnedMeshMaterial = new Material(Character.Instance.normalShader);
        skinnedMesh.material = skinnedMeshMaterial;
        skinnedMeshMaterial.color = Color.black;

        bones = new Transform[10];
        BoneWeight[] boneWeights = new BoneWeight[mesh.vertices.Length];

        // Bones 0-8 are created as a chain, each 0.29 times the Y scale above its parent; bone 8
        // is then moved to this object's origin and slot 9 takes RootBone.
        for (int i = 0; i < bones.Length - 1; i++)
        {
            bones[i] = new GameObject("Bone " + i).transform;
            bones[i].parent = i > 0 ? bones[i - 1] : transform;
            bones[i].rotation = Quaternion.identity;

            if (i > 0)
                bones[i].localPosition = Vector3.up * 0.29f * transform.localScale.y;
        }

        bones[8].parent = transform;
        bones[8].localPosition = Vector3.zero;
        bones[8].localScale = Vector3.one;

        Transform rootBone = new GameObject("RootBone").transform;
        rootBone.parent = transform;
        rootBone.rotation = Quaternion.identity;
        rootBone.localPosition = Vector3.zero;
        bones[bones.Length - 1] = rootBone;
        // Every vertex starts fully weighted to RootBone (index 9); the ranges below then move
        // chosen vertices to bones 0-7.
        for (int i = 0; i < boneWeights.Length; i++)
        {
            boneWeights[i].weight0 = 1;
            boneWeights[i].boneIndex0 = bones.Length - 1;
        }
        skinnedMesh.rootBone = rootBone;

        Transform rBone = new GameObject("RBone").transform;
        rBone.parent = transform;
        rBone.rotation = Quaternion.identity;
        rBone.localPosition = -Vector3.up * 0.5f;
        // Bone 0 is reparented under RBone, which sits 0.5 below this object's origin, so the
        // chain starts from RBone.
        bones[0].parent = rBone;
        bones[0].localPosition = Vector3.up * 0.5f * transform.localScale.y;

        // These indices follow the order Modify produced. Index pairs such as 78 and 165 get the
        // same bone, and vertices 1-71 all follow bone 7, the deepest in the chain.
        for (int i = 80; i < 85; i++)
            boneWeights[i].boneIndex0 = 0;
        for (int i = 161; i < 165; i++)
            boneWeights[i].boneIndex0 = 0;

        boneWeights[78].boneIndex0 = 1;
        boneWeights[79].boneIndex0 = 1;
        boneWeights[165].boneIndex0 = 1;
        boneWeights[166].boneIndex0 = 1;

        boneWeights[77].boneIndex0 = 2;
        boneWeights[167].boneIndex0 = 2;

        boneWeights[76].boneIndex0 = 3;
        boneWeights[168].boneIndex0 = 3;

        boneWeights[75].boneIndex0 = 4;
        boneWeights[169].boneIndex0 = 4;

        boneWeights[73].boneIndex0 = 5;
        boneWeights[74].boneIndex0 = 5;
        boneWeights[170].boneIndex0 = 5;
        boneWeights[171].boneIndex0 = 5;
        boneWeights[172].boneIndex0 = 5;

        boneWeights[72].boneIndex0 = 6;
        boneWeights[0].boneIndex0 = 6;

        for (int i = 1; i <= 71; i++)
            boneWeights[i].boneIndex0 = 7;

        mesh.boneWeights = boneWeights;
        // Bind poses come from the bones' current transforms relative to this object, so they must
        // be computed after all the reparenting and positioning above.
        Matrix4x4[] bindPoses = new Matrix4x4[bones.Length];
        for (int i = 0; i < bones.Length; i++)
            bindPoses[i] = bones[i].worldToLocalMatrix * transform.localToWorldMatrix;

        mesh.bindposes = bindPoses;
        skinnedMesh.bones = bones;
        skinnedMesh.sharedMesh = mesh;
    }

    void Start()
    {
        // Scaled once here by 1.5 times the Y scale so that regrowth heights match the scaled
        // bones.
        pimpaLength *= transform.localScale.y * 1.5f;
        Create();
        // The radius-5 trigger and kinematic body let overlaps with Platform colliders drive the
        // state.
        CircleCollider2D collider = gameObject.AddComponent<CircleCollider2D>();
        collider.radius = 5.0f;
        collider.offset = Vector3.zero;
        collider.isTrigger = true;
        gameObject.AddComponent<Rigidbody2D>().isKinematic = true;
        if (Character.Instance.inTutorial && CheckpointManager.Instance.LastCheckpoint == 0)
        {
            // In the tutorial at checkpoint 0, the first Renderer found on this object or its
            // children is hidden and, if control is allowed, a fade-out starts.
            transform.GetComponentInChildren<Renderer>().enabled = false;
            if (Character.isAllowControlPimpa)
            {
                PimpaState = State.FADEOUT;
            }
        }
    }

    void OnTriggerEnter2D(Collider2D col)
    {
        if (Character.isAllowControlPimpa && col.gameObject.GetComponent<Platform>() != null)
        {
            PimpaState = State.FADEOUT;
        }
    }

    void OnTriggerStay2D(Collider2D col)
    {
        // Re-requests FADEOUT only from IDLE, MOVEMENT or FADEIN, so a platform still overlapping
        // after a fade-in has started hides it again.
        if (Character.isAllowControlPimpa && (PimpaState == State.IDLE || PimpaState == State.MOVEMENT || PimpaState == State.FADEIN))
        {
            if (col.gameObject.GetComponent<Platform>() != null)
            {
                PimpaState = State.FADEOUT;
            }
        }
    }

    void OnTriggerExit2D(Collider2D col)
    {
        // Fades back in on leaving a platform unless the character is in CAN_SWAP.
        if (Character.isAllowControlPimpa && col.gameObject.GetComponent<Platform>() != null && Character.Instance.CharacterState != Character.State.CAN_SWAP)
        {
            PimpaState = State.FADEIN;
        }
    }

    private bool exitCoroutine;
    private bool isAborting;
    private int lastFrame;
    /// <summary>
    /// Swaps skinnedMesh.sharedMesh through the fadeout frames, forward to hide or backward to
    /// show. The setter stops any running Hide, which leaves isHiding set, so the next run sets
    /// isAborting and resumes from lastFrame; a reversed fade therefore continues from the frame
    /// reached. A show ends with Fadein.
    /// </summary>
    private IEnumerator Hide(bool hide = true, float wait = 0)
    {
        if (isHiding)
            isAborting = true;

        isHiding = true;
        if (wait > 0)
            yield return new WaitForSeconds(wait);

        // 0.0001 * fadeOutSpeed is 0.000015 s at 0.15, so each wait lasts about one rendered
        // frame.
        float time = 0.0001f * fadeOutSpeed;
        if (hide)
        {
            for (int i = (isAborting ? lastFrame : 0); i < fadeout.Length; i++)
            {
                lastFrame = i;
                yield return new WaitForSeconds(time);
                skinnedMesh.sharedMesh = fadeout[i];
            }
        }
        else
        {
            for (int i = (isAborting ? lastFrame : fadeout.Length - 1); i >= 0; i--)
            {
                lastFrame = i;
                yield return new WaitForSeconds(time);
                skinnedMesh.sharedMesh = fadeout[i];
            }
        }

        // Restores the working mesh unless the character is in CAN_SWAP or a hide is still wanted,
        // in which case the collapsed frame stays.
        if (character.CharacterState != Character.State.CAN_SWAP && PimpaState != State.FADEOUT)
        {
            skinnedMesh.sharedMesh = mesh;
        }

        if (!hide)
            Fadein();

        // Clearing the flags makes the next Hide start from the first or last frame again.
        finishPimpa = false;
        isAborting = false;
        isHiding = false;
    }

    bool isHiding;
}
