// Stand-in for the engine's (Unity's) rendering, physics and UI components, and for TextMesh Pro's
// text (TMPro). Nothing is drawn: what only a renderer would read is kept as plain values that the
// host can read back.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Shader : Object
    {
        /// <summary>
        /// Any name gives a new shader here, unlike Unity, which returns null for a shader it
        /// cannot find.
        /// </summary>
        public static Shader Find(string name)
        {
            return new Shader { name = name };
        }
    }

    public class Texture : Object
    {
        public int width;
        public int height;
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture;

        /// <summary>
        /// The rect and pivot are ignored in this stub, unlike Unity, which cuts the sprite from
        /// that part of the texture and places it about that pivot.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return new Sprite { texture = texture, name = texture.name };
        }
    }

    public class Material : Object
    {
        readonly Dictionary<string, float> _floats = new Dictionary<string, float>();
        readonly Dictionary<string, Color> _colors = new Dictionary<string, Color>();
        readonly Dictionary<string, Texture> _textures = new Dictionary<string, Texture>();
        readonly HashSet<string> _keywords = new HashSet<string>();

        public int renderQueue = -1;

        /// <summary>
        /// The shader argument is ignored here, so the material starts with only a white _Color. In
        /// Unity its properties and defaults come from that shader.
        /// </summary>
        public Material(Shader shader)
        {
            color = Color.white;
        }

        public Material(Material source)
        {
            name = source.name;
            renderQueue = source.renderQueue;
            _floats = new Dictionary<string, float>(source._floats);
            _colors = new Dictionary<string, Color>(source._colors);
            _textures = new Dictionary<string, Texture>(source._textures);
            _keywords = new HashSet<string>(source._keywords);
        }

        public Color color
        {
            get { return GetColor("_Color"); }
            set { SetColor("_Color", value); }
        }

        public void SetTexture(string propertyName, Texture value) { _textures[propertyName] = value; }
        public void SetFloat(string propertyName, float value) { _floats[propertyName] = value; }
        public void SetInt(string propertyName, int value) { _floats[propertyName] = value; }
        public float GetFloat(string propertyName) { float value; return _floats.TryGetValue(propertyName, out value) ? value : 0f; }
        public void SetColor(string propertyName, Color value) { _colors[propertyName] = value; }
        public Color GetColor(string propertyName) { Color value; return _colors.TryGetValue(propertyName, out value) ? value : Color.clear; }
        public void EnableKeyword(string keyword) { _keywords.Add(keyword); }
        public void DisableKeyword(string keyword) { _keywords.Remove(keyword); }
        public bool IsKeywordEnabled(string keyword) { return _keywords.Contains(keyword); }
    }

    public class Renderer : Component
    {
        Material _sharedMaterial;
        bool _ownsMaterial;

        public ShadowCastingMode shadowCastingMode = ShadowCastingMode.On;
        public bool receiveShadows = true;

        public Material sharedMaterial
        {
            get { return _sharedMaterial; }
            set { _sharedMaterial = value; _ownsMaterial = false; }
        }

        /// <summary>
        /// The renderer's own copy of its shared material from the first read on.
        /// </summary>
        public Material material
        {
            get
            {
                if (!_ownsMaterial && _sharedMaterial != null)
                {
                    _sharedMaterial = new Material(_sharedMaterial);
                    _ownsMaterial = true;
                }
                return _sharedMaterial;
            }
            set { _sharedMaterial = value; _ownsMaterial = true; }
        }

        public Material[] materials
        {
            get { return _sharedMaterial == null ? new Material[0] : new[] { material }; }
        }

        internal override void CopyFrom(Component source, Func<object, object> remap)
        {
            base.CopyFrom(source, remap);
            sharedMaterial = ((Renderer)source).sharedMaterial;
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class ParticleSystemRenderer : Renderer
    {
    }

    public class Mesh : Object
    {
        public Vector3[] vertices = new Vector3[0];

        /// <summary>
        /// Places each mesh's vertices by its matrix.
        /// </summary>
        public void CombineMeshes(CombineInstance[] combine)
        {
            // Only vertices are merged in this stub, unlike Unity, which also combines the
            // triangles, normals, UVs and other mesh data.
            vertices = combine.SelectMany(c => c.mesh.vertices.Select(v => c.transform.MultiplyPoint3x4(v))).ToArray();
        }

        internal static Mesh UnitCube()
        {
            var corners = new List<Vector3>();
            for (var i = 0; i < 8; i++)
            {
                corners.Add(new Vector3((i & 1) - 0.5f, ((i >> 1) & 1) - 0.5f, ((i >> 2) & 1) - 0.5f));
            }
            return new Mesh { name = "Cube", vertices = corners.ToArray() };
        }
    }

    public struct CombineInstance
    {
        public Mesh mesh;
        public Matrix4x4 transform;
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;

        public Mesh mesh
        {
            get { return sharedMesh; }
            set { sharedMesh = value; }
        }
    }

    public abstract class Collider : Component
    {
        public bool enabled = true;

        internal abstract IEnumerable<Vector3> LocalPoints();

        /// <summary>
        /// Where the ray enters the collider's world bounds, or -1 if it misses them or
        /// starts inside them.
        /// </summary>
        internal float Entry(Ray ray)
        {
            // Only the axis-aligned world box around the points is tested. A rotated box or a
            // concave mesh is therefore hit in places where Unity, which tests the collider's real
            // shape, would miss.
            var matrix = transform.localToWorldMatrix;
            var points = LocalPoints().Select(matrix.MultiplyPoint3x4).ToList();
            if (points.Count == 0)
            {
                return -1;
            }
            var min = points.Aggregate(Vector3.Min);
            var max = points.Aggregate(Vector3.Max);
            double near = 0, far = double.PositiveInfinity;
            for (var axis = 0; axis < 3; axis++)
            {
                var o = axis == 0 ? ray.origin.x : axis == 1 ? ray.origin.y : ray.origin.z;
                var d = axis == 0 ? ray.direction.x : axis == 1 ? ray.direction.y : ray.direction.z;
                var lo = axis == 0 ? min.x : axis == 1 ? min.y : min.z;
                var hi = axis == 0 ? max.x : axis == 1 ? max.y : max.z;
                if (Math.Abs(d) < 1e-12)
                {
                    if (o < lo || o > hi)
                    {
                        return -1;
                    }
                    continue;
                }
                double t1 = (lo - o) / d, t2 = (hi - o) / d;
                near = Math.Max(near, Math.Min(t1, t2));
                far = Math.Min(far, Math.Max(t1, t2));
            }
            return near > 0 && near <= far ? (float)near : -1;
        }
    }

    /// <summary>
    /// Its object's unit cube.
    /// </summary>
    public class BoxCollider : Collider
    {
        internal override IEnumerable<Vector3> LocalPoints()
        {
            return Mesh.UnitCube().vertices;
        }
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh;
        public bool convex;
        public bool isTrigger;

        internal override void OnAdded()
        {
            var filter = GetComponent<MeshFilter>();
            if (filter != null)
            {
                sharedMesh = filter.sharedMesh;
            }
        }

        internal override IEnumerable<Vector3> LocalPoints()
        {
            return sharedMesh == null ? new Vector3[0] : sharedMesh.vertices;
        }
    }

    public static class Physics
    {
        /// <summary>
        /// The nearest enabled collider on an active object that the ray crosses.
        /// </summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo)
        {
            hitInfo = new RaycastHit();
            var best = float.PositiveInfinity;
            foreach (var go in EngineHost.SceneObjects().Where(o => o.activeInHierarchy))
            {
                foreach (var collider in go.Components.OfType<Collider>().Where(c => c.enabled && !c.Destroyed))
                {
                    var distance = collider.Entry(ray);
                    if (distance < 0 || distance >= best)
                    {
                        continue;
                    }
                    best = distance;
                    hitInfo = new RaycastHit { collider = collider };
                }
            }
            return hitInfo.collider != null;
        }
    }

    public class ParticleSystem : Component
    {
        readonly List<Particle> _particles = new List<Particle>();

        public struct Particle
        {
            public Vector3 position;
            public float startSize;
            public Color startColor;
        }

        /// <summary>
        /// Each emitted particle sits at the origin with size 1 and white colour, and none ever
        /// moves. In Unity the system's modules set where particles start and their size and
        /// colour, and the simulation moves them.
        /// </summary>
        public void Emit(int count)
        {
            for (var i = 0; i < count; i++)
            {
                _particles.Add(new Particle { startSize = 1f, startColor = Color.white });
            }
        }

        public int GetParticles(Particle[] particles)
        {
            var count = Math.Min(particles.Length, _particles.Count);
            _particles.CopyTo(0, particles, 0, count);
            return count;
        }

        public void SetParticles(Particle[] particles, int size)
        {
            _particles.Clear();
            _particles.AddRange(particles.Take(size));
        }
    }

    public class Camera : Behaviour
    {
        public static Camera main
        {
            get
            {
                var go = GameObject.FindWithTag("MainCamera");
                return go == null ? null : go.GetComponent<Camera>();
            }
        }
    }

    public class TextMesh : Component
    {
        public string text;
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On }
}

namespace UnityEngine.UI
{
    public class Image : MonoBehaviour
    {
        public Sprite sprite;
    }

    public class Text : MonoBehaviour
    {
        public string text;
    }

    public class Toggle : MonoBehaviour
    {
        public bool isOn;
    }

    public class Slider : MonoBehaviour
    {
        public float value;
    }
}

namespace TMPro
{
    public class TextMeshPro : UnityEngine.MonoBehaviour
    {
        public string text;
    }
}
