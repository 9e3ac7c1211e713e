using System;

namespace VelbeVio.Model
{
    /// <summary>A point or direction in model space: y up, the figure's left at +X, its front at +Z.</summary>
    public struct V3
    {
        public readonly float X, Y, Z;

        public V3(float x, float y, float z) { X = x; Y = y; Z = z; }

        public static V3 operator +(V3 a, V3 b) { return new V3(a.X + b.X, a.Y + b.Y, a.Z + b.Z); }
        public static V3 operator -(V3 a, V3 b) { return new V3(a.X - b.X, a.Y - b.Y, a.Z - b.Z); }
        public static V3 operator *(V3 a, float k) { return new V3(a.X * k, a.Y * k, a.Z * k); }

        public float Length { get { return (float)Math.Sqrt(X * X + Y * Y + Z * Z); } }

        /// <summary>
        /// The unit vector along this one. A vector of zero length gives the zero vector, so a
        /// degenerate triangle adds nothing to a normal.
        /// </summary>
        public V3 Normalized
        {
            get
            {
                float l = Length;
                return l > 0f ? this * (1f / l) : new V3(0, 0, 0);
            }
        }

        public static V3 Cross(V3 a, V3 b)
        {
            return new V3(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);
        }

        public static V3 Lerp(V3 a, V3 b, float t) { return a + (b - a) * t; }
    }
}
