using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Moves the object each Nth physics step using one of the Motions patterns, and puts it back to
/// its start pose and disables itself when the final symbol is collected.
/// </summary>
public class ObjectSimpleMotions : MonoBehaviour
{
    /// <summary>
    /// PH motions drive the Rigidbody2D and need one attached; TR motions move the Transform
    /// directly.
    /// </summary>
    public enum Motions { HORIZONTAL_PH, HORIZONTAL_TR, VERTICAL_PH, VERTICAL_TR, PENDULUM_TR, PENDULUM_PH, CIRCLE_TR, CIRCLE_PH, SCALE, CIRCLE_TIME_OUT_PH };
    public Motions Motion;
    public float speed;
    public float timer;
    public float angle_start; // Pendulum Settings
    public float angle_end; // Pendulum Settings

    public bool isDot;

    private Quaternion qStart;
    private Quaternion qEnd;

    /// <summary>
    /// Working copies; speed_ flips sign on each direction change and is zeroed while paused, so
    /// the public speed and timer stay as configured.
    /// </summary>
    private float speed_;
    private float timer_;
    private bool canRotate = true;
    private Quaternion originalAngle;
    
    private Rigidbody2D rigidbody2D_;

    /* A backup of initial transform rotation/position, to reset the object if needed*/
    private Quaternion initialTranformRotation;
    private Vector3 initialTransformPosition;

    /* A backup of initial rigidbody2D rotation/position, to reset the object if needed. If the rigidbody isn't null*/
    private float initialRigidbodyRotation;
    private Vector2 initialRigidbodyPosition;

    /* Keep track on if the object is being rendered by a camera or not */
    private bool isVisibleObject;

    /* Optimization: adjust how often is done an update (or FixedUpdate), increasing the static delta time 
     * Ref. https://docs.unity3d.com/ScriptReference/MonoBehaviour.FixedUpdate.html
     * 
     * It increases CPU performance. 
     * 
     * Be cautious, if set a value too high and a moving object is going very fast, this optimization can lead to a missed collision.
     */
    private int fixedUpdateCounter;

    /* Number of updates before executing something. By default a few, you can tweak it to your linking.
     * I suggest to starts from 2, in big stages with many objects, and maybe using lower values for slower moving objects.
     * 
     * Ref. https://docs.unity3d.com/ScriptReference/MonoBehaviour.FixedUpdate.html
     */
    public int doEveryNFixedUpdate = 3;

    /* Wait function necessary to pause a moving object 
     * in order to enjoy it for example when present but also pass when moving */
    IEnumerator Wait()
    {
        // Zero speed stops the rotation while the coroutine waits; resetting timer_ here starts
        // the next countdown.
        speed_ = 0;
        timer_ = timer;
        // Freezes the countdown so TimerPause doesn't keep starting coroutines during the pause.
        canRotate = false;

        yield return new WaitForSeconds(timer); //we wait timer time
        canRotate = true;
        speed_ = speed; //and return to your speed initial value

    }

    // Pause the object without blocking the rest of the scene
    void TimerPause()
    {
        /* I check the canRotate - so when it's false, we don't go down */
        if (canRotate)
        {
            // Steps by DeltaTime rather than fixedDeltaTime because this runs only once every
            // doEveryNFixedUpdate steps.
            timer_ -= DeltaTime();
        }
        /* until the timer is down to zero */
        if (timer_ < 0)
        {
            /* and since we are using corutine, when the timer's down to zero, we wait timer time */
            StartCoroutine("Wait");
        }
    }

    /* Used in combination with any motion, for example in an horizontal motion */
    void TimeToChangeDirection()
    {
        /* I use the DeltaTime, so with this unity function the update it isn't dependent from the user's update rate*/
        timer_ -= DeltaTime();

        /* so after timer count to zero... */
        if (timer_ < 0)
        {
            // The period counts again from the full timer, so each leg of the motion lasts timer
            // seconds.
            timer_ = timer; //ok, the timer return in initial position
            // Reversing the sign makes a back and forth motion; for SCALE it switches between
            // growing and shrinking.
            speed_ = -speed_; //attention this -speed!! 
        }
    }

    void HorizontalPhysics()
    {
        // Resets the rotation each step so collisions can't leave the object tilted while it
        // slides.
        transform.rotation = originalAngle; //keep the original angle
        rigidbody2D_.MovePosition(rigidbody2D_.position + Vector2.right * speed_ * this.DeltaTime());
        TimeToChangeDirection();
    }

    void HorizontalTransform()
    {
        //translation use the speed and the DeltaTime also in this case, otherwise the object goes to fast
        transform.Translate(Vector2.right * speed_ * this.DeltaTime());
        TimeToChangeDirection();
    }

    void VerticalPhysics()
    {
        transform.rotation = originalAngle;
        rigidbody2D_.MovePosition(rigidbody2D_.position + Vector2.up * speed_ * this.DeltaTime());
        TimeToChangeDirection();
    }


    void VerticalTransform()
    {
        transform.Translate(Vector2.up * speed_ * this.DeltaTime());
        TimeToChangeDirection();
    }

    void PendulumTransform()
    {
        // Uses Time.time, not the throttled counter, so the swing follows real time; with speed_ 1
        // a full swing lasts about 6.28 seconds.
        var t = (Time.time * speed_);
        // (sin + 1) / 2 maps sine's -1..1 range to 0..1, so the rotation stays between angle_start
        // and angle_end.
        transform.rotation = Quaternion.Lerp(qStart, qEnd, (Mathf.Sin(t) + 1) / 2);
    }

