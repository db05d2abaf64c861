/*
 * Reports the IZENHARD achievement when an object tagged Character enters this trigger.
 */
using UnityEngine;

public class GetIzenhardAchievement : MonoBehaviour
{
	void Start () {
		
	}

	void Update () {
		
	}

    private void OnTriggerEnter2D(Collider2D col)
    {
        if(col.gameObject.CompareTag("Character"))
        {
            GameCenterArchievements.ReportAchievement(GameCenterArchievements.IZENHARD);
        }
    }
}
