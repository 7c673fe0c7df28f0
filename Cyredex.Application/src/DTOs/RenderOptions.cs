namespace Cyredex.Application.DTOs;

/// <summary>
/// Options that influence how the video is laid out — resolution, fonts,
/// sizes, colors, styling and text position.
/// 
/// Two knobs worth calling out:
///   - TextPositionY: 0.0 is top of frame, 1.0 is bottom.
///   - ActiveWordIndex / HighlightColor: drive the per-word highlight effect.
///     ActiveWordIndex is nullable, so renderers with no word-level timing
///     can ignore it.
/// </summary>
public record RenderOptions
{
    /// <summary>
    /// Defaults give a portrait frame: 1080 wide by 1920 tall, a 9:16 ratio.
    /// </summary>
    public int Width { get; init; } = 1080;
    public int Height { get; init; } = 1920;

    /// <summary>
    /// An empty path is the default, so nothing here supplies a font file unless the caller sets
    /// one.
    /// </summary>
    public string ArabicFontPath { get; init; } = string.Empty;
    public string AlbanianFontPath { get; init; } = string.Empty;
    public string VideoStylePreset { get; init; } = "EmeraldGold";

    /// <summary>
    /// The Arabic default of 82 is a little over twice the Albanian default of 38, so the Arabic
    /// line stays the dominant text.
    /// </summary>
    public float ArabicFontSize { get; init; } = 82f;
    public float AlbanianFontSize { get; init; } = 38f;

    /// <summary>Arabic text color as a hex string (e.g. "#FFFFFF").</summary>
    public string ArabicFontColor { get; init; } = "#FFFFFF";

    /// <summary>Albanian text color as a hex string.</summary>
    public string FontColor { get; init; } = "#FFFFFF";

    /// <summary>Backdrop style drawn behind the text; defaults to "None".</summary>
    public string TextBackdrop { get; init; } = "None";

    /// <summary>Reference-line style; defaults to "Gold".</summary>
    public string ReferenceStyle { get; init; } = "Gold";

    /// <summary>Vertical position of the text block. 0.0 = top, 1.0 = bottom.</summary>
    public float TextPositionY { get; init; } = 0.5f;

    /// <summary>
    /// Defaults to surah 1, so callers that never set it render as the first surah.
    /// </summary>
    public int SurahNumber { get; init; } = 1;

    /// <summary>Spacing setting for the Arabic words; defaults to "Normal".</summary>
    public string ArabicWordSpacing { get; init; } = "Normal";

    /// <summary>
    /// Index of the word to emphasize with HighlightColor. Null means plain
    /// rendering, no per-word emphasis.
    /// </summary>
    public int? ActiveWordIndex { get; init; }

    /// <summary>Accent color used for the currently-active word.</summary>
    public string HighlightColor { get; init; } = "#C9A961";
}
