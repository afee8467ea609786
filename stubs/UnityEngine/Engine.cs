// Stand-in for the rest of Unity that the scripts call (UnityEngine, .UI, .EventSystems, .SceneManagement,
// TMPro, SimpleFileBrowser): animation, audio, UI, screen, application, scenes and input.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>A controller may carry its clips' events: after trigger or bool X (or "!X", the bool set false), in s seconds, call F.</summary>
    public class RuntimeAnimatorController : Object
    {
        internal readonly List<(string after, float seconds, string function)> events = new List<(string, float, string)>();
        public void AddEvent(string after, float seconds, string function) => events.Add((after, seconds, function));
    }

    public class AnimatorOverrideController : RuntimeAnimatorController { }

    /// <summary>Records its parameters and sends the controller's events to its object, as animation events.</summary>
    public class Animator : Behaviour
    {
        public float speed = 1f;
        public RuntimeAnimatorController runtimeAnimatorController;
        Dictionary<string, object> parameters = new Dictionary<string, object>();
        List<(float at, string function)> pending = new List<(float, string)>();

        internal override void OnCloned()
        {
            base.OnCloned();
            parameters = new Dictionary<string, object>(parameters);
            pending = new List<(float, string)>();
        }

        void Set(string name, object value, string key)
        {
            parameters[name] = value;
            if (runtimeAnimatorController && isActiveAndEnabled)
                foreach (var e in runtimeAnimatorController.events.Where(e => e.after == key))
                    pending.Add((Time.time + e.seconds / Math.Max(speed, 1e-3f), e.function));
        }

        public void SetTrigger(string name) => Set(name, true, name);
        public void SetBool(string name, bool value) => Set(name, value, value ? name : "!" + name);
        public void SetFloat(string name, float value) => Set(name, value, null);
        public bool GetBool(string name) => parameters.TryGetValue(name, out var v) && v is bool b && b;

        internal void FireEvents()
        {
            if (!isActiveAndEnabled)
                return;
            foreach (var e in pending.Where(e => e.at <= Time.time).ToList())
            {
                pending.Remove(e);
                gameObject.SendMessage(e.function);
            }
        }
    }

    public struct Keyframe
    {
        public float time, value, inTangent, outTangent;
        public Keyframe(float time, float value) { this.time = time; this.value = value; inTangent = outTangent = 0; }
    }

    public class AnimationCurve
    {
        public Keyframe[] keys;
        public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

        /// <summary>The number of keys.</summary>
        public int length => keys.Length;

        /// <summary>Hermite interpolation between the keys, clamped at both ends.</summary>
        public float Evaluate(float time)
        {
            if (keys.Length == 0)
                return 0;
            if (time <= keys[0].time)
                return keys[0].value;
            int i = Array.FindIndex(keys, k => k.time > time);
            if (i < 0)
                return keys[keys.Length - 1].value;
            Keyframe a = keys[i - 1], b = keys[i];
            float dt = b.time - a.time, s = (time - a.time) / dt, s2 = s * s, s3 = s2 * s;
            return (2 * s3 - 3 * s2 + 1) * a.value + (s3 - 2 * s2 + s) * dt * a.outTangent + (-2 * s3 + 3 * s2) * b.value + (s3 - s2) * dt * b.inTangent;
        }
    }

    public class AudioClip : Object { }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public bool isPlaying { get; private set; }
        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
    }

    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    public class Canvas : Behaviour
    {
        public RenderMode renderMode;
        public Camera worldCamera;
    }

    public class RectTransform : Transform
    {
        public Vector2 anchoredPosition;
    }

    public static class Screen
    {
        public static int width { get; internal set; }
        public static int height { get; internal set; }

        [DllImport("user32.dll")] static extern int GetSystemMetrics(int index);
        [DllImport("user32.dll")] static extern bool GetWindowRect(IntPtr hwnd, int[] rect);
        [DllImport("user32.dll")] static extern bool MoveWindow(IntPtr hwnd, int x, int y, int w, int h, bool repaint);

        internal static int DesktopMetric(int index) => GetSystemMetrics(index);

        /// <summary>Also resizes the game window on the desktop.</summary>
        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width;
            Screen.height = height;
            Host.screen = new RenderTexture(width, height, 0, RenderTextureFormat.ARGB32);
            var rect = new int[4];
            GetWindowRect(Host.gameWindow, rect);
            MoveWindow(Host.gameWindow, rect[0], rect[1], width, height, true);
        }
    }

    public static class Application
    {
        public static string streamingAssetsPath => Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
        static Dictionary<string, string> settings;

        /// <summary>A value of ProjectSettings/ProjectSettings.asset beside the build, read once.</summary>
        internal static string Setting(string key) =>
            (settings ??= File.ReadLines(Path.Combine(AppContext.BaseDirectory, "ProjectSettings", "ProjectSettings.asset"))
                .Select(l => l.Trim().Split(':', 2)).Where(p => p.Length == 2).ToDictionary(p => p[0], p => p[1].Trim()))[key];

        public static string productName => Setting("productName");

        public static void Quit() => Host.quitRequested = true;
    }

    public static class Input
    {
        internal static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        internal static readonly HashSet<string> down = new HashSet<string>();
        public static float GetAxis(string axisName) => axes.TryGetValue(axisName, out float v) ? v : 0f;
        public static bool GetButtonDown(string buttonName) => down.Contains(buttonName);
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        internal static string activeScene = "";
        public static Scene GetActiveScene() => new Scene { name = activeScene };

        /// <summary>Records the scene's name and clears the current scene at the end of the frame.</summary>
        public static void LoadScene(string sceneName)
        {
            activeScene = sceneName;
            Host.LoadScene();
        }
    }
}

namespace UnityEngine.UI
{
    public class Image : Behaviour
    {
        public Color color = Color.white;
    }

    public class Slider : Behaviour
    {
        public float minValue = 0f, maxValue = 1f;
        float current;
        public float value
        {
            get => current;
            set => current = Mathf.Clamp(value, minValue, maxValue);
        }
    }

    public class Button : Behaviour
    {
        public void Select() => EventSystems.EventSystem.current?.SetSelectedGameObject(gameObject);
    }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour
    {
        public static EventSystem current { get; internal set; }
        public GameObject currentSelectedGameObject { get; private set; }
        void OnEnable() => current = this;
        public void SetSelectedGameObject(GameObject selected) => currentSelectedGameObject = selected;
    }
}

namespace TMPro
{
    public class TMP_Text : UnityEngine.Behaviour
    {
        public string text = "";
    }
}

namespace SimpleFileBrowser
{
    /// <summary>The scripts only import this namespace.</summary>
    public static class FileBrowser { }
}
