/*
 * Lets an organization admin list, add, remove and re-role the members of the organization tied to
 * the current request, and page through that organization's activity log. Each action first
 * resolves the caller's membership through ICurrentOrgContext and returns 404 when there is none,
 * so every query is scoped to that OrganizationId. Form posts that fail re-render the Members view
 * from BuildViewModelAsync, while successes set a TempData message and redirect back to Members.
 * Removal and demotion go through IsLastOrgAdminAsync so an organization keeps at least one
 * OrgAdmin, and each successful change is recorded through IActivityLogger with the acting user's
 * id.
 */
using EntityFrameworkQueryableExtensions = Microsoft.EntityFrameworkCore.EntityFrameworkQueryableExtensions;
using Cyredex.Application.Interfaces;
using Cyredex.Domain.Entities;
using Cyredex.Infrastructure.Identity;
using Cyredex.Infrastructure.Persistence;
using Cyredex.Web.Authorization;
using Cyredex.Web.ViewModels;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;

namespace Cyredex.Web.Controllers;

/// <summary>
/// Every action in this controller requires the RequireOrgAdmin policy, including the read-only
/// Members and Activity pages.
/// </summary>
[Authorize(Policy = "RequireOrgAdmin")]
public class OrganizationController : Controller
{
    /// <summary>
    /// Rows per Activity page: with 120 log entries TotalPages is ceil(120/50) = 3, and page 3
    /// holds the last 20.
    /// </summary>
    private const int ActivityPageSize = 50;

    private readonly UserManager<ApplicationUser> _users;
    private readonly AppDbContext _db;
    private readonly ICurrentOrgContext _orgContext;
    private readonly IActivityLogger _activity;

    public OrganizationController(
        UserManager<ApplicationUser> userManager,
        AppDbContext dbContext,
        ICurrentOrgContext orgContext,
        IActivityLogger activityLogger)
    {
        _users = userManager;
        _db = dbContext;
        _orgContext = orgContext;
        _activity = activityLogger;
    }

    [HttpGet]
    public async Task<IActionResult> Members()
    {
        var membership = await _orgContext.GetMembershipAsync(HttpContext.RequestAborted);
        if (membership is null) return NotFound();

        var vm = await BuildViewModelAsync(membership.OrganizationId);
        return View(vm);
    }

    [HttpPost]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> AddMember(OrganizationMembersViewModel model)
    {
        var membership = await _orgContext.GetMembershipAsync(HttpContext.RequestAborted);
        if (membership is null) return NotFound();

        if (!ModelState.IsValid)
        {
            // Passing the posted model keeps the typed email and role in the form; the password is
            // not carried back.
            var vmInvalid = await BuildViewModelAsync(membership.OrganizationId, model);
            return View(nameof(Members), vmInvalid);
        }

        // The lookup covers all users, not just this organization, because the email also becomes
        // the UserName.
        var existing = await _users.FindByEmailAsync(model.NewEmail);
        if (existing is not null)
        {
            ModelState.AddModelError(string.Empty, "Ky email është tashmë i regjistruar.");
            var vmDup = await BuildViewModelAsync(membership.OrganizationId, model);
            return View(nameof(Members), vmDup);
        }

        // EmailConfirmed is set so the account can be used at once without a confirmation step.
        var user = new ApplicationUser
        {
            UserName = model.NewEmail,
            Email = model.NewEmail,
            EmailConfirmed = true
        };

        // Identity validates the password here; each failure becomes a model-level error shown
        // above the form.
        var createResult = await _users.CreateAsync(user, model.NewPassword);
        if (!createResult.Succeeded)
        {
            foreach (var error in createResult.Errors)
                ModelState.AddModelError(string.Empty, error.Description);
            var vmFail = await BuildViewModelAsync(membership.OrganizationId, model);
            return View(nameof(Members), vmFail);
        }

        // The membership row is added only after CreateAsync succeeds, because it needs the new
        // user's Id.
        _db.OrganizationMembers.Add(new OrganizationMember
        {
            OrganizationId = membership.OrganizationId,
            UserId = user.Id,
            Role = model.NewRole,
            CreatedAt = DateTime.UtcNow
        });
        await _db.SaveChangesAsync();

        // The actor is the NameIdentifier claim of the signed-in admin, or an empty string if the
        // claim is absent.
        var actorId = User.FindFirst(System.Security.Claims.ClaimTypes.NameIdentifier)?.Value ?? string.Empty;
        await _activity.LogAsync(actorId, "MemberInvited", $"{model.NewEmail} ({model.NewRole})",
            HttpContext.RequestAborted);

        TempData["Success"] = $"Anëtari {model.NewEmail} u krijua.";
        return RedirectToAction(nameof(Members));
    }

