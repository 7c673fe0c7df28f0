/*
 * Carries one shared video's verse range, reciter and thumbnail to a translate form, along with
 * the chosen translation edition, the per-ayah rows and the watermark choices.
 */
using Microsoft.AspNetCore.Mvc.Rendering;

namespace Cyredex.Web.ViewModels;

public class CollaborateTranslateViewModel
{
    public int SourceId { get; set; }
    public int SurahNumber { get; set; }
    public int AyahNumber { get; set; }
    /// <summary>
    /// Nullable, unlike AyahNumber, so a row may have no end ayah.
    /// </summary>
    public int? AyahNumberEnd { get; set; }
    public string ReciterName { get; set; } = string.Empty;
    public string? ThumbnailPath { get; set; }
    public bool HasChunks { get; set; }

    /// <summary>
    /// Starts as "sq.nahi", so a new model has that edition selected until another is set.
    /// </summary>
    public string SelectedEdition { get; set; } = "sq.nahi";
    public List<SelectListItem> EditionOptions { get; set; } = new();
    public List<AyahTranslationRow> Ayahs { get; set; } = new();

    public int SelectedWatermarkId { get; set; }
    public List<WatermarkOption> Watermarks { get; set; } = new();
}
