/*
 * Streams neighbouring scenes as the player crosses one of two trigger transforms. Crossing
 * triggers[0] loads previousScene and unloads nextScene, and crossing triggers[1] does the
 * reverse. Any other transform changes nothing.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class SceneLoader : MonoBehaviour
{
   public string previousScene;
   public string nextScene;

   public Transform[] triggers;

   public void Crossing(Transform trigger)
   {
        if (trigger == triggers[0])
        {
            // The IsValid checks stop a loaded scene from being loaded twice and skip unloading a
            // scene that is not loaded.
            if (!SceneManager.GetSceneByName(previousScene).IsValid())
                SceneManager.LoadSceneAsync(previousScene, LoadSceneMode.Additive);

            if (SceneManager.GetSceneByName(nextScene).IsValid())
                SceneManager.UnloadScene(nextScene);
        }
        else if (trigger == triggers[1])
        {
            if (!SceneManager.GetSceneByName(nextScene).IsValid())
                SceneManager.LoadSceneAsync(nextScene, LoadSceneMode.Additive);

            if (SceneManager.GetSceneByName(previousScene).IsValid())
                SceneManager.UnloadScene(previousScene);
        }
   }
}
