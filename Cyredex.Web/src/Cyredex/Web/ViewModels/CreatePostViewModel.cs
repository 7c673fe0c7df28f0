/*
 * Form model for creating a post. It carries the user's choices and starts as a vertical 9:16
 * video of 7.0 seconds. It also holds the source upload or YouTube link and the option lists the
 * form renders. The three records are small immutable shapes for the background and watermark
 * pickers.
 */
using Microsoft.AspNetCore.Http;
using Cyredex.Application.PostStyles;
using Cyredex.Domain.Enums;

namespace Cyredex.Web.ViewModels;

public record WatermarkOption(int Id, string DisplayName, string Url, bool IsDefault);
public record PostBackgroundOption(int Id, string Name, string FileName, bool IsVideo);
public record PostWatermarkOption(int Id, string Name, string Url);

public class CreatePostViewModel
{
    public string? BodyText { get; set; }
    public PostKind Kind { get; set; } = PostKind.SubtitledVideo;
    public string StyleKey { get; set; } = "Elegant";
    public PostOutputKind OutputKind { get; set; } = PostOutputKind.Video;
    public PostAspect Aspect { get; set; } = PostAspect.Vertical9x16;
    public double VideoDurationSec { get; set; } = 7.0;
    public string? Attribution { get; set; }
    public string TextBackdrop { get; set; } = "Auto";
    public float FontScale { get; set; } = 1.0f;
    public string? Translator { get; set; }
    /// <summary>
    /// Nullable ids stay null when no background or watermark is posted.
    /// </summary>
    public int? BackgroundAssetId { get; set; }
    public int? WatermarkAssetId { get; set; }
    public string? TextColor { get; set; }

    public AudioSourceType SourceType { get; set; } = AudioSourceType.UserUpload;
    public IFormFile? SourceVideo { get; set; }
    public string? YoutubeUrl { get; set; }

    public string SubtitleStyleKey { get; set; } = "CleanBottom";

    public bool BlurredPad { get; set; } = true;

    /// <summary>
    /// Style lists start as the catalogs' full lists, so the form offers every style without the
    /// caller filling them in. Backgrounds and watermarks start empty instead.
    /// </summary>
    public IReadOnlyList<PostStyleDef> Styles { get; set; } = PostStyleCatalog.All;
    public IReadOnlyList<PostSubtitleStyleDef> SubtitleStyles { get; set; } = PostSubtitleStyleCatalog.All;
    public List<PostBackgroundOption> Backgrounds { get; set; } = [];
    public List<PostWatermarkOption> Watermarks { get; set; } = [];
}
