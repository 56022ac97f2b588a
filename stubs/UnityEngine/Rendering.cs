// Stand-in for Unity's materials, renderers, particle systems and physics components: data only, with
// the fields PoisonGuns and the game stand-in set and read; not Unity's code. Nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
        readonly Dictionary<string, Color> m_Colors = new Dictionary<string, Color>();

        public Material(string name) { this.name = name; }

        public Material(Material source)
        {
            name = source.name;
            m_Colors = new Dictionary<string, Color>(source.m_Colors);
        }

        /// <summary>
        /// HasProperty is true only for colors set through SetColor on this material or its source,
        /// unlike Unity, which checks the shader's declared properties.
        /// </summary>
        public bool HasProperty(string propertyName) => m_Colors.ContainsKey(propertyName);
        public Color GetColor(string propertyName) => m_Colors.TryGetValue(propertyName, out var color) ? color : default(Color);
        public void SetColor(string propertyName, Color color) => m_Colors[propertyName] = color;
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        Material[] m_Materials = new Material[0];

        public Material sharedMaterial
        {
            get => m_Materials.Length > 0 ? m_Materials[0] : null;
            set => m_Materials = new[] { value };
        }

        public Material[] sharedMaterials
        {
            get => (Material[])m_Materials.Clone();
            set => m_Materials = (Material[])value.Clone();
        }
    }

    public class MeshRenderer : Renderer { }

    public class ParticleSystemRenderer : Renderer { }

    public class SpriteRenderer : Renderer
    {
        public Color color = Color.white;
    }

    public class LineRenderer : Renderer
    {
        public Color startColor = Color.white, endColor = Color.white;
    }

    public class TrailRenderer : Renderer
    {
        public Color startColor = Color.white, endColor = Color.white;
        public float widthMultiplier = 1f, time = 5f, minVertexDistance = 0.1f;
        public AnimationCurve widthCurve;
    }

    // The modules are views that write through to their system, as Unity's module structs do.
    public class ParticleSystem : Component
    {
        MinMaxGradient m_StartColor = new MinMaxGradient(Color.white);
        bool m_StartSize3D;
        float m_StartSize = 1f, m_StartSizeX = 1f, m_StartSizeY = 1f, m_StartSizeZ = 1f, m_StartSpeed = 1f, m_ShapeRadius = 1f;

        /// <summary>How many particles Emit has emitted.</summary>
        public int emitted;

        public MainModule main => new MainModule(this);
        public ShapeModule shape => new ShapeModule(this);

        /// <summary>
        /// Emit only adds count to emitted and ignores emitParams, unlike Unity, which spawns that
        /// many particles with those settings.
        /// </summary>
        public void Emit(EmitParams emitParams, int count) => emitted += count;

        public struct MainModule
        {
            readonly ParticleSystem m_System;

            internal MainModule(ParticleSystem system) { m_System = system; }

            public MinMaxGradient startColor { get => m_System.m_StartColor; set => m_System.m_StartColor = value; }
            public bool startSize3D { get => m_System.m_StartSize3D; set => m_System.m_StartSize3D = value; }
            public float startSizeMultiplier { get => m_System.m_StartSize; set => m_System.m_StartSize = value; }
            public float startSizeXMultiplier { get => m_System.m_StartSizeX; set => m_System.m_StartSizeX = value; }
            public float startSizeYMultiplier { get => m_System.m_StartSizeY; set => m_System.m_StartSizeY = value; }
            public float startSizeZMultiplier { get => m_System.m_StartSizeZ; set => m_System.m_StartSizeZ = value; }
            public float startSpeedMultiplier { get => m_System.m_StartSpeed; set => m_System.m_StartSpeed = value; }
        }

        public struct ShapeModule
        {
            readonly ParticleSystem m_System;

            internal ShapeModule(ParticleSystem system) { m_System = system; }

            public float radius { get => m_System.m_ShapeRadius; set => m_System.m_ShapeRadius = value; }
        }

        public struct MinMaxGradient
        {
            public Color color;

            public MinMaxGradient(Color color) { this.color = color; }
        }

        public struct EmitParams
        {
            public Vector3 position, velocity;
            public Color startColor;
            public bool applyShapeToPosition;
        }
    }

    public class Collider : Component
    {
        /// <summary>
        /// Unity's base Collider has no radius; there it belongs to SphereCollider and
        /// CapsuleCollider.
        /// </summary>
        public float radius = 0.5f;
    }

    public class Rigidbody : Component { }

    public class Joint : Component { }
}
