using Cyredex.Domain.Enums;

namespace Cyredex.Domain.Entities;

public class OrganizationMember
{
    public int Id { get; set; }
    public int OrganizationId { get; set; }
    public string UserId { get; set; } = string.Empty;
    public OrgRole Role { get; set; }
    public DateTime CreatedAt { get; set; }
}
