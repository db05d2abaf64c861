/*
 * Shows the signed-in message and the achievements button, or the signed-out message, according to
 * the local user's authentication. It also opens the achievements screen, signing in first when
 * needed.
 */
using UnityEngine;
using UnityEngine.SocialPlatforms;
using UnityEngine.UI;

public class GameCenterTab : MonoBehaviour
{
    public GameObject authentificatedMessage;
    public GameObject openGameCenterButton;
    public GameObject notAuthentificatedMessage;

	void Start () {
        UpdateTab();
    }

    void Update () {
		
	}

    /// <summary>
    /// Refreshed in Start and after a sign-in through ShowGameCenter.
    /// </summary>
    public void UpdateTab()
    {
        // The button is shown only together with the signed-in message.
        if (Social.localUser.authenticated)
        {
            authentificatedMessage.SetActive(true);
            openGameCenterButton.SetActive(true);
            notAuthentificatedMessage.SetActive(false);
        }
        else
        {
            authentificatedMessage.SetActive(false);
            openGameCenterButton.SetActive(false);
            notAuthentificatedMessage.SetActive(true);
        }
    }

    public void ShowGameCenter()
    {
        if (Social.localUser.authenticated)
        {
            Social.ShowAchievementsUI();
        }
        else
        {
            // After a failed sign-in nothing changes, and the tab keeps its signed-out state.
            Social.localUser.Authenticate((bool success) => {
                if (success)
                {
                    UpdateTab();
                    Social.ShowAchievementsUI();
                }
            });
        }
    }
}
