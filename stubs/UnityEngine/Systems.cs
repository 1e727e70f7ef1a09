// Stand-in for the Unity engine (not Unity itself): time, input, camera, 2D clicks, saved values, animation and
// audio state. Nothing is drawn and no sound is made.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; internal set; }
        /// <summary>
        /// A fixed 1/60 second unless the host sets it; Unity measures the real length of each
        /// frame.
        /// </summary>
        public static float deltaTime { get; internal set; } = 1f / 60;
    }

    public enum KeyCode
    {
        Escape
    }

    public static class Input
    {
        static readonly bool[] held = new bool[3];
        static readonly bool[] down = new bool[3];
        static readonly bool[] up = new bool[3];
        static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();

        public static Vector3 mousePosition { get; internal set; }

        public static bool GetMouseButtonDown(int button) => down[button];
        public static bool GetMouseButton(int button) => held[button];
        public static bool GetMouseButtonUp(int button) => up[button];
        public static bool GetKeyDown(KeyCode key) => keysDown.Contains(key);

        internal static void Press(int button) { held[button] = true; down[button] = true; }
        internal static void Release(int button) { held[button] = false; up[button] = true; }
        internal static void PressKey(KeyCode key) => keysDown.Add(key);

        internal static void EndFrame()
        {
            Array.Clear(down);
            Array.Clear(up);
            keysDown.Clear();
        }

        internal static void Clear()
        {
            EndFrame();
            Array.Clear(held);
            mousePosition = Vector3.zero;
        }
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed at 1920 by 1080 unless the host sets them; Unity reports the real window size.
        /// </summary>
        public static int width { get; internal set; } = 1920;
        public static int height { get; internal set; } = 1080;
    }

    public static class Application
    {
        public static bool CanStreamedLevelBeLoaded(string levelName) => Host.scenes.Any(s => s.Key == levelName);
        public static void Quit() => Host.QuitRequested = true;
    }

    public static class PlayerPrefs
    {
        /// <summary>
        /// Values live only in this dictionary for the run; Unity keeps PlayerPrefs on disk between
        /// sessions.
        /// </summary>
        internal static Dictionary<string, object> values = new Dictionary<string, object>();

        public static int GetInt(string key) => GetInt(key, 0);
        public static int GetInt(string key, int defaultValue) => values.TryGetValue(key, out object v) && v is int i ? i : defaultValue;
        public static float GetFloat(string key) => GetFloat(key, 0f);
        public static float GetFloat(string key, float defaultValue) => values.TryGetValue(key, out object v) && v is float f ? f : defaultValue;
        public static string GetString(string key) => GetString(key, "");
        public static string GetString(string key, string defaultValue) => values.TryGetValue(key, out object v) && v is string s ? s : defaultValue;
        public static void SetInt(string key, int value) => values[key] = value;
        public static void SetFloat(string key, float value) => values[key] = value;
        public static void SetString(string key, string value) => values[key] = value;
    }

    // Orthographic: the camera's orthographicSize is half the screen's height in world units.
    public class Camera : Behaviour
    {
        public float orthographicSize { get; set; } = 5;
        public float depth { get; set; }
        public Rect rect { get; set; } = new Rect(0, 0, 1, 1);

        public static Camera main => (Camera)Host.Find(typeof(Camera)).FirstOrDefault(c => ((Camera)c).enabled && ((Camera)c).gameObject.tag == "MainCamera");

        float UnitsPerPixel => 2 * orthographicSize / Screen.height;

        /// <summary>
        /// Uses the whole screen and only the camera's position, so rect and rotation are ignored;
        /// Unity maps through the camera's pixel rect and full transform.
        /// </summary>
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            Vector3 p = transform.position;
            return new Vector3(p.x + (position.x - Screen.width / 2f) * UnitsPerPixel, p.y + (position.y - Screen.height / 2f) * UnitsPerPixel, p.z + position.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 p = transform.position;
            return new Vector3((position.x - p.x) / UnitsPerPixel + Screen.width / 2f, (position.y - p.y) / UnitsPerPixel + Screen.height / 2f, position.z - p.z);
        }
    }

    public static class RectTransformUtility
    {
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint) => cam == null ? worldPoint : cam.WorldToScreenPoint(worldPoint);
    }

    public class Collider2D : Behaviour
    {
        public Vector2 offset { get; set; }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = new Vector2(1, 1);
    }

    public struct RaycastHit2D
    {
        public Collider2D collider { get; internal set; }
    }

    public static class Physics2D
    {
        // The enabled box of an active object that holds the point; the nearest to the camera (lowest z) where several do.
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction)
        {
            // Direction is ignored and only unrotated boxes holding the origin are tested; Unity
            // casts along the direction and can hit any 2D collider on the way.
            BoxCollider2D hit = Host.Find(typeof(BoxCollider2D)).Cast<BoxCollider2D>()
                .Where(b => b.enabled && Holds(b, origin))
                .OrderBy(b => b.transform.position.z)
                .FirstOrDefault();
            return new RaycastHit2D { collider = hit };
        }

        static bool Holds(BoxCollider2D box, Vector2 point)
        {
            Vector3 scale = box.transform.lossyScale;
            Vector3 p = box.transform.position;
            float cx = p.x + box.offset.x * scale.x, cy = p.y + box.offset.y * scale.y;
            float hw = Math.Abs(box.size.x * scale.x) / 2, hh = Math.Abs(box.size.y * scale.y) / 2;
            return Math.Abs(point.x - cx) <= hw && Math.Abs(point.y - cy) <= hh;
        }
    }

    public struct AnimatorStateInfo
    {
        internal string state;

        public float normalizedTime { get; internal set; }
        public bool IsName(string name) => state == name;
    }

    // Parameters by name and a current state; there are no controllers, so states change only by Play.
    public class Animator : Behaviour
    {
        internal Dictionary<string, object> parameters = new Dictionary<string, object>();
        internal Dictionary<string, float> lengths = new Dictionary<string, float>();
        internal string state = "";
        internal float stateTime;

        public bool GetBool(string name) => parameters.TryGetValue(name, out object v) && v is bool b && b;
        public void SetBool(string name, bool value) => parameters[name] = value;
        public void SetInteger(string name, int value) => parameters[name] = value;

        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            state = stateName;
            stateTime = float.IsInfinity(normalizedTime) ? 0 : normalizedTime * Length;
        }

        // The hash form restarts the current state.
        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity) => stateTime = 0;

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) =>
            new AnimatorStateInfo { state = state, normalizedTime = stateTime / Length };

        float Length => lengths.TryGetValue(state, out float l) ? l : 1f;

        internal void Tick(float dt)
        {
            if (enabled)
                stateTime += dt;
        }
    }

    public class AudioClip : Object
    {
        internal float clipLength;

        public float length => clipLength;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, clipLength = (float)lengthSamples / frequency };
    }

    public class AudioSource : Behaviour
    {
        float vol = 1;
        AudioClip current;
        internal int oneShots;

        // A new clip plays from its start.
        public AudioClip clip
        {
            get => current;
            set
            {
                if (value != current)
                    time = 0;
                current = value;
            }
        }
        public float volume { get => vol; set => vol = Mathf.Clamp(value, 0, 1); }
        public float pitch { get; set; } = 1;
        public bool loop { get; set; }
        public float time { get; set; }
        public bool isPlaying { get; private set; }

        public void Play()
        {
            if (clip == null)
                return;
            if (time >= clip.length)
                time = 0;
            isPlaying = true;
        }

        public void Stop()
        {
            isPlaying = false;
            time = 0;
        }

        /// <summary>
        /// Only counts the call, and the clip and volumeScale are ignored; Unity plays the clip
        /// over the current one at that scale.
        /// </summary>
        public void PlayOneShot(AudioClip clip, float volumeScale) => oneShots++;

        internal void Tick(float dt)
        {
            if (!isPlaying || !enabled)
                return;
            time += dt;
            if (time >= clip.length)
            {
                if (loop && clip.length > 0)
                    time %= clip.length;
                else
                    Stop();
            }
        }
    }

    public class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1;
    }

    public class AudioLowPassFilter : Behaviour
    {
        public float cutoffFrequency { get; set; } = 5000;
    }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        public int sortingOrder { get; set; }
    }

    public class SpriteRenderer : Renderer
    {
        public Color color { get; set; } = Color.white;
    }

    public class Canvas : Behaviour { }

    public struct TextGenerationSettings
    {
        internal int fontSize;
    }

    // Preferred sizes from the text's longest line and its line count.
    public class TextGenerator
    {
        public float GetPreferredWidth(string str, TextGenerationSettings settings) =>
            (str ?? "").Split('\n').Max(l => l.Length) * settings.fontSize * 0.5f;

        public float GetPreferredHeight(string str, TextGenerationSettings settings) =>
            (str ?? "").Split('\n').Length * settings.fontSize * 1.2f;
    }
}
