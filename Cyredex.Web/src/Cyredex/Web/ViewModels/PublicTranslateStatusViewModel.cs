/*
 * Carries the state of one public translation request for a status view: its access token, surah
 * and ayah range, video status, output and thumbnail paths, and language label.
 */
using Cyredex.Domain.Enums;

namespace Cyredex.Web.ViewModels;

public class PublicTranslateStatusViewModel
{
    public int RequestId { get; set; }
    public string Token { get; set; } = string.Empty;
    public int SurahNumber { get; set; }
    public int AyahNumber { get; set; }
    public int? AyahNumberEnd { get; set; }
    public VideoStatus Status { get; set; }
    public string? OutputFilePath { get; set; }
    public string? ThumbnailPath { get; set; }
    public string LanguageLabel { get; set; } = string.Empty;
}
