using Microsoft.AspNetCore.Mvc.Rendering;

namespace Cyredex.Web.Helpers;

/// <summary>
/// The Albanian translation editions a video can use, keyed as stored in AlbanianEdition.
/// </summary>
public static class QuranEditions
{
    private static readonly (string Key, string Label)[] Editions =
    {
        ("sq.nahi", "Hasan Efendi Nahi"),
        ("sq.ahmeti", "Sherif Ahmeti"),
        ("sq.mehdiu", "Feti Mehdiu"),
    };

    public static bool IsValid(string? edition)
        => edition is not null && Editions.Any(e => e.Key == edition);

    /// <summary>
    /// One option per edition, in the order above, with <paramref name="selected"/> marked.
    /// </summary>
    public static List<SelectListItem> GetSelectList(string selected)
        => Editions.Select(e => new SelectListItem(e.Label, e.Key, e.Key == selected)).ToList();

    /// <summary>
    /// The translator's name, or the key itself for an unknown edition.
    /// </summary>
    public static string LabelFor(string edition)
        => Editions.FirstOrDefault(e => e.Key == edition).Label ?? edition;
}
