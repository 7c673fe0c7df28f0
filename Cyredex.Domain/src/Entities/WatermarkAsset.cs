namespace Cyredex.Domain.Entities;

/// <summary>
/// A logo uploaded for stamping on videos and posts; DefaultPosition holds a WatermarkPosition
/// value from 0 to 8.
/// </summary>
public class WatermarkAsset
{
    public int Id { get; set; }
    public string UserId { get; set; } = string.Empty;
    public int? OrganizationId { get; set; }
    public string FileName { get; set; } = string.Empty;
    public string OriginalFileName { get; set; } = string.Empty;
    public string DisplayName { get; set; } = string.Empty;
    public bool IsActive { get; set; } = true;
    public bool IsDefault { get; set; }
    public int DefaultPosition { get; set; }
    public DateTime CreatedAt { get; set; }
}
