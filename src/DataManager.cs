/*
 * Keeps the player's settings, progress and collectibles in one XML file under the persistent data
 * path, and mirrors them in static fields. Init loads the file, or creates it if it is missing.
 * ParseXmlDocument then copies the file into containedData and into the dots, symbols and
 * history-button arrays, and callers read and change those fields. Changes reach disk only in two
 * steps: UpdateCollectibles writes the arrays back into the XML tree, and UpdateLocalDataFile or
 * Save write the settings and the file. The collect methods do both steps. Init has to run before
 * most other members, because the accessors index arrays that only parsing creates.
 */
using System;
using System.Globalization;
using System.Xml;
using System.IO;
using UnityEngine;

public static class DataManager {

	/// <summary>
	/// Level index LevelsCount - 1, here 9, is the last level. The dot and symbol totals below
	/// leave it out, and it needs only one symbol.
	/// </summary>
	public static readonly int LevelsCount = 10;
	public static readonly int ChaptersPerLevel = 3;

	/// <summary>
	/// The parsed file. ParseXmlDocument reads from it, and UpdateCollectibles and
	/// UpdateLocalDataFile write into it before Save writes it to DataPath.
	/// </summary>
	private static XmlDocument xmlDocument;
	/// <summary>
	/// Set at the end of Init, so later Init calls do nothing. ReInit clears it to force a reload.
	/// </summary>
	private static bool isInitialized = false;

    // public access
	public static event Action InitEvent = () => {return;};
	/// <summary>
	/// Settings and progress parsed from the file. Callers change this struct field in place, and
	/// the change is kept only once UpdateLocalDataFile has run.
	/// </summary>
	public static DataContainer containedData;
	/// <summary>
	/// Flat array indexed as level * ChaptersPerLevel + chapter. Null unless a
	/// DotsInfo instance existed when Init ran.
	/// </summary>
	public static int[] maxDotsCount;
	
    /// <summary>
    /// One entry per level, each holding one bitcode per chapter. A chapter's collected dots are
    /// counted from its bitcode by MorseCodeManager.GetDotsCount.
    /// </summary>
    private static CollectibleDots[] dots;
	public struct CollectibleDots {
		public int[] bitcodes;
	}

	/// <summary>
	/// One entry per level, each holding one collected flag per chapter.
	/// </summary>
	private static CollectibleSymbols[] symbols;
    public struct CollectibleSymbols {
        public bool[] isCollected;
    }

    /// <summary>
    /// One entry per level with one flag per chapter. It is parsed and written together with the
    /// dots and symbols.
    /// </summary>
    public static HistoryButton[] isPressedHistoryButton;
	
	/// <summary>
	/// Mirrors the file's single-value elements. previousMaxAvailableChapter has no element of its
	/// own and is set to maxAvailableChapter on each parse.
	/// </summary>
	public struct DataContainer {
		public float musicVolume;
		public float effectsVolume;
		public int controls;
		public bool isFirstGameLaunch;
		public bool isGameFinished;
		public bool wasZoomUsed;
		public bool wasBackButtonOnLevelPreviewPressed;
		public bool isDebug;
		public int maxAvailableLevel;
		public int maxAvailableChapter;
		public int previousMaxAvailableChapter;
		public int lastLevel;
		public int lastChapter;
		public int lastCheckpoint;
		public int deathCount;
	}

	public struct HistoryButton {
		public bool[] isPressed;
	}

    public static bool IsInitialized {
        get { return isInitialized; }
    }

	/// <summary>
	/// The Data folder under persistentDataPath has to exist before the first save, so Init and
	/// ClearData create it.
	/// </summary>
	public static string DataPath {
		get { return Path.Combine(Application.persistentDataPath, "Data/data.xml"); }
	}

    /// <summary>
    /// Counts the true flags of one level, which gives 0 to 3 with three chapters.
    /// </summary>
    public static int GetSymbolsCount(int level)
    {
        int count = 0;
        foreach (bool collected in symbols[level].isCollected)
        {
            count += collected ? 1 : 0;
        }

        return count;
    }

