/*
 * Records one request for a Mushaf-page video over an ayah range of a surah. It holds the reciter,
 * page and panel styles, translation edition, theme and bismillah or highlight choices as input,
 * then status, progress, error, output, thumbnail and subtitle paths as the job runs.
 */
using Cyredex.Domain.Enums;

namespace Cyredex.Domain.Entities;

public class MushafVideoRequest
{
    public int Id { get; set; }

    public int SurahNumber { get; set; }
    public int AyahStart { get; set; }
    public int AyahEnd { get; set; }
    public ReciterId ReciterId { get; set; }
    /// <summary>
    /// Marked null! so the compiler accepts no initializer; it reads null until a value is
    /// assigned.
    /// </summary>
    public string MushafStyle { get; set; } = null!;
    public string PanelStyle { get; set; } = null!;
    public string AlbanianEdition { get; set; } = "sq.nahi";
    public string Theme { get; set; } = "Light";
    public bool HighlightAyah { get; set; } = true;
    public bool IncludeBismillah { get; set; } = true;

    public VideoStatus Status { get; set; } = VideoStatus.Pending;
    public int ProgressPercent { get; set; }
    public string? ProgressMessage { get; set; }
    public string? ErrorMessage { get; set; }

    public string? OutputFilePath { get; set; }
    public string? ThumbnailPath { get; set; }
    public double DurationSec { get; set; }
    public string? YouTubeDescription { get; set; }
    public string? SubtitlesSrtPath { get; set; }

    public string? UserId { get; set; }
    public int? OrganizationId { get; set; }

    public DateTime CreatedAt { get; set; }
    public DateTime UpdatedAt { get; set; }
}
