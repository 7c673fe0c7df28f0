/*
 * Describes a background file by category and owner (user or organization), with favorite flag,
 * tag, loop style and photo motion.
 */
using Cyredex.Domain.Enums;

namespace Cyredex.Domain.Entities;

public class BackgroundAsset
{
    public int Id { get; set; }
    public string FileName { get; set; } = string.Empty;
    public string DisplayName { get; set; } = string.Empty;
    /// <summary>
    /// No initializer, so a new asset holds 0, which is not a named BackgroundType member.
    /// </summary>
    public BackgroundType BackgroundType { get; set; }
    public bool IsActive { get; set; } = true;
    public string? UserId { get; set; }
    public int? OrganizationId { get; set; }
    public bool IsFavorite { get; set; }
    public string? Tag { get; set; }
    public BackgroundLoopStyle LoopStyle { get; set; } = BackgroundLoopStyle.Crossfade;
    public PhotoMotion PhotoMotion { get; set; } = PhotoMotion.None;
}
