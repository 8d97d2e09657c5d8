// Stand-in for Unity's Application, Input, Time, Screen, GUI, Resources and Camera (no registry serves UnityEngine): host-driven state.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Application
    {
        public static string loadedLevelName { get; internal set; }

        // Loaded at the end of the current frame.
        public static void LoadLevel(string name) => Host.pendingLevel = name;
    }

    public static class Time
    {
        internal static double now;

        public static float time => (float)now;
        public static float deltaTime { get; internal set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed at 1024 by 768 in this stub; Unity reports the real screen or window size.
        /// </summary>
        public static int width => 1024;
        public static int height => 768;
    }

    // The host sets states; what scripts read changes at the start of each frame, so Down/Up last one frame.
    public static class Input
    {
        static readonly HashSet<string> set = new HashSet<string>();
        static HashSet<string> now = new HashSet<string>(), before = new HashSet<string>();
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();

        /// <summary>
        /// Never set in this stub, so it is always the zero vector; Unity gives the pointer's pixel
        /// position.
        /// </summary>
        public static Vector3 mousePosition { get; }

        public static void SetButton(string name, bool down) => Set(name, down);
        public static void SetKey(KeyCode key, bool down) => Set("key " + key, down);
        public static void SetAxis(string name, float value) => axes[name] = value;
        static void Set(string name, bool down) => _ = down ? set.Add(name) : set.Remove(name);

        internal static void NextFrame()
        {
            before = now;
            now = new HashSet<string>(set);
        }

        public static bool GetButton(string buttonName) => now.Contains(buttonName);
        public static bool GetButtonDown(string buttonName) => now.Contains(buttonName) && !before.Contains(buttonName);
        public static bool GetButtonUp(string buttonName) => !now.Contains(buttonName) && before.Contains(buttonName);
        public static bool GetKey(KeyCode key) => now.Contains("key " + key);
        public static bool GetMouseButtonUp(int button) => GetButtonUp("mouse " + button);
        /// <summary>
        /// Returns the set value without smoothing, and 0 for an unknown name; Unity smooths
        /// GetAxis for keys and throws for an axis that is not set up.
        /// </summary>
        public static float GetAxis(string axisName) => axes.TryGetValue(axisName, out float v) ? v : 0;
        public static float GetAxisRaw(string axisName) => GetAxis(axisName);
    }

    public static class GUI
    {
        // Texts boxed in the current frame's OnGUI; nothing is drawn.
        public static readonly List<string> Boxes = new List<string>();

        public static void Box(Rect position, string text) => Boxes.Add(text);
    }

    public static class Resources
    {
        // <base>/Resources/<path>.* gives one asset named after the file.
        public static T[] LoadAll<T>(string path) where T : Object
        {
            string full = Path.Combine(AppContext.BaseDirectory, "Resources", path);
            string folder = Path.GetDirectoryName(full), file = Path.GetFileName(full);
            var found = new List<string>();
            if (Directory.Exists(folder))
            {
                // Only files named after the last path segment match; Unity's LoadAll also returns
                // every asset in a folder named by path.
                found.AddRange(Array.FindAll(Directory.GetFiles(folder), f => Path.GetFileNameWithoutExtension(f) == file));
            }
            return found.ConvertAll(f => Make<T>(Path.GetFileNameWithoutExtension(f))).ToArray();
        }

        static T Make<T>(string name) where T : Object
        {
            var ctor = typeof(T).GetConstructor(new[] { typeof(string) });
            T asset = (T)ctor.Invoke(new object[] { name });
            asset.name = name;
            return asset;
        }
    }

    public class Camera : Behaviour
    {
        float? aspectSet;

        public int cullingMask { get; set; } = -1;
        public float orthographicSize { get; set; } = 5;
        public Rect pixelRect { get; set; } = new Rect(0, 0, Screen.width, Screen.height);

        public int pixelWidth => (int)pixelRect.width;
        public int pixelHeight => (int)pixelRect.height;
        public float aspect { get => aspectSet ?? (pixelHeight == 0 ? 1 : (float)pixelWidth / pixelHeight); set => aspectSet = value; }

        // The first enabled camera on a live object tagged MainCamera.
        public static Camera main => Host.objects.Where(g => g.tag == "MainCamera" && g.Live)
            .SelectMany(g => g.GetComponents<Camera>()).FirstOrDefault(c => c.enabled);

        // Orthographic: from the screen point on the near plane (0.3) along the camera's forward.
        public Ray ScreenPointToRay(Vector3 position)
        {
            Rect r = pixelRect;
            float x = ((position.x - r.x) / r.width * 2 - 1) * orthographicSize * aspect;
            float y = ((position.y - r.y) / r.height * 2 - 1) * orthographicSize;
            Transform t = transform;
            return new Ray(t.position + t.right * x + t.up * y + t.forward * 0.3f, t.forward);
        }
    }
}
