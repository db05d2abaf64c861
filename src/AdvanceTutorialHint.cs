/*
 * When the character enters, reports the "facepalm" achievement, shows the hint that Start hid and
 * deactivates this trigger object.
 */
using UnityEngine;

public class AdvanceTutorialHint : MonoBehaviour {

    public GameObject enableHint;

    void Start () {
        enableHint.SetActive(false);
    }

    void OnTriggerEnter2D(Collider2D col)
    {
        if (col.gameObject.tag == "Character")
        {
            GameCenterArchievements.ReportAchievement("facepalm");

            enableHint.SetActive(true);
            gameObject.SetActive(false);
        }
    }

}
