/*
 * Changes the main camera while the character is inside this trigger zone. On entry it sets the
 * camera size and, if a target is assigned, points the camera at that target as it glides from the
 * character to this zone. On exit it restores zoom and gives the camera back its earlier target.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.SceneManagement;

public class CameraSizeTrigger : MonoBehaviour
{
    public Transform target;
    private Transform previousTarget;

    public float size = 10;

    public void Create()
    {
        gameObject.AddComponent<BoxCollider2D>().isTrigger = true;
        gameObject.tag = "CamSize";
    }

    void OnTriggerEnter2D(Collider2D col)
    {
        if (col.gameObject.GetComponent<Character>())
        {
            Character.Instance.mainCamera.SetSize(size);

            if (target)
            {
                target.position = Character.Instance.transform.position;
                // The camera's current target is saved before being replaced, so the exit handler
                // can hand it back.
                previousTarget = Character.Instance.mainCamera.target;
                Character.Instance.mainCamera.target = target;
                target.DOMove(transform.position, 2.25f);
            }
        }
    }
    void OnTriggerExit2D(Collider2D col)
    {
        if (col.gameObject.GetComponent<Character>())
        {
            // A negative size skips auto-zoom and passes the negated normal camera size instead.
            if (size >= 0)
                Character.Instance.mainCamera.EnableAutoZoom(true, true);
            else
                Character.Instance.mainCamera.SetSize(-Character.Instance.mainCamera.normalCameraSize);

            if (previousTarget)
            {
                // Damping starts high and eases from 1.15 to 0.15 over two seconds, so the camera
                // swings back to the old target slowly at first.
                Character.Instance.mainCamera.dampTime = 1.15f;
                Character.Instance.mainCamera.target = previousTarget;
                DOTween.To(() => Character.Instance.mainCamera.dampTime, x => Character.Instance.mainCamera.dampTime = x, 0.15f, 2f);
            }
        }
    }
}
