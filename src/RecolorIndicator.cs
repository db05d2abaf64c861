/*
 * Builds and drives an indicator made of three circle meshes under a parent: a large ring, a small
 * ring over it, and a bubble that fills the middle. Create adds the component, picks the materials
 * and lays out the meshes. ScaleUp and ScaleDown tween the rings between collapsed and full size,
 * and Play grows the bubble from nothing over a given time. The large ring and the bubble share
 * ringMaterial and the small ring uses emptyMaterial, so swapping the two colours recolours all
 * three parts at once. Indicators made without inBlack share the two static materials, so
 * recolouring one of them recolours every such indicator.
 */
using UnityEngine;
using DG.Tweening;

public class RecolorIndicator : MonoBehaviour
{
    static float smallRadius = 0.9f; 
    static float largeRadius = 1f;

    Transform smallRing;
    Transform largeRing;
    Transform bubble;

    static Material globalRingMaterial = new Material(Shader.Find("Platform"));
    static Material globalEmptyMaterial = new Material(Shader.Find("Platform"));


    public Material ringMaterial;
    public Material emptyMaterial;

    static RecolorIndicator()
    {
        globalRingMaterial.color = Color.black;
        globalEmptyMaterial.color = Color.white;
    }

    public void ScaleUp()
    {
        largeRing.DOScale(largeRadius, 0.4f).SetEase(Ease.Linear);
        smallRing.DOScale(smallRadius, 0.4f).SetEase(Ease.Linear);
    }

    public void ScaleDown()
    {
        // The collapsed sizes match those set in Create, 0.3 and 0.2.
        largeRing.DOScale(largeRadius * 0.3f, 0.4f).SetEase(Ease.Linear);
        smallRing.DOScale(smallRadius * 0.2f, 0.4f).SetEase(Ease.Linear);
        // Killing the bubble's running fill tween stops it from fighting the shrink.
        bubble.DOKill();
        bubble.DOScale(0, 0.4f).SetEase(Ease.Linear);
    }

    public void Recolor()
    {
        // Any colour other than pure white counts as black here and turns the ring white.
        if (ringMaterial.color == Color.white)
        {
            ringMaterial.color = Color.black;
            emptyMaterial.color = Color.white;
        }
        else
        {
            ringMaterial.color = Color.white;
            emptyMaterial.color = Color.black;
        }
    }

    public void Play(float time, bool inverse)
    {
        if (inverse)
        {
            ringMaterial.color = Color.white;
            emptyMaterial.color = Color.black;
        }
        else
        {
            ringMaterial.color = Color.black;
            emptyMaterial.color = Color.white;
        }
        bubble.DOKill();
        // Starting from zero makes every Play fill from empty over the given time, even when an
        // earlier fill was only halfway.
        bubble.localScale = Vector3.zero;
        bubble.DOScale(1, time).SetEase(Ease.Linear);
    }

    public static RecolorIndicator Create(Transform parent, bool inBlack = false)
    {
        RecolorIndicator indicator = parent.gameObject.AddComponent<RecolorIndicator>();
        if (inBlack)
        {
            indicator.ringMaterial = new Material(Shader.Find("Platform"));
            indicator.emptyMaterial = new Material(Shader.Find("Platform"));
            indicator.ringMaterial.color = Color.white;
            indicator.emptyMaterial.color = Color.black;
        }
        else {
            indicator.ringMaterial = globalRingMaterial;
            indicator.emptyMaterial = globalEmptyMaterial;
        }
        indicator.largeRing = Character.GetGameObject(Character.GetCircleMesh(largeRadius)).transform;
        // The small ring uses the large-radius mesh. Scaled to 0.9 it has radius 0.9, the same as
        // the bubble mesh at scale 1, so a full bubble exactly covers the inner disc.
        indicator.smallRing = Character.GetGameObject(Character.GetCircleMesh(largeRadius)).transform;
        indicator.bubble = Character.GetGameObject(Character.GetCircleMesh(smallRadius)).transform;

        indicator.largeRing.GetComponent<Renderer>().sharedMaterial = indicator.ringMaterial;
        indicator.smallRing.GetComponent<Renderer>().sharedMaterial = indicator.emptyMaterial;
        indicator.bubble.GetComponent<Renderer>().sharedMaterial = indicator.ringMaterial;

        indicator.bubble.parent = indicator.smallRing.parent = indicator.largeRing.parent = parent;
        indicator.bubble.localPosition = indicator.smallRing.localPosition = indicator.largeRing.localPosition = Vector3.zero;

        indicator.largeRing.position = new Vector3(indicator.largeRing.position.x, indicator.largeRing.position.y, -1);
        indicator.smallRing.position = new Vector3(indicator.smallRing.position.x, indicator.smallRing.position.y, -1.5f);
        indicator.bubble.position = new Vector3(indicator.bubble.position.x, indicator.bubble.position.y, -2);

        // The local z values of -2, -2.5 and -3 put the large ring, the small ring and the bubble
        // in layers, with the bubble lowest in z.
        indicator.largeRing.localPosition = new Vector3(indicator.largeRing.localPosition.x, indicator.largeRing.localPosition.y, -2);
        indicator.smallRing.localPosition = new Vector3(indicator.smallRing.localPosition.x, indicator.smallRing.localPosition.y, -2.5f);
        indicator.bubble.localPosition = new Vector3(indicator.bubble.localPosition.x, indicator.bubble.localPosition.y, -3);


        indicator.bubble.localEulerAngles = indicator.smallRing.localEulerAngles = indicator.largeRing.localEulerAngles = Vector3.forward * 180;
        indicator.bubble.localScale = Vector3.zero;
        // The rings start collapsed and the bubble empty, the same state that ScaleDown tweens to.
        indicator.largeRing.localScale = Vector3.one * 0.3f;
        indicator.smallRing.localScale = Vector3.one * 0.2f;

        return indicator;
    }

}
