// Stand-in for Unity's rendering, audio and effects: sprites, textures, cameras, gizmos, particle
// systems and audio only hold their state here; nothing is drawn or heard.
using System.Linq;

namespace UnityEngine
{
    public class SpriteRenderer : Behaviour
    {
        public Sprite sprite;
        public Color color = Color.white;
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }

        /// <summary>
        /// Only the texture is kept here; the rect, pivot and pixels per unit, which give a Unity
        /// sprite its area and pivot, are ignored.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) =>
            new Sprite { texture = texture };
    }

    public enum FilterMode { Point, Bilinear, Trilinear }

    public class Texture2D : Object
    {
        private Color[] _pixels;
        public FilterMode filterMode;
        public Texture2D(int width, int height) => _pixels = new Color[width * height];
        public void SetPixels(Color[] colors) => _pixels = colors;
        /// <summary>
        /// Empty in this stub, whereas Unity's Apply uploads the pixel changes to the GPU.
        /// </summary>
        public void Apply() { }
    }

    public class Camera : Behaviour
    {
        public float orthographicSize = 5f;
        public float aspect = 16f / 9f;

        // The enabled camera tagged MainCamera.
        public static Camera main =>
            Engine.Live<Camera>().FirstOrDefault(c => c.enabled && c.gameObject.CompareTag("MainCamera"));
    }

    public static class Gizmos
    {
        public static Color color { get; set; }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
    }

    public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }

    public class ParticleSystem : Component
    {
        private float _rateOverTime = 10f, _startSpeed = 5f;
        public bool isPlaying { get; private set; }
        public bool isEmitting => isPlaying;
        public EmissionModule emission => new EmissionModule(this);
        public MainModule main => new MainModule(this);

        public void Play() => isPlaying = true;
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior) => isPlaying = false;

        public struct MinMaxCurve
        {
            public float constant;
            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve { constant = constant };
        }

        // The modules write through to their system, as Unity's do.
        public struct EmissionModule
        {
            private readonly ParticleSystem _system;
            internal EmissionModule(ParticleSystem system) => _system = system;
            public MinMaxCurve rateOverTime { get => _system._rateOverTime; set => _system._rateOverTime = value.constant; }
        }

        public struct MainModule
        {
            private readonly ParticleSystem _system;
            internal MainModule(ParticleSystem system) => _system = system;
            public MinMaxCurve startSpeed { get => _system._startSpeed; set => _system._startSpeed = value.constant; }
        }
    }

    public enum AudioRolloffMode { Logarithmic, Linear, Custom }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool loop, playOnAwake = true;
        public float spatialBlend, minDistance = 1f, maxDistance = 500f;
        public AudioRolloffMode rolloffMode;
        public bool isPlaying { get; private set; }

        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
    }

    public class AudioListener : Behaviour { }

    public class AudioClip : Object { }
}
