/*
 * A single instance that survives scene loads and holds two string tables. They are loaded from
 * JSON text assets under Resources/Localization, one named after the system language and one for
 * English. A lookup tries the system language first and then English, and returns null when
 * neither table has the key. A table that fails to load stays empty and only logs a warning.
 */
using System.Collections.Generic;
using UnityEngine;
using System.IO;

public class LocalizationManager : MonoBehaviour {
    
	public static LocalizationManager instance;

    private Dictionary<string, string> localizedText;
    private Dictionary<string, string> localizedTextEn;
    private bool isReady = false;
 
    private string missingTextString = "Localized text not found";

	void Awake() {
		if (instance == null) {
			instance = this;
		} else if (instance != this) {
			Destroy(gameObject);
		}
		DontDestroyOnLoad(gameObject);

        LoadLocalizedText ();
	}
    
    private Dictionary<string, string> LoadLocalizedText(string lang)
    {
        var res = new Dictionary<string, string>();
        try {
            var temp = Resources.Load(Path.Combine("Localization", lang + ".txt"));
            // Resources paths leave out the extension, so the asset is found by the enum's name,
            // for example "French" for SystemLanguage.French.
            temp = Resources.Load(Path.Combine("Localization", lang));
            var text = (temp as TextAsset).text;
            
            LocalizationData loadedData = JsonUtility.FromJson<LocalizationData> (text);
            
            for (int i = 0; i < loadedData.items.Length; i++) {
                // Dictionary.Add throws on a duplicate key; the catch below then leaves the table
                // with only the entries added before it.
                res.Add (loadedData.items[i].key, loadedData.items[i].value);
            }

            Debug.Log("LocalizationManager. Data loaded for " + lang + ", dictionary contains: " + res.Count + " entries");
            
        } catch (System.Exception e){
            Debug.LogWarning("LocalizationManager. Could not load data for " + lang + " Exception: " + e);
        }

        return res;
    }
    
    public void LoadLocalizedText()
    {
        var lang = Application.systemLanguage;
        localizedText = LoadLocalizedText(lang.ToString());
        // When the system language is English, both tables hold the same data.
        localizedTextEn = LoadLocalizedText(SystemLanguage.English.ToString());

        isReady = true;
    }

    public string GetLocalizedValue(string key) {

        if (localizedText.ContainsKey (key)) {
            return localizedText [key];
        } else if (localizedTextEn.ContainsKey (key)) {
            return localizedTextEn [key];
        }

        return null;
    }

    public bool IsReady() {
        return isReady;
    }
}
