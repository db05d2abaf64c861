/*
 * Abstract base for objects that are black or white; it holds the colour and keeps the renderer's
 * shared material matching it.
 */
using UnityEngine;

public abstract class Materia : MonoBehaviour
{
    public enum Colour
    {
        BLACK,
        WHITE,
        UNKNOWN
    }

    [SerializeField]
    Colour colour;

    public string svg;

    public Vector2 viewBox;
    public string path;
    public int meshQuality = 19;

    public Colour color
    {
        get { return colour; }
        // UNKNOWN is ignored. Writing sharedMaterial recolours every renderer that shares that
        // material.
        set
        {
            if (value == Colour.UNKNOWN) return;
            colour = value;
            if (GetComponent<Renderer>() && GetComponent<Renderer>().sharedMaterial)
            {
                if (colour == Colour.BLACK)
                    GetComponent<Renderer>().sharedMaterial.color = Color.black;
                else if (colour == Colour.WHITE)
                    GetComponent<Renderer>().sharedMaterial.color = Color.white;
            }
        }
    }

    public Color GetColor()
    {
        if (colour == Colour.BLACK)
            return Color.black;
        // UNKNOWN maps to white here.
        return Color.white;
    }

    /// <summary>
    /// Anything but BLACK, UNKNOWN included, becomes BLACK.
    /// </summary>
    public void Recolor()
    {
        if (color == Colour.BLACK)
            color = Colour.WHITE;
        else
            color = Colour.BLACK;
    }
}
