/*
 * Gathers one organization's active background, watermark and end-screen assets as view models
 * with relative URLs and bundles them into a ReviewChoicesData. It also checks whether the current
 * user holds the OrgAdmin role. Both helpers read through controller fields: _orgContext for
 * membership and _context for the asset tables.
 */
using Cyredex.Domain.Enums;
using Cyredex.Web.ViewModels;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;

namespace Cyredex.Web.Controllers;

public partial class VideoController : Controller
{
    private async Task<bool> IsCurrentUserOrgAdminAsync()
    {
        var membership = await _orgContext.GetMembershipAsync(HttpContext.RequestAborted);
        // A null membership compares unequal to OrgAdmin, so a user with no membership gets false
        // rather than an exception.
        return membership?.Role == Cyredex.Domain.Enums.OrgRole.OrgAdmin;
    }

    private async Task<ReviewChoicesData> LoadReviewChoicesAsync(int organizationId)
    {
        // Only five columns are fetched. The URL and IsVideo flag are computed afterwards, in
        // memory, from FileName.
        var backgrounds = await _context.BackgroundAssets
            .AsNoTracking()
            .Where(b => b.IsActive && b.OrganizationId == organizationId)
            .OrderByDescending(b => b.Id)
            .Select(b => new { b.Id, b.DisplayName, b.FileName, b.IsFavorite, b.Tag })
            .ToListAsync();
        var backgroundChoices = backgrounds.Select(b => new BackgroundChoiceViewModel
        {
            Id = b.Id,
            DisplayName = b.DisplayName,
            VideoUrl = $"/backgrounds/{b.FileName}",
            IsVideo = b.FileName.EndsWith(".mp4", StringComparison.OrdinalIgnoreCase)
                   || b.FileName.EndsWith(".webm", StringComparison.OrdinalIgnoreCase),
            IsFavorite = b.IsFavorite,
            Tag = b.Tag
        }).OrderByDescending(b => b.Id).ToList();

        var watermarkChoices = await _context.WatermarkAssets
            .AsNoTracking()
            .Where(w => w.OrganizationId == organizationId && w.IsActive)
            .OrderByDescending(w => w.CreatedAt)
            .Select(w => new WatermarkChoiceViewModel
            {
                Id = w.Id,
                DisplayName = w.DisplayName,
                ImageUrl = $"/assets/watermarks/{w.UserId}/{w.FileName}",
                IsDefault = w.IsDefault
            })
            .ToListAsync();

        var endScreenChoices = await _context.EndScreenAssets
            .AsNoTracking()
            .Where(e => e.OrganizationId == organizationId && e.IsActive)
            .OrderByDescending(e => e.CreatedAt)
            .Select(e => new EndScreenChoiceViewModel
            {
                Id = e.Id, DisplayName = e.DisplayName,
                ImageUrl = $"/assets/end-screens/{e.UserId}/{e.FileName}"
            })
            .ToListAsync();

        return new ReviewChoicesData(backgroundChoices, watermarkChoices, endScreenChoices);
    }
}