    /// <summary>
    /// The number of symbols IsAllSymbolsCollected expects: 3 for levels 0 to 8 and 1 for level 9.
    /// </summary>
    public static int SymbolsPerLevel(int level)
    {
        if (level == LevelsCount - 1)
        {
            return 1; // magic needs 1 symbol for the last level
        }
        return 3;
    }
    public static bool IsAllSymbolsCollected(int level)
    {
        return GetSymbolsCount(level) == SymbolsPerLevel(level);
    }

    /// <summary>
    /// Checks levels 0 to 8 only and stops at the first incomplete one.
    /// </summary>
    public static bool IsAllSymbolsAllLevelsCollected()
    {
        for (int i = 0; i < LevelsCount - 1; i++)
        {
            if (!IsAllSymbolsCollected(i))
            {
                return false;
            }
        }

        return true;
    }

    public static bool GetSymbol(int level, int chapter)
    {
        return symbols[level].isCollected[chapter];
    }

    /// <summary>
    /// Adds up the dot counts of every chapter of the level, each taken from its bitcode by
    /// MorseCodeManager.GetDotsCount.
    /// </summary>
    public static int GetDotsSum(int level)
    {
        if (level == LevelsCount - 1)
        {
            return 0; // magic
        }

        int total = 0;
        for (int i = 0; i < dots[level].bitcodes.Length; i++)
        {
            total += MorseCodeManager.GetDotsCount(dots[level].bitcodes[i]);
        }

        return total;
    }

	/// <summary>
	/// Compares the dots in the chapter's bitcode with the scene's count for that chapter.
	/// maxDotsCount must be set, so a DotsInfo must have existed when Init ran. For level 2,
	/// chapter 1 the flat index is 2 * 3 + 1 = 7.
	/// </summary>
	public static bool IsCollectedAllDotsForChapter(int level, int chapter) {

        if (level == LevelsCount - 1)
        {
            return true; // no dots on magic level
        }

		int currentDotsCount = MorseCodeManager.GetDotsCount (GetDotsBitcode(level, chapter));
		int maxDotsCount = DataManager.maxDotsCount [level * ChaptersPerLevel + chapter];

		return currentDotsCount == maxDotsCount;
	}

