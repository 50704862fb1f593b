// Stand-in for the game engine (not the engine itself): time, input, screen, application
// settings, logging, resources, JSON and scene loading, as src/ calls them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public enum KeyCode { A, D }
    public enum RuntimePlatform { LinuxPlayer, Android, IPhonePlayer }
    public enum RigidbodyConstraints { None, FreezePosition, FreezeAll }
    public enum CollisionDetectionMode { Discrete, Continuous }
    public enum AudioRolloffMode { Logarithmic, Linear }
    public enum TextAnchor { UpperLeft }

    [AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    [AttributeUsage(AttributeTargets.Field)] public class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }

    public static class Time
    {
        /// <summary>
        /// Every frame is exactly 1/60 s here, and the unscaled value equals it, unlike Unity,
        /// where both vary with real frame time.
        /// </summary>
        public static float deltaTime => 1f / 60f;
        public static float unscaledDeltaTime => deltaTime;
    }

    public static class Input
    {
        public static bool GetKey(KeyCode key) => World.IsHeld(key.ToString().ToLowerInvariant());
        public static bool GetKeyDown(string key) => World.IsHeld(key) && !World.WasHeld(key);
        public static bool GetKeyUp(string key) => !World.IsHeld(key) && World.WasHeld(key);
    }

    public static class Screen
    {
        public static int width { get; set; } = 1080;
        public static int height { get; set; } = 1920;
    }

    public static class Application
    {
        public static RuntimePlatform platform { get; set; }
        public static int targetFrameRate { get; set; }
        public static string persistentDataPath { get; set; }
        public static void OpenURL(string url) => Debug.Log("OpenURL " + url);
    }

    public static class QualitySettings
    {
        static int level = -1;
        public static float shadowDistance { get; set; }
        public static void SetQualityLevel(int index) => level = index;
        public static int GetQualityLevel() => level;
    }

    public static class SystemInfo
    {
        public static string deviceUniqueIdentifier => Environment.MachineName;
    }

    public static class Debug
    {
        public static void Log(object message) => World.log("" + message);
        public static void LogError(object message) => World.log("Error: " + message);
        public static void DrawLine(Vector3 start, Vector3 end, Color color = default, float duration = 0f) { }
        public static void DrawRay(Vector3 start, Vector3 direction, Color color = default, float duration = 0f) { }
    }

    public static class Resources
    {
        public static Object Load(string path, Type systemTypeInstance) =>
            World.resources.TryGetValue(path, out var asset) && systemTypeInstance.IsInstanceOfType(asset) ? asset : null;
    }

    // Writes and reads public and [SerializeField] fields, not properties.
    public static class JsonUtility
    {
        class FieldsOnly : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type type)
            {
                var fields = new List<MemberInfo>();
                for (var t = type; t != null && t != typeof(object); t = t.BaseType)
                    fields.AddRange(t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .Where(f => f.IsPublic || f.GetCustomAttribute<SerializeField>() != null));
                return fields;
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var property = base.CreateProperty(member, memberSerialization);
                property.Readable = property.Writable = true;
                return property;
            }
        }

        static readonly JsonSerializerSettings settings = new JsonSerializerSettings
        {
            ContractResolver = new FieldsOnly(),
            ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor,
        };

        /// <summary>
        /// Newtonsoft also writes dictionaries and nested classes without [Serializable], which
        /// Unity's JsonUtility leaves out.
        /// </summary>
        public static string ToJson(object obj) => JsonConvert.SerializeObject(obj, settings);

        public static T FromJson<T>(string json)
        {
            try { return JsonConvert.DeserializeObject<T>(json, settings); }
            catch (JsonException e) { throw new ArgumentException("JSON parse error: " + e.Message, e); }
        }
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    // Progress rises to 0.9 over a few frames, waits for allowSceneActivation, then the scene is
    // swapped in and the operation is done.
    public class AsyncOperation
    {
        readonly int scene;
        internal AsyncOperation(int scene) { this.scene = scene; }
        public float progress { get; private set; }
        public bool isDone { get; private set; }
        /// <summary>
        /// This starts false here, so a load waits at 0.9 until the caller sets it; in Unity it
        /// starts true.
        /// </summary>
        public bool allowSceneActivation { get; set; }

        internal void Advance()
        {
            if (progress < 0.9f) progress = Math.Min(0.9f, progress + 0.3f);
            else if (allowSceneActivation)
            {
                World.loading = null;
                World.LoadScene(scene);
                progress = 1f;
                isDone = true;
            }
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) => World.loading = new AsyncOperation(sceneBuildIndex);
    }
}
