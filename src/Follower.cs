/*
 * Controls a flower that carries the character and can die and respawn. FollowerCharacterDetector
 * sets onFlower through OnCharacterEnters and OnCharacterExits, and an entry while the character
 * is in the black world also sets startFlying. FixedUpdate then drives the rigidbody: toward
 * target while carrying, downward once flying without a rider, or straight at the End target. A
 * FlowerDeath trigger or the character's DeathEvent plays a disappear clip, and three seconds
 * later the flower returns to respawnPlace and plays an appear clip. While either clip's
 * wall-clock timer runs, FixedUpdate does nothing else.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq.Expressions;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using DG.Tweening;

public class Follower : MonoBehaviour {
    public GameObject topCollider;
    public Platform platform;
    public Transform target;
    public float movingSpeed;
    public Transform flowerParent;
    public bool deathPlayed;

    [HideInInspector]
    public bool isEnding;

    public Vector2 respawnPlace;

    private Vector2 vectorToTarget;

    private bool onFlower;

    private bool startFlying;

    private new Rigidbody2D rigidbody;

    private bool flowerDeathAnimationIsPlayed;
    private bool isDead;
    /// <summary>
    /// Lengths are in milliseconds and are compared against DateTime.Now, so they run on real time
    /// and ignore Time.timeScale.
    /// </summary>
    private double flowerDeathAnimationLength = 2.8 * 1000;
    private DateTime flowerDeathAnimationStartTime;

    private bool flowerRespawnAnimationIsPlayed;
    private double flowerRespawnAnimationLength = 3.9 * 1000;
    private DateTime flowerRespawnAnimationStartTime;

    public bool FlowerRespawnAnimationIsPlayed {
        get {
            return flowerRespawnAnimationIsPlayed;
        }
    }

    private void Start() {
        rigidbody = GetComponent<Rigidbody2D>();
        transform.localScale = Vector3.zero;
        deathPlayed = false;
        gameObject.transform.parent = flowerParent;
        startFlying = false;
        onFlower = false;
        // The spawn point is captured once, at Start, and reused by every respawn.
        respawnPlace = transform.position;
        rigidbody.velocity = Vector2.zero * 0;
        Character.Instance.DeathEvent += (OnCharacterDead);
    }

    /// <summary>
    /// Runs 2 s after FlowerDeath. That call clears onFlower, so this branch runs only if the
    /// detector has set onFlower again in the meantime.
    /// </summary>
    private void CharacterDeath() {
        topCollider.tag = "NoSwap";
        platform.Type = Platform.PlatformType.NO_SWAP;
        if (onFlower && Character.Instance.InBlackWorld) {
            onFlower = false;
            Character.Instance.FreezePhysics();
            Character.Instance.OnDeath();
            // Halving y moves the character straight over the platform and halfway down to it. For
            // example, an offset of (2,4) gives a 0.25 s move to (0,2) relative to the platform.
            var vect = Character.Instance.transform.position - platform.transform.position;
            vect.y /= 2;
            Character.Instance.transform.DOMove(Character.Instance.transform.position - vect, 0.25f);
        }
    }

    public void FlowerDeath() {
        Debug.LogWarning("flowerDeathStart");
        OnlyFlowerDeath();

        onFlower = false;
        Invoke("CharacterDeath", 2f);
    }

    public void OnlyFlowerDeath() {
        isDead = true;
        GetComponent<Animation>().Play("Animation_clip_disappear");
        flowerDeathAnimationStartTime = DateTime.Now;
        flowerDeathAnimationIsPlayed = true;

        // Redirects the flower at the character, which FixedUpdate reads after the clip ends.
        target = Character.Instance.transform;
    }

    /// <summary>
    /// Unlike Death, this path never schedules CharacterDeath, so the character is not affected.
    /// </summary>
    IEnumerator DeathWithoutPlayer() {
        Game.LogMessage(this, "IEnumerator — Death");
        OnlyFlowerDeath();
        yield return new WaitForSeconds(3);
        transform.position = respawnPlace;
        FlowerRespawn();
    }

    public void OnCharacterDead() {
        // Only flowers already flying respawn when the character dies, but every flower clears
        // onFlower.
        if (startFlying) {
            StartCoroutine(DeathWithoutPlayer());
        }
        onFlower = false;
    }

    IEnumerator Death() {
        onFlower = false;
        Game.LogMessage(this, "IEnumerator — Death");

        FlowerDeath();
        yield return new WaitForSeconds(3);
        transform.position = respawnPlace;
        FlowerRespawn();
    }

    public void FlowerRespawn() {
        Game.LogMessage(this, "Creating");
        // The parent collider stays off until FixedUpdate's riderless flying branch turns it back
        // on.
        GetComponentInParent<Collider2D>().enabled = false;
        isDead = false;
        isEnding = false;
        transform.position = respawnPlace;
        topCollider.tag = "Untagged";
        platform.Type = Platform.PlatformType.STATIC;
        GetComponent<Animation>().Play("Animation_flower_appear");
        flowerRespawnAnimationStartTime = DateTime.Now;
        flowerRespawnAnimationIsPlayed = true;

        onFlower = false;
        FlowerStartCondition();
    }

    public void FlowerStartCondition() {
        deathPlayed = false;
        gameObject.transform.parent = flowerParent;
        startFlying = false;
        onFlower = false;
        rigidbody.velocity = Vector2.zero * 0;
    }

    public void End(Transform newTarget) {
        target = newTarget;
        isEnding = true;
    }

    private void FixedUpdate() {
        if (flowerDeathAnimationIsPlayed) {
            rigidbody.velocity = Vector2.zero;
            // During the disappear clip, the flower becomes no-swap only while the character is in
            // the white world.
            if (platform.type != Platform.PlatformType.NO_SWAP && !Character.Instance.InBlackWorld) {
                topCollider.tag = "NoSwap";
                platform.Type = Platform.PlatformType.NO_SWAP;
            }
            // The timer ends after 2800 ms, and the flower's velocity is held at zero until then.
            if (DateTime.Now.Subtract(flowerDeathAnimationStartTime).TotalMilliseconds >= flowerDeathAnimationLength) {
                flowerDeathAnimationIsPlayed = false;
            }
            return;
        }

        if (flowerRespawnAnimationIsPlayed) {
            if (DateTime.Now.Subtract(flowerRespawnAnimationStartTime).TotalMilliseconds >= flowerRespawnAnimationLength) {
                flowerRespawnAnimationIsPlayed = false;
                // deathPlayed is cleared only once the 3900 ms appear timer ends.
                deathPlayed = false;
            }
            return;
        }

        if (!isDead) {
            if (!isEnding) {
                if (onFlower && startFlying) {
                    // target must carry a Character component here. No new velocity is set while
                    // the character is in the CAN_SWAP state.
                    if (target.GetComponent<Character>().CharacterState != Character.State.CAN_SWAP) {
                        vectorToTarget = target.transform.position - transform.position;
                        // Only vectors longer than 1 are normalised, so within one unit the pull
                        // weakens with distance. For example, 0.5 units away stays 0.5.
                        if (vectorToTarget.magnitude > 1) {
                            vectorToTarget.Normalize();
                        }
                        // In the black world, a target more than 1 unit straight up gives
                        // (0,3)+(0,1), that is (0,4)·movingSpeed·dt. In the white world, a 2-unit
                        // downward bias is added and speed is scaled by 1.2.
                        rigidbody.velocity = Character.Instance.InBlackWorld ? (vectorToTarget * 3 + Vector2.up) * movingSpeed * Time.fixedDeltaTime : (vectorToTarget * 3 + Vector2.down * 2) * (movingSpeed * 1.2f) * Time.fixedDeltaTime;
                        if (vectorToTarget.magnitude > maxVelocity) {
                            maxVelocity = vectorToTarget.magnitude;
                        }
                    }

                    var val = Character.Instance.transform.position.x - transform.position.x;
                    if (Mathf.Abs(val) > 0.2f) {
                        // Keeps the character within 0.2 of the flower on x. For example, an
                        // offset of 0.5 moves the character by 0.3.
                        Character.Instance.transform.position -= Vector3.right * (val - (val > 0 ? 0.2f : -0.2f));
                    }
                } else if (startFlying) {
                    // Without a rider, the flower sinks at a quarter of movingSpeed.
                    rigidbody.velocity = Vector2.down * (movingSpeed / 4) * Time.fixedDeltaTime;
                    GetComponentInParent<Collider2D>().enabled = true;
                }
            } else {
                // Normalised direction gives a constant speed toward the End target, whatever the
                // distance.
                vectorToTarget = (target.transform.position - transform.position).normalized;
                rigidbody.velocity = vectorToTarget * movingSpeed * Time.fixedDeltaTime;
            }
        }
    }

    float maxVelocity = 0;

    void Update() {
    }

    void OnTriggerEnter2D(Collider2D col) {
        if (col.gameObject.tag == "FlowerDeath") {
            Game.LogMessage(this, "OnTriggerEnter2D — " + col.gameObject.name);
            // Each entry starts its own Death coroutine.
            StartCoroutine(Death());
        }
    }

    public void OnCharacterEnters() {
        onFlower = true;
        if (Character.Instance.InBlackWorld) {
            startFlying = true;
        }
    }

    public void OnCharacterExits() {
        onFlower = false;
    }
}
