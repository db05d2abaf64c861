/*
 * Maps the game's achievement keys to platform ids and reports each achievement through Unity's
 * Social API at 100 progress. Awake fills the mapping, so a report made before any instance has
 * woken only logs an error. A report is skipped once its mapped id is in reported, and an id is
 * added there only after the platform confirms it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SocialPlatforms;

public class GameCenterArchievements : MonoBehaviour
{
    public const string COLLECT_ALL_SYMBOLS = "collect_all_symbols";
    public const string COLLECT_ALL_DOTS = "collect_all_dots";
    public const string FACEPALM = "facepalm";
    public const string IZENHARD = "izenhard";
    public const string SMART = "smart";
    public const string FINISH_GAME = "finish_game";
    public const string DIE_100_TIMES = "die_100_times";


    /// <summary>
    /// Holds the mapped platform ids, not the keys passed in; ReportAchievement looks up the mapped
    /// id of its key here.
    /// </summary>
    public static HashSet<string> reported = new HashSet<string>();
    private static Dictionary<string,string> idsMapping = new Dictionary<string, string>();

    /// <summary>
    /// While a report still waits for its callback, another call sends it again. A failed report
    /// stays out of reported and can be sent later.
    /// </summary>
    public static void ReportAchievement(string id)
    {
        if(!reported.Contains(idsMapping.ContainsKey(id) ? idsMapping[id] : id))
        {
            if (idsMapping.ContainsKey(id))
            {
                id = idsMapping[id];
                Social.ReportProgress(id, 100, (result) =>
                {
                    Debug.Log((result ? "Reported achievement" : "Failed to report achievement") + " " + id);
                    if (result)
                    {
                        reported.Add(id);
                    }
                });
            }
            else
            {
                Debug.LogError("Missing archievement mapping id: " + id);
            }
        }
    }

	void Start () {
        
    }

    void Awake()
    {
        // The mapping is static, so a second instance starts it anew; Dictionary.Add would throw on
        // the keys already there.
        idsMapping.Clear();
        idsMapping.Add(COLLECT_ALL_SYMBOLS,"YOUR_ACHIEVEMENT_ID_COLLECT_ALL_SYMBOLS");
        idsMapping.Add(COLLECT_ALL_DOTS,"YOUR_ACHIEVEMENT_ID_COLLECT_ALL_DOTS");
        idsMapping.Add(FACEPALM, "YOUR_ACHIEVEMENT_ID_FACEPALM");
        idsMapping.Add(IZENHARD, "YOUR_ACHIEVEMENT_ID_IZENHARD");
        idsMapping.Add(SMART, "YOUR_ACHIEVEMENT_ID_SMART");
        idsMapping.Add(FINISH_GAME, "YOUR_ACHIEVEMENT_ID_FINISH_GAME");
        idsMapping.Add(DIE_100_TIMES, "YOUR_ACHIEVEMENT_ID_DIE_100_TIMES");
    }

    /// <summary>
    /// Clears only the local record, so achievements already sent can be reported again.
    /// </summary>
    public void ResetArchievements()
    {
        reported.Clear();
    }
}
