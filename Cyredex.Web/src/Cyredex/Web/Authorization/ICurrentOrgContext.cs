namespace Cyredex.Web.Authorization;

/// <summary>
/// Provides the current user's org membership, queried from the database.
/// </summary>
public interface ICurrentOrgContext
{
    /// <summary>
    /// May return null when the user is unauthenticated or has no organization.
    /// </summary>
    Task<OrgMembership?> GetMembershipAsync(CancellationToken ct = default);
}
