// Stand-in for the Unity engine: meshes, materials, renderers, colliders, picking, cameras and the URP volume.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        /// <summary>
        /// Any name gives a new shader here, unlike Unity, which returns null for a shader it
        /// cannot find.
        /// </summary>
        public static Shader Find(string name) => new Shader { m_Name = name };
    }

    public sealed class Texture2D : Object
    {
        public Texture2D(int width, int height) { }
    }

    public sealed class Sprite : Object
    {
        /// <summary>
        /// The arguments are ignored here; Unity cuts the sprite from that rect of the texture.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite();
    }

    public sealed class Material : Object
    {
        [SerializeField] private Shader m_Shader;
        [SerializeField] private Color m_Color = Color.white;
        public Material(Shader shader) { m_Shader = shader; }
        public Material(Material source) { m_Shader = source.m_Shader; m_Color = source.m_Color; m_Name = source.m_Name; }
        public Color color { get { return m_Color; } set { m_Color = value; } }
    }

    public sealed class Mesh : Object
    {
        [SerializeField] private Vector3[] m_Vertices = new Vector3[0];
        public Vector3[] vertices { get { return (Vector3[])m_Vertices.Clone(); } set { m_Vertices = (Vector3[])value.Clone(); } }
        internal Mesh Copy() => new Mesh { m_Name = m_Name + " Instance", m_Vertices = m_Vertices };
    }

    public sealed class MeshFilter : Component
    {
        [SerializeField] private Mesh m_Mesh;
        private bool own;
        public Mesh sharedMesh { get { return m_Mesh; } set { m_Mesh = value; own = false; } }

        // the filter's own copy, made on first use
        public Mesh mesh
        {
            get
            {
                if (!own && m_Mesh != null) { m_Mesh = m_Mesh.Copy(); own = true; }
                return m_Mesh;
            }
        }
    }

    public class Renderer : Component
    {
        [SerializeField] private bool m_Enabled = true;
        [SerializeField] internal Material[] m_Materials = new Material[0];
        private bool own;
        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }

        // the renderer's own copies of its materials, made on first use
        public Material[] materials
        {
            get
            {
                if (!own)
                {
                    m_Materials = Array.ConvertAll(m_Materials, m => m == null ? null : new Material(m) { name = m.name + " (Instance)" });
                    own = true;
                }
                return (Material[])m_Materials.Clone();
            }
            set { m_Materials = (Material[])value.Clone(); own = false; }
        }
    }

    public sealed class MeshRenderer : Renderer { }

    public sealed class SpriteRenderer : Renderer
    {
        [SerializeField] private Sprite m_Sprite;
        public Sprite sprite { get { return m_Sprite; } set { m_Sprite = value; } }
    }

    public class Collider : Component
    {
        internal virtual IEnumerable<Vector3> Points() => new Vector3[0];

        // axis-aligned world bounds of the collider's local points
        internal bool Bounds(out Vector3 min, out Vector3 max)
        {
            min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
            max = -min;
            bool any = false;
            foreach (Vector3 local in Points())
            {
                Vector3 p = transform.TransformPoint(local);
                min = new Vector3(Math.Min(min.x, p.x), Math.Min(min.y, p.y), Math.Min(min.z, p.z));
                max = new Vector3(Math.Max(max.x, p.x), Math.Max(max.y, p.y), Math.Max(max.z, p.z));
                any = true;
            }
            return any;
        }
    }

    public sealed class BoxCollider : Collider
    {
        [SerializeField] private Vector3 m_Center;
        [SerializeField] private Vector3 m_Size = Vector3.one;
        public Vector3 center { get { return m_Center; } set { m_Center = value; } }
        public Vector3 size { get { return m_Size; } set { m_Size = value; } }

        internal override IEnumerable<Vector3> Points()
        {
            for (int i = 0; i < 8; i++)
                yield return m_Center + Vector3.Scale(m_Size, new Vector3((i & 1) - 0.5f, ((i >> 1) & 1) - 0.5f, ((i >> 2) & 1) - 0.5f));
        }
    }

    public sealed class MeshCollider : Collider
    {
        [SerializeField] private Mesh m_Mesh;
        [SerializeField] private bool m_Convex;
        public Mesh sharedMesh { get { return m_Mesh; } set { m_Mesh = value; } }
        public bool convex { get { return m_Convex; } set { m_Convex = value; } }
        internal override IEnumerable<Vector3> Points() => m_Mesh != null ? m_Mesh.vertices : new Vector3[0];
    }

    public struct Ray
    {
        public Vector3 origin, direction;
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }
    }

    public struct RaycastHit
    {
        /// <summary>
        /// Unity's RaycastHit also carries the point, normal, distance and collider; this stub has
        /// only the transform.
        /// </summary>
        public Transform transform;
    }

    public static class Physics
    {
        // the collider whose bounds the ray meets first
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default;
            float best = float.MaxValue;
            foreach (Collider c in Engine.lookups.OfType<Collider>())
            {
                if (c.destroyed || !c.gameObject.activeInHierarchy || !c.Bounds(out Vector3 min, out Vector3 max)) continue;
                // Rays that start inside the bounds hit at distance 0, and rotated boxes and
                // non-convex meshes are tested by their axis-aligned bounds; Unity tests the
                // collider's own shape and ignores colliders the ray starts inside.
                if (Hit(ray, min, max, out float d) && d <= maxDistance && d < best)
                {
                    best = d;
                    hitInfo = new RaycastHit { transform = c.transform };
                }
            }
            return best < float.MaxValue;
        }

        static bool Hit(Ray ray, Vector3 min, Vector3 max, out float distance)
        {
            float near = 0, far = float.MaxValue;
            float[] o = { ray.origin.x, ray.origin.y, ray.origin.z }, d = { ray.direction.x, ray.direction.y, ray.direction.z };
            float[] lo = { min.x, min.y, min.z }, hi = { max.x, max.y, max.z };
            distance = 0;
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(d[i]) < 1e-8f)
                {
                    if (o[i] < lo[i] || o[i] > hi[i]) return false;
                    continue;
                }
                float a = (lo[i] - o[i]) / d[i], b = (hi[i] - o[i]) / d[i];
                near = Math.Max(near, Math.Min(a, b));
                far = Math.Min(far, Math.Max(a, b));
                if (near > far) return false;
            }
            distance = near;
            return true;
        }
    }

    // The picture is read as seen straight down: 1920 x 1080 pixels, 50 per world unit, centred on the camera.
    public sealed class Camera : Behaviour
    {
        public static Camera main => Engine.lookups.OfType<Camera>().FirstOrDefault(c => c && c.enabled && c.gameObject.activeInHierarchy && c.gameObject.m_Tag == "MainCamera");

        public Ray ScreenPointToRay(Vector3 pos)
        {
            Vector3 p = transform.position;
            return new Ray(new Vector3(p.x + (pos.x - 960) / 50, p.y, p.z + (pos.y - 540) / 50), new Vector3(0, -1, 0));
        }

        public Vector3 ScreenToViewportPoint(Vector3 position) => new Vector3(position.x / 1920, position.y / 1080, position.z);

        internal Vector3 WorldToScreen(float x, float z)
        {
            Vector3 p = transform.position;
            return new Vector3(960 + (x - p.x) * 50, 540 + (z - p.z) * 50, 0);
        }
    }

    public sealed class Canvas : Behaviour { }
}