    void PendulumPhysics()
    {
        var t = (Time.time * speed_);
        // The Rigidbody2D rotation is in degrees, so it interpolates the raw angles instead of the
        // quaternions.
        rigidbody2D_.rotation = Mathf.Lerp(angle_start, angle_end, (Mathf.Sin(t) + 1) / 2);
    }

    void CircleTransform()
    {
        // Rotating around its own position spins the object in place; speed_ is in degrees per
        // second.
        transform.RotateAround(transform.position, Vector3.forward, speed_ * this.DeltaTime());
    }


    void CirclePhysics()
    {
        rigidbody2D_.MoveRotation(rigidbody2D_.rotation + speed_ * this.DeltaTime());
    }

    void CircleTimeOutPhysics()
    {
        // Counts down first; when the pause begins speed_ is already 0 for this step's rotation.
        TimerPause();
        rigidbody2D_.MoveRotation(rigidbody2D_.rotation + speed_ * this.DeltaTime());
    }

    void Scale()
    {
        // Scale changes by equal amounts on every axis, so a long timer or high speed can push it
        // to zero or below.
        transform.localScale += Vector3.one * speed_ * this.DeltaTime();
        TimeToChangeDirection();
    }

    // Use this for initialization
    void Start()
    {
        qStart = Quaternion.AngleAxis(angle_start, Vector3.forward); //AngleAxis transforms degrees to quaternions
        qEnd = Quaternion.AngleAxis(angle_end, Vector3.forward); //AngleAxis transforms degrees to quaternions
        originalAngle = transform.rotation;

        timer_ = timer;
        speed_ = speed;

        // Null for transform-only objects; PH motions need this component.
        rigidbody2D_ = GetComponent<Rigidbody2D>();

        /* Backup transform initial position/rotation */
        initialTranformRotation = transform.rotation;
        initialTransformPosition = transform.position;

        /* Maybe a component doesn't have a rigidbody2D component, but a simple transform */
        if (rigidbody2D_ != null)
        {
            /* Backup initial rigidbody2D initial position/rotation */
            initialRigidbodyRotation = rigidbody2D_.rotation;
            initialRigidbodyPosition = rigidbody2D_.position;
        }

        if (Character.Instance)
        {
            // Registered once in Start and never removed.
            Character.Instance.CollectedFinalSymbolEvent += () =>
            {
                transform.rotation = initialTranformRotation;
                transform.position = initialTransformPosition;
                if (rigidbody2D_ != null)
                {
                    rigidbody2D_.rotation = initialRigidbodyRotation;
                    rigidbody2D_.position = initialRigidbodyPosition;
                }

                /* Stop the object to be moved */
                enabled = false;
            };
        }
    }

    private void OnBecameInvisible()
    {
        this.isVisibleObject = false;
    }

    private void OnBecameVisible()
    {
        this.isVisibleObject = true;
    }

    private float DeltaTime()
    {
        // Each run covers N fixed steps; with fixedDeltaTime 0.02 and N 3 this gives 0.06 s.
        return Time.fixedDeltaTime * this.doEveryNFixedUpdate;
    }

    // Called at the fixed physics rate
    void FixedUpdate()
    {
        /* FixedUpdate() is updated this many updates. So adapt the Delta Time to the update rate. 
         ref. https://docs.unity3d.com/ScriptReference/MonoBehaviour.FixedUpdate.html
         This is a manual optimization. */
        fixedUpdateCounter = (fixedUpdateCounter + 1) % this.doEveryNFixedUpdate;
        // Only one step in every doEveryNFixedUpdate runs; a value of 0 divides by zero.
        if (fixedUpdateCounter > 0) return;

        bool shouldntUpdateObject = false;

        // isVisibleObject starts false, so dots and SCALE objects stay still until a camera first
        // renders them.
        if (this.isVisibleObject == false)
        {
            /* Don't try to update dots and scale motion is not visible (in the camera range view) */
            if (this.isDot == true || this.Motion == Motions.SCALE)
            {
                shouldntUpdateObject = true;
            }
        }

        /* Update only visible objects but doesn't update dots:
         * dots are insignificant but they are "many updates"
         * Also, don't update object that rescale if aren't visible in camera */
        if (shouldntUpdateObject == false)
        {
            switch (Motion)
            {
                case Motions.HORIZONTAL_PH:

                    HorizontalPhysics();
                    break;

                case Motions.HORIZONTAL_TR:

                    HorizontalTransform();
                    break;

                case Motions.VERTICAL_PH:

                    VerticalPhysics();
                    break;

                case Motions.VERTICAL_TR:

                    VerticalTransform();
                    break;

                case Motions.PENDULUM_TR:

                    PendulumTransform();
                    break;

                case Motions.PENDULUM_PH:

                    PendulumPhysics();
                    break;

                case Motions.CIRCLE_TR:

                    CircleTransform();
                    break;

                case Motions.CIRCLE_PH:

                    CirclePhysics();
                    break;

                case Motions.CIRCLE_TIME_OUT_PH:
                    CircleTimeOutPhysics();
                    break;

                case Motions.SCALE:

                    Scale();
                    break;
            }
        }
    }

}
