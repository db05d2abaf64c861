/*
 * Replays a scripted sequence of LEFT, RIGHT and NONE actions. Activate starts it; each
 * UpdateAction sets currentAction from intervals and schedules itself after that entry's time.
 * After the last entry it goes back to NONE and index 0 and calls tutorial.DeactivateDuplicate.
 * Tutorial sets the tutorial field and reads currentAction every frame.
 */
using UnityEngine;
using System;

public class CharacterHandController : MonoBehaviour {
    
    [HideInInspector]
    public Tutorial tutorial;

    [Serializable]
    public struct ControlPoint
    {
        public ControlType type;
        public float time;
    }

    public enum ControlType { LEFT, RIGHT, NONE }
    [SerializeField]
    public ControlPoint[] intervals;
    private int currentActionIndex = 0;
    public ControlType currentAction = ControlType.NONE;

    public void Activate()
    {
        UpdateAction();
    }

    public void Deactivate()
    {
        tutorial.DeactivateDuplicate();
    }

    private void UpdateAction()
    {
        // For example, with entries (RIGHT, 1 s) and (LEFT, 0.5 s), RIGHT holds for 1 s, LEFT for
        // 0.5 s, and then this branch ends the replay; an empty array ends it at once.
        if (currentActionIndex >= intervals.Length)
        {
            currentActionIndex = 0;
            currentAction = ControlType.NONE;
            Deactivate();
            CancelInvoke();
            return;
        }
        currentAction = intervals[currentActionIndex].type;
        Invoke("UpdateAction", intervals[currentActionIndex].time);
        currentActionIndex++;
    }
}
