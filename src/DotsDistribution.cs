/*
 * Lays out a row of dot objects from a string of '0', '1', '-' and space characters and centres
 * the row horizontally. UpdateDots reuses two pools of maxDots objects, solid in dots and hollow
 * in emptyDots, built by the (Menu) context commands; the other two commands build one entry per
 * character instead. Every layout steps x by 50 per symbol from startPositionX.
 */
using DG.Tweening;
using UnityEngine;

public class DotsDistribution : MonoBehaviour {
    /// <summary>
    /// Pool size; UpdateDots hides entries from the last used index up to this, so both arrays need
    /// at least this many.
    /// </summary>
    private const int maxDots = 32;

    public string morseCode;
    public GameObject[] dots;
    public GameObject[] emptyDots;
	public int startPositionX;
	int newPositionX;
	public GameObject dot_0;
	public GameObject dot_1;

	/// <summary>
	/// Each symbol takes the next pool index, showing one object and hiding its twin there: '1' a
	/// full-size hollow dot, '0' a solid dot, '-' a hollow dot at 0.4 scale. Other characters
	/// besides space are skipped without moving x.
	/// </summary>
	public void UpdateDots(string morseCode)
	{
		this.morseCode = morseCode;
		newPositionX = startPositionX;
		int index = 0;
		for (int i = 0; i < morseCode.Length; i++)
		{
			if (morseCode[i] == '1')
			{
				newPositionX += 50;
                if (!emptyDots[index].activeSelf) { emptyDots[index].SetActive(true); }
                dots[index].SetActive(false);
                emptyDots[index].transform.localPosition = new Vector3(newPositionX, 50, 0);
                emptyDots[index].transform.localScale = Vector3.one;
				index++;
			}
			else if (morseCode[i] == '0')
			{
				newPositionX += 50;
                if (!dots[index].activeSelf) { dots[index].SetActive(true); }
                emptyDots[index].SetActive(false);
                dots[index].transform.localPosition = new Vector3(newPositionX, 50, 0);
                dots[index].transform.localScale = Vector3.one;
                index++;
			}
			else if (morseCode[i] == '-')
			{
				newPositionX += 50;
                dots[index].SetActive(false);
                emptyDots[index].SetActive(true);
                emptyDots[index].transform.localPosition = new Vector3(newPositionX, 50, 0);
                emptyDots[index].transform.localScale = Vector3.one * 0.4f;
                index++;
			}
			else if ((i != morseCode.Length - 1) && morseCode[i] == ' ' && morseCode[i + 1] == ' ')
			{
				newPositionX += 100;
			}
			else if (morseCode[i] == ' ')
			{
				newPositionX += 50;
			}
		}
		// The trailing 50 then half the width centres the row: with startPositionX 0, "0 1" places
		// dots at 50 and 150, ends at 200 and shifts the row to -100.
		newPositionX += 50;
		transform.localPosition = new Vector3(-newPositionX * 0.5f, transform.localPosition.y, transform.localPosition.z);
        for (int i = index; i < maxDots; i++)
        {
            dots[i].SetActive(false);
            emptyDots[i].SetActive(false);
        }
	}

	[ContextMenu("CreateEmptyDots (Menu)")]
	void CreateEmptyDotsMenu()
	{
        if (emptyDots != null)
        {
            for (int i = 0; i < emptyDots.Length; i++)
            {
                DestroyImmediate(emptyDots[i]);
            }
        }

        emptyDots = new GameObject[maxDots];
		newPositionX = startPositionX;
		for (int i = 0; i < maxDots; i++)
		{
			newPositionX += 50;
            emptyDots[i] = Instantiate(dot_1, new Vector3(newPositionX, 50, 0), transform.rotation);
			// Setting parent keeps the world position given to Instantiate, so localPosition is
			// set again afterwards.
			emptyDots[i].transform.parent = gameObject.transform;
            emptyDots[i].transform.localPosition = new Vector3(newPositionX, 50, 0);
            emptyDots[i].transform.localScale = new Vector3(0.4f, 0.4f, 0.4f);
        }
	}

	[ContextMenu("CreateEmptyDots")]
	void CreateEmptyDots()
	{
		if(emptyDots != null)
		{
			for (int i = 0; i < emptyDots.Length; i++)
			{
				DestroyImmediate(emptyDots[i]);
			}
		}
		
		// Sized by the string length with entries only at '0' and '1' positions; space slots stay
		// null.
		emptyDots = new GameObject[morseCode.Length];
		newPositionX = startPositionX;
		for (int i = 0; i < morseCode.Length; i++)
		{
			if (morseCode[i] == '1' || morseCode[i] == '0')
			{
				newPositionX += 50;
				emptyDots[i] = Instantiate(dot_1, new Vector3(newPositionX, 50, 0), transform.rotation);
				emptyDots[i].transform.parent = gameObject.transform;
			    emptyDots[i].transform.localPosition = new Vector3(newPositionX, 50, 0);
			    emptyDots[i].transform.localScale = new Vector3(0.4f, 0.4f, 0.4f);
			}
			else if ((i != morseCode.Length - 1) && morseCode[i] == ' ' && morseCode[i + 1] == ' ')
			{
				newPositionX += 100;
			}
			else if (morseCode[i] == ' ')
			{
				newPositionX += 50;
			}
		}
	}

	[ContextMenu("CreateDots (Menu)")]
	void CreateDotsMenu()
    {
        if (dots != null)
        {
            for (int i = 0; i < dots.Length; i++)
            {
                DestroyImmediate(dots[i]);
            }
        }

        dots = new GameObject[maxDots];
		newPositionX = startPositionX;
		for (int i = 0; i < maxDots; i++)
		{
			newPositionX += 50;
            dots[i] = Instantiate(dot_0, new Vector3(newPositionX, 50, 0), transform.rotation);
            dots[i].transform.parent = gameObject.transform;
            dots[i].transform.localPosition = new Vector3(newPositionX, 50, 0);
            dots[i].transform.localScale = new Vector3(1, 1, 1);
        }
	}

    [ContextMenu("CreateDots")]
    void CreateDots()
    {
		if(dots != null)
		{
			for (int i = 0; i < dots.Length; i++)
			{
				DestroyImmediate(dots[i]);
			}
		}
		
		dots = new GameObject[morseCode.Length];
        newPositionX = startPositionX;
        for (int i = 0; i < morseCode.Length; i++)
        {
            if (morseCode[i] == '1')
            {
                newPositionX += 50;
				// '1' gets dot_1 and '0' dot_0, both full scale, while CreateEmptyDots uses dot_1
				// at 0.4 for both.
				dots[i] = Instantiate(dot_1, new Vector3(newPositionX, 50, 0), transform.rotation);
				dots[i].transform.parent = gameObject.transform;
			    dots[i].transform.localPosition = new Vector3(newPositionX, 50, 0);
			    dots[i].transform.localScale = new Vector3(1, 1, 1);
            }
            else if (morseCode[i] == '0')
            {
                newPositionX += 50;
				dots[i] = Instantiate(dot_0, new Vector3(newPositionX, 50, 0), transform.rotation);
				dots[i].transform.parent = gameObject.transform;
			    dots[i].transform.localPosition = new Vector3(newPositionX, 50, 0);
			    dots[i].transform.localScale = new Vector3(1, 1, 1);
            }
            else if ((i != morseCode.Length - 1) && morseCode[i] == ' ' && morseCode[i + 1] == ' ')
            {
                newPositionX += 100;
            }
            else if (morseCode[i] == ' ')
            {
                newPositionX += 50;
            }
        }
    }
}
