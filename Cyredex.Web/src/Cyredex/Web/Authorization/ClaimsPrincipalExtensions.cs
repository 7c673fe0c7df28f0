using System.Security.Claims;

namespace Cyredex.Web.Authorization;

public static class ClaimsPrincipalExtensions
{
    /// <summary>
    /// Claim whose value is the id of an organization the user is super admin of; the user may hold
    /// several.
    /// </summary>
    internal const string OrgSuperAdminClaimType = "org_super_admin";

    public static string? GetUserId(this ClaimsPrincipal user)
        => user.FindFirstValue(ClaimTypes.NameIdentifier);

    /// <summary>
    /// True when the user carries an org super admin claim for <paramref name="orgId"/>; always false
    /// without a current organization.
    /// </summary>
    public static bool IsOrgSuperAdmin(this ClaimsPrincipal user, int? orgId)
        => orgId is { } id && user.HasClaim(OrgSuperAdminClaimType, id.ToString());
}
