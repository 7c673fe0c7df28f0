namespace Cyredex.Domain.Entities;

/// <summary>
/// A clip or image uploaded to close a video.
/// </summary>
public class EndScreenAsset
{
    public int Id { get; set; }
    public string UserId { get; set; } = string.Empty;
    public int? OrganizationId { get; set; }
    public string FileName { get; set; } = string.Empty;
    public string OriginalFileName { get; set; } = string.Empty;
    public string DisplayName { get; set; } = string.Empty;
    public bool IsActive { get; set; } = true;
    public DateTime CreatedAt { get; set; }
}
