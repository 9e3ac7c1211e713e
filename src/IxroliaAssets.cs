/*
 * Builds the character model in code, loads its texture atlas and turns both into a Unity mesh and
 * material. Load must run first: it fills Parts from IxroliaBuilder, records the model's tallest Y
 * as ModelHeight and loads Atlas from a PNG if the file exists. Material and Figurine are built
 * lazily on first access and cached, reading Atlas, Parts and ModelHeight as they are at that
 * moment. Combined merges every part into one mesh, sending positions and normals through U so
 * model space matches Unity's axes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using VelbeVio.Model;
using UnityEngine;

namespace VelbeVio
{
    public static class IxroliaAssets
    {
        // Height of the dropped figurine, in metres.
        public const float FigurineHeight = 0.30f;

        /// <summary>
        /// Stays null when the atlas file is missing, and Material then assigns a null texture.
        /// </summary>
        public static Texture2D Atlas;
        public static Rig Rig;
        public static List<Part> Parts;
        public static float ModelHeight;      // the model's own height, from feet at y=0
        /// <summary>
        /// Both caches stay null until the first read of Material or Figurine.
        /// </summary>
        private static Material material;
        private static Mesh figurine;

        public static void Load(string atlasPath)
        {
            // 1. The model, built in code.
            Rig = new Rig();
            // Each part carries parallel Pos, Nrm, U and V lists plus Tri, a flat list of index
            // triples into them.
            Parts = IxroliaBuilder.Build(Rig);
            // ModelHeight is the largest vertex Y over all parts, starting from 0; a tallest
            // vertex at y = 1.5 gives ModelHeight 1.5.
            ModelHeight = 0;
            foreach (var p in Parts)
                foreach (var v in p.Pos)
                    if (v.Y > ModelHeight) ModelHeight = v.Y;

            // 2. The texture.
            if (File.Exists(atlasPath))
            {
                // The 2x2 size is a placeholder; LoadImage replaces the size and pixels from the
                // PNG bytes, and the true argument asks for mipmaps.
                Atlas = new Texture2D(2, 2, TextureFormat.RGBA32, true);
                ImageConversion.LoadImage(Atlas, File.ReadAllBytes(atlasPath));
                Atlas.name = "IxroliaAtlas";
                // Clamp stops edge texels from sampling the opposite side of the atlas.
                Atlas.wrapMode = TextureWrapMode.Clamp;
                Atlas.anisoLevel = 4;
                // Uploads to the GPU and rebuilds mipmaps; false keeps the pixel data readable.
                Atlas.Apply(true, false);
            }
            else Plugin.Log.LogError("Missing " + atlasPath + " - Ixrolia will be untextured.");
        }

        // Model space is mirrored in X against Unity's,
        // so every position and direction goes through this one flip.
        public static Vector3 U(V3 v) { return new Vector3(-v.X, v.Y, v.Z); }

        public static Material Material
        {
            get
            {
                // Once cached, later changes to Atlas do not reach this material.
                if (material != null) return material;
                // Shader.Find returns null when HDRP Lit is not available, so the built-in
                // Standard shader is used instead.
                Shader s = Shader.Find("HDRP/Lit");
                material = s != null ? new Material(s) : new Material(Shader.Find("Standard"));
                material.name = "VelbeVioMat";
                // HDRP and Standard name their texture property differently, so both are set and
                // the helpers skip whichever the shader lacks.
                SetTex("_BaseColorMap", Atlas); SetTex("_MainTex", Atlas);
                SetColor("_BaseColor", Color.white);
                SetFloat("_Smoothness", 0.15f); SetFloat("_Metallic", 0f);
                // Turns off culling so faces render from both sides.
                SetFloat("_DoubleSidedEnable", 1f);
                SetFloat("_CullMode", 0f); SetFloat("_CullModeForward", 0f);
                material.EnableKeyword("_DOUBLESIDED_ON");
                try
                {
                    // The type is looked up by its assembly-qualified name, so without HDRP loaded
                    // h is null and nothing is called.
                    var h = Type.GetType("UnityEngine.Rendering.HighDefinition.HDMaterial, Unity.RenderPipelines.HighDefinition.Runtime");
                    MethodInfo vm = h != null ? h.GetMethod("ValidateMaterial",
                        BindingFlags.Public | BindingFlags.Static, null, new[] { typeof(Material) }, null) : null;
                    if (vm != null) vm.Invoke(null, new object[] { material });
                }
                catch (Exception e) { Plugin.Log.LogWarning("HDMaterial.ValidateMaterial failed: " + e.Message); }
                return material;
            }
        }

        static void SetTex(string p, Texture t) { if (material.HasProperty(p)) material.SetTexture(p, t); }
        static void SetColor(string p, Color c) { if (material.HasProperty(p)) material.SetColor(p, c); }
        static void SetFloat(string p, float v) { if (material.HasProperty(p)) material.SetFloat(p, v); }

        public static Mesh Figurine
        {
            get
            {
                // Scale maps the model's height to 0.30 m: with ModelHeight 1.5 the scale is 0.30
                // / 1.5 = 0.2.
                if (figurine == null) figurine = Combined(FigurineHeight / ModelHeight, "IxroliaFigurine");
                return figurine;
            }
        }

        // All the parts baked into one mesh in exact model proportions.
        public static Mesh Combined(float scale, string name)
        {
            var verts = new List<Vector3>(); var norms = new List<Vector3>();
            var uvs = new List<Vector2>(); var tris = new List<int>();
            foreach (var part in Parts)
            {
                // v0 shifts this part's local indices into the combined buffer: after a 100-vertex
                // part, index 0 of the next part becomes 100.
                int v0 = verts.Count;
                for (int i = 0; i < part.Pos.Count; i++)
                {
                    // Only positions are scaled; normals keep unit length because they are
                    // directions.
                    verts.Add(U(part.Pos[i]) * scale);
                    norms.Add(U(part.Nrm[i]));
                    uvs.Add(new Vector2(part.U[i], part.V[i]));
                }
                for (int i = 0; i < part.Tri.Count; i += 3)
                {                       // keep facing consistent under the mirror
                    // Writing each triple as 0,2,1 reverses its winding.
                    tris.Add(v0 + part.Tri[i]);
                    tris.Add(v0 + part.Tri[i + 2]);
                    tris.Add(v0 + part.Tri[i + 1]);
                }
            }
            var m = new Mesh();
            m.name = name;
            // Past 65000 vertices the 16-bit index format cannot address them all, so 32-bit
            // indices are used.
            if (verts.Count > 65000) m.indexFormat = UnityEngine.Rendering.IndexFormat.UInt32;
            m.SetVertices(verts); m.SetNormals(norms); m.SetUVs(0, uvs);
            // Bounds are recomputed from the new vertices so culling uses the mesh's real extent.
            m.SetTriangles(tris, 0); m.RecalculateBounds();
            return m;
        }
    }
}
