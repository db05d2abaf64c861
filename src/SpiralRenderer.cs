/*
 * Draws the animated spiral with two UI line renderers by sampling Spiral.GetRendererPoint; the
 * second line uses the same samples with its phase shifted by secondEps. Spiral drives the wave by
 * setting moveTime and calling UpdateHeight. CreateSpiral turns the current settings into point
 * arrays; it runs from the inspector's Create menu and on OnValidate in the editor.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.UI.Extensions;

public class SpiralRenderer : MonoBehaviour
{
    [SerializeField] private UILineRenderer firstLineRenderer;
    [SerializeField] private UILineRenderer secondLineRenderer;
    [SerializeField] private Spiral spiral;

    [Range(0, 35)]
    public float moveTime;
    public float secondEps;
    /// <summary>
    /// Number of main samples; t runs over (i / spiralQuality)^(1 / pow) for i below it, so t never
    /// reaches 1.
    /// </summary>
    public int spiralQuality = 100;
    public float timeScaler = 10;
    [Range(0, 0.1f)]
    public float sinHeight = 0.1f;
    [Range(0, 2)]
    public float pow = 1f;
    [Range(0, 2)]
    public float extraTimeScaler = 1;
    public bool modifySinHeight = true;

    public float moveMultiplier = 1;
    public float speedMultiplier = 10;
    public float heightSmooth = 0.5f;

    public int longSpiralIterations = 30;
    public float longSpiralAngle = -30;

    public float HeightFunc(float time)
    {
        return 1;
    }

    /// <summary>
    /// Moves sinHeight a fraction heightSmooth of the way toward speed * moveMultiplier; with 0.5,
    /// a height of 0.1 and a speed of 0 give 0.05.
    /// </summary>
    public void UpdateHeight(float speed)
    {
        sinHeight = Mathf.Lerp(sinHeight, speed * moveMultiplier, heightSmooth);
    }

    [ContextMenu("Create")]
    public void CreateSpiral()
    {
        List<Vector2> firstCalculatedPoints = new List<Vector2>();
        List<Vector2> secondCalculatedPoints = new List<Vector2>();

        for (int i = 0; i < spiralQuality; i++)
        {
            var calculatedPoint = spiral.GetRendererPoint(Mathf.Pow(i * (1 / (float)spiralQuality), 1 / pow)
                , timeScaler, sinHeight, moveTime, pow, extraTimeScaler, modifySinHeight, HeightFunc);

            var secondCalucatedPoint = spiral.GetRendererPoint(Mathf.Pow(i * (1 / (float)spiralQuality), 1 / pow)
                , timeScaler, sinHeight, moveTime + secondEps, pow, extraTimeScaler, modifySinHeight, HeightFunc);

            if (i == 0)
            {
                // Before the first main point, prepends longSpiralIterations + 1 tail points from
                // j down to 0, with the phase negated and longSpiralAngle per section. A value of
                // -30 makes the angle 180 + 30 * gr, which turns the other way. With the defaults,
                // 31 tail points precede 100 main points.
                for (int j = longSpiralIterations; j >= 0; j--)
                {
                    var longCalculatedPoint = spiral.GetRendererPoint(Mathf.Pow(j * (1 / (float)spiralQuality), 1 / pow)
                        , timeScaler, sinHeight, -moveTime, pow, extraTimeScaler, modifySinHeight, HeightFunc, longSpiralAngle);

                    var longSecondCalculatedPoint = spiral.GetRendererPoint(Mathf.Pow(j * (1 / (float)spiralQuality), 1 / pow)
                        , timeScaler, sinHeight, -moveTime + secondEps, pow, extraTimeScaler, modifySinHeight, HeightFunc, longSpiralAngle);

                    firstCalculatedPoints.Add(longCalculatedPoint);
                    secondCalculatedPoints.Add(longSecondCalculatedPoint);
                }
            }

            firstCalculatedPoints.Add(calculatedPoint);
            secondCalculatedPoints.Add(secondCalucatedPoint);
        }

        firstLineRenderer.Points = firstCalculatedPoints.ToArray();
        secondLineRenderer.Points = secondCalculatedPoints.ToArray();
    }

    private void OnValidate()
    {
        CreateSpiral();
    }
}
