/*
 * When the character enters this zone, the view is turned upside down and controls may be
 * inverted; when it leaves, both are put back. The turn is done either by rotating the camera 180
 * degrees about its forward axis or, with camScaleEffect, by setting the camera size to the
 * negated normal size at a custom zoom speed. Input can be blocked for rotateTime while the turn
 * plays.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using DG.Tweening;

public class RotateCameraTrigger : MonoBehaviour
{
    public bool disableControlWhileRotate;
    public bool camScaleEffect;
    public float rotateTime = 1;
    public bool inverseControl = true;
    public float cameraZoomSpeed = 1;

    void ResetCamSpeed()
    {
        Character.Instance.mainCamera.ResetCameraZoomSpeed();
    }

    void OnTriggerEnter2D(Collider2D col)
    {
        if (col.gameObject.tag.Equals("Character"))
        {
            if (camScaleEffect)
            {
                Character.Instance.mainCamera.cameraZoomInSpeed = Character.Instance.mainCamera.cameraZoomOutSpeed = cameraZoomSpeed;
                // The zoom speeds stay changed only until ResetCamSpeed runs rotateTime seconds
                // later.
                Character.Instance.mainCamera.SetSize(-Character.Instance.mainCamera.normalCameraSize, cameraZoomSpeed);
                Invoke("ResetCamSpeed", rotateTime);
            }
            else
                Character.Instance.mainCamera.transform.DORotate(Vector3.forward * 180, rotateTime);

            Character.Instance.inverseControl = inverseControl;

            if (disableControlWhileRotate)
            {
                Character.Instance.inputFromPlayer = false;

                // Exit does not touch inputFromPlayer, so control comes back only through this
                // delayed call.
                Invoke("ActivateControl", rotateTime);
            }
        }
    }

    void ActivateControl()
    {
        Character.Instance.inputFromPlayer = true;
    }

    void OnTriggerExit2D(Collider2D col)
    {
        // A tagged collider must also carry a Character component; when its exit comes from a
        // respawn, none of the restoration below runs.
        if (col.gameObject.tag.Equals("Character") && !col.gameObject.GetComponent<Character>().isRespawned)
        {
            if (camScaleEffect)
            {
                Character.Instance.mainCamera.cameraZoomInSpeed = Character.Instance.mainCamera.cameraZoomOutSpeed = cameraZoomSpeed;
                Character.Instance.mainCamera.SetSize(Character.Instance.mainCamera.normalCameraSize, cameraZoomSpeed);
                Invoke("ResetCamSpeed", rotateTime);
            }
            else
                Character.Instance.mainCamera.transform.DORotate(Vector3.zero, rotateTime);

            Character.Instance.inverseControl = false;
        }
    }
}
