/*
 * Mirrors a camera's view onto the desktop through a native library. The camera renders into a
 * desktop-sized texture. A shared bitmap of the same size is created natively and wrapped as a
 * Color32 array without copying. After every render the frame is read back from the GPU straight
 * into that memory. Start makes the game window the master window, builds the bitmap and spawns
 * one full-size, non-windowed sub-sprite that displays it.
 */
using UnityEngine;
using System.Runtime.InteropServices;
using System.Linq;
using UnityEngine.Experimental.Rendering;
using UnityEngine.Rendering;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using System;

public class DesktopRenderer : MonoBehaviour
{
    RenderTexture rendertexture;
    Texture2D tex;

    Camera cam;

    int width;
    int height;

	[DllImport("SI28DLL")]
	public static extern int create_shared_bitmap(int width, int height);
    
    [DllImport("SI28DLL")]
	public static extern int create_subsprite(int shared_bitmap, int width, int height, bool windowed);
    
    [DllImport("SI28DLL")]
	public static extern System.IntPtr shared_bitmap_ptr(int id);

	[DllImport("SI28DLL")]
	public static extern void set_window_flags(int sprite, bool movable, bool resizable, bool closable);

	[DllImport("SI28DLL")]
	public static extern void update_shared_bitmap(int id, System.IntPtr pixel_ptr, int width, int height, int flip_x, int flip_y);

	[DllImport("SI28DLL")]
	public static extern int create_sprite_mem(System.IntPtr data, int width, int height, int flip_x, int flip_y);

	[DllImport("SI28DLL")]
	public static extern int create_windowed_sprite(System.IntPtr data, int width, int height, int flip_x, int flip_y);

	[DllImport("SI28DLL")]
	public static extern void move_sprite(int sprite, int x, int y);

	[DllImport("SI28DLL")]
	public static extern void scale_sprite(int sprite, float x, float y);

	[DllImport("SI28DLL")]
	public static extern void show_sprite(int sprite);

	[DllImport("SI28DLL")]
	public static extern void hide_sprite(int sprite);

	[DllImport("SI28DLL")]
	public static extern void sprite_rect(int sprite, ref int x, ref int y, ref int w, ref int h);

	[DllImport("SI28DLL")]
	public static extern void set_tex_rect(int sprite, int x, int y, int w, int h);

    [DllImport("SI28DLL")]
    public static extern void set_sprite_movable(int sprite, bool status);

    [DllImport("SI28DLL")]
	public static extern void set_master_window(System.IntPtr hwnd);

    /// <summary>
    /// Handles returned by the native library for the shared bitmap and its sub-sprite.
    /// </summary>
    int bitmapID;
    int spriteId;

    /// <summary>
    /// Logs every graphics format the device supports for load/store use. Nothing else reads the
    /// result.
    /// </summary>
    public void ReadbackSupport() 
    {
        var supportedFormats = Enum.GetValues(typeof(GraphicsFormat))
        .Cast<GraphicsFormat>()
        .Where(f => SystemInfo.IsFormatSupported(f, FormatUsage.LoadStore))
        .ToArray();

        Debug.Log(string.Join("\n", supportedFormats));
    }

    NativeArray<Color32> slice;

    void Start()
    {
        ReadbackSupport();
        cam = GetComponent<Camera>();
        width = WinUtils.DesktopSize().x;
        height = WinUtils.DesktopSize().y;

        // Keeps world units per pixel constant across resolutions: 1280 px wide gives size 18, and
        // 1920 gives 27.
        cam.orthographicSize = 18 * (width / 1280f);
        rendertexture = new RenderTexture(width, height, 0, RenderTextureFormat.ARGB32);
        rendertexture.antiAliasing = 1;
        rendertexture.wrapMode = TextureWrapMode.Clamp;
        rendertexture.Create();

        cam.targetTexture = rendertexture;

        System.IntPtr hwnd = WinUtils.FindWindow(null, "OutsideTheBox");

		set_master_window(hwnd);

		bitmapID = create_shared_bitmap(width, height);
		unsafe
        {
            void *rawTexturePointer = shared_bitmap_ptr(bitmapID).ToPointer();

            // Wraps the native memory as width*height Color32 pixels of 4 bytes each, so 1920×1080
            // gives 2,073,600 entries. Allocator.None means the array does not own that memory.
            slice = NativeArrayUnsafeUtility.ConvertExistingDataToNativeArray<Color32>(
                rawTexturePointer,
                width * height,
                Allocator.None
            );
            SpawnWindows();
        }
    }

    void OnDestroy()
    {
        Destroy(rendertexture);
    }

    public void SpawnWindows()
    {
        // The sub-sprite spans the whole bitmap, is not windowed, and has moving, resizing and
        // closing disabled.
        spriteId = create_subsprite(bitmapID, width, height, false);

        set_window_flags(spriteId, false, false, false);
    }

    private void OnPostRender() {
        // Falls back to a temporary texture if the render texture is missing, and releases it
        // right after the request is queued.
        var targetTexture = rendertexture;
        if(!targetTexture)
            targetTexture = RenderTexture.GetTemporary(width, height, 32);
        
        ScreenCapture.CaptureScreenshotIntoRenderTexture(targetTexture);
        // The readback is asynchronous and writes BGRA32 pixels into slice only when the GPU
        // completes it, not within this call.
        AsyncGPUReadback.RequestIntoNativeArray(ref slice, targetTexture, 0, TextureFormat.BGRA32);
    	if(!rendertexture)
        {
            RenderTexture.ReleaseTemporary(targetTexture);
        }
    }

    void LateUpdate()
    {
    }
}
