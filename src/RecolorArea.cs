/*
 * While the character stays in this zone, the listed platforms, the background and the character's
 * world are flipped back and forth on a timer. The timer alternates between normalColorTime and
 * inverseColorTime, and an indicator shows each countdown. isInverseColor tracks the current state
 * against the starting colour inBlack. Leaving the zone or respawning stops the timer and,
 * depending on the flags, flips the colours back to the start.
 */
using UnityEngine;

public class RecolorArea : MonoBehaviour
{
    public Transform indicatorPlace;

    public Platform[] platforms;
    public bool onTriggerExitRecolor = false;
    public bool inBlack = false;
    public bool backGroundColorOnExitIsWhite = false;

    bool isInverseColor = false, isAnimate = false;

    RecolorIndicator indicator;

    public float normalColorTime = 5, inverseColorTime = 5;

	// Use this for initialization
	void Start () {
        // With no place assigned, a child at this zone's origin holds the indicator.
        if (!indicatorPlace)
        {
            indicatorPlace = new GameObject("Recolor Indicator").transform;
            indicatorPlace.SetParent(transform);
            indicatorPlace.localPosition = Vector3.zero;
        }
        isInverseColor = inBlack;
        indicator = RecolorIndicator.Create(indicatorPlace, inBlack);
	}

    public void SetDefault()
    {
        Character.Instance.RespawnEvent -= SetDefault;

        indicator.ScaleDown();

        // The condition is true exactly when the current state differs from inBlack, meaning an
        // odd number of flips have happened.
        bool recolor = (isInverseColor && !inBlack) || (!isInverseColor && inBlack);

        if (recolor)
        {
            SingleRecolor();
            // After restoring, the character is forced into the white world, whatever
            // SingleRecolor toggled.
            Character.Instance.InBlackWorld = false;
            indicator.Recolor();
        }
        CancelInvoke();
    }

    void Begin()
    {
        isAnimate = true;
        indicator.Play(normalColorTime, inBlack);
        // Recolor reschedules itself each time, so this starts a chain that only CancelInvoke or
        // clearing isAnimate ends.
        Invoke("Recolor", normalColorTime);
    }

    void OnTriggerEnter2D(Collider2D col)
    {
        if (col.gameObject.tag.Equals("Character"))
        {            
            CancelInvoke();
            Begin();

            // Respawning inside the zone resets it through SetDefault, which also removes this
            // subscription.
            Character.Instance.RespawnEvent += SetDefault;

            indicator.ScaleUp();
        }
    }

    void OnTriggerExit2D(Collider2D col)
    {        
        if (col.gameObject.tag.Equals("Character"))
        {
            isAnimate = false;
            CancelInvoke();

            // Leaving above the collider's top edge (transform y plus half its height) keeps the
            // current colours when backGroundColorOnExitIsWhite is set.
            if(backGroundColorOnExitIsWhite && Character.Instance.transform.position.y > transform.position.y + GetComponent<BoxCollider2D>().size.y/2)
            {
            }
            else if ((!onTriggerExitRecolor && isInverseColor && !inBlack) || (inBlack && !isInverseColor && !onTriggerExitRecolor))
            {
                SingleRecolor();
                indicator.Recolor();
            }

            Character.Instance.RespawnEvent -= SetDefault;

            indicator.ScaleDown();
        }
    }


    void SingleRecolor()
    {
        foreach (Platform p in platforms)
        {
            // A platform carrying its own RecolorIndicator is recoloured through it rather than
            // directly.
            if (p.GetComponent<RecolorIndicator>())
                p.GetComponent<RecolorIndicator>().Recolor();
            else
                p.Recolor();
        }

        Character.Instance.mainCamera.RecolorBackground(backGroundColorOnExitIsWhite);

        // In the CAN_SWAP state, the character's world flag is left as it is.
        if (Character.Instance.CharacterState != Character.State.CAN_SWAP)
            Character.Instance.InBlackWorld = !Character.Instance.InBlackWorld;
            
        isInverseColor = !isInverseColor;
    }

    public void SetDefaultColorOnlyPlatforms()
    {
        // Restores only the platforms: isInverseColor, the background and the character are left
        // untouched.
        bool recolor = (isInverseColor && !inBlack) || (!isInverseColor && inBlack);

        if (recolor)
        {
            foreach (Platform p in platforms)
            {
                if (p.GetComponent<RecolorIndicator>())
                    p.GetComponent<RecolorIndicator>().Recolor();
                else
                    p.Recolor();
            }
        }

    }

    void Recolor()
    {
        // The next wait is picked by the state just entered; for example, after flipping to
        // inverse it waits inverseColorTime.
        if (isAnimate)
        {
            SingleRecolor();
            indicator.Play(isInverseColor ? inverseColorTime : normalColorTime, isInverseColor);
            Invoke("Recolor", isInverseColor ? inverseColorTime : normalColorTime);
        }
    }
}
