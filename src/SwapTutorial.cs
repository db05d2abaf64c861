/*
 * After the character enters, counts down timeToWaitSwap seconds of scaled time and then shows the
 * tap hint. A touch swap at any moment hides the hint and deactivates this object.
 */
using UnityEngine;

public class SwapTutorial : MonoBehaviour {

    private float timer_;
    private bool startTimer = false;
    public Character characterScript;
    public float timeToWaitSwap;
    public GameObject tapHint;

    // Use this for initialization
    void Start () {
        timer_ = timeToWaitSwap;
        tapHint.SetActive(false);
    }

    void OnTriggerEnter2D(Collider2D col)
    {
        if (col.gameObject.tag == "Character")
        {
            startTimer = true;
        }

    }
	
	// Update is called once per frame
	void Update () {
	    
        // The timer_ > 0 guard stops the countdown once it expires, so the hint is switched on
        // once.
        if(startTimer && timer_ > 0)
        {
            timer_ -= Time.deltaTime;
            if(timer_ <= 0)
            {
                tapHint.SetActive(true);

            }
        }
        // Checked every frame, even before the character enters, so an early swap also ends this
        // step.
        if (characterScript.TouchSwap())
        {
            timer_ = 0;
            tapHint.SetActive(false);
            gameObject.SetActive(false);
        }
    }
}
