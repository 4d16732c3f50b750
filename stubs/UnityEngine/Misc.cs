// Stand-in for Unity's application services and plain engine components/assets: Application, Screen,
// SystemInfo, Physics, GUILayout, assets (TextAsset, Sprite, Texture2D, Font, AudioClip, AssetBundle) and
// components that hold state only (Camera, Canvas, CanvasGroup, AudioSource, Animator, Animation).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, WebGLPlayer = 17, WSAPlayerARM = 20, tvOS = 31 }
    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }
    public enum SystemLanguage { English = 10, French = 14, German = 15, Spanish = 34, Unknown = 42 }
    public enum DeviceType { Unknown, Handheld, Console, Desktop }
    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }

    public static class Application
    {
        public static event Func<bool> wantsToQuit;
        public static string persistentDataPath => EngineHost.PersistentDataPath;
        public static string dataPath => EngineHost.DataPath;
        public static string streamingAssetsPath => EngineHost.StreamingAssetsPath;
        /// <summary>
        /// Fixed to WindowsPlayer whatever the host is; Unity reports the platform actually
        /// running.
        /// </summary>
        public static RuntimePlatform platform => RuntimePlatform.WindowsPlayer;
        public static NetworkReachability internetReachability => NetworkReachability.ReachableViaLocalAreaNetwork;
        /// <summary>
        /// Fixed at 1.0; Unity returns the version set in the player settings.
        /// </summary>
        public static string version => "1.0";
        public static SystemLanguage systemLanguage => SystemLanguage.English;
        public static bool isFocused => true;
        public static int targetFrameRate { get; set; } = -1;
        public static bool runInBackground { get; set; }

        public static void Quit()
        {
            if (wantsToQuit != null)
                foreach (Func<bool> handler in wantsToQuit.GetInvocationList())
                {
                    // As in Unity, a handler that throws is logged and does not stop the quit.
                    try { if (!handler()) return; }
                    catch (Exception e) { Debug.LogException(e); }
                }
            EngineHost.QuitRequested = true;
        }
        /// <summary>
        /// Only logs the address; Unity hands it to the system to open.
        /// </summary>
        public static void OpenURL(string url) => Debug.Log("Application.OpenURL: " + url);
        /// <summary>Loads a level: every object not kept by DontDestroyOnLoad goes (no scene files exist here).</summary>
        public static void LoadLevel(string name)
        {
            Debug.Log("Application.LoadLevel: " + name);
            foreach (GameObject g in EngineHost.objects.ToList())
                if (g && g.transform.parent == null && !g.dontDestroyOnLoad) Object.Destroy(g);
        }
    }

    public static class Screen
    {
        /// <summary>
        /// Width and height are fixed defaults that callers may set; Unity's Screen.width and
        /// Screen.height are read-only and report the real window size.
        /// </summary>
        public static int width { get; set; } = 1080;
        public static int height { get; set; } = 1920;
        public static bool fullScreen { get; set; }
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
        public static Resolution currentResolution => new Resolution { width = width, height = height, refreshRate = 60 };
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public static class SystemInfo
    {
        /// <summary>
        /// Fixed values except operatingSystem and processorCount, which come from the .NET
        /// runtime; Unity reports the real device.
        /// </summary>
        public static string deviceModel => "PC";
        public static DeviceType deviceType => DeviceType.Desktop;
        public static string operatingSystem => Environment.OSVersion.ToString();
        public static int processorCount => Environment.ProcessorCount;
        public static int processorFrequency => 2400;
        public static string processorType => "Generic CPU";
        public static int systemMemorySize => 8192;
        public static string graphicsDeviceName => "Null Device";
        public static int graphicsDeviceID => 0;
        public static string graphicsDeviceVendor => "None";
        public static string graphicsDeviceVersion => "Null";
        public static int graphicsMemorySize => 0;
        public static int graphicsShaderLevel => 0;
        public static string graphicsDeviceType => "Null";
    }

    public static class Physics
    {
        public static bool autoSimulation { get; set; } = true;
    }

    public static class GUILayout
    {
        /// <summary>Nothing is drawn here.</summary>
        public static void Label(string text) { }
    }

    public class TextAsset : Object
    {
        public TextAsset() : this("") { }
        public TextAsset(string text) { this.text = text; }
        public string text { get; }
        public override string ToString() => text;
    }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) { this.width = width; this.height = height; }

        /// <summary>Reads the size from PNG or JPEG data (no pixels are kept); false for other data.</summary>
        public bool LoadImage(byte[] data)
        {
            if (data == null) return false;
            if (data.Length >= 24 && data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G')
            {
                width = BigEndian(data, 16, 4);
                height = BigEndian(data, 20, 4);
                return true;
            }
            if (data.Length < 4 || data[0] != 0xFF || data[1] != 0xD8) return false;
            for (int i = 2; i + 9 < data.Length;)
            {
                if (data[i] != 0xFF) return false;
                byte marker = data[i + 1];
                if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                {
                    height = BigEndian(data, i + 5, 2);
                    width = BigEndian(data, i + 7, 2);
                    return true;
                }
                i += 2 + BigEndian(data, i + 2, 2);
            }
            return false;
        }
        static int BigEndian(byte[] d, int at, int n)
        {
            int v = 0;
            for (int i = 0; i < n; i++) v = (v << 8) | d[at + i];
            return v;
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; } = 100;
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f) =>
            new Sprite { texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), pixelsPerUnit = pixelsPerUnit, name = "" };
    }

    public struct CharacterInfo
    {
        public int index, size;
        public FontStyle style;
    }

    public class Font : Object
    {
        public CharacterInfo[] characterInfo { get; set; }
        /// <summary>Records one character entry a requested character (no glyphs are rendered).</summary>
        public void RequestCharactersInTexture(string characters, int size = 0, FontStyle style = FontStyle.Normal)
        {
            var list = (characterInfo ?? new CharacterInfo[0]).ToList();
            foreach (char c in characters ?? "")
                if (!list.Any(i => i.index == c && i.size == size && i.style == style))
                    list.Add(new CharacterInfo { index = c, size = size, style = style });
            characterInfo = list.ToArray();
        }
    }

    public class AudioClip : Object
    {
        public float length { get; set; } = 0.5f;
    }

    public class AssetBundle : Object { }

    public class AnimationClip : Object
    {
        public float length { get; set; }
    }

    public struct AnimatorClipInfo
    {
        public AnimationClip clip { get; internal set; }
    }

    public class Camera : Behaviour { }

    public class Canvas : Behaviour
    {
        public bool overrideSorting { get; set; }
        public int sortingOrder { get; set; }
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
    }

    public class AudioSource : Behaviour
    {
        float playingUntil = -1;
        public AudioClip clip { get; set; }
        /// <summary>Plays for the clip's length on the simulated clock.</summary>
        public void PlayOneShot(AudioClip clip, float volumeScale = 1f)
        {
            if (clip != null) playingUntil = Math.Max(playingUntil, Time.time + clip.length);
        }
        public void Play() { if (clip != null) playingUntil = Time.time + clip.length; }
        public void Stop() => playingUntil = -1;
        public bool isPlaying => isActiveAndEnabled && Time.time < playingUntil;
    }

    /// <summary>Records the state asked for; there are no animation graphs here. hidingTriggers
    /// stands for the controller's states whose clip ends with the object switched off (it animates the active
    /// flag): such a trigger switches it off at once.</summary>
    public class Animator : Behaviour
    {
        public List<string> hidingTriggers = new List<string>();
        public string currentState { get; private set; } = "Default";
        public float normalizedTime { get; private set; }
        public void SetTrigger(string name)
        {
            if (hidingTriggers.Contains(name)) gameObject.SetActive(false);
        }
        public void Play(string stateName, int layer = -1, float normalizedTime = 0f)
        {
            currentState = stateName;
            this.normalizedTime = normalizedTime;
        }
        /// <summary>
        /// Gives one zero-length clip named after the last state passed to Play, ignoring
        /// layerIndex; Unity returns the clips actually playing on that layer.
        /// </summary>
        public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex) =>
            new[] { new AnimatorClipInfo { clip = new AnimationClip { name = currentState, length = 0f } } };
    }

    /// <summary>Plays a named clip for a short while on the simulated clock.</summary>
    public class Animation : Behaviour
    {
        float playingUntil = -1;
        public string playing { get; private set; }
        /// <summary>
        /// Always returns true and runs for 0.5 seconds; Unity returns false when no clip of that
        /// name exists and plays for the clip's own length.
        /// </summary>
        public bool Play(string animation)
        {
            playing = animation;
            playingUntil = Time.time + 0.5f;
            return true;
        }
        public bool isPlaying => Time.time < playingUntil;
    }
}
