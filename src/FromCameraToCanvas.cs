/*
 * Places a UI element over the character's on-screen position every frame until N is pressed,
 * which freezes it and resizes it to the target's size.
 */
using UnityEngine;

public class FromCameraToCanvas : MonoBehaviour
{
    public RectTransform obj;
    public Transform target;
    RectTransform canvas;
    bool isFrozen = false;

    void Start()
    {
        canvas = GetComponent<Canvas>().GetComponent<RectTransform>();
    }

    void Update()
    {
        if (Character.Instance != null)
        {
            if (!isFrozen)
            {
                Vector2 ViewportPosition = Character.Instance.mainCamera.GetCamera().WorldToViewportPoint(Character.Instance.transform.position);
                // Viewport coordinates run from 0 to 1, so scaling by the canvas size gives canvas
                // units; e.g. viewport (0.5, 0.25) on a 1920x1080 canvas gives (960, 270),
                // measured from the element's anchor.
                obj.anchoredPosition = new Vector2(ViewportPosition.x * canvas.sizeDelta.x, ViewportPosition.y * canvas.sizeDelta.y);
            }

            if (Input.GetKeyDown(KeyCode.N))
            {
                isFrozen = true;
                Canvas cnvs = GetComponent<Canvas>();
                float koof = Character.Instance.mainCamera.GetCamera().orthographicSize * cnvs.referencePixelsPerUnit * cnvs.scaleFactor / (target.GetComponent<RectTransform>().sizeDelta.x * 2);
                obj.sizeDelta = target.GetComponent<RectTransform>().sizeDelta;
                obj.localScale = Vector3.one * koof;
            }
        }
    }
}
