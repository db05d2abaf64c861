/*
 * Component with empty Start and Update; it has no effect.
 */
using UnityEngine;

public class EnvironmentControl : MonoBehaviour {

	void Start () {
		
	}
	
	void Update () {
		
	}
}
