/*
 * Holds what a share page needs about one request: reciter, translation edition, surah and ayah
 * range, media paths, the share link and creation time.
 */
using System;

namespace Cyredex.Web.ViewModels;

public class ShareViewModel
{
    public int RequestId { get; set; }
    public string ReciterName { get; set; } = string.Empty;
    public string AlbanianEdition { get; set; } = string.Empty;
    public string? OutputFilePath { get; set; }
    public string? ThumbnailPath { get; set; }
    public int SurahNumber { get; set; }
    public int AyahNumber { get; set; }
    public int? AyahNumberEnd { get; set; }
    public string ShareUrl { get; set; } = string.Empty;
    public DateTime CreatedAt { get; set; }
}
