// Stand-in for the Unity engine's assets and components that draw or collide
// (UnityEngine.CoreModule, ImageConversionModule, PhysicsModule, AnimationModule). There is no
// renderer here: meshes, materials and textures keep what is set on them.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Rendering
{
    public enum IndexFormat { UInt16, UInt32 }
}

namespace UnityEngine
{
    public sealed class Mesh : Object
    {
        Vector3[] verts = new Vector3[0];
        int[] tris = new int[0];
        public Vector3[] normals = new Vector3[0];
        public Vector2[] uv = new Vector2[0];
        public Matrix4x4[] bindposes = new Matrix4x4[0];
        public Rendering.IndexFormat indexFormat;
        public Bounds bounds { get; private set; }

        // Setting the vertices recomputes the bounds, as in the engine.
        public Vector3[] vertices { get { return verts; } set { verts = value; RecalculateBounds(); } }

        public int[] triangles
        {
            get { return tris; }
            set
            {
                // Bad indices throw here; Unity instead logs an error and leaves the triangles as
                // they were.
                if (value.Length % 3 != 0 || value.Any(i => i < 0 || i >= verts.Length))
                    throw new ArgumentException("Mesh.triangles: indices out of range or not whole triangles");
                tris = value;
            }
        }

        public void SetVertices(List<Vector3> v) { vertices = v.ToArray(); }
        public void SetNormals(List<Vector3> n) { normals = n.ToArray(); }
        /// <summary>
        /// Only channel 0 is kept; Unity also stores the other UV channels.
        /// </summary>
        public void SetUVs(int channel, List<Vector2> uvs) { if (channel == 0) uv = uvs.ToArray(); }
        /// <summary>
        /// The submesh argument is ignored and the triangles replace the mesh's one list, unlike
        /// Unity, which sets only that submesh.
        /// </summary>
        public void SetTriangles(List<int> t, int submesh) { triangles = t.ToArray(); }

        public void RecalculateBounds()
        {
            Vector3 lo = verts.Length > 0 ? verts[0] : Vector3.zero, hi = lo;
            foreach (Vector3 v in verts)
            {
                lo = new Vector3(Math.Min(lo.x, v.x), Math.Min(lo.y, v.y), Math.Min(lo.z, v.z));
                hi = new Vector3(Math.Max(hi.x, v.x), Math.Max(hi.y, v.y), Math.Max(hi.z, v.z));
            }
            bounds = new Bounds { min = lo, max = hi };
        }

        // Tangents only serve normal maps on the GPU, which this stand-in doesn't have.
        public void RecalculateTangents() { }
    }

    public sealed class Shader : Object
    {
        internal readonly string[] properties;
        Shader(string name, params string[] properties) { this.name = name; this.properties = properties; }

        static readonly Dictionary<string, Shader> loaded = new Dictionary<string, Shader>
        {
            { "HDRP/Lit", new Shader("HDRP/Lit", "_BaseColorMap", "_BaseColor", "_Smoothness", "_Metallic",
                "_DoubleSidedEnable", "_CullMode", "_CullModeForward") },
            { "Standard", new Shader("Standard", "_MainTex", "_Color", "_Glossiness", "_Metallic") },
        };

        /// <summary>The shader of that name, or null when the game has none.</summary>
        public static Shader Find(string name) { return loaded.TryGetValue(name, out Shader s) ? s : null; }
    }

    public class Material : Object
    {
        public readonly Shader shader;
        readonly Dictionary<string, object> values = new Dictionary<string, object>();
        readonly HashSet<string> keywords = new HashSet<string>();

        public Material(Shader shader)
        {
            if (shader == null) throw new ArgumentNullException(nameof(shader));
            this.shader = shader;
        }

        public bool HasProperty(string property) { return shader.properties.Contains(property); }
        public void SetTexture(string property, Texture t) { values[property] = t; }
        public void SetColor(string property, Color c) { values[property] = c; }
        public void SetFloat(string property, float f) { values[property] = f; }
        public void EnableKeyword(string keyword) { keywords.Add(keyword); }
    }

    public enum TextureFormat { RGBA32 = 4 }
    public enum TextureWrapMode { Repeat, Clamp }

    public class Texture : Object
    {
        public int width { get; internal set; }
        public int height { get; internal set; }
        public TextureWrapMode wrapMode;
        public int anisoLevel;
    }

    public sealed class Texture2D : Texture
    {
        public readonly TextureFormat format;
        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
            this.width = width; this.height = height; this.format = format;
        }

        // Uploads to the GPU in the engine; there is none here.
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }
    }

    public static class ImageConversion
    {
        static readonly byte[] PngSignature = { 137, 80, 78, 71, 13, 10, 26, 10 };

        /// <summary>Takes the PNG's size from its header; false, and the texture untouched, for anything else.</summary>
        public static bool LoadImage(Texture2D tex, byte[] data)
        {
            // JPEG data gives false here, though Unity's LoadImage also reads JPEG.
            if (data.Length < 24 || !data.Take(8).SequenceEqual(PngSignature)) return false;
            Func<int, int> be = i => data[i] << 24 | data[i + 1] << 16 | data[i + 2] << 8 | data[i + 3];
            tex.width = be(16);
            tex.height = be(20);
            return true;
        }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public bool forceRenderingOff;
        public Material sharedMaterial;
    }

    public class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh;
        public Transform[] bones = new Transform[0];
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
    }

    public class LODGroup : Component { }

    public class Collider : Component
    {
        public bool isTrigger;
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;
    }

    public class Animator : Behaviour
    {
        readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
        public void SetBool(string name, bool value) { bools[name] = value; }
        public void ResetTrigger(string name) { bools[name] = false; }
    }
}
