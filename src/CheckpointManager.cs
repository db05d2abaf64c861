/*
 * Tracks the current chapter scene's checkpoints and the furthest one reached, and raises unlocked
 * progress in DataManager when a chapter ends. Awake registers the singleton, collects child
 * transforms as checkpoints and derives zero-based level and chapter numbers from the scene name;
 * Start then places the character at the saved checkpoint. SaveProgress only moves the saved index
 * forward, and FinishChapter sets the JustOpened flags for other code to read.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class CheckpointManager : MonoBehaviour {
    private static CheckpointManager instance;

    public ChapterInfo chapterInfo;

    private bool justOpenedNewLevel;
    public bool JustOpenedNewLevel {
        get { return justOpenedNewLevel; }
    }

    private bool justOpenedNewChapter;
    public bool JustOpenedNewChapter {
        get { return justOpenedNewChapter; }
    }

    private int lastCheckpoint;
    public int LastCheckpoint {
        get { return lastCheckpoint; }
        set {
            // Clamps to 0..Count-1; while the list is missing or empty only the lower bound
            // applies.
            lastCheckpoint = value; if (lastCheckpoint < 0) { lastCheckpoint = 0; }
            else if (checkpoints != null && checkpoints.Count > 0 && lastCheckpoint >= checkpoints.Count) { lastCheckpoint = checkpoints.Count - 1; }
        }
    }

    private List<Transform> checkpoints;

    public static CheckpointManager Instance {
        get { return instance; }
    }

    public struct ChapterInfo {
        public int levelNumber;
        public int chapterNumber;
    }

    private bool IsLastPlayedChapter {
        get { return (DataManager.containedData.lastLevel == chapterInfo.levelNumber && DataManager.containedData.lastChapter == chapterInfo.chapterNumber); }
    }

    void Awake() {
        instance = this;

        // GetComponentsInChildren lists this object's own transform first, so index 0 is dropped;
        // Uroboros Checkpoint children go too, and the rest keep hierarchy order as indices.
        checkpoints = new List<Transform>(GetComponentsInChildren<Transform>());
        checkpoints.RemoveAt(0);
        checkpoints.RemoveAll(checkpoint => checkpoint.name.Equals("Uroboros Checkpoint"));
        if (gameObject.scene.name == "End") {
            chapterInfo.levelNumber = 9;
            chapterInfo.chapterNumber = 2;
        }
        else {
            try {
                int splitIndex = gameObject.scene.name.IndexOf('.');
                // Chapter_3.2 gives level 2 and chapter 1: the digits between Chapter_ and the
                // dot, then after it, minus one. A name without a dot or with non-digits throws
                // and is logged, and any number already parsed keeps its value.
                chapterInfo.levelNumber = Int32.Parse(new string(gameObject.scene.name.ToCharArray(), "Chapter_".Length, splitIndex - "Chapter_".Length)) - 1;
                chapterInfo.chapterNumber = Int32.Parse(new string(gameObject.scene.name.ToCharArray(), splitIndex + 1, gameObject.scene.name.Length - (splitIndex + 1))) - 1;
            }
            catch { Debug.LogError("Cannot parse scene name to get level and chapter indices!"); }
        }
        lastCheckpoint = 0;
    }

    void Start() {
        // Awake reset lastCheckpoint to 0, so this is the first checkpoint unless it was changed
        // before Start.
        Character.Instance.SetPosition(checkpoints[lastCheckpoint].position);

        GameObject symbolsGameObject = GameObject.FindGameObjectWithTag("Symbols");
        if (symbolsGameObject && !Character.Instance.inFinal) {
            // Symbols stay active only while this chapter's symbol isn't recorded as collected.
            symbolsGameObject.SetActive(!DataManager.GetSymbol(chapterInfo.levelNumber, chapterInfo.chapterNumber));
        }
    }

    public Transform GetLastCheckpointTransform() {
        return GetCheckpointTransform(lastCheckpoint);
    }

    public int GetCheckpointIndex(Transform checkpoint) {
        return checkpoints.IndexOf(checkpoint);
    }

    public Transform GetCheckpointTransform(int index) {
        if (index >= checkpoints.Count) { index = checkpoints.Count - 1; }
        else if (index < 0) { index = 0; }
        return checkpoints[index];
    }

    public static void FinishChapter() {
        if (instance.chapterInfo.levelNumber == 1 && instance.chapterInfo.chapterNumber == 0 && !AltTutorialController.enabledTutorialHint
            && DataManager.containedData.maxAvailableLevel == 1 && DataManager.containedData.maxAvailableChapter == 0) {
            GameCenterArchievements.ReportAchievement("smart");
        }

        instance.justOpenedNewLevel = false;
        instance.justOpenedNewChapter = false;
        // The final level only raises justOpenedNewLevel; nothing is unlocked.
        if (instance.chapterInfo.levelNumber == DataManager.LevelsCount - 1) {
            instance.justOpenedNewLevel = true;
        }
        else if (DataManager.containedData.lastChapter == DataManager.ChaptersPerLevel - 1) {
            if (instance.chapterInfo.levelNumber == DataManager.containedData.lastLevel && DataManager.containedData.lastLevel == DataManager.containedData.maxAvailableLevel) {
                DataManager.containedData.maxAvailableLevel++;
                DataManager.containedData.maxAvailableChapter = 0;
                Spiral.Instance.UpdateLockedStateForButtons();
                instance.justOpenedNewLevel = true;
            }
        }
        else if (instance.chapterInfo.levelNumber == DataManager.containedData.lastLevel
                 && DataManager.containedData.lastLevel == DataManager.containedData.maxAvailableLevel
                 && DataManager.containedData.lastChapter == DataManager.containedData.maxAvailableChapter) {
            DataManager.containedData.maxAvailableChapter++;
            instance.justOpenedNewChapter = true;
        }
    }

    public static void SaveProgress(Transform checkpoint) {
        int index = Instance.GetCheckpointIndex(checkpoint);
        // Transforms not in the list give -1 and are ignored.
        if (index >= 0) { SaveProgress(index); }
    }

    public static void SaveProgress(int checkpoint) {
        // Keeps the furthest checkpoint: with 3 saved, reaching 1 leaves 3.
        if (instance != null) { Instance.lastCheckpoint = Math.Max(Instance.lastCheckpoint, checkpoint); }
    }
}
