/*
 * Chooses one of several resolutions of a picture for this Image, once at Start, by sorting the
 * sprites by texture width and comparing them with the image's width in screen pixels.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScaleAdaptiveImage : MonoBehaviour {
    
    public Sprite[] sprites;
    private int currentSpriteIndex = 0;

    private RectTransform canvasRectTransform;
    private float pixelWidth;
    

    /// <summary>
    /// Converts canvas units to screen pixels using Screen.width over the root canvas width, so it
    /// needs canvasRectTransform, which is set in Start.
    /// </summary>
    private float CalcPixelWidth() {
        float w = Mathf.Abs(GetComponent<RectTransform>().sizeDelta.x * this.transform.lossyScale.x);
        return w * Screen.width / canvasRectTransform.sizeDelta.x;
    }

    public void Start () {        
        canvasRectTransform = GetComponentInParent<Canvas>().rootCanvas.GetComponent<RectTransform>();
        System.Array.Sort(sprites, delegate(Sprite x, Sprite y) {
            return x.texture.width - y.texture.width;
        });        

        // Shows the smallest sprite at least as wide as the image on screen, else the largest.
        pixelWidth = CalcPixelWidth();
        // If the array is empty, the index stays -1 and the sprite assignment throws.
        currentSpriteIndex = sprites.Length - 1;
        for (int i = sprites.Length - 1; i >= 0; i--) {
            if (sprites[i].texture.width >= pixelWidth)
                currentSpriteIndex = i;
        }
        GetComponent<Image>().sprite = sprites[currentSpriteIndex];
    }
}
