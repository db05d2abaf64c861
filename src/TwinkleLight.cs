/*
 * A light that blinks on and off by timer. When the Character touches it while visible, the
 * character is moved into the light's colour world and pushed once. It also loses input and
 * swapping, and the listed platforms' edge colliders are turned off. The static lastTwink keeps
 * the capturing light so that Reset can restore the colliders and swapping and restart the
 * blinking. Input comes back when the character's DeathEvent calls ActivateCharacterControls.
 */
using UnityEngine;

public class TwinkleLight : MonoBehaviour
{
    public Materia.Colour color;
    static TwinkleLight lastTwink;
    [HideInInspector] public bool isActive = false;
    [HideInInspector] public Character character;
    public Platform[] platforms;
    public float lifetime;
    public float unseenTime;
    public bool activity = true;
    public float magnetForceValue;

    public void Start()
    {
        // Waits lifetime when visible, otherwise unseenTime; lifetime 2 and unseenTime 1 give 2 s
        // on and 1 s off, over and over.
        Invoke("SwitchActivity", activity ? lifetime : unseenTime);
    }

    void SwitchActivity()
    {
        activity = !activity;
        GetComponent<MeshRenderer>().enabled = activity;
        GetComponent<PolygonCollider2D>().enabled = activity;
        Invoke("SwitchActivity", activity ? lifetime : unseenTime);
    }

    public static void Reset()
    {
        if (lastTwink != null)
        {
            for (int i = 0; i < lastTwink.platforms.Length; i++)
            {
                lastTwink.platforms[i].gameObject.GetComponent<EdgeCollider2D>().enabled = true;
            }
            lastTwink.isActive = false;
            lastTwink.character.canSwap = true;
            lastTwink.character = null;
            lastTwink.CancelInvoke();
            lastTwink.Start();
            lastTwink = null;
        }
    }


    void MagnetForce()
    {
        float strength = -magnetForceValue; 
        float radius = 5;

        Transform target = transform.GetChild(0).transform;

        Vector3 direction = target.position - character.transform.position;
        // The factor is 1 at the target, 0 at 5 units and negative beyond that. At 3 units it is
        // 0.4, so magnetForceValue 10 gives a force of 12 pointing away from the target.
        float currentStrength = (radius - direction.magnitude) / radius; 
        character.GetComponent<Rigidbody2D>().AddForce((Vector2)(strength * direction * currentStrength));
    }

    public void ActivateCharacterControls()
    {
        Character.Instance.inputFromPlayer = true;
        // Unsubscribing makes the handler run once for each capture.
        Character.Instance.DeathEvent -= ActivateCharacterControls;
    }

    void OnTriggerEnter2D(Collider2D col)
    {
        if (!isActive && col.gameObject.tag == "Character")
        {
            character = col.gameObject.GetComponent<Character>();

            // The world is flipped only when it differs from the light's colour, so the character
            // always ends up in the light's world.
            if (character.InBlackWorld && color == Materia.Colour.WHITE || !character.InBlackWorld && color == Materia.Colour.BLACK)
                character.InBlackWorld = !character.InBlackWorld;

            isActive = true;

            MagnetForce();
            character.inputFromPlayer = false;
            character.DeathEvent += ActivateCharacterControls;
            for (int i = 0; i < platforms.Length; i++)
            {
                platforms[i].gameObject.GetComponent<EdgeCollider2D>().enabled = false;
            }
            lastTwink = this;
            // Stops the blink timer, so the light stays as it is while the character is held.
            CancelInvoke();
            character.canSwap = false;
            if (character.CharacterState != Character.State.DEATH)
            {
                character.CharacterState = Character.State.IDLE;
            }
        }
    }

    /// <summary>
    /// While isActive is set, the guard turns this into a no-op. After Reset clears it, a character
    /// still overlapping is captured again on the next stay.
    /// </summary>
    void OnTriggerStay2D(Collider2D col)
    {
        OnTriggerEnter2D(col);
    }
}
