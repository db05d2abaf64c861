/*
 * Holds an Edge animator, col flag and timing fields; Update does nothing.
 */
using UnityEngine;

public class CheckPointEdge : MonoBehaviour {
	public Animator Edge;
	public bool col;
	float timer = 0.6f;
	float speed = 2.2f;
    void Start () {
	
	}
	
	void Update () {
		if(timer > 0f & col)
		{
		}
	}
}
