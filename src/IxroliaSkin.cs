using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using BepInEx;
using BepInEx.Configuration;
using UnityEngine;
using VelbeVio.Model;

namespace VelbeVio
{
    // Dresses a spawned masked enemy as Ixrolia. His own renderers are hidden
    // and static pieces of Ixrolia's model, fitted from his bind poses, are
    // hung on his bones, so they move because his bones move.
    public class IxroliaSkin : MonoBehaviour
    {
        /// <summary>
        /// Each fit overwrites this, so it holds only the most recent skeleton.
        /// </summary>
        public static string LastBoneDump = "";
        public bool Retargeted;
        public bool FromIxrolia;
        public bool Showing;
        // One fitted piece of the model and the bone it hangs on.
        private class Built
        {
            /// <summary>
            /// This is an index into the bones of the renderer the fit was made from.
            /// </summary>
            public int Bone;
            public Mesh Mesh;
            public string Name;
        }

        // one fitting per distinct mesh asset - several copies of it can be
        // in the scene and only one should be paying for this
        static readonly Dictionary<Mesh, List<Built>> cache = new Dictionary<Mesh, List<Built>>();
        static readonly Dictionary<Mesh, string> cacheReport = new Dictionary<Mesh, string>();

        public int PartCount { get { return parts.Count; } }

        MaskedPlayerEnemy masked;
        SkinnedMeshRenderer body;
        readonly List<Renderer> lods = new List<Renderer>();
        readonly HashSet<Renderer> hidden = new HashSet<Renderer>();
        readonly List<MeshRenderer> parts = new List<MeshRenderer>();
        float nextRescan;
        public string Report = "";

        // candidate bone names per slot, in order of preference, matched
        // exactly against the lower-cased bone names
        static readonly Dictionary<string, string[]> Names = new Dictionary<string, string[]>
        {
            {"hips",      new[]{"spine", "hips", "pelvis"}},
            {"spine",     new[]{"spine.002", "spine.001", "chest", "spine1"}},
            {"neck",      new[]{"neck", "neck.001"}},
            {"head",      new[]{"spine.004", "head"}},
            {"upperarm.L",new[]{"arm.l_upper", "upper_arm.l", "upperarm.l", "upperarm_l", "leftupperarm"}},
            {"lowerarm.L",new[]{"arm.l_lower", "forearm.l", "lowerarm.l", "lowerarm_l", "leftlowerarm"}},
            {"hand.L",    new[]{"hand.l", "hand_l", "lefthand"}},
            {"thigh.L",   new[]{"thigh.l", "upperleg.l", "thigh_l", "upper_leg.l", "leftupperleg"}},
            {"shin.L",    new[]{"shin.l", "calf.l", "lowerleg.l", "shin_l", "lower_leg.l", "leftlowerleg"}},
            {"foot.L",    new[]{"foot.l", "foot_l", "leftfoot"}},
            {"toe.L",     new[]{"toe.l", "toes.l", "toe_l", "lefttoes"}},
            {"upperarm.R",new[]{"arm.r_upper", "upper_arm.r", "upperarm.r", "upperarm_r", "rightupperarm"}},
            {"lowerarm.R",new[]{"arm.r_lower", "forearm.r", "lowerarm.r", "lowerarm_r", "rightlowerarm"}},
            {"hand.R",    new[]{"hand.r", "hand_r", "righthand"}},
            {"thigh.R",   new[]{"thigh.r", "upperleg.r", "thigh_r", "upper_leg.r", "rightupperleg"}},
            {"shin.R",    new[]{"shin.r", "calf.r", "lowerleg.r", "shin_r", "lower_leg.r", "rightlowerleg"}},
            {"foot.R",    new[]{"foot.r", "foot_r", "rightfoot"}},
            {"toe.R",     new[]{"toe.r", "toes.r", "toe_r", "righttoes"}},
        };

        // The slot at the far end of each limb segment.
        static readonly Dictionary<string, string> EndOf = new Dictionary<string, string>
        {
            {"upperarm.L","lowerarm.L"}, {"lowerarm.L","hand.L"},
            {"thigh.L","shin.L"},        {"shin.L","foot.L"},   {"foot.L","toe.L"},
            {"upperarm.R","lowerarm.R"}, {"lowerarm.R","hand.R"},
            {"thigh.R","shin.R"},        {"shin.R","foot.R"},   {"foot.R","toe.R"},
        };

