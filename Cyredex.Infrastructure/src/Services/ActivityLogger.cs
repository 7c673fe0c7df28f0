/*
 * Writes a user action as an activity log row tied to the organization found through the user's
 * membership. Users without any membership are silently not logged.
 */
using Cyredex.Application.Interfaces;
using Cyredex.Domain.Entities;
using Cyredex.Infrastructure.Persistence;
using Microsoft.EntityFrameworkCore;

namespace Cyredex.Infrastructure.Services;

public class ActivityLogger : IActivityLogger
{
    private readonly AppDbContext _dbContext;

    public ActivityLogger(AppDbContext dbContext)
    {
        _dbContext = dbContext;
    }

    public async Task LogAsync(string userId, string action, string details, CancellationToken ct)
    {
        // The nullable projection makes "no membership" come back as null instead of 0. With
        // several memberships, whichever row the unordered query returns first is used.
        var orgId = await _dbContext.OrganizationMembers
            .AsNoTracking() // Optimization: Read-Only
            .Where(m => m.UserId == userId)
            .Select(m => (int?)m.OrganizationId)
            .FirstOrDefaultAsync(ct);

        if (orgId is null)
            return;

        _dbContext.ActivityLogs.Add(new ActivityLog
        {
            OrganizationId = orgId.Value,
            UserId = userId,
            Action = action,
            Details = details,
            CreatedAt = DateTime.UtcNow
        });
        await _dbContext.SaveChangesAsync(ct);
    }
}
