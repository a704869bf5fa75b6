// Stand-in for the Unity engine: Time, Application, Debug, PlayerPrefs and Input. The clock is the
// engine loop's simulated one; PlayerPrefs persist in a small file in a per-user data folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static float realtimeSinceStartup { get; internal set; }
        internal static int frameCount { get; set; }
    }

    public static class Application
    {
        public static int targetFrameRate { get; set; } = -1;

        /// <summary>
        /// Raised after every component's OnApplicationQuit has run; the host ends on it.
        /// </summary>
        public static event Action quitting;

        public static void Quit()
        {
            EngineLoop.SendToAll("OnApplicationQuit");
            quitting?.Invoke();
        }

        public static void OpenURL(string url)
        {
            // This only prints the address, whereas Unity hands it to the system to open.
            Console.WriteLine($"[open url] {url}");
        }
    }

    public class Logger
    {
        public bool logEnabled = true;

        internal void Write(string text)
        {
            if (logEnabled)
            {
                Console.WriteLine(text);
            }
        }
    }

    public static class Debug
    {
        public static Logger unityLogger { get; } = new Logger();

        /// <summary>
        /// A null message prints an empty line here, while Unity logs it as Null.
        /// </summary>
        public static void Log(object message) => unityLogger.Write(message?.ToString());

        public static void LogError(object message) => unityLogger.Write($"[error] {message}");

        public static void LogError(object message, Object context) => unityLogger.Write($"[error] {message} ({context?.name})");

        internal static void LogException(Exception exception) => unityLogger.Write($"[exception] {exception.GetType().Name}: {exception.Message}");
    }

    public static class PlayerPrefs
    {
        static readonly string file = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "Pelneno", "PlayerPrefs.txt");
        static Dictionary<string, int> values;

        static Dictionary<string, int> Values
        {
            get
            {
                if (values == null)
                {
                    values = File.Exists(file)
                        ? File.ReadAllLines(file).Select(l => l.Split('\t')).ToDictionary(p => p[0], p => int.Parse(p[1]))
                        : new Dictionary<string, int>();
                }
                return values;
            }
        }

        public static int GetInt(string key, int defaultValue = 0) => Values.TryGetValue(key, out var value) ? value : defaultValue;

        public static void SetInt(string key, int value)
        {
            Values[key] = value;
            // Every change is written to the file at once, whereas Unity keeps changes in memory
            // until PlayerPrefs.Save or a normal quit.
            Save();
        }

        public static void DeleteAll()
        {
            Values.Clear();
            Save();
        }

        static void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllLines(file, Values.Select(p => $"{p.Key}\t{p.Value}"));
        }
    }

    public static class Input
    {
        public static Vector3 mousePosition { get; internal set; }
    }

    public sealed class WaitForEndOfFrame
    {
    }

    /// <summary>
    /// A scene load started by SceneManager.LoadSceneAsync; the engine loop advances it.
    /// </summary>
    public class AsyncOperation
    {
        internal readonly string sceneName;

        internal AsyncOperation(string sceneName)
        {
            this.sceneName = sceneName;
        }

        public float progress { get; internal set; }
        public bool isDone { get; internal set; }
        public bool allowSceneActivation { get; set; } = true;
    }
}
