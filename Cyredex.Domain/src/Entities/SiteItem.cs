using Cyredex.Domain.Enums;

namespace Cyredex.Domain.Entities;

/// <summary>
/// An article, video or book shown on the public site under its slug.
/// </summary>
public class SiteItem
{
    public int Id { get; set; }
    public SiteItemKind Kind { get; set; }
    public int OrganizationId { get; set; }
    public string? CreatedByUserId { get; set; }
    public string Slug { get; set; } = string.Empty;
    public string Title { get; set; } = string.Empty;
    public string? Summary { get; set; }
    public string? Body { get; set; }
    public string? Author { get; set; }
    public string? CoverPath { get; set; }
    public string? MediaPath { get; set; }
    public bool IsPublished { get; set; }
    public bool IsFeatured { get; set; }
    public bool AllowDownload { get; set; }
    public int? SourceVideoRequestId { get; set; }
    public int? SourceTextPostId { get; set; }
    public DateTime? PublishedAt { get; set; }
    public int ViewCount { get; set; }
    public DateTime CreatedAt { get; set; }
    public DateTime UpdatedAt { get; set; }
}
