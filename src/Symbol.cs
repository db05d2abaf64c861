/*
 * On start, destroys this object when its name's PlayerPrefs entry is 1; the first time it is
 * seen, stores 0 so that the entry exists.
 */
using UnityEngine;

public class Symbol : MonoBehaviour {

	void Start () {
        if (PlayerPrefs.HasKey("Symbol_" + gameObject.name))
        {
            if (PlayerPrefs.GetInt("Symbol_" + gameObject.name) == 1)
            {
                Destroy(gameObject);
            }
        }
        else
        {
            PlayerPrefs.SetInt("Symbol_" + gameObject.name, 0);
            PlayerPrefs.Save();
        }
    }
	
}
