/*
 * Form model for a mushaf-style video request. Its starting values are surah 18 from ayah 1,
 * reciter Husary and a light theme, with highlighting and bismillah both on.
 */
using Microsoft.AspNetCore.Mvc.Rendering;
using Cyredex.Domain.Enums;

namespace Cyredex.Web.ViewModels;

public class MushafCreateViewModel
{
    public int SurahNumber { get; set; } = 18;
    public int AyahStart { get; set; } = 1;
    /// <summary>
    /// No default, so the end stays null unless posted.
    /// </summary>
    public int? AyahEnd { get; set; }
    public ReciterId ReciterId { get; set; } = ReciterId.Husary;
    public string AlbanianEdition { get; set; } = "sq.nahi";
    public string Theme { get; set; } = "Light";
    public string MushafStyle { get; set; } = "Image1441";
    public string PanelStyle { get; set; } = "Rere";
    public bool HighlightAyah { get; set; } = true;
    public bool IncludeBismillah { get; set; } = true;
    public List<SelectListItem> ReciterOptions { get; set; } = [];
}
