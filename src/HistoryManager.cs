/*
 * Shows a chapter's story text in pages of up to three lines, moving one line per next or previous
 * call.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class HistoryManager:MonoBehaviour
{
    public static HistoryManager Instance { get; private set; }

	public Text textBlock;
    public Text pageNumber;

    [Serializable]
    public struct LevelHistory
    {
        public string[] firstChapter;
        public string[] secondChapter;
        public string[] thirdChapter;

        /// <summary>
        /// Maps chapters 0 to 2 to their line arrays and returns null for any other index.
        /// </summary>
        public string[] this[int index]
        {
            get
            {
                switch (index)
                {
                    case 0:
                        return firstChapter;

                    case 1:
                        return secondChapter;

                    case 2:
                        return thirdChapter;

                    default:
                        return null;
                }
            }
        }
    }

    [SerializeField]
    public List<LevelHistory> allHistory;

    private int currentLevel;
    private int currentChapter;
    private int currentPage;

    private void Awake()
    {
        Instance = this;
		textBlock.enabled = false;
    }

    public void ShowMessage(int level, int chapter)
    {
        currentLevel = level;
        currentChapter = chapter;
        currentPage = 0;
        ShowPage();
    }

    /// <summary>
    /// Shows three lines from currentPage on, or as many as the chapter still has.
    /// </summary>
    private void ShowPage()
    {
        string[] lines = allHistory[currentLevel][currentChapter];
        textBlock.text = string.Join("\n", lines, currentPage, Math.Min(3, lines.Length - currentPage));
    }

    /// <summary>
    /// Steps one line at a time, so the new view overlaps the last one. With 5 lines the highest
    /// page is 4, which shows a single line.
    /// </summary>
    public void ShowNextPage()
    {
        // Clamps the page to the last line.
        if ((currentPage += 1) >= allHistory[currentLevel][currentChapter].Length)
        {
            currentPage--;
        }
        ShowPage();
    }

    /// <summary>
    /// Steps back one line and stays at 0 at the start.
    /// </summary>
    public void ShowPreviousPage()
    {
        if ((currentPage -= 1) < 0)
        {
            currentPage++;
        }
        ShowPage();
    }
}
