// Stand-in for the engine's Application, Debug, PlayerPrefs and scene manager. Not the engine itself.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace UnityEngine
{
    public static class Application
    {
        public static bool isPlaying => true;

        /// <summary>
        /// PERSISTENT_DATA_PATH, or a folder under the user's local application data.
        /// </summary>
        public static string persistentDataPath =>
            Environment.GetEnvironmentVariable("PERSISTENT_DATA_PATH")
            ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "unity-stand-in");

        /// <summary>
        /// Sends OnApplicationQuit to every behaviour that has woken.
        /// </summary>
        public static void Quit()
        {
            foreach (var behaviour in GameObject.Live.ToList().SelectMany(go => go.GetComponents()).OfType<MonoBehaviour>().Where(b => b.Awoken))
                behaviour.SendEngineMessage("OnApplicationQuit");
        }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);

        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);

        public static void LogError(object message) => Console.WriteLine("Error: " + message);
    }

    /// <summary>
    /// Preferences kept in PlayerPrefs.json under Application.persistentDataPath, so a later run sees them.
    /// </summary>
    public static class PlayerPrefs
    {
        private static Dictionary<string, JsonElement>? _values;

        private static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        private static Dictionary<string, JsonElement> Values =>
            _values ??= File.Exists(FilePath)
                ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(FilePath))!
                : new Dictionary<string, JsonElement>();

        public static bool HasKey(string key) => Values.ContainsKey(key);

        public static void SetInt(string key, int value) => Values[key] = JsonSerializer.SerializeToElement(value);

        public static void Save()
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllText(FilePath, JsonSerializer.Serialize(Values));
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        /// <summary>
        /// Live objects without a parent, less those moved out by DontDestroyOnLoad.
        /// </summary>
        public GameObject[] GetRootGameObjects()
        {
            lock (GameObject.Live)
                return GameObject.Live.Where(go => go.transform.parent == null && !go.DontDestroy).ToArray();
        }
    }

    public static class SceneManager
    {
        public static Scene GetActiveScene() => new Scene();
    }
}
