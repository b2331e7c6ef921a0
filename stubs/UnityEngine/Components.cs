// Stand-in for the Unity engine (not Unity's code): Animator, audio, camera, 2D physics and the
// other components and assets that only record their state.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>Records the state played and its start time; every clip lasts one second.</summary>
    public class Animator : Behaviour
    {
        string state = "";
        double stateStart = Time.timeValue;
        readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();

        internal string CurrentState => state;

        /// <summary>Starts the state; playing the current state again does not restart it.</summary>
        public void Play(string stateName)
        {
            stateName ??= "";
            if (stateName == state) return;
            state = stateName;
            stateStart = Time.timeValue;
        }

        /// <summary>Back to the default state (no name) with parameters cleared.</summary>
        public void Rebind()
        {
            state = "";
            stateStart = Time.timeValue;
            bools.Clear();
        }

        public void SetBool(string name, bool value) => bools[name] = value;

        public bool GetBool(string name) => bools.TryGetValue(name, out var v) && v;

    }

    /// <summary>A sound asset; only its name is kept.</summary>
    public sealed class AudioClip : Object
    {
        internal AudioClip(string name) { this.name = name; }
    }

    /// <summary>Records its clip and play state, and the one-shot clips played; nothing is heard.</summary>
    public sealed class AudioSource : Behaviour
    {
        internal static readonly List<string> oneShotsPlayed = new List<string>();

        [SerializeField] AudioClip m_Clip;
        [SerializeField] bool m_PlayOnAwake = true;
        [SerializeField] bool m_Loop;
        [SerializeField] float m_Volume = 1f;
        bool playing;

        public AudioClip clip
        {
            get => m_Clip;
            set => m_Clip = value;
        }

        public bool playOnAwake
        {
            get => m_PlayOnAwake;
            set => m_PlayOnAwake = value;
        }

        public bool loop
        {
            get => m_Loop;
            set => m_Loop = value;
        }

        public float volume
        {
            get => m_Volume;
            set => m_Volume = Mathf.Clamp01(value);
        }

        public bool isPlaying => playing && m_Clip != null;

        public void Play() => playing = true;

        public void Stop() => playing = false;

        public void PlayOneShot(AudioClip clip)
        {
            if (clip != null) oneShotsPlayed.Add(clip.name);
        }
    }

    /// <summary>A 2D camera: ScreenToWorldPoint maps the 1024 x 1024 screen at 100 pixels per unit around the camera.</summary>
    public sealed class Camera : Behaviour
    {
        [SerializeField] float m_OrthographicSize = 5f;

        /// <summary>The first active, enabled camera whose GameObject is tagged "MainCamera".</summary>
        public static Camera main
        {
            get
            {
                foreach (var go in Engine.ActiveObjects())
                {
                    if (go.tag != "MainCamera") continue;
                    var cam = go.GetComponent<Camera>();
                    if (cam != null && cam.enabled) return cam;
                }
                return null;
            }
        }

        public float aspect => 1f;

        public float orthographicSize
        {
            get => m_OrthographicSize;
            set => m_OrthographicSize = value;
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            var p = transform.position;
            return new Vector3(p.x + (position.x - 512f) / 100f, p.y + (position.y - 512f) / 100f, position.z + p.z);
        }
    }

    public sealed class SpriteRenderer : Component
    {
        [SerializeField] Sprite m_Sprite;

        public Sprite sprite
        {
            get => m_Sprite;
            set => m_Sprite = value;
        }
    }

    public sealed class ParticleSystem : Component
    {
        public void Emit(int count) { }
    }

    public class Collider2D : Behaviour
    {
        [SerializeField] Vector2 m_Offset;

        public Vector2 offset
        {
            get => m_Offset;
            set => m_Offset = value;
        }

        internal virtual Vector2 Size => Vector2.one;
    }

    public sealed class BoxCollider2D : Collider2D
    {
        [SerializeField] Vector2 m_Size = Vector2.one;

        public Vector2 size
        {
            get => m_Size;
            set => m_Size = value;
        }

        internal override Vector2 Size => m_Size;
    }

    public struct RaycastHit2D
    {
        public Collider2D collider { get; internal set; }
    }

    public static class Physics2D
    {
        /// <summary>Hits the first active, enabled collider whose box (position + offset, size times lossy scale) contains the origin.</summary>
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction)
        {
            foreach (var go in Engine.ActiveObjects())
            {
                foreach (var c in go.components)
                {
                    if (!(c is Collider2D col) || col.isDestroyed || !col.enabled) continue;
                    Vector3 scale = go.transform.lossyScale;
                    Vector2 center = (Vector2)go.transform.position + col.offset;
                    float halfW = System.Math.Abs(col.Size.x * scale.x) / 2f, halfH = System.Math.Abs(col.Size.y * scale.y) / 2f;
                    if (origin.x >= center.x - halfW && origin.x <= center.x + halfW && origin.y >= center.y - halfH && origin.y <= center.y + halfH)
                        return new RaycastHit2D { collider = col };
                }
            }
            return new RaycastHit2D();
        }
    }

    /// <summary>A named placeholder, so that a scene can make a Material (new Material(Shader.Find(name))).</summary>
    public sealed class Shader : Object
    {
        Shader(string name) { this.name = name; }

        public static Shader Find(string name) => new Shader(name ?? "");
    }

    /// <summary>Shader parameters are only recorded.</summary>
    public class Material : Object
    {
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();

        public Material(Shader shader) { name = shader?.name ?? ""; }

        public void SetFloat(string name, float value) => floats[name] = value;

        public float GetFloat(string name) => floats.TryGetValue(name, out var v) ? v : 0f;
    }

    public class RenderTexture : Object
    {
        internal RenderTexture() { }
    }

    public static class Graphics
    {
        public static void Blit(RenderTexture source, RenderTexture dest, Material mat) { }
    }
}
