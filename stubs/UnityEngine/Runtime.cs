// The engine's stand-in: time, screen, application, log, attributes, scenes.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine.Host;

namespace UnityEngine
{
    /// <summary>
    /// Keeps engine time, screen size, logging, cursor, clipboard and scene state inside this
    /// process. Time moves only when fAdvance is called with each frame's unscaled step. Log lines
    /// go to standard output, and lines written on other threads wait in a queue until
    /// fRaiseOtherThreadLogs runs on the frame's thread. The screen offers a single resolution,
    /// which is the window's own size.
    /// </summary>
    public static class Time
    {
        static double msdTime;
        static double msdUnscaledTime;
        static float msfDeltaTime;
        static float msfUnscaledDeltaTime;
        static int msiFrameCount;
        static float msfTimeScale = 1f;

        internal static void fAdvance(float pfUnscaled)
        {
            msiFrameCount++;
            msfUnscaledDeltaTime = pfUnscaled;
            msdUnscaledTime += pfUnscaled;
            msfDeltaTime = pfUnscaled * msfTimeScale;
            msdTime += msfDeltaTime;
        }

        public static float time => (float)msdTime;
        internal static double timeAsDouble => msdTime;
        public static float deltaTime => msfDeltaTime;
        public static float unscaledTime => (float)msdUnscaledTime;
        public static float unscaledDeltaTime => msfUnscaledDeltaTime;
        public static int frameCount => msiFrameCount;
        public static float realtimeSinceStartup => (float)Engine.msORealtime.Elapsed.TotalSeconds;
        public static double realtimeSinceStartupAsDouble => Engine.msORealtime.Elapsed.TotalSeconds;
        public static float timeScale
        {
            get { return msfTimeScale; }
            set { msfTimeScale = Math.Max(0f, value); }
        }
    }

    public static class QualitySettings
    {
        public static int vSyncCount { get; set; } = 1;
    }

    public static class Screen
    {
        internal static int msiWidth = 1280;
        internal static int msiHeight = 800;

        public static int width => msiWidth;
        public static int height => msiHeight;

        /// <summary>The desktop's size: the host's window is the whole display.</summary>
        public static Resolution currentResolution => new Resolution { width = msiWidth, height = msiHeight };
        /// <summary>The display offers its own size only.</summary>
        public static Resolution[] resolutions => new[] { currentResolution };
        public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.Windowed;

