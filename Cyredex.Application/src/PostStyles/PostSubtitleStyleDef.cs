namespace Cyredex.Application.PostStyles
{
    // on-screen size/margin are expressed as fractions of the render height so the same
    // definition looks right at 720 / 1080 / 1920 exports.
    public record PostSubtitleStyleDef
    {
        public required string Key { get; init; }
        public required string DisplayName { get; init; }

        public required string FontFamily { get; init; }   // UI picker label (asset family)
        /// <summary>
        /// Must match the font's internal family name, not the file or picker label, or libass
        /// substitutes another font.
        /// </summary>
        public required string AssFontName { get; init; }     // exact TrueType family name libass matches
        public int FontSize { get; init; } = 56;              // at the 1080 design height
        public string PrimaryColor { get; init; } = "#FFFFFF";
        public string OutlineColor { get; init; } = "#000000";
        /// <summary>
        /// Outline and Shadow are thicknesses at the 1080 design height.
        /// </summary>
        public float Outline { get; init; } = 3f;
        public float Shadow { get; init; } = 0f;
        public bool Bold { get; init; }
        public bool Uppercase { get; init; }
        /// <summary>
        /// BorderStyle follows the ASS convention, where 1 draws an outline and shadow and 3 draws
        /// an opaque box.
        /// </summary>
        public int BorderStyle { get; init; } = 1;
        public string? BackColor { get; init; }
        /// <summary>
        /// Alpha for BackColor on a 0–255 scale; 160 is about 63%.
        /// </summary>
        public int BackAlpha { get; init; } = 160;
        /// <summary>
        /// Vertical margin as a fraction of render height, so 0.14 gives about 151 px at 1080 and
        /// about 269 px at 1920.
        /// </summary>
        public float MarginVFraction { get; init; } = 0.14f;
    }
}
