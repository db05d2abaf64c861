/*
 * Builds and drives a skinned splash mesh that plays where the character meets a platform. Init
 * gives the renderer a new material, calls Create to build a flat fan mesh with one bone per
 * vertex plus side bones, and registers every AnimationClip in the Boolque resources folder by
 * name. PlayAnimation raycasts from the character to the platform to place and rotate the object,
 * then starts a named clip. While a clip plays, FixedUpdate (also run from OnValidate) moves the
 * bones from the public radius, angle and H fields.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;
using System;

[Serializable]
[RequireComponent(typeof(SkinnedMeshRenderer))]
[RequireComponent(typeof(Animation))]
[ExecuteInEditMode]
public class Boolque : MonoBehaviour
{
    Character character;

    Platform platform;

    MeshFilter meshFilter;

    [SerializeField, HideInInspector]
    SkinnedMeshRenderer skinnedMeshRenderer;

    [SerializeField]
    Transform[] bones;

    BoneWeight[] weights;

    [SerializeField, HideInInspector]
    Animation animation;

    public Material black;
    public Material white;

    /// <summary>
    /// Ring point count read by FixedUpdate; Init builds the mesh with the same value 50, and the
    /// hard-coded 25 below is its middle index.
    /// </summary>
    private int vertsCount = 50;

    public float xRadius = 0.5f;
    public float yRadius;

    private float angle = 360f;
    private float sinAngle = 90f;
    private float div = 2f;
    public float smoothing = 100;
    public float maxYRadius = 0.3f;
    public bool auto = true;
    public float _angle = 180f;
    /// <summary>
    /// Signed scale of the end droop in FixedUpdate; its sign also picks the side-bone layout.
    /// PlayAnimation sets 1.05 or -1.045 on Medusa platforms.
    /// </summary>
    public float H = 1f;

    public void Init()
    {
        skinnedMeshRenderer = GetComponent<SkinnedMeshRenderer>();
        skinnedMeshRenderer.sharedMaterial = new Material(Shader.Find("Platform"));
        skinnedMeshRenderer.sharedMaterial.color = Color.black;

        Create(50);

        animation = GetComponent<Animation>();
        // Clips are stored under their own names, which PlayAnimation plays by name.
        AnimationClip[] clips = Resources.LoadAll<AnimationClip>("Animation/Boolque/");
        foreach (AnimationClip clip in clips)
        {
            animation.AddClip(clip, clip.name);
        }
        // With Once, isPlaying turns false when a clip ends, which is what gates both
        // PlayAnimation and FixedUpdate.
        animation.wrapMode = WrapMode.Once;
        transform.position -= new Vector3(0, 0, 5);
    }

    void OnValidate()
    {
        // Lets inspector edits reshape the bones at once, though FixedUpdate still returns early
        // unless a clip is playing.
        FixedUpdate();
    }

    Vector2 GetBoolquePosition(Platform p)
    {
        int oldLayer = p.gameObject.layer;
        // The platform sits on TempPlatform only for the raycast so the mask hits this platform
        // alone; its old layer is restored before either return.
        p.gameObject.layer = LayerMask.NameToLayer("TempPlatform");
        Vector2 from = new Vector2(Character.Instance.transform.position.x, Character.Instance.transform.position.y);

        // Blends up (black world) or down toward the velocity direction with t = (1 - speed/35) *
        // 0.8: at speed 17.5 t is 0.4, at 35 the ray is straight up or down, and above 35 t turns
        // negative and extrapolates away from the velocity.
        Vector2 direction = Vector2.LerpUnclamped(Vector2.up * (Character.Instance.InBlackWorld ? 1 : -1), Character.Instance.rigidbody.velocity.normalized, (1f - Character.Instance.rigidbody.velocity.magnitude * (1f / 35f)) * 0.8f);
        Debug.DrawRay(Character.Instance.transform.position, direction * 10, Color.red, 1f);
        RaycastHit2D hit = Physics2D.Raycast(from, direction, Mathf.Infinity, 1 << LayerMask.NameToLayer("TempPlatform"));
        p.gameObject.layer = oldLayer;
        if (hit)
        {
            return hit.point;
        }
        else
        {
            // A miss returns the hero's own position, so callers place the splash where it crosses.
            return from;
        }
    }

    void FoldoutBoolque()
    {
        // Drops the object 0.08 along its own up over 0.08 s; Invoked by the white-world Medusa
        // branch and cancelled by the black one.
        transform.DOMove(transform.position - transform.up * 0.08f, 0.08f);
    }

    IEnumerator ShowBoolque()
    {
        // Waiting for end of frame keeps the renderer hidden through the frame in which
        // PlayAnimation moved, rotated and recoloured it.
        yield return new WaitForEndOfFrame();
        skinnedMeshRenderer.enabled = true;
    }

    public void PlayAnimation(bool fromBlackWorld, Platform p)
    {
        if (animation.isPlaying)
        {
            return;
        }
        float speed = Character.Instance.rigidbody.velocity.magnitude;

        if (p.name.Equals("Medusa"))
        {
            skinnedMeshRenderer.enabled = false;
            if (fromBlackWorld)
            {
                // Stops a move tween and pending FoldoutBoolque from an earlier white-world play
                // so they can't shift the new position.
                transform.DOKill();
                CancelInvoke("FoldoutBoolque");
                H = 1.05f;
                Vector2 pos = GetBoolquePosition(p);
                transform.position = new Vector3(pos.x, pos.y, transform.position.z);
                // Vector2.Angle is unsigned, so the sign flips when the hit lies right of the
                // platform centre; a hit up-right at 45 degrees gives -45, turning the object's up
                // toward that hit, away from the centre.
                float angle = Vector2.Angle(Vector2.up, pos - new Vector2(p.transform.position.x, p.transform.position.y));
                if (pos.x > p.transform.position.x)
                {
                    angle = -angle;
                }
                transform.localEulerAngles = Vector3.forward * angle + Vector3.forward * 0.3f;
                skinnedMeshRenderer.material.color = Color.black;

                animation.Play("Medusa");
            }
            else
            {
                H = -1.045f;
                Vector2 pos = GetBoolquePosition(p);
                float angle = Vector2.Angle(Vector2.up, pos - new Vector2(p.transform.position.x, p.transform.position.y));
                if (pos.x > p.transform.position.x)
                {
                    angle = -angle;
                }
                // The extra 180 degrees turns the object to face the platform centre, matching the
                // negative H.
                transform.localEulerAngles = Vector3.forward * angle + Vector3.forward * 180 - Vector3.forward * 0.25f;
                Vector3 fin = new Vector3(pos.x, pos.y, transform.position.z);
                // Starts 0.08 below the hit along its turned up, tweens onto the hit in 0.15 s,
                // then FoldoutBoolque drops it 0.08 again at 0.28 s.
                transform.position = fin - transform.up * 0.08f;
                skinnedMeshRenderer.material.color = Color.white;
                animation.Play("Medusa");
                transform.DOMove(fin, 0.15f);
                Invoke("FoldoutBoolque", 0.28f);
            }
            StartCoroutine(ShowBoolque());            
        }
        else
        {
            Vector2 pos = GetBoolquePosition(p);
            transform.position = new Vector3(pos.x, pos.y, transform.position.z);
            if (fromBlackWorld)
            {
                animation.Play(speed > 15f ? "FromBlack" : "FromBlackLow");
            }
            else
            {
                animation.Play(speed > 15f ? "FromWhite" : "FromWhiteLow");
            }
        }
    }

    /// <summary>
    /// Lays points along local x: 0..vertsCount-1 form a row, vertsCount is the centre at the
    /// origin, and vertsCount+1 and +2 sit at half the x of the first and last points.
    /// </summary>
    void Create(int vertsCount = 50, float yRadius = 1)
    {
        bones = new Transform[vertsCount + 2 + 2];

        weights = new BoneWeight[vertsCount + 1 + 2];
        for (int i = 0; i < bones.Length; i++)
        {
            bones[i] = new GameObject("Bone " + i).transform;
            bones[i].parent = transform;
            bones[i].rotation = Quaternion.identity;
        }

        Mesh mesh = new Mesh();
        Vector3[] vertices = new Vector3[vertsCount + 1 + 2];

        // One fan triangle (i, centre, i+1) per adjacent pair, plus three closing triangles at the
        // ends.
        int[] triangles = new int[(vertsCount * 3) + (3 * 3)];
        vertices[vertsCount] = Vector3.zero;

        float del = 360f / (vertsCount - 1);
        for (int i = 0; i < vertsCount; i++)
        {
            int id = i - vertsCount / 4;
            float a = Mathf.Deg2Rad * (del * id);
            float z = Mathf.Cos(a);
            float y = Mathf.Sin(a);
            // Signed square spread around index 25: for i = 0, (0 - 25) * 0.12 = -3, times 3 is
            // -9, times 1 * 100 / 9 gives -100.
            float yy = i - 25;
            yy *= 0.12f;
            yy *= Mathf.Abs(yy);
            yy *= yRadius * smoothing / 9f;

            // For i = 0: id = -12, (-12 - 100) / 50 = -2.24, minus 0.25, plus sin(3.6 * -24
            // degrees) of about -0.998, so x is about -3.49.
            a = (id + yy) * (yRadius / vertsCount) - yRadius / 4 + Mathf.Sin(Mathf.Deg2Rad * ((180f / vertsCount) * (id - vertsCount / 4)));


            vertices[i].z = 0f;
            vertices[i].x = a;
            vertices[i].y = 0f;

            if (i < vertsCount - 1)
            {
                triangles[i * 3] = i;
                triangles[i * 3 + 1] = vertsCount;
                triangles[i * 3 + 2] = i < vertsCount - 1 ? i + 1 : 0;
            }
            bones[i].position = vertices[i];
            bones[i].name = yy.ToString();
        }
        vertices[vertsCount + 1] = new Vector3(vertices[0].x / 2f, 0f, 0f);
        vertices[vertsCount + 2] = new Vector3(vertices[vertsCount - 1].x / 2f, 0, 0f);

        bones[vertsCount + 2].localPosition = new Vector3(bones[0].localPosition.x / 2, 0, 0f);
        bones[vertsCount + 3].localPosition = new Vector3(bones[vertsCount - 1].localPosition.x / 2, 0, 0f);

        triangles[vertsCount * 3 + 0] = 0;
        triangles[vertsCount * 3 + 1] = vertsCount + 1;
        triangles[vertsCount * 3 + 2] = vertsCount;

        triangles[vertsCount * 3 + 3] = vertsCount + 2;
        triangles[vertsCount * 3 + 4] = vertsCount - 1;
        triangles[vertsCount * 3 + 5] = vertsCount;

        triangles[vertsCount * 3 + 6] = vertsCount + 2;
        triangles[vertsCount * 3 + 7] = vertsCount + 1;
        triangles[vertsCount * 3 + 8] = vertsCount;

        mesh.vertices = vertices;
        mesh.triangles = triangles;
        mesh.RecalculateNormals();

        // Binds 0..vertsCount+1 to their own bones; the lines after it bind the centre to bone
        // vertsCount and the extra points to bones vertsCount+2 and +3, overriding entry
        // vertsCount+1.
        for (int i = 0; i < weights.Length - 1; i++)
        {
            weights[i].weight0 = 1f;
            weights[i].boneIndex0 = i;
        }
        weights[vertsCount].weight0 = 1f;
        weights[vertsCount].boneIndex0 = vertsCount;

        weights[vertsCount + 1].weight0 = 1f;
        weights[vertsCount + 1].boneIndex0 = vertsCount + 2;

        weights[vertsCount + 2].weight0 = 1f;
        weights[vertsCount + 2].boneIndex0 = vertsCount + 3;

        mesh.boneWeights = weights;
        skinnedMeshRenderer.rootBone = transform;
        skinnedMeshRenderer.updateWhenOffscreen = true;

        Matrix4x4[] bindPoses = new Matrix4x4[bones.Length];
        for (int i = 0; i < bindPoses.Length; i++)
        {
            // Bind poses fix each bone relative to this transform at build time, so later bone
            // moves deform the mesh from this pose.
            bindPoses[i] = bones[i].worldToLocalMatrix * transform.localToWorldMatrix;
        }

        mesh.bindposes = bindPoses;
        skinnedMeshRenderer.bones = bones;
        skinnedMeshRenderer.sharedMesh = mesh;
    }

    void FixedUpdate()
    {
        if (animation == null || !animation.isPlaying)
        {
            return;
        }
        if (smoothing < 0f)
        {
            smoothing = 0f;
        }
        if (_angle < 0f)
        {
            _angle = 0f;
        }
        if (auto)
        {
            if (bones == null) return;
            for (int i = 0; i < vertsCount; i++)
            {
                if (i >= bones.Length)
                {
                    break;
                }
                // ang runs from -90 degrees at i = 0 to 90 at i = 25 in 7.2 degree steps, so the
                // sine term lifts y from 0 at the ends to yRadius in the middle.
                float ang = (angle / vertsCount) * i - sinAngle;
                // Same x layout as Create, but id shifted by one more, xRadius for yRadius and
                // _angle for 180.
                int id = i - vertsCount / 4 - 1;
                float yy = i - 25;
                yy *= 0.12f;
                yy *= Mathf.Abs(yy);
                yy *= xRadius * smoothing / 9f;

                float a = (id + yy) * (xRadius / vertsCount) - xRadius / 4 + Mathf.Sin(Mathf.Deg2Rad * ((_angle / vertsCount) * (id - vertsCount / 4)));
                float v = 0;

                // v folds i to its distance from the middle (i = 0 gives 25, i = 25 gives 0);
                // squared, divided by 625 and scaled by maxYRadius*H it drops the ends by 0.3 with
                // defaults.
                v = i;
                if (v > vertsCount / 2)
                {
                    v = vertsCount - v;
                }
                v = vertsCount / 2 - v;
                v = v * v;
                v = v * (maxYRadius / ((vertsCount * vertsCount) / 4)) * H;
                Vector3 vv = Vector3.zero;
                vv.y = (Mathf.Sin(Mathf.Deg2Rad * ang) * yRadius + yRadius) / div - v;
                vv.x = a;
                vv.z = 0;
                bones[i].localPosition = vv;
            }

            // Positive H puts the side bones 7/6 out from the end bones at 1.5 times their height;
            // negative H takes half the x and mirrored y.
            bones[vertsCount + 2].localPosition = new Vector3(H > 0f ? bones[0].localPosition.x + (bones[0].localPosition.x / 6f) : bones[0].localPosition.x / 2, bones[0].localPosition.y * (H > 0f ? 1.5f : -1), 0f);
            bones[vertsCount + 3].localPosition = new Vector3(H > 0f ? bones[vertsCount - 1].localPosition.x + (bones[vertsCount - 1].localPosition.x / 6f) : bones[vertsCount - 1].localPosition.x / 2, bones[vertsCount - 1].localPosition.y * (H > 0f ? 1.5f : -1), 0f);
        }

    }
    /// <summary>
    /// Casts up to 5 units straight up from character against only platform and returns the hit
    /// point, or the zero vector on a miss.
    /// </summary>
    Vector2 GetCenter()
    {
        Vector2 result = Vector2.zero;
        int oldLayer = platform.gameObject.layer;
        platform.gameObject.layer = LayerMask.NameToLayer("TempPlatform");
        Vector2 from = new Vector2(character.transform.position.x, character.transform.position.y);

        Vector2 direction = Vector2.up;
        RaycastHit2D hit = Physics2D.Raycast(from, direction, 5f, 1 << LayerMask.NameToLayer("TempPlatform"));
        if (hit)
        {
            result = new Vector2(hit.point.x, hit.point.y);
        }
        platform.gameObject.layer = oldLayer;
        return result;
    }
}
