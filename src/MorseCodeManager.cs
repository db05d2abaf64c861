/*
 * Tracks which collectible dots of the current level and chapter have been picked up. The dots are
 * this object's children, and child i maps to bit i of an int that DataManager stores per level
 * and chapter. Start hides children whose bit is already set, and CollectDot sets the bit for a
 * picked dot and writes the mask back.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using DG.Tweening;

public class MorseCodeManager : MonoBehaviour
{
    public Transform dotsParent;

    public Vector3 visiblePosition;
    public Vector3 hiddenPosition;
    bool isVisibleDotsPanel = false;

    /*Singleton*/
    private static MorseCodeManager instance;

    public static MorseCodeManager Instance
    {
        get { return instance; }
    }

    public int TotalCount
    {
        get
        {
            return transform.childCount;
        }
    }

    void Awake()
    {
        instance = this;
    }

    void Start()
    {
        if (!DataManager.IsInitialized)
            DataManager.Init();

        HideCollectedDots();
    }

    void HideCollectedDots()
    {
        int dots = DataManager.GetDotsBitcode(CheckpointManager.Instance.chapterInfo.levelNumber, CheckpointManager.Instance.chapterInfo.chapterNumber);

        // Zero means nothing has been collected yet.
        if (dots > 0)
        {
            string bitcode = ConvertToBitcode(dots);

            for (int i = 0; i < bitcode.Length; i++)
            {
                if (i >= transform.childCount)
                    break;

                // Reads the string from its right end, so i is the bit number; for example, mask 5
                // (...0101) hides children 0 and 2.
                if (bitcode[bitcode.Length - 1 - i].Equals('1'))
                    transform.GetChild(i).gameObject.SetActive(false);
            }
        }
    }

    public void CollectDot(Transform dot)
    {
        // A transform that is not a direct child matches nothing and saves nothing.
        for (int i = 0; i < TotalCount; i++)
            if (transform.GetChild(i).Equals(dot))
            {
                SaveData(i);
                break;
            }
    }

    public static int GetDotsCount(int number)
    {
        string bitcode = ConvertToBitcode(number);

        int count = 0;

        // Counts the set bits; for example, 5 gives 2.
        for (int i = 0; i < bitcode.Length; i++)
            count += (bitcode[i] != '0') ? 1 : 0;

        return count;
    }

    public static string ConvertToBitcode(int number)
    {
        string bitcode = System.Convert.ToString(number, 2);

        // Pads on the left with '0' to 32 characters, so every bit position has a character;
        // negative values already come out as 32 bits.
        if(string.IsNullOrEmpty(bitcode) || bitcode.Length < 32)
        {
            char[] padding = new char[32 - (bitcode.Length)];
           
            for (int i = 0; i < padding.Length; i++)
                padding[i] = '0';

            bitcode = new string(padding) + bitcode;
        }

        return bitcode;
    }

    public static int ConvertToInteger(string bitcode)
    {
        return System.Convert.ToInt32(bitcode, 2);
    }

    void SetBit(ref string bitcode, int position, bool one = true)
    {
        char[] bits = bitcode.ToCharArray();
        // Position counts from the right and must lie between 0 and 31, so a dot index of 32 or
        // more is out of range.
        bits[(bits.Length - 1) - position] = one ? '1' : '0';
        bitcode = new string(bits);
    }

    void SaveData(int dotIndex)
    {
        // Reads the stored mask, sets one bit, and saves it again; for example, mask 5 with dot 1
        // becomes 7.
        int currentDotsBitcode = DataManager.GetDotsBitcode(CheckpointManager.Instance.chapterInfo.levelNumber, CheckpointManager.Instance.chapterInfo.chapterNumber);

        string bitcode = ConvertToBitcode(currentDotsBitcode);

        SetBit(ref bitcode, dotIndex);

        int newDotsBitcode = ConvertToInteger(bitcode);

        DataManager.CollectDot(CheckpointManager.Instance.chapterInfo.levelNumber, CheckpointManager.Instance.chapterInfo.chapterNumber, newDotsBitcode);
    }
}
