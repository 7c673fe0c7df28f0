/*
 * Defines a fixed set of five subtitle styles and looks one up by key. Get compares keys without
 * regard to case and returns the first entry that matches. When none matches, it returns All[0],
 * so a null, empty or unknown key gives the Clean style.
 */
using System.Linq;

namespace Cyredex.Application.PostStyles;

/// <summary>
/// Curated subtitle style templates. Each entry pairs the preview font settings
/// with the matching ASS render settings. Unknown keys fall back to the first entry.
/// </summary>
public static class PostSubtitleStyleCatalog
{
    /// <summary>
    /// Entry order matters: index 0 is the fallback, and a repeated key would make the later entry
    /// unreachable. Properties not set in an initializer keep PostSubtitleStyleDef's own defaults.
    /// </summary>
    public static readonly IReadOnlyList<PostSubtitleStyleDef> All = new[]
    {
        new PostSubtitleStyleDef
        {
            // FontFamily and AssFontName are set separately because they can differ, as with
            // BebasNeue against "Bebas Neue" below.
            Key = "CleanBottom", DisplayName = "Clean",
            FontFamily = "Montserrat", AssFontName = "Montserrat", FontSize = 54,
            PrimaryColor = "#FFFFFF", OutlineColor = "#000000", Outline = 3.2f, Shadow = 1f,
            Bold = true,
        },
        new PostSubtitleStyleDef
        {
            Key = "BoxedGold", DisplayName = "Boxed Gold",
            FontFamily = "Poppins", AssFontName = "Poppins", FontSize = 50,
            PrimaryColor = "#F1D98B", BorderStyle = 3, BackColor = "#0B0B0B", BackAlpha = 175,
            Outline = 0f, Bold = true,
        },
        new PostSubtitleStyleDef
        {
            Key = "BigImpact", DisplayName = "Impakt",
            FontFamily = "Anton", AssFontName = "Anton", FontSize = 66,
            PrimaryColor = "#FFD24A", OutlineColor = "#000000", Outline = 4.5f, Shadow = 1.5f,
            Uppercase = true,
        },
        new PostSubtitleStyleDef
        {
            Key = "YellowPop", DisplayName = "Pop",
            FontFamily = "BebasNeue", AssFontName = "Bebas Neue", FontSize = 74,
            PrimaryColor = "#FFE14D", OutlineColor = "#101010", Outline = 4f, Shadow = 1f,
            Uppercase = true,
        },
        new PostSubtitleStyleDef
        {
            Key = "SubtleWhite", DisplayName = "Subtile",
            FontFamily = "Manrope", AssFontName = "Manrope", FontSize = 46,
            PrimaryColor = "#F2F2F2", OutlineColor = "#000000", Outline = 2.2f, Shadow = 0f,
            MarginVFraction = 0.12f,
        },
    };

    /// <summary>
    /// Example: Get("boxedgold") returns the Boxed Gold entry, while Get("Neon") matches nothing
    /// and returns CleanBottom.
    /// </summary>
    public static PostSubtitleStyleDef Get(string key) =>
        All.FirstOrDefault(s => string.Equals(s.Key, key, System.StringComparison.OrdinalIgnoreCase))
        ?? All[0];
}
