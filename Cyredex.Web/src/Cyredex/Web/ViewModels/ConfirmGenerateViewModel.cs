/*
 * Carries a user's confirmed generation settings: the ayah range, reciter, trim points, chosen
 * assets, text and title styling, social bar and encoding choices. Its string style defaults are
 * the same as VideoReviewViewModel's, so a field neither model sets holds the same value on both.
 */
using Cyredex.Domain.Enums;

namespace Cyredex.Web.ViewModels;

public class ConfirmGenerateViewModel
{
    public int RequestId { get; set; }
    /// <summary>
    /// Held as raw JSON text; nothing in this model parses or checks it.
    /// </summary>
    public string? ReviewChunksJson { get; set; }
    public int SurahNumber { get; set; }
    public int AyahNumber { get; set; }
    public int? AyahNumberEnd { get; set; }
    public ReciterId ReciterId { get; set; }
    public int BackgroundAssetId { get; set; }
    /// <summary>
    /// Unlike BackgroundAssetId, a plain int that reads 0 when never set, these three asset ids may
    /// be null.
    /// </summary>
    public int? Background2AssetId { get; set; }
    public int? WatermarkAssetId { get; set; }
    public int? EndScreenAssetId { get; set; }
    /// <summary>
    /// Two plain doubles with no check here that the start comes before the end.
    /// </summary>
    public double TrimStartSec { get; set; }
    public double TrimEndSec { get; set; }
    public string? ReciterName { get; set; }
    public string AlbanianEdition { get; set; } = "sq.nahi";

    public string FontFamily { get; set; } = "Poppins";
    public string ArabicFontFamily { get; set; } = "UthmanicHafs";
    public string ArabicWordSpacing { get; set; } = "Normal";
    public string VideoStylePreset { get; set; } = "EmeraldGold";
    public string TextSizePreset { get; set; } = "Medium";
    public string ArabicTextSizePreset { get; set; } = "Medium";
    public string AlbanianTextSizePreset { get; set; } = "Medium";
    /// <summary>
    /// Colours are free-form strings that default to hex notation; the model does not validate
    /// their format.
    /// </summary>
    public string ArabicFontColor { get; set; } = "#FFFFFF";
    public string FontColor { get; set; } = "#FFFFFF";
    public string TextBackdrop { get; set; } = "None";
    public string ReferenceStyle { get; set; } = "Gold";
    public float TextPositionY { get; set; } = 0.5f;
    public WatermarkPosition WatermarkPosition { get; set; } = WatermarkPosition.TopRight;
    // Video encoding quality (kbps).
    public int VideoBitrateKbps { get; set; } = 2500;

    // Optional title shown above the ayah text.
    public string? VideoTitle { get; set; }
    // Slice of the reciter's audio used for the title.
    public double? TitleAudioStartSec { get; set; }
    /// <summary>
    /// Nullable on its own, so the model does not require it to be set together with
    /// TitleAudioStartSec.
    /// </summary>
    public double? TitleAudioDurationSec { get; set; }
    // Silence the title audio.
    public bool TitleChunkSilence { get; set; }
    // Silence after the last ayah.
    public bool EndSilence { get; set; }
    // Per-word colour highlight in the video frames.
    public bool WordHighlight { get; set; }

    public string SocialBarStyle { get; set; } = "Ghost";
    public string SocialBarColor { get; set; } = "#FFFFFF";
    public string SocialBarTiming { get; set; } = "Start";

    public string VideoTitlePosition { get; set; } = "Center";
    public string TitleFontFamily { get; set; } = "Montserrat";
    public string TitleSizePreset { get; set; } = "Medium";
    public string TitleColor { get; set; } = "#FFFFFF";
    public string TitleFrameStyle { get; set; } = "None";
    public string HighlightColor { get; set; } = "#C9A961";
    /// <summary>
    /// Defaults to 1280 when not bound; no range is enforced here.
    /// </summary>
    public int OutputHeight { get; set; } = 1280;
}
