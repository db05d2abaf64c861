/*
 * A MonoBehaviour with empty Start and Update, which adds no behaviour.
 */
using UnityEngine;

public class ControlsAnimation:MonoBehaviour
{
    	void Start () {
	}
	
	void Update () {
	}
}
