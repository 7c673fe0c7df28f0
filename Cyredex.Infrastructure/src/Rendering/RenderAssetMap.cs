namespace Cyredex.Infrastructure.Rendering;

/// <summary>
/// Maps font-family setting names to the TTF/OTF asset names under wwwroot/fonts/.
/// </summary>
public static class RenderAssetMap
{
    /// <summary>
    /// Matching is exact and case-sensitive. Any other value, including an empty one, maps to
    /// Poppins.
    /// </summary>
    public static string FontFileName(string fontFamily) => fontFamily switch
    {
        "Montserrat" => "Montserrat-Bold.ttf",
        "BebasNeue" => "BebasNeue-Regular.ttf",
        "Anton" => "Anton-Regular.ttf",
        "Oswald" => "Oswald-Bold.ttf",
        "Lora" => "Lora-SemiBold.ttf",
        "MerriweatherSans" => "MerriweatherSans-SemiBold.ttf",
        "SourceSerif4" => "SourceSerif4-SemiBold.ttf",
        "Spectral" => "Spectral-Medium.ttf",
        "LibreBaskerville" => "LibreBaskerville-Bold.ttf",
        "PlayfairDisplay" => "PlayfairDisplay.ttf",
        "Cormorant" => "Cormorant.ttf",
        "Fraunces" => "Fraunces.ttf",
        "Manrope" => "Manrope-SemiBold.ttf",
        "PlusJakartaSans" => "PlusJakartaSans-SemiBold.ttf",
        "Oriental" => "YujiSyuku-Regular.ttf",
        _ => "Poppins-Medium.ttf", // Poppins is the default
    };

    // Arabic face → font file; unknown names fall back to Uthmanic Hafs.
    public static string ArabicFontFileName(string arabicFontFamily) => arabicFontFamily switch
    {
        "Amiri" => "Amiri-Regular.ttf",
        "Scheherazade" => "Scheherazade-Regular.ttf",
        "ArefRuqaa" => "ArefRuqaa-Bold.ttf",
        "Rakkas" => "Rakkas-Regular.ttf",
        "Akatab" => "Akatab-Bold.ttf",
        "NotoKufiArabic" => "NotoKufiArabic.ttf",
        "NotoNaskhArabic" => "NotoNaskhArabic.ttf",
        "ReemKufi" => "ReemKufi.ttf",
        "Lateef" => "Lateef-Regular.ttf",
        "Vibes" => "Vibes-Regular.ttf",
        "UthmanTN" => "UthmanTN-Regular.ttf",
        _ => "UthmanicHafs-Regular.otf",
    };

    // Word Spacing preset → word-gap scale factor. Normal = 1.0.
    public static float ArabicWordSpacingScale(string preset) => preset switch
    {
        "Tight" => 0.55f,
        "Tighter" => 0.25f,
        _ => 1.0f, // Normal
    };

    // Episode-render Arabic size preset → font size (px) at 1080×1920.
    public static float ArabicFontSize(string preset) => preset switch
    {
        "Smaller" => 60f,
        "Small" => 72f,
        "Large" => 96f,
        _ => 82f, // Medium / default
    };

    // Episode-render Albanian (text-card) size preset → font size (px) at 1080×1920.
    public static float AlbanianFontSize(string preset) => preset switch
    {
        "Smaller" => 28f,
        "Small" => 33f,
        "Large" => 44f,
        _ => 38f, // Medium
    };

    // Title-card (opening card) size preset → font size (px) at 1080×1920.
    public static float TitleFontSize(string preset) => preset switch
    {
        "Smaller" => 32f,
        "Small" => 38f,
        "Large" => 54f,
        _ => 44f, // Medium / default
    };
}
