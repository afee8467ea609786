// Stand-in for Unity's rendering (UnityEngine, .Rendering, .Experimental.Rendering, Unity.Collections):
// textures hold real pixel memory; cameras clear to their background colour and project orthographically.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Unity.Collections;
using UnityEngine.Experimental.Rendering;

namespace UnityEngine
{
    public enum TextureFormat { RGBA32 = 4, ARGB32 = 5, BGRA32 = 14 }
    public enum RenderTextureFormat { ARGB32 = 0 }
    public enum TextureWrapMode { Repeat, Clamp }

    public class Texture : Object
    {
        public int width { get; }
        public int height { get; }
        public TextureWrapMode wrapMode;
        internal readonly IntPtr pixels;
        internal int bytes => width * height * 4;

        protected unsafe Texture(int width, int height)
        {
            this.width = width;
            this.height = height;
            pixels = (IntPtr)NativeMemory.AllocZeroed((nuint)(width * height * 4));
        }

        internal unsafe void Fill(Color32 c) => new Span<Color32>((void*)pixels, width * height).Fill(c);

        internal unsafe void CopyTo(IntPtr target, int targetBytes, bool swapRedBlue = false)
        {
            int n = Math.Min(bytes, targetBytes);
            Buffer.MemoryCopy((void*)pixels, (void*)target, targetBytes, n);
            if (swapRedBlue)
                for (byte* p = (byte*)target; p + 3 < (byte*)target + n; p += 4)
                    (p[0], p[2]) = (p[2], p[0]);
        }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) : base(width, height) { }
        /// <summary>
        /// This stub ignores the format and the mip chain, so every texture holds one level at 4
        /// bytes per pixel. Unity, by contrast, stores the requested format and allocates mip
        /// levels when mipChain is true.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipChain) : base(width, height) { }

        /// <summary>
        /// This stub ignores the mip level and always returns level 0, unlike Unity, which returns
        /// the data of the requested level.
        /// </summary>
        public unsafe NativeArray<T> GetPixelData<T>(int mipLevel) where T : unmanaged =>
            new NativeArray<T>((void*)pixels, bytes / sizeof(T));
    }

    public class RenderTexture : Texture
    {
        public int antiAliasing = 1;
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) : base(width, height) { }
        public bool Create() => true;
        static readonly List<RenderTexture> released = new List<RenderTexture>();

        /// <summary>Hands back a released temporary of the same size where there is one, as the engine does.</summary>
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer)
        {
            var temp = released.Find(t => t.width == width && t.height == height);
            released.Remove(temp);
            return temp ?? new RenderTexture(width, height, depthBuffer, RenderTextureFormat.ARGB32);
        }

        public static void ReleaseTemporary(RenderTexture temp) => released.Add(temp);
    }

    public class Sprite : Object
    {
        public Bounds bounds { get; private set; }

        /// <summary>
        /// This stub ignores the pivot, so the bounds stay centred on the origin, unlike Unity,
        /// where the pivot shifts the centre of the bounds.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f) =>
            new Sprite { bounds = new Bounds { size = new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0) } };
    }

    public class Renderer : Component
    {
        public bool enabled = true;
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
        public bool flipX;
        public Vector2 size => sprite ? (Vector2)sprite.bounds.size : Vector2.zero;
    }

    public class Material : Object
    {
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        public void SetFloat(string name, float value) => floats[name] = value;
        public float GetFloat(string name) => floats.TryGetValue(name, out float v) ? v : 0f;
    }

    public static class Graphics
    {
        /// <summary>Copies source into dest (the screen when null); the material's shader is not run.</summary>
        public static void Blit(Texture source, RenderTexture dest, Material mat)
        {
            dest = dest ?? Host.screen;
            if (source != dest)
                source.CopyTo(dest.pixels, dest.bytes);
        }
    }

    public static class ScreenCapture
    {
        public static void CaptureScreenshotIntoRenderTexture(RenderTexture renderTexture) =>
            Host.screen.CopyTo(renderTexture.pixels, renderTexture.bytes);
    }

    public static class SystemInfo
    {
        /// <summary>
        /// This stub reports every format as supported, unlike Unity, where the answer depends on
        /// the graphics device.
        /// </summary>
        public static bool IsFormatSupported(GraphicsFormat format, FormatUsage usage) => true;
    }

    public class Camera : Behaviour
    {
        public float orthographicSize = 5f;
        public RenderTexture targetTexture;
        public Color backgroundColor;

        public static Camera main => Object.FindObjectsOfType<Camera>().FirstOrDefault(c => c.enabled && c.tag == "MainCamera");

        int pixelWidth => targetTexture ? targetTexture.width : Screen.width;
        int pixelHeight => targetTexture ? targetTexture.height : Screen.height;
        Vector2 halfExtents => new Vector2(orthographicSize * pixelWidth / pixelHeight, orthographicSize);

        public Vector3 WorldToViewportPoint(Vector3 p)
        {
            Vector3 d = p - transform.position;
            return new Vector3(d.x / halfExtents.x / 2 + 0.5f, d.y / halfExtents.y / 2 + 0.5f, d.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            Vector3 v = WorldToViewportPoint(p);
            return new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 s)
        {
            Vector3 c = transform.position;
            return new Vector3(c.x + (s.x / pixelWidth - 0.5f) * 2 * halfExtents.x, c.y + (s.y / pixelHeight - 0.5f) * 2 * halfExtents.y, c.z + s.z);
        }

        /// <summary>Clears the target (or the screen) to the background colour, then the image effects and post-render.</summary>
        internal void Render()
        {
            RenderTexture target = targetTexture ? targetTexture : Host.screen;
            target.Fill(backgroundColor);
            foreach (var b in GetComponents<MonoBehaviour>())
                Host.Call(b, "OnRenderImage", target, targetTexture);
            gameObject.SendMessage("OnPostRender");
        }
    }
}

namespace UnityEngine.Rendering
{
    public static class AsyncGPUReadback
    {
        /// <summary>Copies as many pixels as both hold, at once; BGRA32 swaps red and blue.</summary>
        public static void RequestIntoNativeArray<T>(ref NativeArray<T> output, Texture src, int mipIndex, TextureFormat dstFormat) where T : unmanaged
        {
            unsafe
            {
                src.CopyTo((IntPtr)output.ptr, output.Length * sizeof(T), dstFormat == TextureFormat.BGRA32);
            }
        }
    }
}

namespace UnityEngine.Experimental.Rendering
{
    public enum GraphicsFormat { R8G8B8A8_UNorm = 8, B8G8R8A8_UNorm = 88 }
    public enum FormatUsage { LoadStore = 8 }
}

namespace Unity.Collections
{
    public enum Allocator { None = 1 }

    public unsafe struct NativeArray<T> where T : unmanaged
    {
        internal void* ptr;
        public int Length { get; }
        internal NativeArray(void* ptr, int length) { this.ptr = ptr; Length = length; }

        public T this[int index]
        {
            // This stub does not range-check indices, unlike Unity, whose collection safety checks
            // throw on an out-of-range index.
            get => ((T*)ptr)[index];
            set => ((T*)ptr)[index] = value;
        }
    }
}

namespace Unity.Collections.LowLevel.Unsafe
{
    public static unsafe class NativeArrayUnsafeUtility
    {
        public static void* GetUnsafePtr<T>(this NativeArray<T> nativeArray) where T : unmanaged => nativeArray.ptr;

        public static NativeArray<T> ConvertExistingDataToNativeArray<T>(void* dataPointer, int length, Allocator allocator) where T : unmanaged =>
            new NativeArray<T>(dataPointer, length);
    }
}
