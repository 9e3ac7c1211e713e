using System;
using System.Collections.Generic;

namespace VelbeVio.Model
{
    /// <summary>
    /// One shell of the model, hung on one bone. A and B are the ends of the segment it spans.
    /// Each vertex carries a position, a normal, a UV and a group; Tri holds three indices a
    /// triangle.
    /// </summary>
    public class Part
    {
        public readonly string Name, Bone;
        public readonly V3 A, B;
        public readonly List<V3> Pos = new List<V3>();
        public readonly List<V3> Nrm = new List<V3>();
        public readonly List<float> U = new List<float>();
        public readonly List<float> V = new List<float>();
        public readonly List<int> Group = new List<int>();
        public readonly List<int> Tri = new List<int>();

        public Part(string name, string bone, V3 a, V3 b)
        {
            Name = name; Bone = bone; A = a; B = b;
        }

        /// <summary>Appends a vertex and returns its index. Its normal stays zero until ComputeNormals.</summary>
        public int Add(V3 pos, float u, float v, int group)
        {
            Pos.Add(pos); Nrm.Add(new V3(0, 0, 0));
            U.Add(u); V.Add(v); Group.Add(group);
            return Pos.Count - 1;
        }

        /// <summary>
        /// Two triangles, (a, b, c) and (a, c, d). The front is the side that (b - a) x (c - a)
        /// points to.
        /// </summary>
        public void Quad(int a, int b, int c, int d)
        {
            Tri.Add(a); Tri.Add(b); Tri.Add(c);
            Tri.Add(a); Tri.Add(c); Tri.Add(d);
        }

        /// <summary>
        /// Each vertex gets the normalised sum of the unit face normals around every vertex at its
        /// position in its group, so seams of a loft come out smooth while separate groups (the
        /// hand and the forearm, say) keep hard edges where they meet.
        /// </summary>
        public void ComputeNormals()
        {
            var sums = new Dictionary<(int, long, long, long), V3>();
            for (int t = 0; t < Tri.Count; t += 3)
            {
                V3 p0 = Pos[Tri[t]], p1 = Pos[Tri[t + 1]], p2 = Pos[Tri[t + 2]];
                V3 n = V3.Cross(p1 - p0, p2 - p0).Normalized;
                for (int k = 0; k < 3; k++)
                {
                    var key = Key(Tri[t + k]);
                    V3 s;
                    sums[key] = sums.TryGetValue(key, out s) ? s + n : n;
                }
            }
            for (int i = 0; i < Pos.Count; i++)
            {
                V3 s;
                Nrm[i] = sums.TryGetValue(Key(i), out s) ? s.Normalized : new V3(0, 0, 0);
            }
        }

        // Positions are matched to a tenth of a millimetre, so the two ends of a full turn, which
        // differ only by rounding, count as one place.
        (int, long, long, long) Key(int i)
        {
            V3 p = Pos[i];
            return (Group[i], (long)Math.Round(p.X * 1e4), (long)Math.Round(p.Y * 1e4), (long)Math.Round(p.Z * 1e4));
        }
    }
}