namespace UnityEngine.Rendering
{
    public class VolumeComponent : ScriptableObject { }

    public class VolumeParameter<T>
    {
        public T value;
    }

    public sealed class MinFloatParameter : VolumeParameter<float>
    {
        /// <summary>
        /// min is ignored here, so the value is never clamped; Unity's MinFloatParameter keeps the
        /// value at or above min.
        /// </summary>
        public MinFloatParameter(float value, float min) { this.value = value; }
    }

    public sealed class VolumeProfile : ScriptableObject
    {
        private readonly List<VolumeComponent> components = new List<VolumeComponent>();

        /// <summary>
        /// overrides is ignored and a second component of one type is simply added; Unity sets
        /// every parameter's override state from overrides and throws when the type is already
        /// present.
        /// </summary>
        public T Add<T>(bool overrides = false) where T : VolumeComponent
        {
            T component = CreateInstance<T>();
            components.Add(component);
            return component;
        }

        public bool TryGet<T>(out T component) where T : VolumeComponent
        {
            component = (T)components.Find(c => c is T);
            return component != null;
        }
    }

    public class Volume : MonoBehaviour
    {
        public VolumeProfile profile;
    }
}

namespace UnityEngine.Rendering.Universal
{
    public sealed class DepthOfField : VolumeComponent
    {
        public MinFloatParameter focusDistance = new MinFloatParameter(10f, 0.1f);
    }
}
