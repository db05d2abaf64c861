/*
 * Builds a skinned strip mesh as a lightning bolt tagged Death and moves a hump along it. Start
 * calls Create, which builds the mesh with one bone per section plus an end bone. It then computes
 * max, the peak hump height used for normalising, and optionally adds a trigger box. Update bends
 * the bones around a moving index that bounces between limits. FixedUpdate slides a dynamic box
 * with the hump, enables or disables the box by the character's world and the platform colour, and
 * restores the saved rotation.
 */
using System.Collections.Generic;
using UnityEngine;

public class Lightning : MonoBehaviour {
    SkinnedMeshRenderer skin;
    List<Transform> bones;
    public int sections = 21;
    [HideInInspector]
    public float sectionLength = 3;
    public float sectionHeight = 6;
    public float speed = 80;
    public bool isDynamicTrigger;
    public bool canUpdated;

    float index = 0;
    float direction = 1;

    float max;

    float curvature = 0.02f;

    public float length = 4f;

    public float thick = 0.3f;

    public bool enableCollider;

    public bool colorNegative;

    BoxCollider2D box;

    Platform line;

    public Platform movingPlatform;

    Vector3 startEulerAngles;

    void Awake() {
        // The angles are zeroed before Start builds the bones and bind poses, so the mesh is made
        // unrotated. FixedUpdate restores the saved angles.
        startEulerAngles = transform.localEulerAngles;
        transform.localEulerAngles = Vector3.zero;
    }

    void OnValidate() {
        // length divides widths and limits below, so the editor keeps it at 2 or more.
        if (length < 2) {
            length = 2;
        }
    }

    void Start() {
        Create();
        // With the defaults, (21·3/4)² × 0.02 gives 4.96125, which equals HumpHeight's peak when
        // length is 4.
        max = Mathf.Pow(sections * sectionLength / 4, 2) * curvature;
        if (enableCollider) {
            box = gameObject.AddComponent<BoxCollider2D>();
            box.isTrigger = true;
            if (isDynamicTrigger) {
                // A dynamic box spans the hump's width and twice sectionHeight. With the defaults
                // that is 3·20.5/2 = 30.75 by 12.
                box.size = new Vector2(sectionLength * (sections - 0.5f) / (length / 2), sectionHeight * 2);
            } else {
                // A static box covers the whole strip, 61.5 long with the defaults, and the scaled
                // thickness.
                box.size = new Vector2(sectionLength * (sections - 0.5f), thick * transform.localScale.y);
            }
        }
        tag = "Death";
    }

    void Create() {
        if (!GetComponent<SkinnedMeshRenderer>()) {
            gameObject.AddComponent<SkinnedMeshRenderer>();
        }

        skin = GetComponent<SkinnedMeshRenderer>();
        // Create builds a new material each time it runs, tinted black.
        skin.sharedMaterial = new Material(Shader.Find(colorNegative ? "Negative" : "Platform"));
        skin.sharedMaterial.color = Color.black;
        skin.sharedMesh = CreateMesh(sections);
        skin.rootBone = transform;
        skin.bones = bones.ToArray();
    }

