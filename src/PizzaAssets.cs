/*
 * Builds the textured box used for the pizza item entirely in code. Load reads the atlas PNG into
 * Atlas, or logs and leaves Atlas null when the file is missing. Material lazily creates a
 * metallic lit material that uses that atlas. Mesh lazily builds a box from six flat quads, each
 * with its own normal and its own region of the atlas. Quad appends four vertices and two
 * triangles, choosing the winding from the quad's normal. Because Material copies Atlas when it is
 * first read, Load has to run before that first read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace VelbeVio
{
    public static class PizzaAssets
    {
        /// <summary>
        /// These are full box sizes in metres; Mesh halves them and centres the box on the origin.
        /// </summary>
        public const float Width = 0.40f, Height = 0.05f, Depth = 0.40f;
        public static Texture2D Atlas;
        private static Material material;
        private static Mesh mesh;

        public static void Load(string path)
        {
            // A missing file leaves Atlas null, so the material built later has no texture.
            if (!File.Exists(path)) { Plugin.Log.LogError("Missing " + path + " - the pizza box will be untextured."); return; }
            Atlas = new Texture2D(2, 2, TextureFormat.RGBA32, true);
            ImageConversion.LoadImage(Atlas, File.ReadAllBytes(path));
            Atlas.name = "GoldenPizzaAtlas";
            Atlas.wrapMode = TextureWrapMode.Clamp;
            // Higher anisotropic filtering keeps the lid sharp when it is seen at a steep angle.
            Atlas.anisoLevel = 8;
            Atlas.Apply(true, false);
        }

        public static Material Material
        {
            get
            {
                // Built once and cached.
                if (material != null) return material;
                Shader shader = Shader.Find("HDRP/Lit");
                material = shader != null ? new Material(shader) : new Material(Shader.Find("Standard"));
                material.name = "GoldenPizzaMat";
                // HDRP and Standard name their texture and colour properties differently, so each
                // is set only if the chosen shader has it.
                if (material.HasProperty("_BaseColorMap")) material.SetTexture("_BaseColorMap", Atlas);
                if (material.HasProperty("_MainTex")) material.SetTexture("_MainTex", Atlas);
                if (material.HasProperty("_BaseColor")) material.SetColor("_BaseColor", Color.white);
                if (material.HasProperty("_Metallic")) material.SetFloat("_Metallic", 0.55f);   // foil
                if (material.HasProperty("_Smoothness")) material.SetFloat("_Smoothness", 0.62f);
                // Let HDRP validate the material when it is loaded.
                try
                {
                    // The type is found by assembly-qualified name, so this step does nothing when
                    // HDRP is absent.
                    Type hd = Type.GetType("UnityEngine.Rendering.HighDefinition.HDMaterial, Unity.RenderPipelines.HighDefinition.Runtime");
                    var m = hd != null ? hd.GetMethod("ValidateMaterial", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static, null, new[] { typeof(Material) }, null) : null;
                    if (m != null) m.Invoke(null, new object[] { material });
                }
                catch (Exception e) { Plugin.Log.LogWarning("HDMaterial.ValidateMaterial failed: " + e.Message); }
                return material;
            }
        }

        public static Mesh Mesh
        {
            get
            {
                // Built on first access and cached.
                if (mesh != null) return mesh;
                var verts = new List<Vector3>();
                var norms = new List<Vector3>();
                var uvs = new List<Vector2>();
                var tris = new List<int>();

                // Half extents for the default sizes: w = 0.20, h = 0.025, d = 0.20.
                float w = Width / 2f, h = Height / 2f, d = Depth / 2f;

                // Top: the lid. Bottom: the base.
                Quad(verts, norms, uvs, tris, Vector3.up,
                    new Vector3(-w, h, -d), new Vector3(w, h, -d), new Vector3(w, h, d), new Vector3(-w, h, d),
                    new Vector2(0f, 0.25f), new Vector2(0.75f, 0.25f), new Vector2(0.75f, 1f), new Vector2(0f, 1f));
                // The base maps to the small square from 0.77 to 0.98 in both U and V, away from
                // the lid region.
                Quad(verts, norms, uvs, tris, Vector3.down,
                    new Vector3(-w, -h, -d), new Vector3(w, -h, -d), new Vector3(w, -h, d), new Vector3(-w, -h, d),
                    new Vector2(0.77f, 0.77f), new Vector2(0.98f, 0.77f), new Vector2(0.98f, 0.98f), new Vector2(0.77f, 0.98f));

                // Sides: the four walls.
                Vector3[] dirs = { Vector3.forward, Vector3.right, Vector3.back, Vector3.left };
                // Each wall is a quad facing outward along dir.
                foreach (Vector3 dir in dirs)
                {
                    // Gives the horizontal axis running along the wall: up × forward is (1,0,0),
                    // and up × right is (0,0,-1).
                    Vector3 across = Vector3.Cross(Vector3.up, dir);
                    // Walls facing along X run along Z, so they take the depth half; the others
                    // take the width half.
                    float halfAcross = Mathf.Abs(dir.x) > 0.5f ? d : w;
                    // The wall's centre on the box surface: forward gives (0,0,0.20) and right
                    // gives (0.20,0,0).
                    Vector3 c = new Vector3(dir.x * w, 0f, dir.z * d);
                    // Every wall reuses the same atlas strip, V from 0.125 to 0.25 across the full
                    // U range.
                    Quad(verts, norms, uvs, tris, dir,
                        c - across * halfAcross - Vector3.up * h, c + across * halfAcross - Vector3.up * h,
                        c + across * halfAcross + Vector3.up * h, c - across * halfAcross + Vector3.up * h,
                        new Vector2(0f, 0.125f), new Vector2(1f, 0.125f), new Vector2(1f, 0.25f), new Vector2(0f, 0.25f));
                }

                mesh = new Mesh();
                mesh.name = "GoldenPizzaBox";
                mesh.SetVertices(verts);
                mesh.SetNormals(norms);
                mesh.SetUVs(0, uvs);
                mesh.SetTriangles(tris, 0);
                mesh.RecalculateBounds();
                // Tangents are derived from the normals and UVs, so they are computed after both
                // are set.
                mesh.RecalculateTangents();
                return mesh;
            }
        }

        // One quad with its own normal and UVs, wound according to the normal.
        static void Quad(List<Vector3> v, List<Vector3> n, List<Vector2> uv, List<int> tri,
                         Vector3 normal, Vector3 a, Vector3 b, Vector3 c, Vector3 d,
                         Vector2 ua, Vector2 ub, Vector2 uc, Vector2 ud)
        {
            // i is the index of this quad's first vertex in the shared list.
            int i = v.Count;
            v.Add(a); v.Add(b); v.Add(c); v.Add(d);
            // Each face has its own four vertices with one shared normal, which keeps the box's
            // edges hard.
            for (int k = 0; k < 4; k++) n.Add(normal);
            uv.Add(ua); uv.Add(ub); uv.Add(uc); uv.Add(ud);

            // Both branches emit triangles whose edge cross product points along normal. For the
            // lid, (b-a)×(c-a) points down, so the else branch emits a,c,b and a,d,c.
            bool flip = Vector3.Dot(Vector3.Cross(b - a, c - a), normal) > 0f;
            if (flip) { tri.Add(i); tri.Add(i + 1); tri.Add(i + 2); tri.Add(i); tri.Add(i + 2); tri.Add(i + 3); }
            else { tri.Add(i); tri.Add(i + 2); tri.Add(i + 1); tri.Add(i); tri.Add(i + 3); tri.Add(i + 2); }
        }
    }
}
