/*
 * Collects an account's watermark state, its uploaded watermark and end-screen assets, and its
 * social handles for a settings view. The watermark and end-screen asset rows have the same fields
 * but are separate types, so each list binds to its own type.
 */
using System;
using System.Collections.Generic;

namespace Cyredex.Web.ViewModels;

public class SettingsViewModel
{
    public bool HasWatermark { get; set; }
    public string? WatermarkUrl { get; set; }
    /// <summary>
    /// Both asset lists start empty rather than null, so a view can enumerate them without a null
    /// check.
    /// </summary>
    public List<WatermarkAssetViewModel> Watermarks { get; set; } = new();
    public List<EndScreenAssetViewModel> EndScreens { get; set; } = new();
    public string? YoutubeHandle { get; set; }
    public string? InstagramHandle { get; set; }
    public string? TikTokHandle { get; set; }
}

public class EndScreenAssetViewModel
{
    public int Id { get; set; }
    public string DisplayName { get; set; } = string.Empty;
    public string Url { get; set; } = string.Empty;
    public string OriginalFileName { get; set; } = string.Empty;
    public DateTime CreatedAt { get; set; }
}

public class WatermarkAssetViewModel
{
    public int Id { get; set; }
    public string DisplayName { get; set; } = string.Empty;
    public string Url { get; set; } = string.Empty;
    public string OriginalFileName { get; set; } = string.Empty;
    public DateTime CreatedAt { get; set; }
}
