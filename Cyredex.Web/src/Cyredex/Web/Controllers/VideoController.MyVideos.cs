/*
 * Lists the caller's original video requests, leaving out translations, newest first, and renders
 * them on the Index view. An organization admin sees every request in their organization, and
 * anyone else sees only their own. Reciter display names and, for admins, owner emails are each
 * loaded in one extra query as lookup dictionaries that every view model receives.
 */
using System.Linq.Expressions;
using System.Security.Claims;
using Cyredex.Domain.Enums;
using Cyredex.Web.Authorization;
using Cyredex.Web.ViewModels;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;

namespace Cyredex.Web.Controllers;

public partial class VideoController : Controller
{
    public async Task<IActionResult> MyVideos()
    {
        var userId = User.FindFirstValue(ClaimTypes.NameIdentifier)!;
        var membership = await _orgContext.GetMembershipAsync(HttpContext.RequestAborted);
        // A missing membership counts as not an admin, so the user falls back to seeing only their
        // own videos.
        var orgAdmin = membership?.Role == OrgRole.OrgAdmin;

        IQueryable<Domain.Entities.VideoRequest> q =
            _context.VideoRequests.AsNoTracking().Where(v => v.TranslationOfRequestId == null);

        q = orgAdmin
            ? q.Where(v => v.OrganizationId == membership!.OrganizationId)
            : q.Where(v => v.UserId == userId);

        var videos = await q
            .OrderByDescending(v => v.CreatedAt)
            .Select(v => new
            {
                v.Id, v.ContentType, v.Status, v.OutputFilePath,
                v.SurahNumber, v.AyahNumber, v.AyahNumberEnd,
                v.CreatedAt, v.UpdatedAt,
                v.AudioSource, v.ReciterId, v.UploadedReciterName,
                v.ShareToken, v.SharedWithCollaborators, v.UserId,
            })
            .ToListAsync();

        var reciterNames = await _context.Reciters.AsNoTracking()
            .ToDictionaryAsync(r => r.Code, r => r.DisplayName);

        var ownerEmails = new Dictionary<string, string>();
        if (orgAdmin)
        {
            // Owner ids are de-duplicated so each user is fetched once; non-admins keep the empty
            // dictionary.
            var ownerIds = videos.Select(v => v.UserId)
                .Where(id => id != null).Distinct().ToList();
            ownerEmails = await _context.Users
                .Where(u => ownerIds.Contains(u.Id))
                .ToDictionaryAsync(u => u.Id!, u => u.Email!);
        }

        // Only whether a share token exists reaches the view model, not the token itself.
        var viewModels = videos.Select(v => new VideoStatusViewModel(
            v.Id, v.AudioSource, v.ReciterId, v.UploadedReciterName, reciterNames,
            v.CreatedAt, v.UpdatedAt,
            v.ContentType, v.Status, v.OutputFilePath,
            v.SurahNumber, v.AyahNumber, v.AyahNumberEnd,
            v.UserId, ownerEmails, v.SharedWithCollaborators,
            v.ShareToken is not null)).ToList();

        return View("Index", new VideoListViewModel { Videos = viewModels });
    }
}
