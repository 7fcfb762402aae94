// Stand-in for Unity's media and rendering types: AudioSource/AudioClip/AudioListener (they keep
// what is played and its settings; no sound), Camera (screen and world coordinates are the same),
// Renderer/Material/Shader/Mesh/MeshFilter, ParticleSystem (play state only), colliders,
// Texture2D's pixel loading (PNG/JPEG size read from the header) and U2D.SpriteAtlas.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        public float length { get; set; }
        public int samples => (int)(length * frequency);
        public int frequency { get; set; } = 44100;
        public int channels { get; set; } = 2;
    }

    /// <summary>Plays nothing; isPlaying holds from Play for the clip's length of simulated time.</summary>
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public float pitch = 1f;
        public float spatialBlend;
        public bool loop;
        public bool mute;
        public bool playOnAwake = true;
        public float time { get; set; }
        private float playedAt = -1f;
        /// <summary>The clips played, most recent last (PlayOneShot included).</summary>
        public readonly List<AudioClip> played = new List<AudioClip>();
        public bool isPlaying => playedAt >= 0f && clip != null && (loop || Time.time < playedAt + clip.length / Mathf.Max(0.01f, Mathf.Abs(pitch)));

        public void Play() { playedAt = Time.time; played.Add(clip); }
        public void Play(ulong delay) => Play();
        public void PlayDelayed(float delay) => Play();
        public void PlayOneShot(AudioClip clip) => played.Add(clip);
        public void PlayOneShot(AudioClip clip, float volumeScale) => played.Add(clip);
        public void Stop() => playedAt = -1f;
        public void Pause() => playedAt = -1f;
        public void UnPause() { }
    }

    public static class AudioListener
    {
        public static float volume { get; set; } = 1f;
        public static bool pause { get; set; }
    }

    /// <summary>The UI canvases are screen-space: a world point is its own screen point.</summary>
    public class Camera : Behaviour
    {
        public float orthographicSize = 5f;
        public bool orthographic;
        public float fieldOfView = 60f;
        public float nearClipPlane = 0.3f, farClipPlane = 1000f;
        public float depth;
        public Color backgroundColor;
        public int cullingMask = -1;
        public static Camera main => FindObjectsOfType<Camera>().FirstOrDefault(c => c.CompareTag("MainCamera"));
        public Vector3 WorldToScreenPoint(Vector3 position) => position;
        public Vector3 ScreenToWorldPoint(Vector3 position) => position;
        public Vector3 WorldToViewportPoint(Vector3 position) => new Vector3(position.x / Screen.width, position.y / Screen.height, position.z);
        public Vector3 ViewportToWorldPoint(Vector3 position) => new Vector3(position.x * Screen.width, position.y * Screen.height, position.z);
    }

    public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }
    public enum TextureWrapMode { Repeat, Clamp, Mirror, MirrorOnce }

    public partial class Texture2D
    {
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height) { }
        private Color[] pixels;
        /// <summary>Keeps the bytes and reads the size from a PNG or JPEG header; false when the data is neither.</summary>
        public bool LoadImage(byte[] data)
        {
            if (data == null || data.Length < 24) return false;
            if (data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G')
            {
                width = data[16] << 24 | data[17] << 16 | data[18] << 8 | data[19];
                height = data[20] << 24 | data[21] << 16 | data[22] << 8 | data[23];
                return true;
            }
            if (data[0] == 0xFF && data[1] == 0xD8)
            {
                for (int i = 2; i + 8 < data.Length;)
                {
                    if (data[i] != 0xFF) return false;
                    int marker = data[i + 1], length = data[i + 2] << 8 | data[i + 3];
                    if (marker >= 0xC0 && marker <= 0xC3) { height = data[i + 5] << 8 | data[i + 6]; width = data[i + 7] << 8 | data[i + 8]; return true; }
                    i += 2 + length;
                }
            }
            return false;
        }
        public void SetPixel(int x, int y, Color color) { pixels ??= new Color[width * height]; pixels[y * width + x] = color; }
        public Color GetPixel(int x, int y) => pixels == null ? Color.clear : pixels[y * width + x];
        public void SetPixels(Color[] colors) => pixels = (Color[])colors.Clone();
        public void Apply() { }
    }

    public class Shader : Object
    {
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Material : Object
    {
        public Shader shader;
        public Color color = Color.white;
        public Texture mainTexture;
        private readonly Dictionary<string, object> properties = new Dictionary<string, object>();
        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source) { shader = source.shader; color = source.color; mainTexture = source.mainTexture; properties = new Dictionary<string, object>(source.properties); }
        public void SetFloat(string name, float value) => properties[name] = value;
        public float GetFloat(string name) => properties.TryGetValue(name, out var v) && v is float f ? f : 0f;
        public void SetColor(string name, Color value) => properties[name] = value;
        public Color GetColor(string name) => properties.TryGetValue(name, out var v) && v is Color c ? c : default;
        public void SetTexture(string name, Texture value) => properties[name] = value;
        public bool HasProperty(string name) => properties.ContainsKey(name);
    }

    public class Mesh : Object
    {
        public Vector3[] vertices = new Vector3[0];
        public Vector2[] uv = new Vector2[0];
        public int[] triangles = new int[0];
        public void RecalculateNormals() { }
        public void RecalculateBounds() { }
    }

    public class MeshFilter : Component
    {
        public Mesh mesh;
        public Mesh sharedMesh { get => mesh; set => mesh = value; }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public Material material;
        public Material sharedMaterial { get => material; set => material = value; }
        public int sortingOrder;
        public string sortingLayerName = "Default";
    }
    public class MeshRenderer : Renderer { }
    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
    }

    /// <summary>Keeps whether it plays; no particles are simulated.</summary>
    public class ParticleSystem : Component
    {
        public struct Particle { public Vector3 position; public float remainingLifetime, startLifetime; public uint randomSeed; }
        public struct MinMaxCurve { public float constant; }
        public struct MainModule { public int maxParticles; public MinMaxCurve startLifetime; }
        /// <summary>Like Unity's module, a view onto the system: setting enabled sets it on the system.</summary>
        public struct EmissionModule
        {
            internal ParticleSystem system;
            public bool enabled { get => system.emissionEnabled; set => system.emissionEnabled = value; }
        }
        [SerializeField] private MainModule m_Main = new MainModule { maxParticles = 1000, startLifetime = new MinMaxCurve { constant = 5f } };
        private bool emissionEnabled = true;
        public MainModule main => m_Main;
        public EmissionModule emission => new EmissionModule { system = this };
        public bool isPlaying { get; private set; }
        public bool isStopped => !isPlaying;
        public int particleCount => 0;
        public void Play() => Play(true);
        public void Play(bool withChildren) { isPlaying = true; if (withChildren) foreach (var p in Children()) p.isPlaying = true; }
        public void Stop() => Stop(true);
        public void Stop(bool withChildren) { isPlaying = false; if (withChildren) foreach (var p in Children()) p.isPlaying = false; }
        public void Clear() { }
        public void Simulate(float t) { }
        public int GetParticles(Particle[] particles) => 0;
        public void SetParticles(Particle[] particles, int size) { }
        private IEnumerable<ParticleSystem> Children() => GetComponentsInChildren<ParticleSystem>(true).Where(p => p != this);
    }

    public class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;
    }
    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;
        /// <summary>The point of the box (axis-aligned, in world space) nearest to the position.</summary>
        public Vector3 ClosestPointOnBounds(Vector3 position)
        {
            var c = transform.position + center;
            var half = Vector3.Scale(size, transform.lossyScale) * 0.5f;
            return new Vector3(Mathf.Clamp(position.x, c.x - half.x, c.x + half.x), Mathf.Clamp(position.y, c.y - half.y, c.y + half.y), Mathf.Clamp(position.z, c.z - half.z, c.z + half.z));
        }
    }
    public class Collider2D : Behaviour
    {
        public bool isTrigger;
        public Vector2 offset;
    }
    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one;
    }
}

namespace UnityEngine.U2D
{
    /// <summary>A sprite atlas: the sprites its asset lists, found by name.</summary>
    public class SpriteAtlas : Object
    {
        [SerializeField] private Sprite[] m_Sprites = new Sprite[0];
        public int spriteCount => m_Sprites.Length;
        public Sprite GetSprite(string name) => m_Sprites.FirstOrDefault(s => s != null && s.name == name);
        public int GetSprites(Sprite[] sprites)
        {
            int n = Math.Min(sprites.Length, m_Sprites.Length);
            Array.Copy(m_Sprites, sprites, n);
            return n;
        }
    }
}
