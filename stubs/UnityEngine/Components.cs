// Stand-in for the game engine (not the engine itself): cameras, physics, rendering, particles,
// audio and UI components, keeping their state and drawing or playing nothing.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;

        public static Camera main =>
            World.Active().Where(g => g.tag == "MainCamera").Select(g => g.GetComponent<Camera>()).FirstOrDefault(c => c != null && c.enabled);

        // Plain perspective projection onto the screen, y up, z the distance in front.
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float depth = Math.Abs(local.z) < 1e-4f ? 1e-4f : local.z;
            // Screen.height sets the scale, so a point one unit to the side at depth 1 moves half
            // the screen height divided by tan(fieldOfView/2) pixels.
            float scale = Screen.height * 0.5f / (float)Math.Tan(fieldOfView * Mathf.Deg2Rad * 0.5f);
            return new Vector3(Screen.width * 0.5f + local.x / depth * scale, Screen.height * 0.5f + local.y / depth * scale, local.z);
        }
    }

    public class Rigidbody : Component
    {
        public float mass = 1f, drag, angularDrag = 0.05f;
        public bool useGravity = true;
        public RigidbodyConstraints constraints;
        public CollisionDetectionMode collisionDetectionMode;
        public Vector3 velocity;

        /// <summary>
        /// In this stub the velocity alone changes, by force × Time.deltaTime ÷ mass. Unity applies
        /// the force in its physics step over the fixed timestep.
        /// </summary>
        public void AddForce(Vector3 force) => velocity += force * (Time.deltaTime / mass);
        /// <summary>
        /// The position is ignored here, so no torque results. Unity adds turning when the point is
        /// off the centre of mass.
        /// </summary>
        public void AddForceAtPosition(Vector3 force, Vector3 position) => AddForce(force);
    }

    public class Collider : Component
    {
        public bool enabled = true;

        public Rigidbody attachedRigidbody
        {
            get
            {
                for (var t = transform; t != null; t = t.parent)
                    if (t.GetComponent<Rigidbody>() is Rigidbody rb) return rb;
                return null;
            }
        }

        internal virtual bool Overlap(Collider other, out Vector3 point) { point = default; return false; }
    }

    // An axis-aligned box: centre and size scaled by the object's scale.
    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        void Bounds(out Vector3 min, out Vector3 max)
        {
            var scale = transform.lossyScale;
            var mid = transform.position + Vector3.Scale(center, scale);
            var half = Vector3.Scale(size, scale) * 0.5f;
            half = new Vector3(Math.Abs(half.x), Math.Abs(half.y), Math.Abs(half.z));
            min = mid - half;
            max = mid + half;
        }

        /// <summary>
        /// Only two BoxColliders can overlap here, and as unrotated boxes. Any other collider pair
        /// never touches, unlike Unity, where box colliders turn with their transform.
        /// </summary>
        internal override bool Overlap(Collider other, out Vector3 point)
        {
            point = default;
            if (!(other is BoxCollider box)) return false;
            Bounds(out var aMin, out var aMax);
            box.Bounds(out var bMin, out var bMax);
            var lo = new Vector3(Math.Max(aMin.x, bMin.x), Math.Max(aMin.y, bMin.y), Math.Max(aMin.z, bMin.z));
            var hi = new Vector3(Math.Min(aMax.x, bMax.x), Math.Min(aMax.y, bMax.y), Math.Min(aMax.z, bMax.z));
            if (lo.x > hi.x || lo.y > hi.y || lo.z > hi.z) return false;
            point = (lo + hi) * 0.5f;
            return true;
        }
    }

    public struct ContactPoint
    {
        public Vector3 point;
    }

    public class Collision
    {
        public Collider collider;
        public ContactPoint[] contacts;
        public ContactPoint GetContact(int index) => contacts[index];
    }

    public class Shader : Object
    {
        /// <summary>
        /// Any name gives a new shader here, whereas Unity returns null for a shader it cannot
        /// find.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Material : Object
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();
        public Shader shader;
        public void SetColor(string name, Color value) => values[name] = value;
        public void SetFloat(string name, float value) => values[name] = value;
        public Color GetColor(string name) => values.TryGetValue(name, out var v) ? (Color)v : Color.white;
        internal Material Copy() { var m = new Material { name = name, shader = shader }; foreach (var kv in values) m.values[kv.Key] = kv.Value; return m; }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        Material[] shared = new Material[0];
        bool instanced;

        // Reading gives this renderer its own copies, as the engine does.
        public Material[] materials
        {
            get
            {
                if (!instanced) { shared = shared.Select(m => m.Copy()).ToArray(); instanced = true; }
                return shared;
            }
            set { shared = value; instanced = false; }
        }
    }

    public class MeshRenderer : Renderer { }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    public class Texture2D : Texture
    {
        readonly Color[] pixels;
        public Texture2D(int width, int height) { this.width = width; this.height = height; pixels = new Color[width * height]; }
        public void SetPixel(int x, int y, Color color) => pixels[y * width + x] = color;
        public Color GetPixel(int x, int y) => pixels[y * width + x];
        public void Apply() { }
    }

    public static class GUI
    {
        public static Color backgroundColor { get; set; }
        public static void DrawTexture(Rect position, Texture image) { }
        public static void Box(Rect position, Texture image) { }
    }

    public class GUIStyleState
    {
        public Color textColor;
    }

    public class GUIStyle
    {
        public TextAnchor alignment;
        public int fontSize;
        public GUIStyleState normal = new GUIStyleState();
    }

    public class ParticleSystem : Component
    {
        float rate;
        double started = double.NaN;
        public bool isPlaying => !double.IsNaN(started);
        public float time => isPlaying ? (float)(World.time - started) : 0f;
        public EmissionModule emission => new EmissionModule(this);
        /// <summary>
        /// Play only records the start time and makes no particles. Once played, isPlaying stays
        /// true, unlike Unity, whose non-looping systems stop after their duration.
        /// </summary>
        public void Play() => started = World.time;

        public struct EmissionModule
        {
            readonly ParticleSystem system;
            internal EmissionModule(ParticleSystem system) { this.system = system; }
            public float rateOverTime { get => system.rate; set => system.rate = value; }
        }
    }

    public class AudioClip : Object
    {
        public float length { get; }
        public AudioClip(string name, float length) { this.name = name; this.length = length; }
    }

    // Play starts, Stop stops; a clip that does not loop stops once its length has passed.
    public class AudioSource : Behaviour
    {
        double startedAt = double.NaN;
        public AudioClip clip;
        public bool loop;
        public float spatialBlend, volume = 1f, pitch = 1f, maxDistance;
        public int priority;
        public AudioRolloffMode rolloffMode;
        public Audio.AudioMixerGroup outputAudioMixerGroup;

        public bool isPlaying => !double.IsNaN(startedAt) && clip != null && (loop || World.time - startedAt < clip.length);
        public void Play() => startedAt = World.time;
        public void Stop() => startedAt = double.NaN;
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object { }
}

namespace UnityEngine.UI
{
    public class Text : Behaviour
    {
        public string text = "";
        public Color color = Color.white;
        public bool resizeTextForBestFit;
    }

    public class Image : Behaviour
    {
        public Color color = Color.white;
    }

    public class Slider : Behaviour
    {
        float current;
        public float value { get => current; set => current = Mathf.Clamp01(value); }
    }

    public class Shadow : Behaviour
    {
        public Color effectColor = Color.black;
    }

    public class Outline : Shadow { }
}
