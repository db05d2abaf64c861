/*
 * When an object tagged Character enters, its player input is switched off. Once rayLifeTime
 * seconds have passed since then, the ray is hidden, input is given back, and this collider and
 * this component are disabled.
 */
using UnityEngine;

public class RayOfLightAppearing : MonoBehaviour
{
    public GameObject rayOfLight;
    public float rayLifeTime = 1f;

    public float time = 4;
    private Character character_;
    private bool ovoInRay = false;

    private void rayDownTransform()
    {
        time -= Time.deltaTime;
        if (time > 0)
            rayOfLight.transform.Translate(Vector2.down * 5f * Time.deltaTime);
    }

    void Start()
    {
    }

    void Update()
    {
        // ovoInRay is never reset, so the countdown goes on even after the character leaves the
        // trigger.
        if (ovoInRay && rayLifeTime > 0)
            rayLifeTime -= Time.deltaTime;
        if (rayLifeTime < 0)
        {
            rayOfLight.SetActive(false);
            character_.inputFromPlayer = true;
            GetComponent<Collider2D>().enabled = false;
            GetComponent<RayOfLightAppearing>().enabled = false;
        }
    }

    void OnTriggerEnter2D(Collider2D col)
    {
        if (col.gameObject.tag.Equals("Character"))
        {
            ovoInRay = true;
            character_ = col.gameObject.GetComponent<Character>();
            character_.inputFromPlayer = false;
        }
    }


}
