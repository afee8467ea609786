using UnityEngine;

/// <summary>
/// Sets the game window's resolution when triggered.
/// </summary>
public class ResolutionChanger : MonoBehaviour
{
    public int width = 1280;
    public int height = 720;
    public bool fullScreen = false;

    public void TriggerChange()
    {
        Screen.SetResolution(width, height, fullScreen);
    }
}
