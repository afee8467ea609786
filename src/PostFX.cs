using UnityEngine;

/// <summary>
/// Camera effect (the night in level 1): intensity is handed to the material as _Intensity when the
/// camera renders.
/// </summary>
public class PostFX : MonoBehaviour
{
    public Material material;
    public float intensity = 0f;

    void OnRenderImage(RenderTexture source, RenderTexture destination)
    {
        material.SetFloat("_Intensity", intensity);
        Graphics.Blit(source, destination, material);
    }
}
