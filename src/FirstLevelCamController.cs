/*
 * Keeps the first level's camera from scrolling left of where it started, and blocks swapping near
 * that edge. Awake builds a NO_SWAP Border object whose tall collider ends at its origin, then
 * moves this object under it. FixedUpdate places the border at the screen's left edge while that
 * edge is left of the starting x. Inside this object's 8-unit-wide trigger, which reaches left
 * from the border, the character's canSwap is false.
 */
using System;
using UnityEngine;

public class FirstLevelCamController : MonoBehaviour
{
    public Camera camera;
    public Character character;

    private float startX;
    private Vector3 newPos;

    private GameObject border = null;

    private void Awake()
    {
        border =  new GameObject("Border");
        border.AddComponent<Platform>().Type = Platform.PlatformType.NO_SWAP;
        var borderCol = border.AddComponent<BoxCollider2D>();
        borderCol.size = new Vector2(1, 100);
        borderCol.offset = new Vector2(-0.5f, 0);
        startX = camera.transform.position.x;
        border.transform.parent = transform.parent;
        transform.parent = border.transform;
        transform.localPosition = Vector3.zero;

        GetComponent<BoxCollider2D>().size = new Vector2(8, 32);
        GetComponent<BoxCollider2D>().offset = new Vector2(-4, 0);
    }

    private void OnTriggerExit2D(Collider2D col)
    {
        if (col.gameObject.tag == "Character")
        {
            character.canSwap = true;
        }
    }

    void Start ()
	{
	    camera.GetComponent<MainCamera>().PositionChanged += () =>
	    {
            // This runs after every MainCamera move, so the view is pulled back whenever it would
            // go left of startX.
            if (camera.transform.position.x < startX)
			    camera.transform.position = new Vector3(startX, camera.transform.position.y, camera.transform.position.z);
        };
    }

    private void OnDestroy()
    {
        GameObject.Destroy(border);
    }

    void OnTriggerEnter2D (Collider2D col) {
        if (col.gameObject.tag == "Character")
        {
            character.canSwap = false;
        }
    }

    private void FixedUpdate()
    {
        newPos = camera.ScreenToWorldPoint(Vector3.up * camera.pixelHeight * 0.5f);
        if (newPos.x < startX)
        {
            border.transform.position = newPos;
        }
    }
}