    [HttpPost]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> RemoveMember(int membershipId)
    {
        var membership = await _orgContext.GetMembershipAsync(HttpContext.RequestAborted);
        if (membership is null) return NotFound();

        // Matching on OrganizationId as well means a membership id from another organization
        // behaves as not found and just redirects.
        var target = await _db.OrganizationMembers
            .FirstOrDefaultAsync(m => m.Id == membershipId && m.OrganizationId == membership.OrganizationId);
        if (target is null) return RedirectToAction(nameof(Members));

        // The last-admin check runs only when the target is an OrgAdmin; removing any other role
        // skips it.
        if (target.Role == Domain.Enums.OrgRole.OrgAdmin && await IsLastOrgAdminAsync(membership.OrganizationId, target.Id))
        {
            TempData["Error"] = "Nuk mund të hiqet i vetmi Admin kryesor i organizatës.";
            return RedirectToAction(nameof(Members));
        }

        // The user is loaded before the row is removed so its email is still available for
        // deletion and for the log.
        var user = await _users.FindByIdAsync(target.UserId);

        _db.OrganizationMembers.Remove(target);
        await _db.SaveChangesAsync();

        // Removal deletes the Identity account itself after the membership row is saved; if no
        // user is found, only the row goes.
        if (user is not null)
            await _users.DeleteAsync(user);

        var actorId = User.FindFirst(System.Security.Claims.ClaimTypes.NameIdentifier)?.Value ?? string.Empty;
        await _activity.LogAsync(actorId, "MemberRemoved", user?.Email ?? target.UserId,
            HttpContext.RequestAborted);

        TempData["Success"] = "Anëtari u fshi.";
        return RedirectToAction(nameof(Members));
    }

    [HttpPost]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> ChangeRole(int membershipId, Domain.Enums.OrgRole role)
    {
        var membership = await _orgContext.GetMembershipAsync(HttpContext.RequestAborted);
        if (membership is null) return NotFound();

        var target = await _db.OrganizationMembers
            .FirstOrDefaultAsync(m => m.Id == membershipId && m.OrganizationId == membership.OrganizationId);
        if (target is null) return RedirectToAction(nameof(Members));

        // Only demoting an OrgAdmin is guarded: OrgAdmin to OrgAdmin, or any role to OrgAdmin,
        // always proceeds.
        if (target.Role == Domain.Enums.OrgRole.OrgAdmin && role != Domain.Enums.OrgRole.OrgAdmin &&
            await IsLastOrgAdminAsync(membership.OrganizationId, target.Id))
        {
            TempData["Error"] = "Nuk mund t'i hiqet roli i vetmit Admin kryesor.";
            return RedirectToAction(nameof(Members));
        }

        // The previous role is kept so the log entry can read as old role → new role.
        var oldRole = target.Role;
        target.Role = role;
        await _db.SaveChangesAsync();

        var user = await _users.FindByIdAsync(target.UserId);
        var actorId = User.FindFirst(System.Security.Claims.ClaimTypes.NameIdentifier)?.Value ?? string.Empty;
        await _activity.LogAsync(actorId, "MemberRoleChanged",
            $"{user?.Email ?? target.UserId}: {oldRole} → {role}", HttpContext.RequestAborted);

        TempData["Success"] = "Roli u ndryshua.";
        return RedirectToAction(nameof(Members));
    }