        /// <summary>Kept as the screen size and mode.</summary>
        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode)
        {
            // The new size and mode can be read back at once here, while Unity applies a
            // resolution change only when the current frame ends.
            msiWidth = Math.Max(1, width);
            msiHeight = Math.Max(1, height);
            fullScreenMode = fullscreenMode;
        }
    }

    public enum FullScreenMode { ExclusiveFullScreen = 0, FullScreenWindow = 1, MaximizedWindow = 2, Windowed = 3 }

    public struct Resolution
    {
        public int width;
        public int height;
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        internal static bool msbFocused = true;
        static string msPersistent;
        static string msCache;

        public static event LogCallback logMessageReceived;
        public static event Action quitting;
        public static event Action<bool> focusChanged;

        /// <summary>The thread that runs the frames, once one has run.</summary>
        internal static int msiMainThread = -1;
        static readonly System.Collections.Concurrent.ConcurrentQueue<(string, string, LogType)> msOOtherThreads =
            new System.Collections.Concurrent.ConcurrentQueue<(string, string, LogType)>();

        /// <summary>Lines logged on other threads reach the handlers on the frame's thread.</summary>
        internal static void fRaiseLog(string psText, string psStack, LogType peType)
        {
            if (msiMainThread >= 0 && Environment.CurrentManagedThreadId != msiMainThread)
            {
                msOOtherThreads.Enqueue((psText, psStack, peType));
                return;
            }
            try
            {
                logMessageReceived?.Invoke(psText, psStack, peType);
            }
            catch (Exception lOException)
            {
                Console.Error.WriteLine("A log handler failed: " + lOException.Message);
            }
        }

        internal static void fRaiseOtherThreadLogs()
        {
            while (msOOtherThreads.TryDequeue(out (string Text, string Stack, LogType Type) lO)) fRaiseLog(lO.Text, lO.Stack, lO.Type);
        }
        internal static void fRaiseQuitting() { quitting?.Invoke(); }
        internal static void fRaiseFocus(bool pbFocused) { focusChanged?.Invoke(pbFocused); }

        /// <summary>Kept; the player runs whether focused or not.</summary>
        public static bool runInBackground { get; set; } = true;
        /// <summary>Kept; the player runs fixed steps.</summary>
        public static int targetFrameRate { get; set; } = -1;
        public static bool isEditor => false;
        public static bool isPlaying => true;
        public static bool isFocused => msbFocused;
        /// <summary>
        /// This is a fixed string here, whereas Unity returns the version set in the project's
        /// player settings.
        /// </summary>
        public static string version => "1.0";

        /// <summary>The player's data folder beside the program; its parent is the program folder.</summary>
        public static string dataPath =>
            Path.Combine(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar),
                AppDomain.CurrentDomain.FriendlyName + "_Data").Replace('\\', '/');

        /// <summary>The files shipped with the player, in its data folder.</summary>
        public static string streamingAssetsPath => dataPath + "/StreamingAssets";

        /// <summary>The log goes to standard output, so there is no log file.</summary>
        public static string consoleLogPath => string.Empty;

        /// <summary>The user's data folder (on Linux ~/.local/share/UnderworldRevisited).</summary>
        public static string persistentDataPath
        {
            get
            {
                if (msPersistent == null)
                {
                    string lsBase = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
                    if (string.IsNullOrEmpty(lsBase)) lsBase = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create);
                    if (string.IsNullOrEmpty(lsBase)) lsBase = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share");
                    msPersistent = fEnsure(Path.Combine(lsBase, "UnderworldRevisited"));
                }
                return msPersistent;
            }
        }

        /// <summary>The user's cache folder (on Linux ~/.cache/UnderworldRevisited).</summary>
        public static string temporaryCachePath
        {
            get
            {
                if (msCache == null)
                {
                    string lsBase = Environment.GetEnvironmentVariable("XDG_CACHE_HOME");
                    if (string.IsNullOrEmpty(lsBase))
                    {
                        lsBase = OperatingSystem.IsWindows()
                            ? Path.Combine(Path.GetTempPath())
                            : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".cache");
                    }
                    msCache = fEnsure(Path.Combine(lsBase, "UnderworldRevisited"));
                }
                return msCache;
            }
        }

        static string fEnsure(string psPath)
        {
            try { Directory.CreateDirectory(psPath); }
            catch (Exception) { }
            return psPath.Replace('\\', '/');
        }

        public static void Quit() { Engine.fRequestQuit(); }
        public static void Quit(int exitCode) { Environment.ExitCode = exitCode; Engine.fRequestQuit(); }

        /// <summary>Nothing is opened; the address is logged.</summary>
        public static void OpenURL(string url) { Debug.Log("[OpenURL] " + url); }
    }

    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

    public static class Debug
    {
        static readonly object msOLock = new object();

        internal static void fWrite(LogType peType, string psText, string psStack)
        {
            string lsPrefix = peType == LogType.Log ? string.Empty
                : peType == LogType.Warning ? "Warning: " : peType == LogType.Exception ? "Exception: " : "Error: ";
            lock (msOLock)
            {
                Console.Out.WriteLine(lsPrefix + psText);
                if (peType == LogType.Exception && psStack.Length > 0) Console.Out.WriteLine(psStack);
                Console.Out.Flush();
            }
            Application.fRaiseLog(psText, psStack, peType);
        }

        static string fText(object pO) => pO == null ? "Null" : pO.ToString();

        public static void Log(object message) { fWrite(LogType.Log, fText(message), string.Empty); }
        public static void LogWarning(object message) { fWrite(LogType.Warning, fText(message), string.Empty); }
        public static void LogError(object message) { fWrite(LogType.Error, fText(message), string.Empty); }
    }

    public enum CursorLockMode { None = 0, Locked = 1, Confined = 2 }
    public enum CursorMode { Auto = 0, ForceSoftware = 1 }

    /// <summary>The system cursor; its state is kept and nothing is shown.</summary>
    public static class Cursor
    {
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; }
        /// <summary>
        /// The texture, hotspot and mode are ignored here, whereas Unity replaces the cursor's
        /// image.
        /// </summary>
        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode) { }
    }

    public static class GUIUtility
    {
        static string msClipboard = string.Empty;

        /// <summary>A clipboard within the program.</summary>
        public static string systemCopyBuffer
        {
            // Unity reads and writes the operating system's clipboard, but text set here is never
            // seen by other programs.
            get { return msClipboard; }
            set { msClipboard = value ?? string.Empty; }
        }
    }

    public static class Resources
    {
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.fFindAll<T>(false);

        public static T GetBuiltinResource<T>(string path) where T : Object
        {
            if (typeof(T) == typeof(Font)) return (T)(Object)new Font(Path.GetFileNameWithoutExtension(path));
            return null;
        }
    }

    // ---- attributes the scripts carry ----

    public enum RuntimeInitializeLoadType
    {
        AfterSceneLoad = 0,
        BeforeSceneLoad = 1,
        AfterAssembliesLoaded = 2,
        BeforeSplashScreen = 3,
        SubsystemRegistration = 4,
    }

    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
    public sealed class RuntimeInitializeOnLoadMethodAttribute : Attribute
    {
        public RuntimeInitializeOnLoadMethodAttribute() { loadType = RuntimeInitializeLoadType.AfterSceneLoad; }
        public RuntimeInitializeOnLoadMethodAttribute(RuntimeInitializeLoadType loadType) { this.loadType = loadType; }
        public RuntimeInitializeLoadType loadType { get; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class HeaderAttribute : Attribute
    {
        public readonly string header;
        public HeaderAttribute(string header) { this.header = header; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class TooltipAttribute : Attribute
    {
        public readonly string tooltip;
        public TooltipAttribute(string tooltip) { this.tooltip = tooltip; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class RangeAttribute : Attribute
    {
        public readonly float min;
        public readonly float max;
        public RangeAttribute(float min, float max) { this.min = min; this.max = max; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0;
        public Type m_Type1;
        public Type m_Type2;
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
        public RequireComponent(Type requiredComponent, Type requiredComponent2) { m_Type0 = requiredComponent; m_Type1 = requiredComponent2; }
        public RequireComponent(Type requiredComponent, Type requiredComponent2, Type requiredComponent3)
        {
            m_Type0 = requiredComponent; m_Type1 = requiredComponent2; m_Type2 = requiredComponent3;
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class DisallowMultipleComponent : Attribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public class DefaultExecutionOrder : Attribute
    {
        public DefaultExecutionOrder(int order) { this.order = order; }
        public int order { get; }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        internal int miIndex;
        public int buildIndex => miIndex;
    }

    public static class SceneManager
    {
        /// <summary>The one scene; loading it has the player end the scene's objects and build them again after this frame.</summary>
        public static Scene GetActiveScene() => new Scene { miIndex = 0 };
        public static void LoadScene(int sceneBuildIndex) { Engine.fRequestScene(sceneBuildIndex); }
    }
}
