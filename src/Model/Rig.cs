namespace VelbeVio.Model
{
    /// <summary>
    /// Ixrolia's rest pose in model space, in metres: feet on y = 0, the left side at +X, facing
    /// +Z. Only the left limbs are stored; Mirror gives the right ones. The heights agree with the
    /// fixed profiles in IxroliaBuilder: the torso runs from the waist (Hips) to the shoulder line
    /// (Neck), and the head rests on the neck, whose top runs into the chin.
    /// </summary>
    public class Rig
    {
        public readonly V3 Hips = new V3(0f, 0.93f, 0f);
        public readonly V3 Neck = new V3(0f, 1.49f, 0f);
        // Half-height 0.185: the chin at 1.535, below the neck's top ring at 1.57.
        public readonly V3 HeadCenter = new V3(0f, 1.72f, 0f);
        public readonly V3 HeadTop = new V3(0f, 1.905f, 0f);

        public readonly V3 ShoulderL = new V3(0.30f, 1.40f, 0f);
        public readonly V3 ElbowL = new V3(0.35f, 1.10f, 0f);
        public readonly V3 WristL = new V3(0.38f, 0.84f, 0.03f);

        public readonly V3 HipL = new V3(0.14f, 0.88f, 0f);
        public readonly V3 KneeL = new V3(0.15f, 0.48f, 0.01f);
        // The shin's end cap reaches down to 0.03; the shoe below it stands on y = 0.
        public readonly V3 AnkleL = new V3(0.15f, 0.10f, 0f);

        /// <summary>The same point on the other side of the body.</summary>
        public static V3 Mirror(V3 p) { return new V3(-p.X, p.Y, p.Z); }
    }
}