        public void Init(MaskedPlayerEnemy m, bool fromIxrolia)
        {
            masked = m;
            FromIxrolia = fromIxrolia;
            body = m.rendererLOD0;
            // rendererLOD0 can be a skinned renderer whose sharedMesh is null.
            // Take the richest skinned mesh on him if his named one isn't usable.
            if (body == null || body.sharedMesh == null || body.bones == null || body.bones.Length == 0)
            {
                body = null;
                int best = 0;
                foreach (SkinnedMeshRenderer s in m.GetComponentsInChildren<SkinnedMeshRenderer>(true))
                {
                    // The test is strictly greater, so ties keep the first renderer found. If no
                    // renderer has bones, body stays null and the rigid fallback is used.
                    if (s.sharedMesh == null || s.bones == null || s.bones.Length <= best) continue;
                    best = s.bones.Length;
                    body = s;
                }
            }
            foreach (Renderer r in new Renderer[] { m.rendererLOD0, m.rendererLOD1, m.rendererLOD2 })
                if (r != null) lods.Add(r);
            // The chosen body also drives visibility in LateUpdate.
            if (body != null && !lods.Contains(body)) lods.Add(body);
            HideOriginals();

            // use the cached fitting for this mesh, else fit now; a failed fit
            // falls back to one rigid model on the masked's root
            List<Built> built = null;
            if (body != null)
            {
                // cache and cacheReport are always written together, so a hit in one is a hit in
                // the other.
                if (cache.TryGetValue(body.sharedMesh, out built)) Report = cacheReport[body.sharedMesh];
                else
                {
                    try
                    {
                        string r;
                        built = Retarget(body, out r);
                        cache[body.sharedMesh] = built;
                        cacheReport[body.sharedMesh] = r;
                        Report = r;
                    }
                    catch (Exception e)
                    {
                        // A failed fit is never cached, so every new copy with this mesh tries
                        // again.
                        Report = "bones not matched (" + e.Message + "), using a rigid Ixrolia";
                        built = null;
                    }
                }
            }
            if (built != null)
            {
                Retargeted = true;
                Transform[] bones = body.bones;
                // Cached bone indices are applied to this renderer's bones, relying on the same
                // shared mesh having the same bone order.
                foreach (Built b in built) AddPart(b.Name, bones[b.Bone], b.Mesh);
            }
            else AddPart("whole", masked.transform, IxroliaAssets.Combined(1.9f / IxroliaAssets.ModelHeight, "IxroliaRigid"));

            // Running this once now sets the parts' visibility and layer before the first frame
            // draws.
            LateUpdate();
            Plugin.Log.LogInfo("Masked dressed as Ixrolia (" + parts.Count + " parts). " + Report);
        }

        void AddPart(string name, Transform parent, Mesh mesh)
        {
            GameObject go = new GameObject("IxroliaPart_" + name);
            // take his layer so the part draws for the same cameras he does
            go.layer = body != null ? body.gameObject.layer : masked.gameObject.layer;
            go.transform.SetParent(parent, false);
            go.transform.localPosition = Vector3.zero;
            go.transform.localRotation = Quaternion.identity;
            go.transform.localScale = Vector3.one;
            go.AddComponent<MeshFilter>().sharedMesh = mesh;
            MeshRenderer mr = go.AddComponent<MeshRenderer>();
            mr.sharedMaterial = IxroliaAssets.Material;
            parts.Add(mr);
        }

        // Hide every renderer on him, LOD copies included, but not our parts.
        void HideOriginals()
        {
            foreach (Renderer r in masked.GetComponentsInChildren<Renderer>(true))
            {
                if (r == null || hidden.Contains(r)) continue;
                // This prefix must match the one AddPart uses, or the parts would hide themselves.
                if (r.gameObject.name.StartsWith("IxroliaPart_")) continue;
                r.forceRenderingOff = true;
                hidden.Add(r);
            }
        }

        void LateUpdate()
        {
            if (masked == null) return;
            // The parts show only while one of his LOD renderers is on, and
            // take that renderer's layer. Runs every frame, so no logging here.
            bool show = lods.Count == 0;
            int layer = body != null ? body.gameObject.layer : masked.gameObject.layer;
            foreach (Renderer r in lods)
            {
                if (r == null || !r.enabled || !r.gameObject.activeInHierarchy
                    || r.gameObject.layer == 23) continue;
                show = true; layer = r.gameObject.layer; break;
            }
            Showing = show;
            foreach (MeshRenderer p in parts)
            {
                if (p == null) continue;
                p.enabled = show;
                if (p.gameObject.layer != layer) p.gameObject.layer = layer;
            }
            if (Time.time >= nextRescan)
            {
                // The rescan runs once a second to catch renderers that appear after Init. Ones
                // already hidden are skipped.
                nextRescan = Time.time + 1f;
                HideOriginals();
            }
        }

