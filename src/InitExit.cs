/*
 * On Awake, loads the native sprite window with refresh period 24 only when the active scene is
 * named Level1, and sets a 1280x720 windowed resolution in every scene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Runtime.InteropServices;

public class InitExit : MonoBehaviour
{
    [DllImport("SI28DLL")]
    public static extern void sprite_win_load(int refresh_period);
    [DllImport("SI28DLL")]
    public static extern void sprite_win_unload();
    [DllImport("SI28DLL")]
    public static extern void run_chip_puzzle();

    void Awake()
    {
        if (SceneManager.GetActiveScene().name == "Level1")
            sprite_win_load(24);
        Screen.SetResolution(1280, 720, false);
    }

    // Update is called once per frame
    void Update()
    {
    }

    void OnDestroy()
    {
    }
}
