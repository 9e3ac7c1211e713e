/*
 * Builds the figurine's geometry as a list of Parts, each given a name, a bone name and two points
 * from the Rig. Build assembles the body, the head and both sides of the limbs, then computes
 * normals for every part. All surfaces come from two ring sweeps. Loft sweeps rings around a
 * vertical axis, and Capsule sweeps rings along any segment, with optional rounded ends.
 * LoftFrontBack, Ellipsoid and Limb are wrappers around these two. Every vertex gets a UV inside
 * an Atlas rect and a group index that separates the surfaces within a part.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace VelbeVio.Model
{
    /// <summary>Joins the Ixrolia rig into per-bone skinned shells and UV-paints them onto the atlas.</summary>
    public static class IxroliaBuilder
    {
        /// <summary>
        /// Multiplying by Deg turns degrees into radians, and dividing by it turns radians into
        /// degrees.
        /// </summary>
        private const float Deg = Mathf.Deg2Rad;

        /// <summary>
        /// Returns fourteen parts in a fixed order: shorts, torso, neck and head, then for the +X
        /// side and then the -X side the upper arm, forearm with hand, thigh, shin and foot. Only
        /// the left-side rig points are read; the right side runs them through Rig.Mirror.
        /// </summary>
        public static List<Part> Build(Rig r)
        {
            var parts = new List<Part>();
            parts.Add(Shorts(r));
            parts.Add(Torso(r));
            parts.Add(NeckPart(r));
            parts.Add(Head(r));
            // arms & legs are mirror-symmetric: build the +X limb and derive -X by mirroring every
            // pose point, which makes the two sides exact, independent Part objects.
            foreach (int s in new[] { +1, -1 })
            {
                string side = s > 0 ? ".L" : ".R";
                Func<V3, V3> M = s > 0 ? (Func<V3, V3>)(v => v) : Rig.Mirror;
                parts.Add(Limb("upperarm" + side, "upperarm" + side, M(r.ShoulderL), M(r.ElbowL), 0.095f, 0.080f, Atlas.Skin, null, 0f));
                var fore = Limb("lowerarm" + side, "lowerarm" + side, M(r.ElbowL), M(r.WristL), 0.077f, 0.060f, Atlas.Skin, null, 0f);
                var hand = (M(r.WristL) - M(r.ElbowL)).Normalized;   // hand forward beyond the wrist
                // The hand goes into the forearm Part as group 1. It is an ellipsoid centred 0.07
                // beyond the wrist along the forearm's direction.
                Ellipsoid(fore, 1, M(r.WristL) + hand * 0.07f, 0.045f, 0.075f, 0.060f, Atlas.Skin);
                parts.Add(fore);
                // Thighs get an Atlas.Shorts cuff over their upper half (split 0.5). Every other
                // limb is a single skin capsule.
                parts.Add(Limb("thigh" + side, "thigh" + side, M(r.HipL), M(r.KneeL), 0.155f, 0.110f, Atlas.Skin, Atlas.Shorts, 0.5f));
                parts.Add(Limb("shin" + side, "shin" + side, M(r.KneeL), M(r.AnkleL), 0.098f, 0.070f, Atlas.Skin, null, 0f));
                parts.Add(Foot("foot" + side, M(r.AnkleL)));
            }
            // Normals are computed only after all geometry, including the hands, has been added to
            // its part.
            foreach (var p in parts) p.ComputeNormals();
            return parts;
        }

        // ---------------- generic surface helpers ----------------
        /// <summary>Tube along y through (cx,cz): quad grid, rings from th0 to th1.</summary>
        private static void Loft(Part p, int group, float cx, float cz, float[] ys, float[] rx, float[] rz,
            float th0, float th1, int segs, Func<V3, float, float, float[]> uvOf)
        {
            // Each ring has segs + 1 vertices. The last column repeats angle th1 instead of
            // reusing column 0, so a full sweep has a seam where UVs can differ. Angle 0 faces +Z
            // and +π/2 faces +X. The UV callback gets the ring fraction i/(ys.Length-1), so ys
            // needs at least two rings, and rx and rz must be as long as ys.
            var idx = new int[ys.Length, segs + 1];
            for (int i = 0; i < ys.Length; i++)
                for (int j = 0; j <= segs; j++)
                {
                    float th = th0 + (th1 - th0) * j / segs;
                    var pos = new V3(cx + rx[i] * (float)Math.Sin(th), ys[i], cz + rz[i] * (float)Math.Cos(th));
                    var uv = uvOf(pos, th, (float)i / (ys.Length - 1));
                    idx[i, j] = p.Add(pos, uv[0], uv[1], group);
                }
            for (int i = 0; i < ys.Length - 1; i++)
                for (int j = 0; j < segs; j++)
                    p.Quad(idx[i, j], idx[i, j + 1], idx[i + 1, j + 1], idx[i + 1, j]);
        }
        /// <summary>Tube whose FRONT half carries the given swatch box and whose BACK half carries
        /// a uniform back-of-body box.</summary>
        private static void LoftFrontBack(Part p, int group, float cx, float cz, float[] ys, float[] rx, float[] rz,
            int segs, UVRect? front, float xMin, float xMax, float yMin, float yMax, UVRect back)
        {
            // Front U follows x across [xMin, xMax] and front V follows y across [yMin, yMax]. On
            // the torso, x = 0 gives the fraction (0 + 0.315) / 0.63 = 0.5, the middle of the
            // chest swatch. With no front rect, both halves take the back rect's centre.
            Func<V3, float, float, float[]> frontUV = (pos, th, t) =>
            {
                if (front == null) return new[] { back.CU, back.CV };
                return new[] { front.Value.U((pos.X - xMin) / (xMax - xMin)), front.Value.V((pos.Y - yMin) / (yMax - yMin)) };
            };
            Func<V3, float, float, float[]> backUV = (pos, th, t) => new[] { back.CU, back.CV };
            // Each half gets segs / 2 segments: 28 gives 14 and 14, while an odd count loses one.
            // The halves share no vertices at ±π/2, so the front swatch ends sharply at the sides.
            Loft(p, group, cx, cz, ys, rx, rz, -(float)Math.PI / 2, +(float)Math.PI / 2, segs / 2, frontUV); // front
            Loft(p, group, cx, cz, ys, rx, rz, (float)Math.PI / 2, 3 * (float)Math.PI / 2, segs / 2, backUV);  // back
        }
        /// <summary>
        /// Builds eleven rings from the bottom pole to the top pole, sized by the cosine of
        /// latitude so the end rings shrink to points. They are swept through a full circle in 14
        /// segments. Every vertex takes the swatch's centre, giving one flat colour.
        /// </summary>
        private static void Ellipsoid(Part p, int group, V3 c, float rx, float ry, float rz, UVRect swatch)
        {
            int lat = 10;
            var ys = new float[lat + 1]; var rxs = new float[lat + 1]; var rzs = new float[lat + 1];
            for (int i = 0; i <= lat; i++)
            {
                double phi = -Math.PI / 2 + Math.PI * i / lat;
                ys[i] = c.Y + ry * (float)Math.Sin(phi);
                rxs[i] = rx * (float)Math.Cos(phi);
                rzs[i] = rz * (float)Math.Cos(phi);
            }
            Loft(p, group, c.X, c.Z, ys, rxs, rzs, 0f, 2 * (float)Math.PI, 14,
                (pos, th, t) => new[] { swatch.CU, swatch.CV });
        }

        /// <summary>
        /// With a top rect, the limb becomes two overlapping capsules. Group 0 runs from a to the
        /// split point, 6% wider, capped only at a, in the top swatch. Group 1 runs from 4% of the
        /// length before the split to b, capped only at b. For the thigh (ra 0.155, rb 0.110, split
        /// 0.5), rmid is 0.1325, so the cuff narrows from about 0.164 to 0.140 over skin that
        /// starts at 0.46 of the length.
        /// </summary>
        private static Part Limb(string name, string bone, V3 a, V3 b, float ra, float rb,
            UVRect swatch, UVRect? top, float split)
        {
            var p = new Part(name, bone, a, b);
            if (top != null)
            {
                V3 mid = V3.Lerp(a, b, split);
                float rmid = ra + (rb - ra) * split;
                Capsule(p, 0, a, mid, ra * 1.06f, rmid * 1.06f, top.Value, capA: true, capB: false);
                Capsule(p, 1, V3.Lerp(a, b, split - 0.04f), b, rmid, rb, swatch, capA: false, capB: true);
            }
            else Capsule(p, 0, a, b, ra, rb, swatch, capA: true, capB: true);
            return p;
        }
        private static void Capsule(Part p, int group, V3 a, V3 b, float ra, float rb, UVRect swatch, bool capA, bool capB)
        {
            V3 ax = (b - a).Normalized;
            // The helper axis is +Y unless the segment is nearly vertical (|ax.Y| ≥ 0.9). In that
            // case Z is used, so the cross product does not collapse. bi and bj then form a unit
            // frame around the segment.
            V3 u = Math.Abs(ax.Y) < 0.9f ? new V3(0, 1, 0) : new V3(0, 0, 1);
            V3 bi = V3.Cross(u, ax).Normalized, bj = V3.Cross(ax, bi);
            float L = (b - a).Length;
            var stationsY = new List<float>(); var stationsR = new List<float>();
            int capRings = 4;
            // Cap A adds four rings behind a, from the pole (offset -ra, radius about 0) out to
            // 22.5° of latitude. Cap B mirrors this beyond b. With both caps, a capsule has 4 + 2
            // + 4 = 10 rings of 15 vertices each.
            if (capA) for (int i = capRings; i >= 1; i--) { double phi = Math.PI / 2 * i / capRings; stationsY.Add(-ra * (float)Math.Sin(phi)); stationsR.Add(ra * (float)Math.Cos(phi)); }
            stationsY.Add(0); stationsR.Add(ra);
            stationsY.Add(L); stationsR.Add(rb);
            if (capB) for (int i = 1; i <= capRings; i++) { double phi = Math.PI / 2 * i / capRings; stationsY.Add(L + rb * (float)Math.Sin(phi)); stationsR.Add(rb * (float)Math.Cos(phi)); }
            int segs = 14;
            var idx = new int[stationsY.Count, segs + 1];
            for (int i = 0; i < stationsY.Count; i++)
                for (int j = 0; j <= segs; j++)
                {
                    double ph = Math.PI * 2 * j / segs;
                    // Stations are distances along the axis, and each ring of radius stationsR is
                    // placed around that point. Every vertex takes the swatch's centre.
                    V3 pos = a + ax * stationsY[i] + (bi * (float)Math.Cos(ph) + bj * (float)Math.Sin(ph)) * stationsR[i];
                    idx[i, j] = p.Add(pos, swatch.CU, swatch.CV, group);
                }
            for (int i = 0; i < stationsY.Count - 1; i++)
                for (int j = 0; j < segs; j++)
                    p.Quad(idx[i, j], idx[i, j + 1], idx[i + 1, j + 1], idx[i + 1, j]);
        }

        // ---------------- body ----------------
        private static Part Shorts(Rig r)
        {
            var p = new Part("shorts", "hips", r.Hips, r.Neck);
            var ys = new[] { 0.70f, 0.76f, 0.86f, 0.95f, 0.99f };          // waist bottom -> navel
            var rx = new[] { 0.25f, 0.28f, 0.29f, 0.285f, 0.28f };
            var rz = new[] { 0.19f, 0.215f, 0.225f, 0.225f, 0.22f };
            // With a null front rect, the whole band, front and back, takes the shorts swatch's
            // centre. Its top (0.99) overlaps the torso's bottom (0.93).
            LoftFrontBack(p, 0, 0, 0, ys, rx, rz, 28, null, 0, 1, 0, 1, Atlas.Shorts);
            return p;
        }
        private static Part Torso(Rig r)
        {
            var p = new Part("torso", "spine", r.Hips, r.Neck);
            var ys = new[] { 0.93f, 1.00f, 1.08f, 1.17f, 1.26f, 1.34f, 1.40f, 1.45f, 1.49f }; // waist -> shoulder line
            var rx = new[] { 0.275f, 0.305f, 0.315f, 0.305f, 0.295f, 0.280f, 0.255f, 0.200f, 0.110f };
            var rz = new[] { 0.215f, 0.255f, 0.265f, 0.245f, 0.225f, 0.200f, 0.170f, 0.130f, 0.095f };
            // The chest swatch spans x within ±0.315, the torso's widest rx, and y from 0.97 to
            // 1.47. The back half is SkinShade.
            LoftFrontBack(p, 0, 0, 0, ys, rx, rz, 32, Atlas.Chest, -0.315f, 0.315f, 0.97f, 1.47f, Atlas.SkinShade);
            return p;
        }
        private static Part NeckPart(Rig r)
        {
            var p = new Part("neck", "neck", r.Neck, r.HeadCenter);
            var ys = new[] { 1.42f, 1.50f, 1.57f };                  // base above the shoulders, into the chin
            var rx = new[] { 0.100f, 0.095f, 0.090f };
            var rz = new[] { 0.090f, 0.085f, 0.085f };
            // The neck's centre is shifted 0.01 forward in z, and the neck is plain skin all
            // round.
            LoftFrontBack(p, 0, 0, 0.010f, ys, rx, rz, 16, null, 0, 1, 0, 1, Atlas.Skin);
            return p;
        }

        /// <summary>Head: one skinned ellipsoidal shell (face in front, skin/hair around it), a baseball
        /// cap with under-sides and brim, and two strap arcs; cap and straps lean forward.</summary>
        private static Part Head(Rig r)
        {
            var p = new Part("head", "head", r.Neck, r.HeadTop);
            V3 c = r.HeadCenter;
            float rx = 0.162f, ry = 0.185f, rz = 0.165f;

            // base hull (group 0): face across the front 140deg, skin/hair around the rest
            int lat = 14;
            var ys = new float[lat + 1]; var rxs = new float[lat + 1]; var rzs = new float[lat + 1];
            for (int i = 0; i <= lat; i++)
            {
                double phi = -Math.PI / 2 + Math.PI * i / lat;
                ys[i] = c.Y + ry * (float)Math.Sin(phi);
                // chin widens x with a Gaussian bump that peaks at 6% at phi = -0.35 rad, below
                // the equator. For example, phi = +0.10 gives 1 + 0.06·e^-1 ≈ 1.022.
                float chin = 1f + 0.06f * (float)Math.Exp(-Math.Pow((phi + 0.35) / 0.45, 2));
                rxs[i] = rx * chin * (float)Math.Cos(phi);
                rzs[i] = rz * (float)Math.Cos(phi);
            }
            float faceTop = c.Y + ry * 0.48f;
            float earLine = c.Y + ry * 0.10f;                      // sides below it are skin, above it hair
            // Face U spans the hull's full x width. Face V runs from the hull's bottom (c.Y - ry)
            // up to faceTop, 0.48·ry above the centre.
            Func<V3, float, float, float[]> headUV = (pos, th, t) =>
                new[] { Atlas.Face.U((pos.X - (c.X - rx)) / (2 * rx)), Atlas.Face.V((pos.Y - (c.Y - ry)) / (faceTop - (c.Y - ry))) };
            Func<V3, float, float, float[]> skinOrHairUV = (pos, th, t) =>
            {
                // Wrap folds rear angles up to 290° into ±180°, so absDeg < 112 picks the sides
                // next to the face. Those sides are skin below earLine. Everything above earLine,
                // and the whole rear beyond 112°, is hair.
                float absDeg = Math.Abs(Wrap(th)) / Deg;
                bool side = absDeg < 112f;
                var rect = (side && pos.Y < earLine) ? Atlas.Skin : Atlas.Hair;
                return new[] { rect.CU, rect.CV };
            };
            // ±1.2217305 rad is ±70°. The rear sweep continues from 70° to 290° (5.061455 rad),
            // which closes the circle, using 16 and 24 segments.
            Loft(p, 0, c.X, c.Z, ys, rxs, rzs, -1.2217305f, 1.2217305f, 16, headUV);
            Loft(p, 0, c.X, c.Z, ys, rxs, rzs, 1.2217305f, 5.061455f, 24, skinOrHairUV);

            // baseball cap (group 1): cone-shaped dome on the upper head
            float capY = c.Y + ry * 0.55f;
            // The rings rise evenly by capH while the radius shrinks evenly from capR to 0, making
            // a cone with a pointed apex. Ring 0 sits at capY with radius 0.38, and ring 7 at capY
            // + 0.25 with radius 0.
            float capH = 0.25f, capR = 0.38f;
            int dlat = 7, dlonS = 32;
            var dys = new float[dlat + 1]; var dru = new float[dlat + 1];
            var cys = new float[dlat + 1]; var cru = new float[dlat + 1]; // under-sides: 12mm lower, slightly narrower
            for (int i = 0; i <= dlat; i++)
            {
                float u2 = (float)i / dlat;
                dys[i] = capY + capH * u2;
                dru[i] = capR * (1f - u2);
                cys[i] = dys[i] - 0.012f;
                cru[i] = dru[i] * 0.985f;
            }
            // Dome + under-sides from explicit rings, 32 quads per ring.
            Func<V3, float, float, float[]> domeUV = (pos, th, t) => new[] { Atlas.HatTop.U(Math.Abs(Wrap(th)) / (float)Math.PI), Atlas.HatTop.V(1f - t) };
            Func<V3, float, float, float[]> sideUV = (pos, th, t) => new[] { Atlas.HatUnder.U(Math.Abs(Wrap(th)) / (float)Math.PI), Atlas.HatUnder.V(t) };
            // dv0 marks the first cap vertex, so the pitch applied at the end reaches only the
            // cap.
            int dv0 = p.Pos.Count;
            Loft(p, 1, c.X, c.Z + 0.010f, dys, dru, dru, -(float)Math.PI, +(float)Math.PI, dlonS, domeUV);
            int[,] sidx = new int[dlat + 1, dlonS + 1];
            for (int i = 0; i <= dlat; i++)
                for (int j = 0; j <= dlonS; j++)
                {
                    float th = (-180f + 360f * j / dlonS) * Deg;
                    var pos = new V3(c.X + cru[i] * (float)Math.Sin(th), cys[i], c.Z + 0.010f + cru[i] * (float)Math.Cos(th));
                    var uv = sideUV(pos, th, (float)i / dlat);
                    sidx[i, j] = p.Add(pos, uv[0], uv[1], 2);
                }
            // The under-side quads list their corners in the reverse order of Loft's, which flips
            // their winding relative to the dome. They use group 2.
            for (int i = 0; i < dlat; i++)
                for (int j = 0; j < dlonS; j++)
                    p.Quad(sidx[i, j], sidx[i + 1, j], sidx[i + 1, j + 1], sidx[i, j + 1]);

            // brim band (group 3): joins the under-side rim to the dome's base ring
            for (int j = 0; j < dlonS; j++)
            {
                // Each of the 32 brim quads gets four vertices of its own, joining ring 0 of the
                // under-side (0.012 lower, 1.5% narrower) to ring 0 of the dome. All four take one
                // HatUnder texel.
                float t0 = (-180f + 360f * j / dlonS) * Deg, t1 = (-180f + 360f * (j + 1) / dlonS) * Deg;
                int a1 = p.Add(new V3(c.X + cru[0] * (float)Math.Sin(t0), cys[0], c.Z + 0.010f + cru[0] * (float)Math.Cos(t0)), Atlas.HatUnder.U(0.5f), Atlas.HatUnder.V(0.05f), 3);
                int a2 = p.Add(new V3(c.X + cru[0] * (float)Math.Sin(t1), cys[0], c.Z + 0.010f + cru[0] * (float)Math.Cos(t1)), Atlas.HatUnder.U(0.5f), Atlas.HatUnder.V(0.05f), 3);
                int b2 = p.Add(new V3(c.X + dru[0] * (float)Math.Sin(t1), dys[0], c.Z + 0.010f + dru[0] * (float)Math.Cos(t1)), Atlas.HatUnder.U(0.5f), Atlas.HatUnder.V(0.05f), 3);
                int b1 = p.Add(new V3(c.X + dru[0] * (float)Math.Sin(t0), dys[0], c.Z + 0.010f + dru[0] * (float)Math.Cos(t0)), Atlas.HatUnder.U(0.5f), Atlas.HatUnder.V(0.05f), 3);
                p.Quad(a1, a2, b2, b1);
            }

            // strap arcs (groups 5 and 3): quadratic curves, 10 segments each
            float pitch = -0.12217305f;
            V3 pivot = new V3(c.X, capY, c.Z);
            float cp = (float)Math.Cos(pitch), sp = (float)Math.Sin(pitch);
            // Rotates Z and Y about pivot by pitch (about -7°), so the top moves to +Z and the
            // front dips; X is left unchanged.
            Func<V3, V3> pitchFn = v => { V3 dvp = v - pivot; return pivot + new V3(dvp.X, dvp.Z * sp + dvp.Y * cp, dvp.Z * cp - dvp.Y * sp); }; // lean forward
            // bs is taken before the straps, so the pitch loop covers the dome, the under-side and
            // the brim but not the straps.
            int bs = p.Pos.Count;
            foreach (int side in new[] { +1, -1 })
            {
                // Only the strap's start is pitched here, so it meets the tilted cap rim. p1 and
                // p2 stay unrotated.
                V3 start = pitchFn(new V3(side * 0.22f, capY - 0.012f, c.Z + 0.01f));
                V3 p1 = new V3(side * 0.19f, c.Y - 0.08f, c.Z + 0.13f);
                V3 p2  = new V3(0, c.Y - ry - 0.012f, c.Z + 0.07f);
                int rings = 10, prev0 = -1, prev1 = -1;
                for (int k = 0; k <= rings; k++)
                {
                    float t = (float)k / rings;
                    // A quadratic Bézier runs from start through p1 beside the cheek to p2, 0.012
                    // below the hull's bottom on the centre line, where both straps meet. tg is
                    // the curve's derivative.
                    V3 P = start * ((1 - t) * (1 - t)) + p1 * (2 * (1 - t) * t) + p2 * (t * t);
                    V3 tg = ((p1 - start) * (2 * (1 - t)) + (p2 - p1) * (2 * t)).Normalized;
                    V3 outn = (P - c).Normalized;
                    // The cross product is perpendicular to both the curve and the direction out
                    // from the head's centre, so the 0.014-wide ribbon lies along the head
                    // surface.
                    V3 nB = V3.Cross(tg, outn).Normalized * 0.007f;          // constant cross-section width
                    // The group is 4 + side: 5 for the +X strap and 3 for the -X strap.
                    int i0 = p.Add(P - nB, Atlas.Strap.CU, Atlas.Strap.CV, 4 + side);
                    int i1 = p.Add(P + nB, Atlas.Strap.CU, Atlas.Strap.CV, 4 + side);
                    if (prev0 >= 0) { p.Quad(prev0, prev1, i1, i0); p.Quad(prev1, prev0, i0, i1); }  // double-sided ribbon
                    prev0 = i0; prev1 = i1;
                }
            }
            // Pitching the cap vertices last tilts the finished cap about pivot, while the head
            // hull stays upright.
            for (int v = dv0; v < bs; v++) p.Pos[v] = pitchFn(p.Pos[v]);
            return p;
        }

        // ---------------- feet ----------------
        private static Part Foot(string name, V3 ankle)
        {
            // The bone name is "foot" plus the text after the name's first four characters, so
            // "foot.L" maps to bone "foot.L". The part's axis runs from the ankle to a point 0.07
            // lower and 0.16 forward.
            var p = new Part(name, "foot" + name.Substring(4), ankle, ankle + new V3(0, -0.07f, 0.16f));
            // shoe upper and flat sole
            Ellipsoid(p, 0, new V3(ankle.X, 0.055f, ankle.Z + 0.055f), 0.065f, 0.055f, 0.135f, Atlas.Shoe);
            // Heights are absolute, not relative to the ankle. The upper is centred at y 0.055.
            // The sole's bottom rests at y 0, and it juts slightly beyond the upper (0.068 against
            // 0.065, 0.138 against 0.135).
            Ellipsoid(p, 1, new V3(ankle.X, 0.012f, ankle.Z + 0.055f), 0.068f, 0.012f, 0.138f, Atlas.Sole);
            return p;
        }

        /// <summary>
        /// Adds or subtracts 2π until the angle lies within [-π, π]. For example, 5.061455 (290°)
        /// becomes -1.2217305 (-70°).
        /// </summary>
        private static float Wrap(float th) { while (th > Math.PI) th -= 2 * (float)Math.PI; while (th < -Math.PI) th += 2 * (float)Math.PI; return th; }
    }
}
