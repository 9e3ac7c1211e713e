namespace VelbeVio.Model
{
    /// <summary>
    /// The swatches of ixrolia-atlas.png. The large painted areas fill the upper three quarters;
    /// the flat colours sit side by side in the bottom row. No two overlap.
    /// </summary>
    public static class Atlas
    {
        public static readonly UVRect Face = new UVRect(0f, 0.50f, 0.50f, 1f);
        public static readonly UVRect Chest = new UVRect(0.50f, 0.50f, 1f, 1f);
        public static readonly UVRect HatTop = new UVRect(0f, 0.25f, 0.50f, 0.50f);
        public static readonly UVRect HatUnder = new UVRect(0.50f, 0.25f, 1f, 0.50f);

        // flat colours, 1/8 wide each
        public static readonly UVRect Skin = new UVRect(0f, 0f, 0.125f, 0.25f);
        public static readonly UVRect SkinShade = new UVRect(0.125f, 0f, 0.25f, 0.25f);
        public static readonly UVRect Shorts = new UVRect(0.25f, 0f, 0.375f, 0.25f);
        public static readonly UVRect Hair = new UVRect(0.375f, 0f, 0.50f, 0.25f);
        public static readonly UVRect Strap = new UVRect(0.50f, 0f, 0.625f, 0.25f);
        public static readonly UVRect Shoe = new UVRect(0.625f, 0f, 0.75f, 0.25f);
        public static readonly UVRect Sole = new UVRect(0.75f, 0f, 0.875f, 0.25f);
    }
}
