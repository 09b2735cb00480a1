/*
 * Stand-in for Unity's runtime services and plain components (not Unity's code): Debug, Time,
 * Input, Application, Screen, Cursor, QualitySettings, cameras, renderers, meshes, materials,
 * particles, audio, animators, colliders and GL. Rendering, audio and particles do no work: they keep
 * the state the scripts set, for the host to print. Written from the calls the game's scripts make.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class Debug
    {
        /// <summary>Where log lines go; the host may replace it.</summary>
        public static Action<string> Sink = Console.WriteLine;

        public static void Log(object message)
        {
            Sink(message?.ToString());
        }

        public static void LogWarning(object message)
        {
            Sink("Warning: " + message);
        }

        public static void LogWarning(object message, Object context)
        {
            LogWarning(message);
        }

        public static void LogError(object message)
        {
            Sink("Error: " + message);
        }

        public static void LogException(Exception e)
        {
            string[] lines = e.ToString().Split('\n');
            // Keeps only the first three lines of the exception text, where Unity logs the whole
            // stack trace.
            Sink("Exception: " + string.Join("\n", lines, 0, Math.Min(lines.Length, 3)));
        }
    }

    public static class Time
    {
        /// <summary>The fixed frame length the host runs at.</summary>
        public static float FrameLength = 1f / 60f;
        internal static float levelLoadTime;

        public static float deltaTime { get; private set; }
        public static float time { get; private set; }
        public static int frameCount { get; private set; }
        public static float timeSinceLevelLoad { get { return time - levelLoadTime; } }

        internal static void Advance()
        {
            // Every frame lasts exactly FrameLength, unlike Unity, where deltaTime follows the
            // real frame time.
            deltaTime = FrameLength;
            time += FrameLength;
            frameCount++;
        }

        internal static void Reset()
        {
            deltaTime = 0;
            time = 0;
            frameCount = 0;
            levelLoadTime = 0;
        }
    }

    public enum KeyCode
    {
        Return,
        Escape,
        UpArrow,
        DownArrow,
        RightArrow,
        LeftArrow,
        RightShift,
        LeftShift,
        S
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> pressed = new HashSet<KeyCode>();

        public static Vector3 mousePosition;

        public static bool GetKey(KeyCode key)
        {
            // Uses the same test as GetKeyDown because presses are cleared each frame. A held key
            // therefore reads true only on the frame it was pressed, unlike Unity, where GetKey
            // stays true while the key is held.
            return pressed.Contains(key);
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return pressed.Contains(key);
        }

        /// <summary>Host: the key goes down this frame.</summary>
        public static void PressKey(KeyCode key)
        {
            pressed.Add(key);
        }

        /// <summary>Host: the frame is over, presses end.</summary>
        public static void EndFrame()
        {
            pressed.Clear();
        }
    }

    public static class Application
    {
        public static bool isPlaying { get { return true; } }
        public static bool isEditor { get { return false; } }

        public static void Quit()
        {
            Engine.QuitRequested = true;
        }
    }

    public static class Screen
    {
        public static int width = 1920;
        public static int height = 1080;
        public static bool fullScreen = true;

        public static void SetResolution(int w, int h, bool full)
        {
            width = w;
            height = h;
            fullScreen = full;
        }
    }

    public static class Cursor
    {
        public static bool visible = true;
    }

    public static class QualitySettings
    {
        static int level = 2;

        public static string[] names = { "Fastest", "Fast", "Simple", "Good", "Beautiful", "Fantastic" };

        public static int GetQualityLevel()
        {
            return level;
        }

        public static void SetQualityLevel(int index)
        {
            level = Mathf.Clamp(index, 0, names.Length - 1);
        }
    }

    public enum DepthTextureMode
    {
        None = 0,
        Depth = 1
    }

    public class Camera : Behaviour
    {
        public float orthographicSize = 5f;
        public DepthTextureMode depthTextureMode;

        public static Camera main
        {
            get
            {
                return Object.FindObjectsOfType<Camera>().FirstOrDefault(c => c.enabled && c.tag == "MainCamera");
            }
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            // Always applies an orthographic projection built from orthographicSize, whereas Unity
            // also handles perspective cameras.
            Vector3 local = transform.InverseTransformPoint(position);
            float aspect = (float)Screen.width / Screen.height;
            return new Vector3(local.x / (2f * orthographicSize * aspect) + 0.5f, local.y / (2f * orthographicSize) + 0.5f, local.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 v = WorldToViewportPoint(position);
            return new Vector3(v.x * Screen.width, v.y * Screen.height, v.z);
        }
    }

    public class Material : Object
    {
        public Color color = Color.white;
        readonly Dictionary<string, Vector4> vectors = new Dictionary<string, Vector4>();

        public Material()
        {
        }

        public Material(Material source)
        {
            color = source.color;
            name = source.name;
            vectors = new Dictionary<string, Vector4>(source.vectors);
        }

        /// <summary>
        /// The value is discarded here, while Unity stores it on the material.
        /// </summary>
        public void SetFloat(string property, float value)
        {
        }

        public void SetVector(string property, Vector4 value)
        {
            vectors[property] = value;
        }

        public Vector4 GetVector(string property)
        {
            return vectors.TryGetValue(property, out Vector4 v) ? v : new Vector4();
        }

        public bool SetPass(int pass)
        {
            return true;
        }
    }

    public class Renderer : Component
    {
        [SerializeField]
        bool enabledValue = true;
        [SerializeField]
        Material shared;
        Material instance;

        public bool enabled { get { return enabledValue; } set { enabledValue = value; } }

        /// <summary>This renderer's own copy of its material, made on first use as Unity does.</summary>
        public Material material
        {
            get
            {
                if (instance == null)
                {
                    instance = shared != null ? new Material(shared) : new Material();
                    shared = instance;
                }
                return instance;
            }
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class Mesh : Object
    {
        public Vector3[] vertices = new Vector3[0];
        public Vector2[] uv = new Vector2[0];
        public int[] triangles = new int[0];
        public Vector3[] normals = new Vector3[0];
        public Bounds bounds;

        public void Clear()
        {
            vertices = new Vector3[0];
            uv = new Vector2[0];
            triangles = new int[0];
            normals = new Vector3[0];
        }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
    }

    public class LineRenderer : Renderer
    {
        [SerializeField]
        Vector3[] positions = new Vector3[0];
        public float widthMultiplier = 1f;

        public int numPositions
        {
            get { return positions.Length; }
            set { Array.Resize(ref positions, value); }
        }

        /// <summary>An index past the positions is passed over, as Unity does after logging it.</summary>
        public void SetPosition(int index, Vector3 position)
        {
            if (index >= 0 && index < positions.Length)
            {
                positions[index] = position;
            }
        }

        public Vector3 GetPosition(int index)
        {
            return positions[index];
        }
    }

    public class TrailRenderer : Renderer
    {
        public float time = 5f;
    }

    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }
        float startedAt;
        [SerializeField]
        Color startColorValue = Color.white;

        /// <summary>Seconds since Play.</summary>
        public float time { get { return isPlaying ? Time.time - startedAt : 0f; } }

        public void Play()
        {
            isPlaying = true;
            startedAt = Time.time;
        }

        public void Stop()
        {
            isPlaying = false;
        }

        /// <summary>
        /// Pause only clears isPlaying, so the next Play restarts time at zero. Unity's Play
        /// resumes a paused system from where it stopped.
        /// </summary>
        public void Pause()
        {
            isPlaying = false;
        }

        public void Clear()
        {
        }

        public MainModule main { get { return new MainModule(this); } }

        public struct MinMaxGradient
        {
            public Color color;

            public static implicit operator MinMaxGradient(Color c)
            {
                return new MinMaxGradient { color = c };
            }
        }

        public struct MainModule
        {
            readonly ParticleSystem system;

            internal MainModule(ParticleSystem system)
            {
                this.system = system;
            }

            public MinMaxGradient startColor
            {
                get { return system.startColorValue; }
                set { system.startColorValue = value.color; }
            }
        }
    }

    public class AudioSource : Behaviour
    {
        public float volume = 1f;

        public bool isPlaying { get; private set; }

        public void Play()
        {
            // isPlaying stays true until Stop is called, while Unity clears it when the clip
            // finishes.
            isPlaying = true;
        }

        public void Stop()
        {
            isPlaying = false;
        }
    }

    public class Animator : Behaviour
    {
        public string playing = string.Empty;

        public void Play(string stateName, int layer, float normalizedTime)
        {
            playing = stateName;
        }

        public void StopPlayback()
        {
            playing = string.Empty;
        }

        public void Stop()
        {
            playing = string.Empty;
        }
    }

    public class Sprite : Object
    {
    }

    /// <summary>Colliders test overlap as spheres (centre and radius) or boxes (centre and size).</summary>
    public class Collider : Component
    {
        [SerializeField]
        bool enabledValue = true;
        public Vector3 center;

        public bool enabled { get { return enabledValue; } }

        internal virtual Vector3 HalfSize { get { return Vector3.zero; } }

        internal Vector3 WorldCenter { get { return transform.TransformPoint(center); } }

        internal static bool Overlap(Collider a, Collider b)
        {
            if (a is SphereCollider sa && b is SphereCollider sb)
            {
                return Vector3.Distance(a.WorldCenter, b.WorldCenter) <= sa.WorldRadius + sb.WorldRadius;
            }
            // Two boxes, or a sphere paired with a box, are tested as axis-aligned boxes that
            // ignore rotation. Unity tests oriented shapes exactly.
            Vector3 d = a.WorldCenter - b.WorldCenter;
            Vector3 h = a.WorldHalfSize + b.WorldHalfSize;
            return Mathf.Abs(d.x) <= h.x && Mathf.Abs(d.y) <= h.y && Mathf.Abs(d.z) <= h.z;
        }

        internal Vector3 WorldHalfSize { get { return Vector3.Scale(HalfSize, transform.lossyScale); } }
    }

    public class SphereCollider : Collider
    {
        public float radius = 0.5f;

        /// <summary>
        /// Scales by the x axis only, while Unity scales a sphere's radius by the largest absolute
        /// axis of lossyScale.
        /// </summary>
        internal float WorldRadius { get { return radius * transform.lossyScale.x; } }

        internal override Vector3 HalfSize { get { return new Vector3(radius, radius, radius); } }
    }

    public class BoxCollider : Collider
    {
        public Vector3 size = Vector3.one;

        internal override Vector3 HalfSize { get { return size * 0.5f; } }
    }

    /// <summary>Immediate-mode lines: the vertices of the last drawing are kept for the host.</summary>
    public static class GL
    {
        public const int LINES = 1;
        public static readonly List<Vector3> Vertices = new List<Vector3>();

        public static void PushMatrix()
        {
        }

        public static void PopMatrix()
        {
        }

        public static void LoadPixelMatrix()
        {
        }

        public static void Color(Color c)
        {
        }

        public static void Begin(int mode)
        {
            Vertices.Clear();
        }

        public static void Vertex3(float x, float y, float z)
        {
            Vertices.Add(new Vector3(x, y, z));
        }

        public static void End()
        {
        }
    }
}
