// Stand-in for the Unity engine's rendering: nothing is drawn. Materials keep colours and floats by name,
// renderers hand out their own material instances, textures hold pixels, the rest keep their values.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Shader : Object
    {
        /// <summary>
        /// Any name gives a new shader here. Unity's Shader.Find returns null when no shader has
        /// that name.
        /// </summary>
        public static Shader Find(string name) { return new Shader { name = name }; }
    }

    public class Material : Object
    {
        readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        public Shader shader;

        public Material(Shader shader) { this.shader = shader; name = shader == null ? "Material" : shader.name; }
        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            colors = new Dictionary<string, Color>(source.colors);
            floats = new Dictionary<string, float>(source.floats);
        }

        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public void SetColor(string property, Color value) { colors[property] = value; }
        public Color GetColor(string property) { return colors.TryGetValue(property, out var c) ? c : Color.white; }
        public void SetFloat(string property, float value) { floats[property] = value; }
        public float GetFloat(string property) { return floats.TryGetValue(property, out var f) ? f : 0f; }
        public IEnumerable<KeyValuePair<string, Color>> Colors { get { return colors; } }
        public IEnumerable<KeyValuePair<string, float>> Floats { get { return floats; } }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        Material[] shared = new Material[0];
        bool ownsMaterials;

        public Material[] sharedMaterials { get { return (Material[])shared.Clone(); } set { shared = (Material[])value.Clone(); ownsMaterials = false; } }

        /// <summary>A new array holding this renderer's own material instances, made on first use.</summary>
        public Material[] materials
        {
            get
            {
                if (!ownsMaterials)
                {
                    for (int i = 0; i < shared.Length; i++) shared[i] = new Material(shared[i]) { name = shared[i].name + " (Instance)" };
                    ownsMaterials = true;
                }
                return (Material[])shared.Clone();
            }
            set { shared = (Material[])value.Clone(); ownsMaterials = true; }
        }
        public Material material { get { return materials[0]; } set { materials = new[] { value }; } }
        /// <summary>
        /// Bounds come only from the transform's position and lossy scale here. Unity's
        /// Renderer.bounds encloses the rendered mesh in world space.
        /// </summary>
        public Bounds bounds { get { return new Bounds(transform.position, transform.lossyScale); } }

        internal override void OnCloned() { ownsMaterials = false; }
    }

    public class MeshRenderer : Renderer { }

    public class SpriteRenderer : Renderer
    {
        public Color color = Color.white;
    }

    public class Texture : Object
    {
        public virtual int width { get; protected set; }
        public virtual int height { get; protected set; }
    }

    public class Texture2D : Texture
    {
        readonly Color[] pixels;
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
            pixels = new Color[width * height];
        }
        public Color GetPixel(int x, int y) { return pixels[Mathf.Clamp(y, 0, height - 1) * width + Mathf.Clamp(x, 0, width - 1)]; }
        public void SetPixel(int x, int y, Color color) { pixels[y * width + x] = color; }
        public void Apply() { }
    }

    public class AnimationCurve { }

    public class ParticleSystem : Component
    {
        float startSpeed = 5f, startLifetime = 5f;
        public bool isPlaying { get; private set; } = true;
        public float duration = 5f;
        public bool loop = true;

        float playStart = Time.time;

        public void Play() { isPlaying = true; playStart = Time.time; }
        /// <summary>Alive while playing: a looping system until stopped, otherwise for its duration.</summary>
        public bool IsAlive() { return IsAlive(true); }
        /// <summary>
        /// IsAlive turns false as soon as Stop runs here. In Unity a stopped system stays alive
        /// until its emitted particles have died.
        /// </summary>
        public bool IsAlive(bool withChildren) { return isPlaying && (loop || Time.time - playStart < duration); }
        public void Stop() { Stop(true); }
        public void Stop(bool withChildren)
        {
            isPlaying = false;
            if (withChildren) foreach (var ps in GetComponentsInChildren<ParticleSystem>(true)) ps.isPlaying = false;
        }
        internal override void OnCloned() { playStart = Time.time; }

        public MainModule main { get { return new MainModule(this); } }
        public EmissionModule emission { get { return new EmissionModule(this); } }

        public struct MainModule
        {
            readonly ParticleSystem ps;
            internal MainModule(ParticleSystem ps) { this.ps = ps; }
            public float startSpeedMultiplier { get { return ps.startSpeed; } set { ps.startSpeed = value; } }
            public float startLifetimeMultiplier { get { return ps.startLifetime; } set { ps.startLifetime = value; } }
            public float duration { get { return ps.duration; } }
            public bool loop { get { return ps.loop; } set { ps.loop = value; } }
        }

        public struct EmissionModule
        {
            /// <summary>
            /// The emission module keeps nothing here. Unity's controls the system's emission rate
            /// and bursts.
            /// </summary>
            internal EmissionModule(ParticleSystem ps) { }
        }
    }

    public class LensFlare : Behaviour
    {
        public float brightness = 1f;
        public Color color = Color.white;
    }

    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;
    }
}
