/*
 * On start, puts the localized value for key into the sibling Text component, keeping the existing
 * text and logging a warning when none is found, then sets wrapping.
 */
using UnityEngine;
using UnityEngine.UI;

public class LocalizedText : MonoBehaviour {

    public string key;

	void Start () {
        Text text = GetComponent<Text>();
        string val = LocalizationManager.instance.GetLocalizedValue(key);
        if (val != null)
        {
            text.text = val;
        }
        else {
            Debug.LogWarning("Localized text for '" + key + "' is missing!");
        }

        text.horizontalOverflow = HorizontalWrapMode.Wrap;
        text.verticalOverflow = VerticalWrapMode.Overflow;
	}
}