    Mesh CreateMesh(int sectionsCount = 5) {
        var vertices = new List<Vector3>();
        var triangles = new List<int>();
        var newMesh = new Mesh();
        bones = new List<Transform>();
        // The mesh has two start vertices plus four per section. Every weight defaults to index
        // sectionsCount, the end bone added after the loop, and the start pair keeps that weight.
        BoneWeight[] boneWeights = new BoneWeight[sectionsCount * 4 + 2];
        for (int i = 0; i < boneWeights.Length; i++) {
            boneWeights[i].weight0 = 1f;
            boneWeights[i].boneIndex0 = sectionsCount;
        }
        float x = 0;
        vertices.Add(new Vector3(x, -thick / 2, 0));
        vertices.Add(new Vector3(x, thick / 2, 0));
        x += sectionLength / 2;
        // Bone b sits at x = sectionLength/2 + b·sectionLength, giving 1.5, 4.5, 7.5 and so on
        // with the defaults. Its two vertex columns are placed at that x and weighted fully to it.
        for (int b = 0; b < sectionsCount; b++) {
            Transform bone = new GameObject("Bone").transform;
            bone.parent = transform;
            bone.localPosition = new Vector3(x, 0, 0);
            boneWeights[b * 4 + 2].boneIndex0 = b;
            boneWeights[b * 4 + 3].boneIndex0 = b;
            boneWeights[b * 4 + 2].weight0 = 1f;
            boneWeights[b * 4 + 3].weight0 = 1f;
            boneWeights[b * 4 + 4].boneIndex0 = b;
            boneWeights[b * 4 + 5].boneIndex0 = b;
            boneWeights[b * 4 + 4].weight0 = 1f;
            boneWeights[b * 4 + 5].weight0 = 1f;
            for (int k = 0; k < 2; k++) {
                vertices.Add(new Vector3(x, -thick / 2, 0));
                vertices.Add(new Vector3(x, thick / 2, 0));
                if (k == 1) {
                    x += sectionLength / 2;
                }
            }
            x += sectionLength / 2;
            // Each section adds two quads joining the previous column to its own two columns.
            for (int k = 0; k < 2; k++) {
                for (int a = 0; a < 2; a++) {
                    triangles.Add(k * 2 + b * 4);
                    triangles.Add(k * 2 + b * 4 + 1 + a);
                    triangles.Add(k * 2 + b * 4 + 3);
                }
            }

            bones.Add(bone);
        }
        newMesh.SetVertices(vertices);
        newMesh.boneWeights = boneWeights;
        Transform endBone = new GameObject("B").transform;
        endBone.parent = transform;
        bones.Add(endBone);
        Matrix4x4[] bindPoses = new Matrix4x4[bones.Count];
        for (int i = 0; i < bones.Count; i++) {
            // Each bind pose maps mesh space into that bone's space at creation, so the mesh is
            // undeformed until the bones move.
            bindPoses[i] = bones[i].worldToLocalMatrix * transform.localToWorldMatrix;
        }
        newMesh.bindposes = bindPoses;
        newMesh.SetTriangles(triangles, 0);
        return newMesh;
    }

    /// <summary>
    /// A parabola rises from 0 at x = 0 to its peak at w = totalLength/length and falls
    /// symmetrically to 0 at 2w, and is 0 everywhere else. With the defaults w is 15.75.
    /// </summary>
    float HumpHeight(float x) {
        float totalLength = sectionLength * sections;

        if (x >= 0) {
            if (x <= totalLength / this.length) {
                return x * x * curvature;
            } else if (x <= 2 * (totalLength / this.length)) {
                return (totalLength / this.length - (x - (totalLength / this.length))) * (totalLength / this.length - (x - (totalLength / this.length))) * curvature;
            } else {
                return 0;
            }
        }
        return 0;
    }

    void FixedUpdate() {
        if (isDynamicTrigger && box != null) {
            // The box centre tracks index, at index + 30.75 with the defaults.
            box.offset = Vector2.right * (index + sectionLength * (sections - 0.5f) / this.length);
        }

        if (movingPlatform != null && box != null) {
            // On movingPlatform, the box is off when the platform colour matches the character's
            // world and on when it is the opposite. Off the platform, the box is always on.
            if (Character.Instance.lastEnteredPlatform == movingPlatform) {
                if (Character.Instance.InBlackWorld) {
                    if (movingPlatform.color == Materia.Colour.BLACK) {
                        box.enabled = false;
                    } else if(movingPlatform.color == Materia.Colour.WHITE) {
                        box.enabled = true;
                    }
                } else {
                    if (movingPlatform.color == Materia.Colour.WHITE) {
                        box.enabled = false;
                    } else if (movingPlatform.color == Materia.Colour.BLACK) {
                        box.enabled = true;
                    }
                }
            } else if (!box.enabled) {
                box.enabled = true;
            }
        }

        if (transform.localEulerAngles != startEulerAngles) {
            transform.localEulerAngles = startEulerAngles;
        }

    }

    void Update() {
        // Bones 0 to bones.Count−3 are updated, so the last section bone and the end bone keep
        // their positions.
        for (int b = bones.Count - 1, i = 0; i < b-1; i++) {
            float height = HumpHeight(bones[i].localPosition.x - index);
            // Alternate bones go up and down, and dividing by max scales the peak to
            // sectionHeight.
            bones[i].localPosition = new Vector3(bones[i].localPosition.x, (i % 2 == 0 ? 1 : -1) * (sectionHeight * height) / max, 0);
            // Thickness grows with the square root of the hump height.
            bones[i].localScale = new Vector3(1f, 1 + Mathf.Sqrt(height), 1);
        }
        // index advances speed units per second, in the current direction.
        index += Time.deltaTime * speed * direction;
        // With the defaults, index bounces between 63 and −3·(21/2) = −31.5.
        if (index > sectionLength * sections) {
            direction = -direction;
            index = sectionLength * sections;
        } else if (index < -sectionLength * (sections / (length / 2))) {
            direction = -direction;
            index = -sectionLength * (sections / (length / 2));
        }
    }
}
