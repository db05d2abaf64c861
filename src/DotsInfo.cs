using UnityEngine;

/// <summary>
/// Scene-side table of the dot pattern per chapter, indexed as level * DataManager.ChaptersPerLevel + chapter.
/// </summary>
public class DotsInfo : MonoBehaviour
{

    [HideInInspector]
    public int[] dotsCount;

    /// <summary>
    /// levels*chapters length
    /// </summary>
    public string[] dotsCodes;

    private static DotsInfo instance;

    public static DotsInfo Instance
    {
        get { return instance; }
    }

    // Use this for initialization
    void Awake()
    {
        instance = this;
        // The dot count of each chapter is the length of its code string, e.g. "1011" gives 4
        // dots.
        dotsCount = new int[dotsCodes.Length];
        for (int i = 0; i < dotsCodes.Length; i++)
        {
            dotsCount[i] = dotsCodes[i].Length;
        }
    }
}
