/*
 * Draws the current chapter's dots as SVG images along an arc around dotsParent, sized and
 * coloured by which dots the player has collected. ChangeChapter shrinks the shown dots over half
 * the given time. After the same half it rebuilds them with InitDots and grows each one to its
 * size through a DOTween sequence. The count, collected bitcode and pattern come from DataManager
 * and DotsInfo, so both must be ready before a chapter is shown.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using SVGImporter;
using UnityEngine;
using UnityEngine.UI;
using MarkCode = System.String;

public class DotsManager:MonoBehaviour
{
    public SVGAsset blackDot;
    public SVGAsset whiteDot;

    [SerializeField]
    private List<GameObject> dotsList;
    public Transform dotsParent;

    public float sectorAngle = 300;
    public float radius = 50;
    public int maxDotsCount = 10;

    public float dotNormalScale = 0.1f;
    public float dotSmallScale = 0.05f;

    private bool isHidden = true;

    private int curLevel = -1;
    private int curChapter = -1;

    public static DotsManager Instance {get;set;}

    void Awake()
    {
        // Emptying and dropping the serialized list makes InitDots build its own list on first
        // use. Until then HideDots does nothing.
        Instance = this;
        dotsList.Clear ();
        dotsList = null;
    }

    public void ChangeChapter(float time, int level, int chapter)
    {
        // Repeating the chapter already shown leaves the dots as they are.
        if (level != curLevel || chapter != curChapter || isHidden)
        {
            curLevel = level;
            curChapter = chapter;
            HideDots(time / 2);
            ShowDots(level, chapter, time / 2, time / 2);
        }
    }

    public void HideDots(float time)
    {
        isHidden = true;
        if(dotsList != null) {
			foreach (GameObject dot in dotsList) {
				dot.transform.DOScale (0, time);
			}
		}
    }

    private void ShowDots(int level, int chapter, float time, float delayTime = 0)
    {
        // The flat index level * 3 + chapter picks the same entry in maxDotsCount and in
        // dotsCodes; level 1, chapter 2 gives 5.
        int dotsCount = DataManager.maxDotsCount[level * DataManager.ChaptersPerLevel + chapter];
        string collectedDotsBitcode = MorseCodeManager.ConvertToBitcode( DataManager.GetDotsBitcode(level, chapter));
        string markcode = DotsInfo.Instance.dotsCodes[level * DataManager.ChaptersPerLevel + chapter];
        ShowDots(time, dotsCount, collectedDotsBitcode, markcode, delayTime);
    }

    private void ShowDots(float time,int dotsCount, string bitcode, MarkCode markcode, float delayTime = 0)
    {
        isHidden = false;
        Sequence s = DOTween.Sequence();
        s.AppendInterval(delayTime);
        // The dots are rebuilt after the delay, once the hide tween has run. Dot j reads the
        // bitcode from the end, so the first dot takes the last character. The bitcode needs at
        // least as many characters as there are dots.
        s.AppendCallback(() =>
        {
            InitDots(dotsCount, bitcode, markcode, true);
            int j = 0;
            int k = bitcode.Length - 1;
            while (j < dotsList.Count)
            {
                dotsList[j].transform.DOScale(bitcode[k].Equals('1') ? dotNormalScale : dotSmallScale, time);
                j++;
                k--;
            }
        });
        s.Play();
    }

    private void InitDots(int count, string bitcode, MarkCode markCode, bool zeroScaleAsDefault = false)
    {
        if (dotsList == null)
        {
            dotsList = new List<GameObject>();
        }

        // Adds or destroys dots so the list holds exactly count of them, and reuses the ones that
        // stay.
        if (dotsList.Count < count)
        {
            for (int i = dotsList.Count; i < count; i++)
            {
                GameObject go = new GameObject("Dot");
                go.AddComponent<RectTransform>();
                dotsList.Add(go);
                go.transform.SetParent(dotsParent);
                go.AddComponent<SVGImage>();
            }
        }
        else if (dotsList.Count > count)
        {
            for (int i = count; i < dotsList.Count; i++)
            {
                Destroy(dotsList[i]);
            }
            dotsList.RemoveRange(count, dotsList.Count - count);
        }
        int j = 0;
        int l = bitcode.Length - 1;
        while (j < dotsList.Count)
        {
            if (dotsList[j] != null)
            {
                // Starts at 90 + sectorAngle / 2 and steps down by sectorAngle / count. With 300
                // and 3 dots the angles are 240, 140 and 40 degrees.
                float angle = 90f + sectorAngle / 2 - sectorAngle / dotsList.Count * j;
                if (zeroScaleAsDefault)
                {
                    dotsList[j].transform.localScale = Vector3.zero;
                }
                else
                {
                    dotsList[j].transform.localScale = Vector3.one * (bitcode[l].Equals('1') ? dotNormalScale : dotSmallScale);
                }
                // markCode picks each dot's shape reading from the front, while bitcode is read
                // from the back.
                dotsList[j].GetComponent<SVGImage>().vectorGraphics = markCode[j].Equals('1') ? blackDot : whiteDot;
				// A dot not yet collected is black; a reused dot goes back to white once collected.
				dotsList[j].GetComponent<SVGImage>().color = bitcode[l].Equals('0') ? Color.black : Color.white;
                dotsList[j].GetComponent<RectTransform>().anchoredPosition = new Vector2(Mathf.Cos(Mathf.Deg2Rad * angle), Mathf.Sin(Mathf.Deg2Rad * angle)) * radius;
            }
            j++;
            l--;
        }
    }

}
