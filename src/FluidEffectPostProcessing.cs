/*
 * Draws every rendered camera frame through the assigned material as a full-screen effect.
 */
using UnityEngine;

public class FluidEffectPostProcessing : MonoBehaviour
{
    public Material mat;

    void OnRenderImage(RenderTexture src, RenderTexture dest)
    {

        Graphics.Blit(src, dest, mat);
    }
}
