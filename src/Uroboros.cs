/*
 * Moves the snake's root toward a target each physics step and serves as the static instance that
 * MovingSnake registers with. The target is the character, a checkpoint point after respawn, a
 * tagged trigger when leaving, or an input-steered point. Entering an UroborosTrigger slows the
 * approach, raises UroborosTriggerEnter and deactivates the parent later; FollowCharacter
 * reactivates it.
 */
using System;
using UnityEngine;

public class Uroboros : MonoBehaviour
{

    public Transform target;
    private float currentSpeed;
    public bool followCharacter = true;
    public bool canControlTarget;
    public float speed = 0.035f; //Speed of uroboros
    public float targetSpeed = 0.5f;
    public float disappearSpeed = 0.01f;
    public string checkpointName = "Uroboros Checkpoint";
    public float timeToDisableAfterDisappear = 2;

    private Vector2 inputPosition;

    private static Uroboros instance;
    [HideInInspector]
    public MovingSnake uroBody;
    public Transform leftFinalBorder;
    public Transform rightFinalBorder;
    [HideInInspector]
    public float startWaveSpeed;

    public event Action UroborosTriggerEnter;

    public static Uroboros Instance
    {
        get
        {
            return instance;
        }
    }

    public void TurnRight()
    {
        uroBody.TurnRight();
    }

    public void TurnLeft()
    {
        uroBody.TurnLeft();
    }

    void Awake()
    {
        // Each Awake overwrites the instance, so the latest one wins.
        instance = this;
        currentSpeed = speed;
    }

    public bool needRespawn;

    /// <summary>
    /// Needs an active parent and a CheckpointManager. Speed 1 makes the next FixedUpdate lerp land
    /// on the checkpoint child, and FollowCharacter is invoked after the character's respawn length
    /// in seconds.
    /// </summary>
    public void Respawn()
    {
        if (transform.parent.gameObject.activeSelf && CheckpointManager.Instance)
        {
            var lastCheckpointTransform = CheckpointManager.Instance.GetLastCheckpointTransform().Find(checkpointName);
            if (lastCheckpointTransform)
            {
                currentSpeed = 1f;
                FollowTarget(lastCheckpointTransform);
                Invoke("FollowCharacter", (float)(Character.Instance.respawnLengthMillisec / 1000f));
            }
        }
    }

    private void OnDestroy()
    {
        if (Character.Instance)
        {
            Character.Instance.RespawnEvent -= Respawn;
        }
    }

    void Start()
    {
        // A snake that must respawn subscribes, clears the flag and goes straight to its
        // checkpoint instead of choosing a target.
        if (needRespawn)
        {
            if (Character.Instance)
            {
                Character.Instance.RespawnEvent += Respawn;
            }
            needRespawn = false;
            Respawn();
        }
        else
        {
            if (followCharacter)
            {
                target = Character.Instance.transform;
            }
            else if (!target)
            {
                target = new GameObject("UroborosTarget").transform;
            }

            if (Character.Instance)
            {
                Character.Instance.RespawnEvent += Respawn;
            }
        }
    }

    void Update()
    {
        if (!followCharacter)
        {
           if (uroBody && uroBody.isFinalUroboros)
           {
                // yScaler rises at 2.6 per second up to 2.6 while there is input and falls back to
                // 1 without it, so y ranges from 0.8 to 2.08.
                inputPosition = new Vector2(Character.Instance.GetInput(), 0.8f * yScaler);
                var max = 2.6f;
                if (inputPosition.x == 0)
                {
                    if (yScaler > 1)
                    {
                        yScaler -= Time.deltaTime * max;
                    }
                    else
                    {
                        yScaler = 1;
                    }
                }
                else
                {
                    if (yScaler < max)
                    {
                        yScaler += Time.deltaTime * max;
                    }
                    else
                    {
                        yScaler = max;
                    }
                }
            }
           else
           {
                inputPosition = new Vector2(Input.GetAxis("Horizontal"), Input.GetAxis("Vertical"));
           }
        }
    }

    public void FollowCharacter()
    {
        transform.parent.gameObject.SetActive(true);
        currentSpeed = speed;
        target = Character.Instance.transform;
    }

    public void FollowTarget(Transform target)
    {
        this.target = target;
    }

    void OnTriggerEnter2D(Collider2D col)
    {
        if (col.CompareTag("UroborosTrigger"))
        {
            target = col.transform;
            currentSpeed = disappearSpeed;
            Invoke("Disable", timeToDisableAfterDisappear);
            OnUroborosTriggerEnter();
        }
    }

    private void OnUroborosTriggerEnter()
    {
        if(UroborosTriggerEnter !=null)
        {
            UroborosTriggerEnter();
        }
    }

    void Disable()
    {
        transform.parent.gameObject.SetActive(false);
    }

    private void MovementTarget()
    {
        // The target's y gain is measured and the parent is moved down by the same amount in local
        // space.
        float yScaleDiff = target.position.y;
        target.Translate(inputPosition* targetSpeed);
        yScaleDiff = target.position.y - yScaleDiff;
        transform.parent.localPosition -= Vector3.up * yScaleDiff;

        // Past a border the target is eased back 0.85% per step, not clamped, so it can overshoot
        // briefly.
        if (target.position.x < leftFinalBorder.position.x)
        {
            target.position = Vector3.Lerp(
                target.position,
                new Vector3(leftFinalBorder.position.x, target.position.y, target.position.z),
                0.0085f);
        }
        else if (target.position.x > rightFinalBorder.position.x)
        {
            target.position = Vector3.Lerp(
                target.position,
                new Vector3(rightFinalBorder.position.x, target.position.y, target.position.z),
                0.0085f);
        }
    }


    void OnDrawGizmos()
    {
        if (!followCharacter && canControlTarget)
        {
            Gizmos.color = Color.yellow;
            if (target)
            {
                Gizmos.DrawSphere(target.position, 2f);
            }
        }

    }

    private float yScaler;
    void FixedUpdate()
    {
        if (!followCharacter && canControlTarget)
        {
            MovementTarget();
        }
        // currentSpeed 0.035 covers 3.5% of the remaining distance per step, while 1 snaps to the
        // target. z is kept and the facing turns 1% per step.
        Vector3 p = Vector3.Lerp(transform.position, target.position, currentSpeed);
        p.z = transform.position.z;
        transform.position = p;
        var d = target.position - transform.position;
        d.z = 0;
        d.Normalize();
        transform.right = Vector3.Lerp(transform.right, d, 0.01f);
    }
}
