using UnityEngine;

public class ParticleAppear : MonoBehaviour
{
	void OnBecameInvisible()
	{
		// Stops drawing off-screen particles until they come back into view.
		GetComponent<ParticleRenderer>().enabled = false;
		Debug.Log("No");
	}

	void OnBecameVisible()
	{
		Debug.Log("Yes");
		GetComponent<ParticleRenderer>().enabled = true;
	}
}
