namespace Cyredex.Domain.Entities;

/// <summary>
/// One recorded action of a member; Action holds an ActivityActions name.
/// </summary>
public class ActivityLog
{
    public int Id { get; set; }
    public int OrganizationId { get; set; }
    public string UserId { get; set; } = string.Empty;
    public string Action { get; set; } = string.Empty;
    public string? Details { get; set; }
    public DateTime CreatedAt { get; set; }
}
