using Cyredex.Domain.Enums;

namespace Cyredex.Domain.Entities;

/// <summary>
/// Display name of a built-in reciter, keyed by its ReciterId code.
/// </summary>
public class Reciter
{
    public int Id { get; set; }
    public ReciterId Code { get; set; }
    public string DisplayName { get; set; } = string.Empty;
    public bool IsActive { get; set; } = true;
}