    [HttpGet]
    public async Task<IActionResult> Activity(int page = 1)
    {
        var membership = await _orgContext.GetMembershipAsync(HttpContext.RequestAborted);
        if (membership is null) return NotFound();

        // Pages below 1 are clamped to 1; a page past the end yields an empty list rather than an
        // error.
        page = Math.Max(1, page);

        // Newest entries come first; the same query feeds both the total count and the page slice.
        var q = _db.ActivityLogs.AsNoTracking()
            .Where(a => a.OrganizationId == membership.OrganizationId)
            .OrderByDescending(a => a.CreatedAt);

        var total = await EntityFrameworkQueryableExtensions.CountAsync(q);
        var entries = await EntityFrameworkQueryableExtensions.ToListAsync(q.Skip((page - 1) * ActivityPageSize).Take(ActivityPageSize));

        // Emails are fetched only for users on this page; a user without an email shows its id
        // instead.
        var userIds = entries.Select(e => e.UserId).Distinct().ToList();
        var emails = await _db.Users.Where(u => userIds.Contains(u.Id))
            .Select(u => new { u.Id, u.Email })
            .ToDictionaryAsync(u => u.Id, u => u.Email ?? u.Id);

        ViewBag.Page = page;
        // ceil keeps a partial last page: 101 entries give 3 pages, and zero entries give 0.
        ViewBag.TotalPages = (int)Math.Ceiling(total / (double)ActivityPageSize);
        ViewBag.Emails = emails;

        return View(entries);
    }

    /// <summary>
    /// Counts OrgAdmins in the organization other than the given membership and reports true when
    /// there are none; with admins A and B, excluding A leaves 1, so A may be removed.
    /// </summary>
    private async Task<bool> IsLastOrgAdminAsync(int organizationId, int excludingMembershipId)
    {
        var otherAdminCount = await _db.OrganizationMembers.CountAsync(
            m => m.OrganizationId == organizationId &&
                 m.Role == Domain.Enums.OrgRole.OrgAdmin &&
                 m.Id != excludingMembershipId);
        return otherAdminCount == 0;
    }

    private async Task<OrganizationMembersViewModel> BuildViewModelAsync(int organizationId,
        OrganizationMembersViewModel? form = null)
    {
        // A missing organization yields an empty OrganizationName rather than an error.
        var org = await EntityFrameworkQueryableExtensions.FirstOrDefaultAsync(_db.Organizations.AsNoTracking(),
            o => o.Id == organizationId);

        var members = await EntityFrameworkQueryableExtensions.ToListAsync(_db.OrganizationMembers.AsNoTracking()
            .Where(m => m.OrganizationId == organizationId));

        var userIds = members.Select(m => m.UserId).ToList();
        var emails = await _db.Users.Where(u => userIds.Contains(u.Id))
            .Select(u => new { u.Id, u.Email })
            .ToDictionaryAsync(u => u.Id, u => u.Email ?? u.Id);

        // Members are ordered by the numeric order of their role, then by email (or id when there
        // is no email); without a form, NewRole defaults to VideoCreator.
        return new OrganizationMembersViewModel
        {
            OrganizationName = org?.Name ?? string.Empty,
            Members = members
                .OrderBy(m => m.Role).ThenBy(m => emails.GetValueOrDefault(m.UserId, m.UserId))
                .Select(m => new MemberRow(m.Id, m.UserId, emails.GetValueOrDefault(m.UserId, m.UserId), m.Role))
                .ToList(),
            NewEmail = form?.NewEmail ?? string.Empty,
            NewRole = form?.NewRole ?? Domain.Enums.OrgRole.VideoCreator
        };
    }
}
