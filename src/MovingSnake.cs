/*
 * Drives a segmented snake whose segments are this object's children. Awake removes symbol
 * children according to save data and disables the jaw colliders; Start lays out the segments and
 * registers the body with Uroboros. Each FixedUpdate, rebuildTail drags the segments into a chain
 * behind _head and waves their graphics. The head and jaw then open, with the jaws enabled, while
 * the character is within attackDist.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MovingSnake : MonoBehaviour
{
    public bool isFinalUroboros;
    public bool showAllSymbolsOnUro;

    public Transform _head;
    public Transform uroHead;
    public Transform uroJaw;
    private Rigidbody2D headRigidbody;
    private List<Transform> graphics = new List<Transform>();
    private List<Transform> Tail = new List<Transform>();

    public float minPartsDistance = 1.5f;
    public float partsDistance = 3;
    public float attackDist = 3;
    public float distanceToTarget = 2;
    public float headMaxAngle = 20;
    public float jawMaxAngle = 40;
    public bool animate = true;
    public float waveHeight = 20;
    public float waveSpeed = 2.5f;

    private Collider2D[] jaws;
    private bool isActiveJaws = true;

    void Awake()
    {
        if (!showAllSymbolsOnUro)
        {
            CheckCollectedSymbols();
        }

        jaws = transform.GetChild(0).GetComponentsInChildren<Collider2D>(true);

        foreach (var jaw in jaws)
        {
            if (jaw.GetComponent<Platform>())
            {
                Destroy(jaw.GetComponent<Platform>());
            }
        }
        DeactivateJaws();
        if (!isFinalUroboros)
        {
            // Non-final snakes react from twice the configured distance.
            attackDist *= 2;
        }
    }

    private void ActivateJaws()
    {
        if (!isActiveJaws)
        {
            foreach (var jaw in jaws)
            {
                jaw.enabled = true;
            }
            isActiveJaws = true;
        }
    }

    private void DeactivateJaws()
    {
        if (isActiveJaws)
        {
            foreach (var jaw in jaws)
            {
                jaw.enabled = false;
            }
            isActiveJaws = false;
        }
    }

    private void CheckCollectedSymbols()
    {
        if (isFinalUroboros)
        {
            List<GameObject> objToDelete = new List<GameObject>();
            // Children 2 to 28 are symbols, three per level: i = 1 is level 0, chapter 0 at child
            // 2, and i = 27 is level 8, chapter 2 at child 28. They are collected first and
            // destroyed afterward, so the child indices stay valid during the scan.
            for (int i = 1; i <= 3 * 9; i++)
            {
                var level = (i - 1) / 3;
                var chapter = (i - 1) % 3;
                if (!DataManager.GetSymbol(level, chapter))
                {
                    objToDelete.Add(transform.GetChild(i + 1).gameObject);
                }
            }

            for (int i = 0; i < objToDelete.Count; i++)
            {
                DestroyImmediate(objToDelete[i]);
            }
        }
    }

    void Start()
    {
        CreateTail();
        Uroboros.Instance.uroBody = this;
        // This relies on Uroboros.Instance having been set in that object's Awake.
        Uroboros.Instance.startWaveSpeed = waveSpeed;
    }

    public void TurnRight()
    {
        foreach (var graphic in graphics)
        {
            graphic.localScale = Vector3.one;
        }
    }

    public void TurnLeft()
    {
        foreach (var graphic in graphics)
        {
            graphic.localScale = new Vector3(1, -1, 1);
        }
    }

    private void FixedUpdate()
    {
        rebuildTail();

        if (Character.Instance != null)
        {
            var dir = Character.Instance.transform.position - _head.position;
            var targetDist = new Vector2(dir.x, dir.y).magnitude;

            if (targetDist <= attackDist)
            {
                ActivateJaws();
                // The head angle is headMaxAngle at distance 0 and 0 at attackDist. With 20 and 6,
                // a distance of 3 aims for 10 degrees, approached 5% per step.
                var headAngle = headMaxAngle - (headMaxAngle / attackDist) * targetDist;
                headAngle = Mathf.Lerp(uroHead.localEulerAngles.z, headAngle, 0.05f);
                uroHead.localEulerAngles = new Vector3(0, 0, headAngle);
                // The jaw opens downward from 360: with jawMaxAngle 40 it reaches 320 at distance
                // 0.
                var jawAngle = 360 - (jawMaxAngle - (jawMaxAngle / attackDist) * targetDist);
                if (!isFinalUroboros)
                {
                    // Euler z wraps to 0, so a reading below 359 - jawMaxAngle, such as 0 after a
                    // reset, is lerped from 360 instead of across the whole circle.
                    jawAngle = Mathf.Lerp(uroJaw.localEulerAngles.z < 359 - jawMaxAngle ? 360 : uroJaw.localEulerAngles.z, jawAngle, 0.05f);
                    uroJaw.localEulerAngles = new Vector3(0, 0, jawAngle);
                }
            }
            else
            {
                DeactivateJaws();
                uroHead.localEulerAngles = Vector3.zero;
                if (!isFinalUroboros)
                {
                    uroJaw.localEulerAngles = Vector3.zero;
                }
            }
        }
    }

    private void CreateTail()
    {
        for (int i = 0; i < transform.childCount; i++)
        {
            Tail.Add(transform.GetChild(i));
            // Every child becomes a segment, and its first child becomes the graphic that is waved
            // and flipped, so Tail and graphics share indices.
            graphics.Add(transform.GetChild(i).GetChild(0));

            // Scale drops 0.02 per segment from 0.7: segment 10 is 0.5 and segment 35 would reach
            // zero.
            float k = 0.7f - i / 50f;

            if (isFinalUroboros)
            {
                Tail[i].localPosition = new Vector3(0, -(i + 0.1f), 0);
            }
            else
            {
                Tail[i].localPosition = new Vector3(-(i + 0.1f), 0, 0);
            }

            Tail[i].localScale = new Vector3(k, k, k);
        }

        if (!isFinalUroboros)
        {
            headRigidbody = Tail[0].gameObject.AddComponent<Rigidbody2D>();
            headRigidbody.isKinematic = true;
            headRigidbody.gravityScale = 0;
        }

        // Both values scale with length; 30 segments leave them unchanged (30 × 30 / 900 and 0.4 +
        // 0.6).
        waveHeight *= 30f / 900f * Tail.Count;
        minPartsDistance *= 0.4f + 2f / 100 * Tail.Count;
    }

    /*
     * Перестраивает систему так, каждый следующий элемент максимально приближался
     * к прежней позиции предыдущего ещё не передвинутого,
     * по пути он так же разворачивается, чтобы правый бок был направлен в сторону
     * расположения предыдущего.
     */
    private void rebuildTail()
    {

        Transform previous = Tail[0];
        Transform next;

        // The first segment faces _head and is only pulled forward, by its distance beyond
        // distanceToTarget.
        Vector3 currentDirection = (_head.position - previous.position);
        currentDirection.z = 0;
        currentDirection.Normalize();
        previous.right = currentDirection;
        float dist = (_head.position - previous.position).magnitude;
        if (dist > distanceToTarget)
        {
            if (!isFinalUroboros)
            {
                headRigidbody.MovePosition(previous.position + previous.right * (dist - distanceToTarget));
            }
            else
            {
                previous.position += previous.right * (dist - distanceToTarget);
            }
        }

        for (int i = 0; i < Tail.Count; i++)
        {
            if (i > 0)
            {
                previous = Tail[i - 1];
                next = Tail[i];
                
                currentDirection = (previous.position - next.position);
                currentDirection.z = 0;
                currentDirection.Normalize();
                next.right = currentDirection;

                if (i < Tail.Count - 1)
                {
                    // If setting right left a rotation about y, y is cleared and z becomes the
                    // mean of the neighbours' z; the last segment is skipped.
                    if (next.localEulerAngles.y != 0)
                    {
                        var angle = next.localEulerAngles;
                        angle.y = 0;
                        angle.z = (previous.localEulerAngles.z + Tail[i + 1].localEulerAngles.z) / 2;
                        next.localEulerAngles = angle;
                    }
                }

                if (Game.IsDebugMode) Debug.DrawRay(next.position, currentDirection * 2, Color.yellow);

                dist = (previous.position - next.position).magnitude;

                float d;

                if (isFinalUroboros)
                {
                    // In the final form the shrink term carries 10 / i². With partsDistance 3,
                    // minPartsDistance 1.5 and 30 segments, segment 1 gets 2.5 and segment 10 gets
                    // 2.95; in the other form segment 15 gets 2.25.
                    d = partsDistance - (partsDistance - minPartsDistance) * ((1f / Tail.Count) * i) * 10 / (i * i);
                }
                else
                {
                    d = partsDistance - (partsDistance - minPartsDistance) * ((1f / Tail.Count) * i);
                }

                if (dist > d)
                {
                    next.position += next.right * (dist - d);
                }
            }

            /* Сама анимация "тряски" змеи. */
            if (animate)
            {
                // One sine period spans the body, and amplitude grows from 1/count of waveHeight
                // at the head to all of it at the end. The lerp factor runs from 0.01 at the head
                // to about 0.2 at the end.
                var phaseStep = Mathf.PI / Tail.Count * 2;
                var heightStep = 1f / Tail.Count;
                var lerpReduction = (0.2f / Tail.Count) * (Tail.Count - i);
                graphics[i].localPosition = Vector3.Lerp(graphics[i].localPosition, Vector3.up * (Mathf.Sin(Time.time * waveSpeed - phaseStep * i) * waveHeight * (heightStep * (i + 1))), 0.21f - lerpReduction);
                float length = 0;
                if (i == 0)
                {
                    // This needs a second segment; the head graphic turns toward its direction
                    // only 0.1% per step.
                    length = Vector3.Distance(graphics[i].position, graphics[i + 1].position);
                    currentDirection = graphics[i].position - graphics[i + 1].position;
                    currentDirection.z = 0;
                    currentDirection.Normalize();
                    graphics[i].right = Vector3.Lerp(graphics[i].right, currentDirection, 0.001f);
                }
                else
                {
                    length = Vector3.Distance(graphics[i - 1].position, graphics[i].position);
                    currentDirection = graphics[i - 1].position - graphics[i].position;
                    currentDirection.z = 0;
                    currentDirection.Normalize();
                    graphics[i].right = currentDirection;
                }

                /*Сглаживания углов у тела змеи.*/
                if (graphics[i].localEulerAngles.y != 0 && i > 1 && i < graphics.Count - 1)
                {
                    var angle = graphics[i].localEulerAngles;
                    angle.y = 0;
                    angle.z = (graphics[i - 1].localEulerAngles.z + graphics[i + 1].localEulerAngles.z) / 2;
                    graphics[i].localEulerAngles = angle;
                }

                if (Game.IsDebugMode) Debug.DrawRay(graphics[i].position, currentDirection * length, Color.green);
            }
        }
        
    }
}
