/*
 * Form model for building an ayah video. It binds the surah and ayah range, the reciter, the
 * background, an optional watermark or end screen, text fonts, sizes and colours, the audio source
 * and the template. It also holds the reciter and template dropdowns and recent ranges for the
 * page. Only properties that carry data-annotation attributes are checked when the form posts.
 * RecentRangeViewModel is an immutable record of a surah with a start ayah and an optional end.
 */
using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.Rendering;
using Cyredex.Domain.Enums;

namespace Cyredex.Web.ViewModels;

public class CreateVideoViewModel
{
    [Display(Name = "Surja")]
    public int SurahNumber { get; set; } = 1;

    [Display(Name = "Ajeti (nga)")]
    public int AyahNumber { get; set; } = 1;

    /// <summary>
    /// Range is checked only when a value is posted: a null end passes, while 0 or 287 fails with
    /// the message.
    /// </summary>
    [Range(1, 286, ErrorMessage = "Numri i ajetit duhet të jetë mes 1 dhe 286.")]
    [Display(Name = "Deri (opsionale, max 20)")]
    public int? AyahNumberEnd { get; set; }

    [Display(Name = "Kariu")]
    public ReciterId ReciterId { get; set; } = ReciterId.Husary;

    [Required]
    [Display(Name = "Sfondi")]
    public int BackgroundAssetId { get; set; }

    [Display(Name = "Watermark")]
    public int? WatermarkAssetId { get; set; }

    [Display(Name = "End screen")]
    public int? EndScreenAssetId { get; set; }

    [Display(Name = "Pozicioni i watermark")]
    public WatermarkPosition WatermarkPosition { get; set; } = WatermarkPosition.BottomRight;

    [Display(Name = "Fonti")]
    public string FontFamily { get; set; } = "Poppins";

    [Display(Name = "Fonti arab")]
    public string ArabicFontFamily { get; set; } = "UthmanicHafs";

    [Display(Name = "Hapësira mes fjalëve")]
    public string ArabicWordSpacing { get; set; } = "Normal";

    [Display(Name = "Madhesia")]
    public string TextSizePreset { get; set; } = "Medium";

    // Tejmbivendosje për madhësitë specifike të tekstit arabik dhe shqip
    public string ArabicTextSizePreset { get; set; } = "Medium";
    public string AlbanianTextSizePreset { get; set; } = "Medium";

    [Display(Name = "Ngjyra e arabishtes")]
    public string ArabicFontColor { get; set; } = "#FFFFFF";

    [Display(Name = "Ngjyra e perkthimit")]
    public string FontColor { get; set; } = "#FFFFFF";

    [Display(Name = "Background teksti")]
    public string TextBackdrop { get; set; } = "None";

    public string ReferenceStyle { get; set; } = "Gold";

    /// <summary>
    /// Values outside 0 to 1 fail validation, and the default 0.5 is the midpoint of that range.
    /// </summary>
    [Range(0.0, 1.0)]
    [Display(Name = "Pozicioni vertikal")]
    public float TextPositionY { get; set; } = 0.5f;

    [Display(Name = "Lloji i përmbajtjes")]
    public ContentType ContentType { get; set; }

    [Display(Name = "Perkthyesi")]
    public string AlbanianEdition { get; set; } = "sq.nahi";

    [Display(Name = "Burimi i audios")]
    public AudioSourceType AudioSource { get; set; }

    public IFormFile? UploadedAudio { get; set; }

    /// <summary>
    /// Null passes, but a name longer than 120 characters fails.
    /// </summary>
    [Display(Name = "Emri i recituesit")]
    [StringLength(120)]
    public string? UploadedReciterName { get; set; }

    [Display(Name = "YouTube URL")]
    public string? YoutubeUrl { get; set; }

    [Display(Name = "Template")]
    public int? TemplateId { get; set; }
    public int? DefaultTemplateId { get; set; }
    public bool QuickGenerate { get; set; }
    public RecentRangeViewModel? ContinueSuggestion { get; set; }

    // Preset i stilit vizual
    public string VideoStylePreset { get; set; } = "EmeraldGold";
    /// <summary>
    /// These lists start empty, so a view rendered before they are filled shows no choices.
    /// </summary>
    public List<SelectListItem> ReciterOptions { get; set; } = [];
    public List<SelectListItem> TemplateOptions { get; set; } = [];
    public List<RecentRangeViewModel> RecentRanges { get; set; } = [];
}

/// <summary>
/// AyahEnd is nullable like the form's AyahNumberEnd, so a range can have a start only.
/// </summary>
public record RecentRangeViewModel(int SurahNumber, int AyahStart, int? AyahEnd);
