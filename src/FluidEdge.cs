/*
 * Switches between the listed platforms' own edge colliders and a series of timed edges. The times
 * and edges lists run in parallel. Move enables the edge whose time is the latest one not after
 * the given time, but only while that time lies inside the span of times.
 */
using System.Collections.Generic;
using UnityEngine;

public class FluidEdge : MonoBehaviour
{
    public List<Platform> platforms;

    public List<EdgeCollider2D> edges;
    public List<float> times;

    public bool IsFluid(float time)
    {
        // Both bounds are inclusive, and times must hold at least one entry.
        if (time >= times[0] && time <= times[times.Count - 1])
            return true;

        return false;
    }

    /// <summary>
    /// Scans forward and stops at the first later time. For example, times {0, 1, 3} with time 2
    /// gives index 1, and any time before times[1] gives 0.
    /// </summary>
    public int GetEdgeIndex(float time)
    {
        int index = 0;

        for (int i = 1; i < times.Count; i++)
        {
            if (time >= times[i])
                index = i;
            else
                break;
        }

        return index;
    }

    public bool Exists(Platform platform)
    {
        foreach (Platform p in platforms)
            if (platform == p)
                return true;

        return false;
    }

    public void Move(float time)
    {
        if (IsFluid(time))
        {
            // The chosen edge is stored on this object's Platform so that the next call can switch
            // it off first.
            Platform p = GetComponent<Platform>();

            if (p.lastActiveEdge != null && p.lastActiveEdge.enabled)
                p.lastActiveEdge.enabled = false;

            foreach (Platform platform in platforms)
                platform.edge.enabled = false;

            (p.lastActiveEdge = edges[GetEdgeIndex(time)]).enabled = true;
        }
        else
        {
            // Outside the span, every platform gets its own edge back and its last timed edge is
            // switched off.
            foreach (Platform p in platforms)
            {
                p.edge.enabled = true;

                if (p.lastActiveEdge != null && p.lastActiveEdge.enabled)
                    p.lastActiveEdge.enabled = false;
            }
        }
    }

    // Use this for initialization
    void Start () { }

	// Update is called once per frame
	void Update () { }
}
