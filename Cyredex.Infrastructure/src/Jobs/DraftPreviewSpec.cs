using Cyredex.Domain.Enums;

namespace Cyredex.Infrastructure.Jobs;

/// <summary>
/// Settings for one draft preview render. ArabicWordSpacing is the only parameter with a default,
/// so callers that omit it get "Normal" spacing; WatermarkAssetId may be null.
/// </summary>
public sealed record DraftPreviewSpec(
    int RequestId,
    string AudioPath,
    string ChunksJson,
    int BackgroundAssetId,
    int? WatermarkAssetId,
    WatermarkPosition WatermarkPosition,
    string FontFamily,
    // Arabic-script font for the Arabic row.
    string ArabicFontFamily,
    string ArabicTextSizePreset,
    string AlbanianTextSizePreset,
    string VideoStylePreset,
    string ArabicFontColor,
    string FontColor,
    string TextBackdrop,
    string ReferenceStyle,
    float TextPositionY,
    int SurahNumber,
    // Spacing between Arabic words, e.g. "Normal" or "Wide".
    string ArabicWordSpacing = "Normal");
