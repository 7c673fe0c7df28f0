using Cyredex.Domain.Entities;
using Cyredex.Domain.Enums;
using Cyredex.Infrastructure.Identity;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Cyredex.Infrastructure.Persistence;

public static class OrganizationSeeder
{
    private const string LegacyCollaboratorRole = "Collaborator";
    private const string DefaultOrgName = "Cyredex";

    /// <summary>
    /// Runs once per database: a user list that is empty or member rows that already exist make it
    /// return without changes.
    /// </summary>
    public static async Task SeedAsync(IServiceProvider rootServices)
    {
        using var scope = rootServices.CreateScope();
        var sp = scope.ServiceProvider;

        var dbContext = sp.GetRequiredService<AppDbContext>();
        var configuration = sp.GetRequiredService<IConfiguration>();

        // Idempotent guard: skip only if member rows already exist. Checking
        // OrganizationMembers rather than Organizations still seeds members when an
        // Organizations row exists but no members were ever created for it.
        if (await dbContext.OrganizationMembers.AnyAsync())
            return;

        var allUsers = await dbContext.Users.ToListAsync();
        if (allUsers.Count == 0)
            return;

        // Reuse an Organizations row if one somehow exists already (defensive, e.g.
        // a prior partial run that got interrupted between SaveChanges calls), else
        // create the default one. Either way the member-seeding below still runs —
        // it's guarded only by the OrganizationMembers check above.
        var org = await dbContext.Organizations.FirstOrDefaultAsync();
        if (org == null)
        {
            org = new Organization { Name = DefaultOrgName, CreatedAt = DateTime.UtcNow };
            dbContext.Organizations.Add(org);
            await dbContext.SaveChangesAsync();
        }

        var adminEmail = configuration["AdminEmail"];
        var adminUserId = !string.IsNullOrWhiteSpace(adminEmail)
            ? allUsers.FirstOrDefault(u =>
                string.Equals(u.Email, adminEmail, StringComparison.OrdinalIgnoreCase))?.Id
            : null;
        // With no AdminEmail configured, or none matching a user, the first user loaded becomes
        // Owner; that order is whatever the query returns.
        adminUserId ??= allUsers[0].Id;

        // Preserve any pre-existing global "Collaborator" Identity role assignments by
        // translating them into org-scoped member records; roles are otherwise left
        // completely untouched.
        var collaboratorRole = await dbContext.Roles
            .FirstOrDefaultAsync(r => r.Name == LegacyCollaboratorRole);

        var collaboratorUserIds = collaboratorRole == null
            ? new List<string>()
            : await dbContext.UserRoles
                .Where(ur => ur.RoleId == collaboratorRole.Id)
                .Select(ur => ur.UserId)
                .ToListAsync();
        var collaboratorIdSet = collaboratorUserIds.ToHashSet();

        var now = DateTime.UtcNow;
        foreach (var user in allUsers)
        {
            // Owner takes precedence, so an admin who also holds Collaborator becomes Owner, not
            // Editor.
            var orgRole = user.Id == adminUserId
                ? OrgRole.OrgAdmin
                : collaboratorIdSet.Contains(user.Id)
                    ? OrgRole.Translator
                    : OrgRole.VideoCreator;

            dbContext.OrganizationMembers.Add(new OrganizationMember
            {
                OrganizationId = org.Id,
                UserId = user.Id,
                Role = orgRole,
                CreatedAt = now
            });
        }

        // Members are saved before the bulk updates; if a later update fails, the member guard
        // skips the whole seeder on the next run.
        await dbContext.SaveChangesAsync();

        var orgId = org.Id;

        // These updates run straight against the database with no filter, so every row, including
        // ones already assigned elsewhere, moves into this organization.
        await dbContext.VideoRequests
            .ExecuteUpdateAsync(s => s.SetProperty(v => v.OrganizationId, orgId));

        await dbContext.VideoTemplates
            .ExecuteUpdateAsync(s => s.SetProperty(t => t.OrganizationId, orgId));

        await dbContext.WatermarkAssets
            .ExecuteUpdateAsync(s => s.SetProperty(w => w.OrganizationId, orgId));

        await dbContext.EndScreenAssets
            .ExecuteUpdateAsync(s => s.SetProperty(e => e.OrganizationId, orgId));

        // Only user-scoped BackgroundAssets are adopted by the org. Assets without a
        // user keep OrganizationId = null.
        await dbContext.BackgroundAssets
            .Where(b => b.UserId != null)
            .ExecuteUpdateAsync(s => s.SetProperty(b => b.OrganizationId, orgId));
    }
}
