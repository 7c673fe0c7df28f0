using System.Collections.Generic;
using Microsoft.AspNetCore.Mvc.Rendering;

namespace Cyredex.Web.ViewModels;

/// <summary>
/// Public translation page for one shared recitation, reached by token; AyahNumberEnd is null when
/// a single ayah is shown.
/// </summary>
public class PublicTranslateViewModel
{
    public string Token { get; set; } = string.Empty;
    public int SurahNumber { get; set; }
    public int AyahNumber { get; set; }
    public int? AyahNumberEnd { get; set; }
    public string ReciterName { get; set; } = string.Empty;
    /// <summary>
    /// Defaults to the Albanian edition so a page without an explicit choice shows Albanian text.
    /// </summary>
    public string SelectedEdition { get; set; } = "sq.nahi";

    /// <summary>
    /// Edition choices — Albanian first (default), then any other supported
    /// language. The URL preserves the slot; only the text source changes.
    /// </summary>
    public List<SelectListItem> EditionOptions { get; set; } = new();

    /// <summary>One row per displayed phrase chunk — Arabic, the Albanian translation, and the timing.</summary>
    public List<AyahTranslationRow> Ayahs { get; set; } = new();
    public string? ThumbnailPath { get; set; }
    /// <summary>
    /// Reports whether phrase chunks exist for this recitation, kept apart from whether the Ayahs
    /// list is empty.
    /// </summary>
    public bool HasChunks { get; set; }
}

/// <summary>
/// PhraseIndex orders chunks within one ayah, so a single ayah can span several rows.
/// </summary>
public class AyahTranslationRow
{
    public int AyahNumber { get; set; }
    public int PhraseIndex { get; set; }
    public string Arabic { get; set; } = string.Empty;
    /// <summary>Albanian translation split into chunks roughly aligned with the Arabic phrase chunks.</summary>
    public string Translation { get; set; } = string.Empty;
}
