/*
 * While an object tagged "Character" is inside this zone, the physics step is set to
 * fixedTimestep; on exit, the step read at Start is put back.
 */
using UnityEngine;

public class ChangeFixedTimestepTrigger : MonoBehaviour
{
    public float fixedTimestep = 0.005f;
    private float originalTimestep = TimeUtil.DefaultFixedTimeStep;

    void Start()
    {
        originalTimestep = Time.fixedDeltaTime;
    }

    void OnTriggerEnter2D(Collider2D col)
    {
        if (col.gameObject.tag.Equals("Character"))
            Time.fixedDeltaTime = fixedTimestep;
    }

    void OnTriggerExit2D(Collider2D col)
    {
        if (col.gameObject.tag.Equals("Character"))
            Time.fixedDeltaTime = originalTimestep;
    }
}
