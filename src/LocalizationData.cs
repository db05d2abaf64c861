/*
 * The serializable shape of a language file for JsonUtility: an array of key and value string
 * pairs.
 */
using System;

[Serializable]
public class LocalizationData {
	public LocalizationItem[] items;
}

[Serializable]
public class LocalizationItem {

    public string key;
    public string value;

}
