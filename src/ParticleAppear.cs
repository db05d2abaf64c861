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

	void Update()
	{
		// A disabled renderer gets no OnBecameVisible, so its coming back into view is looked for here.
		if (GetComponent<ParticleRenderer>().enabled)
			return;
		Vector3 view = Camera.main.WorldToViewportPoint(transform.position);
		if (view.x >= 0 && view.x <= 1 && view.y >= 0 && view.y <= 1)
			OnBecameVisible();
	}
}