        // ---- the fitting: Ixrolia's pieces, bent to the masked skeleton ----
        //
        // Not skinned. Every piece is static geometry put into the local space
        // of one bone through that bone's bind pose:
        //
        //   - torso pieces are placed from hips (stretched to his torso) and
        //     head pieces from his head
        //   - limb pieces rotate and stretch so they run from their bone to
        //     the bone at the far end of the segment
        static List<Built> Retarget(SkinnedMeshRenderer smr, out string report)
        {
            Transform[] bones = smr.bones;
            Matrix4x4[] bind = smr.sharedMesh.bindposes;
            // Bind poses and bones are read as parallel arrays by index, so they must have the
            // same length.
            if (bind.Length != bones.Length) throw new Exception("bind poses don't match bones");

            var idx = new Dictionary<string, int>();
            var dump = new StringBuilder();
            for (int i = 0; i < bones.Length; i++)
            {
                if (bones[i] == null) continue;
                string low = bones[i].name.ToLowerInvariant();
                // When two bones share a lower-cased name, the first one wins.
                if (!idx.ContainsKey(low)) idx[low] = i;
                dump.Append(bones[i].name).Append(' ');
            }
            LastBoneDump = dump.ToString();

            var idxBySlot = new Dictionary<string, int>();
            var missing = new List<string>();
            foreach (var kv in Names)
            {
                int slot = -1;
                foreach (string n in kv.Value)
                {
                    int j;
                    if (idx.TryGetValue(n, out j)) { slot = j; break; }
                }
                idxBySlot[kv.Key] = slot;
                // Neck, spine and the toes are optional and are filled in or tolerated below. Any
                // other unmatched slot aborts the fit.
                if (slot < 0 && kv.Key != "neck" && kv.Key != "spine" && !kv.Key.StartsWith("toe"))
                    missing.Add(kv.Key);
            }
            if (missing.Count > 0) throw new Exception("missing " + string.Join(",", missing.ToArray()));
            if (idxBySlot["spine"] < 0) idxBySlot["spine"] = idxBySlot["hips"];
            if (idxBySlot["neck"] < 0) idxBySlot["neck"] = idxBySlot["head"];

            Func<string, Vector3> P = delegate(string key)
            {
                // The inverse bind pose takes the bone's origin into mesh space, giving where that
                // bone sat at rest in the masked mesh.
                return bind[idxBySlot[key]].inverse.MultiplyPoint3x4(Vector3.zero);
            };

            Vector3 u = (P("head") - P("hips")).normalized;
            Vector3 r = (P("thigh.R") - P("thigh.L"));
            r = r - u * Vector3.Dot(r, u);
            Vector3 right = r.normalized;
            Vector3 forward = Vector3.Cross(right, u).normalized;
            // The result sends model x to the thigh.L-to-thigh.R direction with the up part
            // removed, and model y to u.
            Quaternion R = Quaternion.LookRotation(forward, u);

            // ---- overall size: tape measure, head to the centre of the feet
            Rig rig = IxroliaAssets.Rig;
            Vector3 ground = (P("foot.L") + P("foot.R")) * 0.5f;
            // Mesh units per model unit, measured along u from the midpoint of the feet to the
            // head. For example, 1.6 / (rig.Neck.Y 2.1 - rig.AnkleL.Y 0.1) gives 0.8.
            float scale = Vector3.Dot(P("head") - ground, u) / (rig.Neck.Y - rig.AnkleL.Y);
            // The negated test also rejects NaN, which every comparison fails.
            if (!(scale > 0.0001f) || float.IsInfinity(scale)) throw new Exception("bad scale " + scale);
            // This is the torso height left over after the overall scale, clamped to 0.6..1.6. For
            // example, 0.6 / (0.8 * 0.5) gives 1.5.
            float tstretch = Mathf.Clamp(Vector3.Dot(P("head") - P("hips"), u) / (scale * (rig.Neck.Y - rig.Hips.Y)), 0.6f, 1.6f);

            var built = new List<Built>();
            foreach (var part in IxroliaAssets.Parts)
            {
                Func<Vector3, Vector3> T;
                Quaternion partRot;
                int bi;
                if (EndOf.ContainsKey(part.Bone))
                {
                    string child = EndOf[part.Bone];
                    bi = idxBySlot[part.Bone];
                    Vector3 A = IxroliaAssets.U(part.A), B = IxroliaAssets.U(part.B);
                    Vector3 dirC = (B - A).normalized;
                    float lengthC = (B - A).magnitude;
                    Vector3 PA = P(part.Bone);
                    Quaternion derot = Quaternion.identity;
                    float stretch = 1f;
                    // A missing far slot (toes are optional) leaves the piece unrotated and
                    // unstretched, with R and scale only.
                    if (idxBySlot[child] >= 0)
                    {
                        Vector3 PB = P(child);
                        derot = Quaternion.FromToRotation(R * dirC, (PB - PA).normalized);
                        // This is the masked segment length over the scaled model segment length,
                        // clamped to 0.4..2.5. For example, 0.3 / (0.8 * 0.25) gives 1.5.
                        stretch = Mathf.Clamp((PB - PA).magnitude / (scale * lengthC), 0.4f, 2.5f);
                    }
                    Quaternion QR = derot * R;
                    T = delegate(Vector3 c)
                    {
                        Vector3 d = c - A;
                        float a = Vector3.Dot(d, dirC);
                        // Only the part of the offset that runs along the segment axis is
                        // stretched by stretch. The part across the axis keeps its size, then
                        // everything is scaled by scale. For example, with a = 0.1, stretch = 1.2
                        // and scale = 0.8, the point lands 0.096 along the masked segment.
                        return PA + QR * (dirC * (a * stretch) + (d - dirC * a)) * scale;
                    };
                    partRot = QR;
                }
                else
                {
                    Vector3 anchorC, anchorG;
                    float kv = 1f;
                    if (part.Bone == "hips" || part.Bone == "spine")
                    {
                        anchorC = IxroliaAssets.U(rig.Hips);
                        anchorG = P("hips");
                        kv = tstretch;
                    }
                    else
                    {
                        anchorC = IxroliaAssets.U(rig.Neck);
                        anchorG = P("head");
                    }
                    // Every part bone other than hips, spine or neck is hung on the head slot.
                    bi = idxBySlot[part.Bone == "hips" ? "hips" : part.Bone == "spine" ? "spine" : part.Bone == "neck" ? "neck" : "head"];
                    T = delegate(Vector3 c)
                    {
                        Vector3 d = c - anchorC;
                        // Only the model's vertical axis takes kv, and kv is 1 for head pieces.
                        return anchorG + R * new Vector3(d.x * scale, d.y * scale * kv, d.z * scale);
                    };
                    partRot = R;
                }

                // Through the bind pose, the vertices end up in the bone's local space. This is
                // why AddPart gives each part an identity local transform under its bone.
                Matrix4x4 bp = bind[bi];
                Vector3 bpx = bp.GetColumn(0);
                Vector3 bpy = bp.GetColumn(1);
                Vector3 bpz = bp.GetColumn(2);
                // A negative determinant of the bind pose's 3x3 part means it mirrors. The source
                // winding is kept for a mirroring bind pose and reversed for any other one.
                bool flip = Vector3.Dot(Vector3.Cross(bpx, bpy), bpz) < 0f;

                var pos = new Vector3[part.Pos.Count];
                var nrm = new Vector3[part.Pos.Count];
                var uvs = new Vector2[part.Pos.Count];
                for (int i = 0; i < pos.Length; i++)
                {
                    pos[i] = bp.MultiplyPoint3x4(T(IxroliaAssets.U(part.Pos[i])));
                    nrm[i] = bp.MultiplyVector(partRot * IxroliaAssets.U(part.Nrm[i])).normalized;
                    uvs[i] = new Vector2(part.U[i], part.V[i]);
                }
                var tris = new int[part.Tri.Count];
                // The triangle count must be a multiple of three.
                for (int i = 0; i < tris.Length; i += 3)
                {
                    tris[i] = part.Tri[i];
                    tris[i + 1] = flip ? part.Tri[i + 1] : part.Tri[i + 2];
                    tris[i + 2] = flip ? part.Tri[i + 2] : part.Tri[i + 1];
                }
                var m = new Mesh();
                m.name = "Ixrolia_" + part.Name;
                m.vertices = pos;
                m.normals = nrm;
                m.uv = uvs;
                m.triangles = tris;
                m.RecalculateBounds();
                built.Add(new Built { Bone = bi, Mesh = m, Name = part.Name });
            }

            report = "Fitted to skeleton: hips=" + bones[idxBySlot["hips"]].name
                + " spine=" + bones[idxBySlot["spine"]].name
                + " head=" + bones[idxBySlot["head"]].name
                + " arm=" + bones[idxBySlot["upperarm.L"]].name
                + " leg=" + bones[idxBySlot["thigh.L"]].name
                + " scale=" + scale.ToString("F3")
                + " torsoStretch=" + tstretch.ToString("F2")
                + " forward=" + forward.ToString("F2")
                + " up=" + u.ToString("F2");
            return built;
        }
    }
}
