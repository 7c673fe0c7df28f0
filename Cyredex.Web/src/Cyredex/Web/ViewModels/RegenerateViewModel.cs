using System.Collections.Generic;
using Cyredex.Domain.Enums;

namespace Cyredex.Web.ViewModels;

/// <summary>
/// Caption and branding settings used to re-render an existing video identified by OriginalId.
/// </summary>
public class RegenerateViewModel
{
    public int OriginalId { get; set; }
    public string? UploadedReciterName { get; set; }
    public string AlbanianEdition { get; set; } = "sq.nahi";
    /// <summary>
    /// Font family for the translation captions; the Arabic line takes its own font from
    /// ArabicFontFamily.
    /// </summary>
    public string FontFamily { get; set; } = "Poppins";
    /// <summary>Independent font family for the Arabic caption. Defaults to UthmanicHafs (Quran script).</summary>
    public string ArabicFontFamily { get; set; } = "UthmanicHafs";
    public string VideoStylePreset { get; set; } = "EmeraldGold";
    /// <summary>
    /// General size preset, set apart from the separate Arabic and Albanian presets below.
    /// </summary>
    public string TextSizePreset { get; set; } = "Medium";
    /// <summary>Independent size preset for the Arabic line (Small/Medium/Large).</summary>
    public string ArabicTextSizePreset { get; set; } = "Medium";
    /// <summary>Independent size preset for both Albanian lines (Small/Medium/Large).</summary>
    public string AlbanianTextSizePreset { get; set; } = "Medium";
    /// <summary>Independent color for the Arabic caption (hex, leading '#'). Defaults to white.</summary>
    public string ArabicFontColor { get; set; } = "#FFFFFF";
    /// <summary>
    /// Hex colour for the translation captions, apart from ArabicFontColor.
    /// </summary>
    public string FontColor { get; set; } = "#FFFFFF";
    public string TextBackdrop { get; set; } = "None";
    /// <summary>Reference styling: "Gold" or "White". Defaults to "Gold".</summary>
    public string ReferenceStyle { get; set; } = "Gold";
    public WatermarkPosition WatermarkPosition { get; set; } = WatermarkPosition.BottomRight;
    /// <summary>
    /// Vertical caption position as a fraction of frame height; 0.5 places it at the middle.
    /// </summary>
    public float TextPositionY { get; set; } = 0.5f;
    /// <summary>
    /// Caption text keyed by an int, so one key holds only one string.
    /// </summary>
    public Dictionary<int, string> Translations { get; set; } = new();
}
