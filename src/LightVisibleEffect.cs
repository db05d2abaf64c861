using UnityEngine;
using UnityEngine.SceneManagement;

public class LightVisibleEffect : MonoBehaviour {

	public float speed;
	public float timer; // Period time to change direction of scale
    float speed_;
    float timer_;
    Vector3 startScale;
    void Scale()
    {
        // Lerp by deltaTime eases speed a little toward zero; it does not add up from frame to
        // frame.
        speed_ = Mathf.Lerp(speed, 0, Time.deltaTime);
        transform.localScale += Vector3.one * speed_ * Time.deltaTime;
        TimeToChangeDirection();
    }
    void TimeToChangeDirection()
    {
        timer_ -= Time.deltaTime;
        if (timer_ < 0)
        {
            // Snaps back to the start scale every timer seconds, which makes the pulse.
            transform.localScale = startScale;
            timer_ = timer;
        }
    }

    // Use this for initializatio
    void Start () {
        startScale = transform.localScale;
        timer_ = timer;
        speed_ = speed;
	}
	
	// Update is called once per frame
	void Update () {
        Scale();
	}
}
