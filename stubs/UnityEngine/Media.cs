// Stand-in for Unity's media types: AudioSource/AudioClip/AudioListener (they keep what is played
// and its settings; no sound), Camera (screen and world coordinates are the same), Mesh/MeshFilter,
// ParticleSystem (play state only), colliders and Texture2D's image loading (the size is read
// from the PNG or JPEG header; no pixels are kept).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        public float length { get; set; }
    }

    /// <summary>Plays nothing; isPlaying holds from Play for the clip's length of simulated time.</summary>
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public float spatialBlend;
        public bool loop;
        public bool playOnAwake = true;
        private float playedAt = -1f;
        /// <summary>The clips played, most recent last (PlayOneShot included).</summary>
        public readonly List<AudioClip> played = new List<AudioClip>();
        public bool isPlaying => playedAt >= 0f && clip != null && (loop || Time.time < playedAt + clip.length);

        public void Play() { playedAt = Time.time; played.Add(clip); }
        public void PlayOneShot(AudioClip clip, float volumeScale) => played.Add(clip);
        public void Stop() => playedAt = -1f;
    }

    public static class AudioListener
    {
        public static float volume { get; set; } = 1f;
    }

    /// <summary>The UI canvases are screen-space: a world point is its own screen point.</summary>
    public class Camera : Behaviour
    {
        public static Camera main => FindObjectsOfType<Camera>().FirstOrDefault(c => c.CompareTag("MainCamera"));
        public Vector3 WorldToScreenPoint(Vector3 position) => position;
        public Vector3 ScreenToWorldPoint(Vector3 position) => position;
        public Vector3 ViewportToWorldPoint(Vector3 position) => new Vector3(position.x * Screen.width, position.y * Screen.height, position.z);
    }

    public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }
    public enum TextureWrapMode { Repeat, Clamp, Mirror, MirrorOnce }

    public partial class Texture2D
    {
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height) { }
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
        public void SetPixel(int x, int y, Color color) { }
        public void Apply() { }
    }

    public class Mesh : Object
    {
        public Vector3[] vertices = new Vector3[0];
        public Vector2[] uv = new Vector2[0];
        public int[] triangles = new int[0];
    }

    public class MeshFilter : Component
    {
        public Mesh mesh;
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
        public int particleCount => 0;
        public void Play() => Play(true);
        public void Play(bool withChildren) { isPlaying = true; if (withChildren) foreach (var p in Children()) p.isPlaying = true; }
        public void Stop() => Stop(true);
        public void Stop(bool withChildren) { isPlaying = false; if (withChildren) foreach (var p in Children()) p.isPlaying = false; }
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
    /// <summary>The game imports UnityEngine.U2D and calls no member of the atlas.</summary>
    public class SpriteAtlas : Object { }
}
