/*
 * Describes a post that is either a text card or a subtitled video, produced as a photo or a
 * video. Card text, style and layout sit beside optional background and watermark assets, the
 * source details for video-based posts, output size settings and job status with result paths.
 */
using Cyredex.Domain.Enums;

namespace Cyredex.Domain.Entities;

public class TextPost
{
    public int Id { get; set; }

    public string? UserId { get; set; }
    public string? SessionId { get; set; }

    // Card content
    public PostKind Kind { get; set; } = PostKind.TextCard;
    public PostAspect Aspect { get; set; } = PostAspect.Vertical9x16;
    public string BodyText { get; set; } = string.Empty;
    public string? Attribution { get; set; }
    public string? Translator { get; set; }
    public string StyleKey { get; set; } = "Elegant";

    // Visual assets
    public PostOutputKind OutputKind { get; set; } = PostOutputKind.Photo;
    /// <summary>
    /// Nullable id paired with the BackgroundAsset object on the next line, so a post can have no
    /// background.
    /// </summary>
    public int? BackgroundAssetId { get; set; }
    public BackgroundAsset? BackgroundAsset { get; set; }
    public string? TextColor { get; set; }
    public string TextBackdrop { get; set; } = "Auto";
    public float TextPositionY { get; set; } = 0.5f;
    public float FontScale { get; set; } = 1.0f;
    public double VideoDurationSec { get; set; } = 7.0;

    // Video-source posts
    public AudioSourceType SourceType { get; set; } = AudioSourceType.UserUpload;
    public string? SourceVideoPath { get; set; }
    public string? YoutubeUrl { get; set; }
    public string SubtitleStyleKey { get; set; } = "CleanBottom";

    // Shared output settings
    public int? WatermarkAssetId { get; set; }
    public WatermarkAsset? WatermarkAsset { get; set; }
    public bool BlurredPad { get; set; } = true;
    /// <summary>
    /// Defaults to 1920, while VideoRequest and VideoTemplate default their OutputHeight to 1280.
    /// </summary>
    public int OutputHeight { get; set; } = 1920;

    // Job state
    public VideoStatus Status { get; set; } = VideoStatus.Pending;
    public string? ErrorMessage { get; set; }
    public string? OutputFilePath { get; set; }
    public string? ThumbnailPath { get; set; }
    public DateTime CreatedAt { get; set; }
    public DateTime UpdatedAt { get; set; }
}