    /// <summary>
    /// Walks the 27 chapters of levels 0 to 8 and returns false at the first chapter with dots
    /// missing.
    /// </summary>
    public static bool IsAllDotsAllLevelsCollected()
    {
        for (int level = 0; level < LevelsCount-1; level++)
        {
            for (int chapter = 0; chapter < ChaptersPerLevel; chapter++)
            {
                if(!IsCollectedAllDotsForChapter(level, chapter))
                {
                    return false;
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Sums the collected dots over levels 0 to 8, three chapters each.
    /// </summary>
    public static int CountAllDots()
    {
        int total = 0;
        for (int level = 0; level < LevelsCount - 1; level++)
        {
            for (int chapter = 0; chapter < ChaptersPerLevel; chapter++)
            {
                total += MorseCodeManager.GetDotsCount(GetDotsBitcode(level, chapter));
            }
        }

        return total;
    }

    /// <summary>
    /// Sums the collected symbols of levels 0 to 8.
    /// </summary>
    public static int CountAllSymbols()
    {
        int total = 0;
        for (int level = 0; level < LevelsCount - 1; level++)
        {
            total += GetSymbolsCount(level);
        }

        return total;
    }

	/// <summary>
	/// Replaces the chapter's bitcode with the one given rather than merging it, so the caller
	/// passes the full set of collected dots. An index past the arrays leaves the data as it was,
	/// but the file is still rewritten and saved and the achievement still checked.
	/// </summary>
	public static void CollectDot(int level, int chapter, int bitcode) {

		if(dots != null) {
			if(level < dots.Length && chapter < dots[level].bitcodes.Length) {
				dots[level].bitcodes[chapter] = bitcode;
			}
		}

		// The array change has to reach the XML tree before Save, or the file keeps the old value.
		UpdateCollectibles();
		Save();

        // Checked on every call, after saving. GameCenterArchievements skips achievements it has
        // already had confirmed.
        if (IsAllDotsAllLevelsCollected())
        {
            GameCenterArchievements.ReportAchievement(GameCenterArchievements.COLLECT_ALL_DOTS);
        }
	}

	/// <summary>
	/// Marks one chapter's symbol, then writes and saves the file the same way CollectDot does.
	/// </summary>
	public static void CollectSymbol(int level, int chapter) {

		if(symbols != null) {
			if(level < symbols.Length && chapter < symbols[level].isCollected.Length) {
				symbols[level].isCollected[chapter] = true;
			}
		}

		UpdateCollectibles();
		Save();
        if (IsAllSymbolsAllLevelsCollected())
        {
            GameCenterArchievements.ReportAchievement(GameCenterArchievements.COLLECT_ALL_SYMBOLS);
        }
	}

	/// <summary>
	/// Returns 0 for a level or chapter past the arrays instead of throwing. dots must already be
	/// parsed.
	/// </summary>
	public static int GetDotsBitcode(int level, int chapter) {
		
		if(level < dots.Length && chapter < dots[level].bitcodes.Length) {
			return dots[level].bitcodes[chapter];
		}

		return 0;
	}

    /// <summary>
    /// Elements are found by name under FirstChild, which is taken as the data root. The levels
    /// inside Dots, Symbols and isPressedHistoryButton are found by position, not by their Level_
    /// names, and each needs Chapter_0 to Chapter_2 attributes. A missing node or text that does
    /// not parse throws and leaves containedData partly filled.
    /// </summary>
    private static void ParseXmlDocument()
    {
        if (xmlDocument != null)
        {
            containedData = new DataContainer();
            // The volumes are read and written in the invariant culture, so a file keeps its values
            // when the device's decimal separator changes.
            containedData.musicVolume = float.Parse(xmlDocument.FirstChild.SelectSingleNode("MusicVolume").InnerText, CultureInfo.InvariantCulture);
            containedData.effectsVolume = float.Parse(xmlDocument.FirstChild.SelectSingleNode("EffectsVolume").InnerText, CultureInfo.InvariantCulture);
            containedData.controls = int.Parse(xmlDocument.FirstChild.SelectSingleNode("Controls").InnerText);
            containedData.isFirstGameLaunch = bool.Parse(xmlDocument.FirstChild.SelectSingleNode("IsFirstGameLaunch").InnerText);
            containedData.isGameFinished = bool.Parse(xmlDocument.FirstChild.SelectSingleNode("isGameFinished").InnerText);
            containedData.wasZoomUsed = bool.Parse(xmlDocument.FirstChild.SelectSingleNode("wasZoomUsed").InnerText);
            containedData.wasBackButtonOnLevelPreviewPressed = bool.Parse(xmlDocument.FirstChild.SelectSingleNode("wasBackButtonOnLevelPreviewPressed").InnerText);
            containedData.isDebug = bool.Parse(xmlDocument.FirstChild.SelectSingleNode("isDebug").InnerText);
            containedData.maxAvailableLevel = int.Parse(xmlDocument.FirstChild.SelectSingleNode("MaxAvailableLevel").InnerText);
            // The loaded chapter also becomes previousMaxAvailableChapter, so the two start equal
            // after every load.
            containedData.previousMaxAvailableChapter = containedData.maxAvailableChapter = int.Parse(xmlDocument.FirstChild.SelectSingleNode("MaxAvailableChapter").InnerText);
            containedData.lastLevel = int.Parse(xmlDocument.FirstChild.SelectSingleNode("LastLevel").InnerText);
            containedData.lastChapter = int.Parse(xmlDocument.FirstChild.SelectSingleNode("LastChapter").InnerText);
            containedData.lastCheckpoint = int.Parse(xmlDocument.FirstChild.SelectSingleNode("LastCheckpoint").InnerText);
            containedData.deathCount = int.Parse(xmlDocument.FirstChild.SelectSingleNode("DeathCount").InnerText);

            // The arrays are built anew on each parse, so a reference to isPressedHistoryButton
            // taken before a reload no longer follows the data.
            dots = new CollectibleDots[LevelsCount];
            symbols = new CollectibleSymbols[LevelsCount];
            isPressedHistoryButton = new HistoryButton[LevelsCount];

            for (int i = 0; i < LevelsCount; i++)
            {
                dots[i].bitcodes = new int[ChaptersPerLevel];
                symbols[i].isCollected = new bool[ChaptersPerLevel];
                isPressedHistoryButton[i].isPressed = new bool[ChaptersPerLevel];

                //Parse dot and symbols info
                for (int j = 0; j < ChaptersPerLevel; j++)
                {
                    dots[i].bitcodes[j] = int.Parse(xmlDocument.FirstChild.SelectSingleNode("Dots").ChildNodes[i].Attributes["Chapter_" + j].Value);
                    symbols[i].isCollected[j] = bool.Parse(xmlDocument.FirstChild.SelectSingleNode("Symbols").ChildNodes[i].Attributes["Chapter_" + j].Value);
                    isPressedHistoryButton[i].isPressed[j] = bool.Parse(xmlDocument.FirstChild.SelectSingleNode("isPressedHistoryButton").ChildNodes[i].Attributes["Chapter_" + j].Value);
                }
            }
        }
    }

    /// <summary>
    /// Writes the whole document to DataPath, and does nothing before a document exists.
    /// </summary>
    private static void Save()
    {
        if (xmlDocument != null)
        {
            xmlDocument.Save(DataPath);
        }
    }

    /// <summary>
    /// Forces Init to read the file again and raise InitEvent again.
    /// </summary>
    public static void ReInit()
    {
        isInitialized = false;
        Init();
    }

	/// <summary>
	/// The order matters. The file must exist before Load, parsing must finish before
	/// containedData.controls is read, and isInitialized is set before InitEvent so that handlers
	/// see IsInitialized as true.
	/// </summary>
	public static void Init() {

		if(!isInitialized) {
			xmlDocument = new XmlDocument ();

            if (!File.Exists(DataPath))
            {
                Debug.Log("DataManager creating new data file");
                Directory.CreateDirectory(Path.Combine(Application.persistentDataPath, "Data"));
                CreateDataFile();
            }
            else
            {
                Debug.Log("DataManager loading data from " + DataPath);
            }

            xmlDocument.Load(DataPath);

			ParseXmlDocument();

            // maxDotsCount is copied only if a DotsInfo has run its Awake. Otherwise it keeps its
            // earlier value, which is null on the first Init.
            if (DotsInfo.Instance)
            {
                maxDotsCount = DotsInfo.Instance.dotsCount;
            }
			
			Settings.controlType = (Settings.ControlType)containedData.controls;

			isInitialized = true;

			InitEvent.Invoke();
		}
	}

    /// <summary>
    /// Copies the three per-level arrays, including the last level's, into their Chapter_
    /// attributes and leaves the settings elements alone. bool.ToString gives "True" or "False",
    /// which bool.Parse reads back.
    /// </summary>
    public static void UpdateCollectibles()
    {
        if (xmlDocument != null)
        {
            for (int i = 0; i < LevelsCount; i++)
            {
                for (int j = 0; j < ChaptersPerLevel; j++)
                {
                    xmlDocument.FirstChild.SelectSingleNode("Dots").ChildNodes[i].Attributes["Chapter_" + j].Value = dots[i].bitcodes[j].ToString();
                    xmlDocument.FirstChild.SelectSingleNode("Symbols").ChildNodes[i].Attributes["Chapter_" + j].Value = symbols[i].isCollected[j].ToString();
                    xmlDocument.FirstChild.SelectSingleNode("isPressedHistoryButton").ChildNodes[i].Attributes["Chapter_" + j].Value = isPressedHistoryButton[i].isPressed[j].ToString();
                }
            }
        }
    }

	/// <summary>
	/// Writes each containedData field that has an element, then the collectibles, then saves. It
	/// needs a loaded document, so Init must have run first.
	/// </summary>
	public static void UpdateLocalDataFile() {

		xmlDocument.FirstChild.SelectSingleNode("MusicVolume").InnerText = containedData.musicVolume.ToString(CultureInfo.InvariantCulture);
		xmlDocument.FirstChild.SelectSingleNode("EffectsVolume").InnerText = containedData.effectsVolume.ToString(CultureInfo.InvariantCulture);
		xmlDocument.FirstChild.SelectSingleNode("Controls").InnerText = containedData.controls.ToString();
		xmlDocument.FirstChild.SelectSingleNode("IsFirstGameLaunch").InnerText = containedData.isFirstGameLaunch.ToString();
		xmlDocument.FirstChild.SelectSingleNode("isGameFinished").InnerText = containedData.isGameFinished.ToString();
		xmlDocument.FirstChild.SelectSingleNode("wasZoomUsed").InnerText = containedData.wasZoomUsed.ToString();
		xmlDocument.FirstChild.SelectSingleNode("wasBackButtonOnLevelPreviewPressed").InnerText = containedData.wasBackButtonOnLevelPreviewPressed.ToString();
		xmlDocument.FirstChild.SelectSingleNode("isDebug").InnerText = containedData.isDebug.ToString();
		xmlDocument.FirstChild.SelectSingleNode("MaxAvailableLevel").InnerText = containedData.maxAvailableLevel.ToString();
        xmlDocument.FirstChild.SelectSingleNode("MaxAvailableChapter").InnerText = containedData.maxAvailableChapter.ToString();
		xmlDocument.FirstChild.SelectSingleNode("LastLevel").InnerText = containedData.lastLevel.ToString();
        xmlDocument.FirstChild.SelectSingleNode("LastChapter").InnerText = containedData.lastChapter.ToString();
		xmlDocument.FirstChild.SelectSingleNode("LastCheckpoint").InnerText = containedData.lastCheckpoint.ToString();
		xmlDocument.FirstChild.SelectSingleNode("DeathCount").InnerText = containedData.deathCount.ToString();

		UpdateCollectibles();

		Save();
	}

	/// <summary>
	/// Appends a new element under the given parent, sets its text and returns the appended node.
	/// </summary>
	private static XmlNode AddElement(XmlElement rootElement, string elementName, string innerText) {

		XmlNode node = rootElement.AppendChild (xmlDocument.CreateElement (elementName));
		node.InnerText = innerText;
		
		return node;
	}

    /// <summary>
    /// Builds a default document in memory and saves it. The settings elements come first, then
    /// Dots, Symbols and isPressedHistoryButton, each holding Level_0 to Level_9 with Chapter_0 to
    /// Chapter_2 attributes. This layout must match what ParseXmlDocument reads, because levels are
    /// found by position. The document must be empty, since the root is appended as its first
    /// child.
    /// </summary>
    private static void CreateDataFile()
    {
        XmlElement rootElement = (XmlElement)xmlDocument.AppendChild(xmlDocument.CreateElement("data"));

        AddElement(rootElement, "MusicVolume", 0.5f.ToString(CultureInfo.InvariantCulture));
        AddElement(rootElement, "EffectsVolume", 0.5f.ToString(CultureInfo.InvariantCulture));
        AddElement(rootElement, "Controls", 0.ToString());
        AddElement(rootElement, "IsFirstGameLaunch", true.ToString());
        AddElement(rootElement, "isGameFinished", false.ToString());
        AddElement(rootElement, "wasZoomUsed", false.ToString());
        AddElement(rootElement, "wasBackButtonOnLevelPreviewPressed", false.ToString());
        AddElement(rootElement, "isDebug", false.ToString());
        AddElement(rootElement, "MaxAvailableLevel", 0.ToString());
        AddElement(rootElement, "MaxAvailableChapter", 0.ToString());
        AddElement(rootElement, "LastLevel", 0.ToString());
        AddElement(rootElement, "LastChapter", 0.ToString());
        AddElement(rootElement, "LastCheckpoint", "-1");
        AddElement(rootElement, "DeathCount", "0");

        string[] subElements = { "Dots", "Symbols", "isPressedHistoryButton" };

        XmlElement[] subRoots = new XmlElement[subElements.Length];

        for (int i = 0; i < subElements.Length; i++)
        {
            subRoots[i] = (XmlElement)AddElement(rootElement, subElements[i], string.Empty);
        }

        for (int j = 0; j < subElements.Length; j++)
        {
            for (int i = 0; i < LevelsCount; i++)
            {
                XmlElement level = (XmlElement)AddElement(subRoots[j], "Level_" + i, string.Empty);

                for (int chapter = 0; chapter < ChaptersPerLevel; chapter++)
                {
                    // Dots (j == 0) start at bitcode 0, and the other two groups start at False.
                    level.SetAttribute("Chapter_" + chapter, (j == 0) ? 0.ToString() : false.ToString());
                }
            }
        }

        Save();
    }

    /// <summary>
    /// Replaces the data with a fresh default file at DataPath, then reloads and parses it.
    /// isInitialized stays as it is and InitEvent is not raised.
    /// </summary>
    public static void ClearData()
    {
        if (xmlDocument != null)
        {
            xmlDocument.RemoveAll();
        }

        // Save writes into this folder, so the folder must exist before CreateDataFile runs.
        if (!Directory.Exists(Path.Combine(Application.persistentDataPath, "Data")))
        {
            Directory.CreateDirectory(Path.Combine(Application.persistentDataPath, "Data"));
        }
        xmlDocument = new XmlDocument();
        CreateDataFile();
        // Reading the file back makes the parsed document the one that was just saved.
        xmlDocument.Load(DataPath);

        ParseXmlDocument();

        Debug.Log("path " + DataPath);
    }

    /// <summary>
    /// Keeps the two volumes and the control type across a reset. They are copied out, ClearData
    /// writes defaults over everything, and UpdateLocalDataFile writes the kept values into the new
    /// file.
    /// </summary>
    public static void ResetProgress()
    {
        float musicVolume = containedData.musicVolume;
        float effectsVolume = containedData.effectsVolume;
        int controlType = containedData.controls;

        ClearData();

        containedData.musicVolume = musicVolume;
        containedData.effectsVolume = effectsVolume;
        containedData.controls = controlType;

        UpdateLocalDataFile();
    }

    /// <summary>
    /// (10 - 1) * 3 = 27, because the last level has no dots.
    /// </summary>
    public static int TotalChaptersWithDotsCount()
    {
        return (LevelsCount - 1) * ChaptersPerLevel;
    }

    /// <summary>
    /// Gives each chapter of levels 0 to 8 a bitcode with its lowest n bits set, where n is the
    /// scene's dot count; for 4 dots that is 1 + 2 + 4 + 8 = 15. It needs maxDotsCount, and unlike
    /// CollectDot it reports no achievement.
    /// </summary>
    public static void CollectAllDots()
    {
        for (int level = 0; level < LevelsCount - 1; level++)
        {
            for (int chapter = 0; chapter < ChaptersPerLevel; chapter++)
            {
                int bitcode = 0;
                for(int i = 0; i < maxDotsCount[level * ChaptersPerLevel + chapter]; i++)
                {
                    bitcode += System.Convert.ToInt32(Math.Pow(2, i));
                }
                dots[level].bitcodes[chapter] = bitcode;
            }
        }
        UpdateCollectibles();
        Save();
    }

    /// <summary>
    /// Each CollectSymbol call already writes and saves the file and checks the achievement, which
    /// becomes true at level 8, chapter 2.
    /// </summary>
    public static void CollectAllSymbols()
    {
        for (int level = 0; level < LevelsCount - 1; level++)
        {
            for (int chapter = 0; chapter < ChaptersPerLevel; chapter++)
            {
                CollectSymbol(level, chapter);
            }
        }
        UpdateCollectibles();
        Save();
    }
}
