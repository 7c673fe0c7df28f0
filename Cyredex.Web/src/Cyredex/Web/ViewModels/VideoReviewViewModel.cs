/*
 * Feeds the video review page: request and ayah details, reciter and audio source, phrase texts
 * and timings for syncing, current style and asset selections, and the option lists the pickers
 * show. Styling defaults are the same as ConfirmGenerateViewModel's, and the title, silence and
 * highlight flags at the end carry the same names as there. Every collection starts as an empty
 * list, so a view can iterate it without a null check even when nothing was loaded.
 */
using Cyredex.Domain.Enums;
using Microsoft.AspNetCore.Mvc.Rendering;

namespace Cyredex.Web.ViewModels;

public class VideoReviewViewModel
{
    public int RequestId { get; set; }
    public ContentType ContentType { get; set; }
    public int SurahNumber { get; set; }
    public int AyahNumber { get; set; }
    public int? AyahNumberEnd { get; set; }
    /// <summary>
    /// Display text for the range, empty by default; the numeric bounds are in AyahNumber and
    /// AyahNumberEnd.
    /// </summary>
    public string AyahRange { get; set; } = string.Empty;
    public ReciterId CurrentReciterId { get; set; }
    public string ReciterName { get; set; } = string.Empty;
    public string ReciterDisplayName { get; set; } = string.Empty;
    public string AlbanianEdition { get; set; } = "sq.nahi";
    /// <summary>
    /// Items in the form an MVC select element renders; the list stays empty unless the caller
    /// fills it.
    /// </summary>
    public List<SelectListItem> ReciterOptions { get; set; } = new();
    public AudioSourceType AudioSource { get; set; }
    public double AutoTrimStartSec { get; set; }
    public double AutoTrimEndSec { get; set; }
    public string? AudioUrl { get; set; }

    /// <summary>
    /// Not computed from PhraseSpans here; it holds whatever the caller sets.
    /// </summary>
    public double TotalDurationSec { get; set; }
    public string FontFamily { get; set; } = "Poppins";
    public string ArabicFontFamily { get; set; } = "UthmanicHafs";
    public string ArabicWordSpacing { get; set; } = "Normal";
    public string VideoStylePreset { get; set; } = "EmeraldGold";
    public string TextSizePreset { get; set; } = "Medium";
    public string ArabicTextSizePreset { get; set; } = "Medium";
    public string AlbanianTextSizePreset { get; set; } = "Medium";
    public string ArabicFontColor { get; set; } = "#FFFFFF";
    public string FontColor { get; set; } = "#FFFFFF";
    public string TextBackdrop { get; set; } = "None";
    public string ReferenceStyle { get; set; } = "Gold";
    public float TextPositionY { get; set; } = 0.5f;

    // Default selections from the producer's chosen style
    public int BackgroundAssetId { get; set; }
    public int? Background2AssetId { get; set; }
    public int? WatermarkAssetId { get; set; }
    public int? EndScreenAssetId { get; set; }

    // Phrase blocks for the review page: one block per ayah phrase with its
    // Arabic text, Albanian translation, and sync position.
    public List<PhraseReviewDto> PhraseTexts { get; set; } = new();
    // Start/end second of each phrase block, in PhraseTexts order.
    public List<PhraseSpanDto> PhraseSpans { get; set; } = new();
    // True when no phrase carries Arabic text, so only the translation is shown.
    public bool IsAlbanianOnly { get; set; }

    // Ayah start timestamps.
    public List<AyahMarkerDto> AyahMarkers { get; set; } = new();

    /// <summary>
    /// Defaults to TopRight, whereas VideoStatusViewModel defaults to BottomRight.
    /// </summary>
    public WatermarkPosition WatermarkPosition { get; set; } = WatermarkPosition.TopRight;
    // Asset lists for picker dialogs
    public List<BackgroundChoiceViewModel> BackgroundChoices { get; set; } = new();
    public List<WatermarkChoiceViewModel> WatermarkChoices { get; set; } = new();
    public List<EndScreenChoiceViewModel> EndScreenChoices { get; set; } = new();

    // Video encoding quality (kbps).
    public int VideoBitrateKbps { get; set; } = 2500;

    // Social bar
    public string SocialBarStyle { get; set; } = "Ghost";
    public string SocialBarColor { get; set; } = "#FFFFFF";
    public string SocialBarTiming { get; set; } = "Start";
    /// <summary>
    /// SocialHandle is nullable, and this model does not tie it to this flag.
    /// </summary>
    public bool HasSocialProfile { get; set; }
    public string? SocialHandle { get; set; }

    // Video Title
    public bool HasYouTubeConnected { get; set; }
    public string VideoTitlePosition { get; set; } = "Center";
    public string TitleFontFamily { get; set; } = "Montserrat";
    public string TitleSizePreset { get; set; } = "Medium";
    public string TitleColor { get; set; } = "#FFFFFF";
    public string TitleFrameStyle { get; set; } = "None";
    public string HighlightColor { get; set; } = "#C9A961";
    /// <summary>
    /// Defaults to 1280, the same as in ConfirmGenerateViewModel.
    /// </summary>
    public int OutputHeight { get; set; } = 1280;

    public string? VideoTitle { get; set; }
    public double? TitleAudioStartSec { get; set; }
    public double? TitleAudioDurationSec { get; set; }
    public bool TitleChunkSilence { get; set; }
    public bool EndSilence { get; set; }
    public bool WordHighlight { get; set; }
    /// <summary>
    /// Set by the caller; no other property here reads it.
    /// </summary>
    public bool IsReedit { get; set; }
}
