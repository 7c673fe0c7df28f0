using System.Security.Claims;
using Cyredex.Domain.Enums;
using Cyredex.Infrastructure.Identity;
using Cyredex.Infrastructure.Persistence;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;

namespace Cyredex.Web.Authorization;

/// <summary>
/// Builds the signed-in user's claims, for the desktop start and the password sign-in alike, and
/// adds the org super admin claim that <see cref="ClaimsPrincipalExtensions.IsOrgSuperAdmin"/> reads
/// for each organization whose owner (<see cref="OrgRole.OrgAdmin"/>) the user is.
/// </summary>
public class OrgClaimsPrincipalFactory : UserClaimsPrincipalFactory<ApplicationUser, IdentityRole>
{
    private readonly AppDbContext _dbContext;

    public OrgClaimsPrincipalFactory(
        UserManager<ApplicationUser> userManager,
        RoleManager<IdentityRole> roleManager,
        IOptions<IdentityOptions> options,
        AppDbContext dbContext)
        : base(userManager, roleManager, options)
    {
        _dbContext = dbContext;
    }

    protected override async Task<ClaimsIdentity> GenerateClaimsAsync(ApplicationUser user)
    {
        var identity = await base.GenerateClaimsAsync(user);
        var ownedOrgIds = await _dbContext.OrganizationMembers.AsNoTracking()
            .Where(m => m.UserId == user.Id && m.Role == OrgRole.OrgAdmin)
            .Select(m => m.OrganizationId)
            .ToListAsync();
        foreach (var orgId in ownedOrgIds)
            identity.AddClaim(new Claim(ClaimsPrincipalExtensions.OrgSuperAdminClaimType, orgId.ToString()));
        return identity;
    }
}
