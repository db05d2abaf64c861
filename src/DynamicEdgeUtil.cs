/*
 * Switches the sibling Platform between preset edge colliders and rotations: setting Current caps
 * the index at the last entry, logs the value, and assigns that entry's edge to platform.other and
 * its angle as local rotation.
 */
using UnityEngine;

public class DynamicEdgeUtil : MonoBehaviour {
    [System.Serializable]
    public struct Iteration
    {
        public EdgeCollider2D edge;
        public Vector3 angle;
    }


    [SerializeField]
    public Iteration[] iter;
    Platform platform;

    int current;
    public int Current
    {
        get { return current; }
        set
        {
            current = value;
            if(current >= iter.Length)
            {
                current = iter.Length - 1;
            }
            Debug.LogWarning(value);
            platform.other = iter[current].edge;
            platform.transform.localEulerAngles = iter[current].angle;
        }
    }

	void Start () {
        platform = GetComponent<Platform>();
	}
}
