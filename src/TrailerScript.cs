/*
 * Builds a star field. Start scatters starsCount clones of random reference stars over starsArea,
 * centred on the world origin. It hides each main star and brings it back after its own delay, and
 * widens every line renderer from zero to thickness.
 */
using UnityEngine;
using System.Collections;

[RequireComponent(typeof (AudioListener))]
[RequireComponent(typeof (AudioSource))]
public class TrailerScript : MonoBehaviour
{
    [System.Serializable]
    public struct StarParameter
    {
        public Transform   star;
        public float         delay;
    };

    private AudioSource audio;

    public LineRenderer[] lines;
    public Vector2 starsArea;
    public GameObject[] referenceStars;
    public StarParameter[] mainStars;

    public float thickness = 0.08f;
    public int starsCount = 300;
    public float minStarScale = 0.01f;
    public float maxStarScale = 0.1f;

    private IEnumerator LinesAnimation ()
    {
        float tempThickness = 0f;

        // Width grows by 0.002 per wait of at least 0.01 s and one frame, so the default 0.08
        // takes about 40 steps. The last width set can be one step past thickness.
        while (tempThickness <= thickness)
        {
            yield return new WaitForSeconds(0.01f);

            tempThickness += 0.002f;
            foreach (LineRenderer line in lines)
            {
                line.SetWidth(tempThickness, tempThickness);
            }
        }
    }

    /// <summary>
    /// Brings a main star in (switches it on) after its delay; Start switches it off.
    /// </summary>
    private IEnumerator ShowMainStar (StarParameter mainStar)
    {
        yield return new WaitForSeconds(mainStar.delay);
        mainStar.star.gameObject.SetActive(true);
    }

    private void CreateStars ()
    {
        for (int i = 0; i < starsCount; i++)
        {
            // Instantiate without a parent makes localPosition equal to this world position, which
            // the scale step below relies on.
            Transform tempStar = Instantiate(referenceStars[Random.Range(0, referenceStars.Length)], 
                                                            new Vector3(Random.Range(-starsArea.x / 2, starsArea.x / 2), Random.Range(-starsArea.y / 2, starsArea.y / 2), 0f), 
                                                                Quaternion.identity).transform;

            // Scale randomization
            float percentX = Mathf.Abs(1f / (starsArea.x / 2) * tempStar.localPosition.x);
            // percentX and percentY are the distance from the centre as a fraction of the
            // half-extent: 0 at the centre and 1 at the edge.
            float percentY = Mathf.Abs(1f / (starsArea.y / 2) * tempStar.localPosition.y);
            // Every fourth star keeps a plain random scale; the others are multiplied by the mean
            // of the two fractions, so stars near the centre shrink. For example, at x =
            // starsArea.x/4 and y = 0 the factor is 0.25.
            tempStar.localScale = Vector3.one * Random.Range(minStarScale, maxStarScale) * (i % 4 == 0 ? 1f : (percentX + percentY) / 2);
        }
    }

    private void Start()
    {
        audio = GetComponent<AudioSource>();
        CreateStars();
        StartCoroutine(LinesAnimation());
        foreach (StarParameter mainStar in mainStars)
        {
            // Each main star gets its own coroutine, so all delays count from Start in parallel
            // rather than one after another.
            mainStar.star.gameObject.SetActive(false);
            StartCoroutine(ShowMainStar(mainStar));
        }
    }

    private void Update ()
    {
	
	}
}
