using Microsoft.AspNetCore.Authorization;

namespace Cyredex.Web.Authorization;

/// <summary>
/// Authorization requirement that checks the current user's org role.
/// </summary>
public class OrgRoleRequirement : IAuthorizationRequirement
{
    /// <summary>
    /// An empty role list means no user ever passes this requirement.
    /// </summary>
    public OrgRoleRequirement(params Domain.Enums.OrgRole[] allowedRoles)
    {
        AllowedRoles = allowedRoles;
    }

    public Domain.Enums.OrgRole[] AllowedRoles { get; }
}

/// <summary>
/// Handles OrgRoleRequirement authorization checks by resolving
/// the user's membership from the database via ICurrentOrgContext.
/// </summary>
public class OrgRoleAuthorizationHandler : AuthorizationHandler<OrgRoleRequirement>
{
    private readonly ICurrentOrgContext _orgContext;

    public OrgRoleAuthorizationHandler(ICurrentOrgContext orgContext)
    {
        _orgContext = orgContext;
    }

    protected override async Task HandleRequirementAsync(
        AuthorizationHandlerContext context,
        OrgRoleRequirement requirement)
    {
        // Takes no cancellation token, so this lookup ignores request abort; later callers reuse
        // the cached result.
        var membership = await _orgContext.GetMembershipAsync();
        // Leaves the requirement unmet rather than failing, so other handlers can still succeed
        // it; no membership never matches any role.
        if (membership is not null && requirement.AllowedRoles.Contains(membership.Role))
        {
            context.Succeed(requirement);
        }
    }
}
