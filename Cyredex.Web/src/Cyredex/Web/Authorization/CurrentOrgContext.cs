/*
 * Answers which organization and role the signed-in user has by reading the NameIdentifier claim
 * and querying OrganizationMembers for the first matching row without change tracking. The
 * outcome, including null, is kept for this instance's lifetime.
 */
using System.Security.Claims;
using Cyredex.Domain.Entities;
using Cyredex.Infrastructure.Persistence;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;

namespace Cyredex.Web.Authorization;

/// <summary>
/// Resolves the authenticated user's org membership from the database.
/// The result is cached in private fields after the first lookup.
/// </summary>
public class CurrentOrgContext : ICurrentOrgContext
{
    private readonly IHttpContextAccessor _httpContextAccessor;
    private readonly AppDbContext _dbContext;
    private OrgMembership? _cached;
    /// <summary>
    /// Kept apart from _cached so that a null result also counts as resolved and is not queried
    /// again.
    /// </summary>
    private bool _resolved;

    public CurrentOrgContext(IHttpContextAccessor httpContextAccessor, AppDbContext dbContext)
    {
        _httpContextAccessor = httpContextAccessor;
        _dbContext = dbContext;
    }

    public async Task<OrgMembership?> GetMembershipAsync(CancellationToken ct = default)
    {
        if (_resolved)
            return _cached;

        var userId = _httpContextAccessor.HttpContext?.User?.FindFirstValue(ClaimTypes.NameIdentifier);
        // A missing or empty user id skips the query and leaves the result null.
        if (!string.IsNullOrEmpty(userId))
        {
            _cached = await _dbContext.OrganizationMembers
                .AsNoTracking()
                .Where(m => m.UserId == userId)
                .Select(m => new OrgMembership(m.OrganizationId, m.Role))
                .FirstOrDefaultAsync(ct);
        }

        _resolved = true;
        return _cached;
    }
}
