namespace VelbeVio.Model
{
    /// <summary>A rectangle of the atlas, from (U0, V0) to (U1, V1) in texture coordinates.</summary>
    public struct UVRect
    {
        public readonly float U0, V0, U1, V1;

        public UVRect(float u0, float v0, float u1, float v1) { U0 = u0; V0 = v0; U1 = u1; V1 = v1; }

        /// <summary>t = 0 gives the left edge and t = 1 the right one.</summary>
        public float U(float t) { return U0 + (U1 - U0) * t; }
        /// <summary>t = 0 gives the bottom edge and t = 1 the top one.</summary>
        public float V(float t) { return V0 + (V1 - V0) * t; }

        // The centre, where a flat-coloured vertex samples its swatch.
        public float CU { get { return U(0.5f); } }
        public float CV { get { return V(0.5f); } }
    }
}
