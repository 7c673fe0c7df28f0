using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Mvc.Rendering;

namespace Cyredex.Web.ViewModels;

/// <summary>
/// Form for a series of videos: ayahs AyahStart–AyahEnd of one surah, cut into videos of
/// AyahsPerVideo ayahs, all made from the chosen template.
/// </summary>
public class BatchCreateViewModel
{
    [Display(Name = "Template")]
    public int? TemplateId { get; set; }

    [Display(Name = "Surja")]
    public int SurahNumber { get; set; } = 1;

    [Display(Name = "Nga ajeti")]
    public int AyahStart { get; set; } = 1;

    [Display(Name = "Deri te ajeti")]
    public int AyahEnd { get; set; } = 1;

    [Display(Name = "Ajete për video")]
    public int AyahsPerVideo { get; set; } = 1;

    /// <summary>
    /// Rotates the organization's favorite backgrounds across the series instead of the template's.
    /// </summary>
    public bool RandomFavoriteBackground { get; set; }

    public List<SelectListItem> TemplateOptions { get; set; } = new();
}
