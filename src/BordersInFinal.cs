/*
 * Each physics step, moves the left and right border objects horizontally to the world x of the
 * camera's left and right screen edges, keeping their own y and z.
 */
using UnityEngine;

public class BordersInFinal : MonoBehaviour
{

    public Transform leftBorder;
    public Transform rightBorder;

    private Camera camera;

    void Start ()
    {
        camera = GetComponent<Camera>();
    }
	
	void FixedUpdate () {
        Vector3 leftTransform = camera.ScreenToWorldPoint(Vector3.zero);
        Vector3 rightTransform = camera.ScreenToWorldPoint(Vector3.right * camera.pixelWidth);

        leftBorder.position = new Vector3(leftTransform.x, leftBorder.position.y, leftBorder.position.z);
        rightBorder.position = new Vector3(rightTransform.x, rightBorder.position.y, rightBorder.position.z);
    }
}
