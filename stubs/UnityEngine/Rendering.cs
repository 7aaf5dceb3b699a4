// Stand-in for UnityEngine's renderers, TextMesh, Animation and ParticleSystem: state only (nothing drawn); particle time runs while playing.
using System;
using System.Linq;

namespace UnityEngine
{
    public enum FontStyle { Normal = 0, Bold = 1, Italic = 2, BoldAndItalic = 3 }

    public partial class Renderer : Component
    {
        [SerializeField] bool m_Enabled = true;
        [SerializeField] Material[] m_Materials = new Material[0];
        [NonSerialized] bool instanced;

        /// <summary>
        /// Turning this off hides nothing here, since nothing is drawn, whereas in Unity a disabled
        /// renderer stops being rendered.
        /// </summary>
        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
        public Material sharedMaterial
        {
            get { return m_Materials.Length > 0 ? m_Materials[0] : null; }
            set { if (m_Materials.Length == 0) m_Materials = new Material[1]; m_Materials[0] = value; instanced = false; }
        }
        public Material[] sharedMaterials { get { return m_Materials.ToArray(); } set { m_Materials = value != null ? value.ToArray() : new Material[0]; instanced = false; } }
        /// <summary>The renderer's own copy of its material, made on first use (a blank one when none is set).</summary>
        public Material material
        {
            get { Instance(); return m_Materials[0]; }
            set { sharedMaterial = value; }
        }
        void Instance()
        {
            if (m_Materials.Length == 0) m_Materials = new Material[] { new Material { name = name } };
            if (instanced) return;
            instanced = true;
            for (int i = 0; i < m_Materials.Length; i++)
                if (m_Materials[i] != null) m_Materials[i] = new Material(m_Materials[i]) { name = m_Materials[i].name + " (Instance)" };
        }
        /// <summary>World bounds of a unit cube under the transform.</summary>
        public Bounds bounds { get { return Physics.WorldBox(transform, Vector3.zero, Vector3.one); } }
    }

    public partial class MeshRenderer : Renderer { }

    public sealed partial class TextMesh : Component
    {
        public string text { get; set; } = "";
        public Font font { get; set; }
        public int fontSize { get; set; }
        public FontStyle fontStyle { get; set; }
        public float characterSize { get; set; } = 1f;
        public Color color { get; set; } = Color.white;
    }

    public sealed partial class Animation : Behaviour
    {
        /// <summary>
        /// This is only a flag, and no clip plays here, while Unity plays the default clip on start
        /// when it is set.
        /// </summary>
        public bool playAutomatically { get; set; } = true;
    }

    public sealed partial class ParticleSystem : Component
    {
        [SerializeField] float lengthInSec = 5f;
        [SerializeField] bool playOnAwake = true;
        [NonSerialized] bool playing, paused, awakened;
        public float duration { get { return lengthInSec; } }
        public bool loop { get; set; } = true;
        public float emissionRate { get; set; } = 10f;
        public float time { get; set; }
        public bool isPlaying { get { return playing; } }

        public void Play(bool withChildren = true) { Each(withChildren, p => { if (!p.playing && !p.paused) p.time = 0f; p.playing = true; p.paused = false; }); }
        public void Stop(bool withChildren = true) { Each(withChildren, p => { p.playing = p.paused = false; p.time = 0f; }); }
        public void Pause(bool withChildren = true) { Each(withChildren, p => { if (p.playing) { p.playing = false; p.paused = true; } }); }
        /// <summary>Removes the live particles (none are simulated here).</summary>
        public void Clear(bool withChildren = true) { }

        void Each(bool withChildren, Action<ParticleSystem> a)
        {
            if (!withChildren) { a(this); return; }
            foreach (var p in GetComponentsInChildren<ParticleSystem>(true)) a(p);
        }
        internal void Activated() { if (!awakened) { awakened = true; if (playOnAwake) Play(false); } }
        /// <summary>
        /// Only the clock advances, so emissionRate spawns nothing and no particles exist, unlike
        /// Unity, where a playing system emits and simulates particles.
        /// </summary>
        internal void Advance(float dt)
        {
            if (!playing) return;
            time += dt;
            if (time < lengthInSec) return;
            if (loop && lengthInSec > 0f) time %= lengthInSec;
            else { time = lengthInSec; playing = false; }
        }
    }
}
