using System.Globalization;
using System.Text;
using Cyredex.Domain.Enums;

namespace Cyredex.Web.Helpers;

/// <summary>
/// Slugs, public addresses and QR card labels for the items of the public site.
/// </summary>
public static class SiteContent
{
    /// <summary>
    /// Lowercase latin slug: accents are dropped ("ë" → "e", "ç" → "c"), every other run of
    /// non-alphanumerics becomes one dash. A title with no latin letters or digits gives
    /// "permbajtje", so the slug is never empty.
    /// </summary>
    public static string Slugify(string text)
    {
        var sb = new StringBuilder();
        foreach (var ch in text.Normalize(NormalizationForm.FormD).ToLowerInvariant())
        {
            if (CharUnicodeInfo.GetUnicodeCategory(ch) == UnicodeCategory.NonSpacingMark)
                continue;
            if (ch is >= 'a' and <= 'z' or >= '0' and <= '9')
                sb.Append(ch);
            else if (sb.Length > 0 && sb[^1] != '-')
                sb.Append('-');
        }

        var slug = sb.ToString().TrimEnd('-');
        return slug.Length > 0 ? slug : "permbajtje";
    }

    /// <summary>
    /// Site-relative path of the item's public page, as routed by SiteController.
    /// </summary>
    public static string QrTargetUrl(SiteItemKind kind, string slug) => kind switch
    {
        SiteItemKind.Video => $"/videot/{slug}",
        SiteItemKind.Book => $"/libra/{slug}",
        _ => $"/shkrime/{slug}",
    };

    public static string KindLabel(SiteItemKind kind) => kind switch
    {
        SiteItemKind.Video => "Video",
        SiteItemKind.Book => "Libër",
        _ => "Shkrim",
    };

    public static string QrCallToAction(SiteItemKind kind) => kind switch
    {
        SiteItemKind.Video => "Skano për ta parë videon",
        SiteItemKind.Book => "Skano për ta lexuar librin",
        _ => "Skano për ta lexuar shkrimin",
    };
}
