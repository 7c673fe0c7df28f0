/*
 * Fills in a video request's watermark from the organization's active watermark assets when none
 * was picked, and declares a record that groups review data: phrases, audio, duration, ayah
 * markers and trim offsets.
 */
using Microsoft.EntityFrameworkCore;
using Cyredex.Domain.Entities;
using Cyredex.Domain.Enums;
using Cyredex.Web.ViewModels;

namespace Cyredex.Web.Controllers;

public partial class VideoController
{
    /// <summary>
    /// Both trim offsets default to 0.0 seconds when omitted.
    /// </summary>
    private sealed record ReviewModelData(
        List<PhraseReviewDto> Phrases,
        string AudioUrl,
        double TotalDurationSec,
        List<AyahMarkerDto> AyahMarkers,
        double AutoTrimStartSec = 0.0,
        double AutoTrimEndSec = 0.0);

    // Explicit pick wins; otherwise the org's default active asset, or its
    // only active asset when there is exactly one.
    private async Task ApplyDefaultWatermarkAsync(int organizationId, VideoRequest request)
    {
        if (request.WatermarkAssetId.HasValue) return;

        var assets = await _context.WatermarkAssets
            .AsNoTracking()
            .Where(w => w.OrganizationId == organizationId && w.IsActive)
            .Select(w => new { w.Id, w.IsDefault, w.DefaultPosition })
            .ToListAsync();

        // If several assets are flagged default, the first in query order wins; with two active
        // assets and no default, nothing is chosen.
        var chosen = assets.FirstOrDefault(w => w.IsDefault) ?? (assets.Count == 1 ? assets[0] : null);
        if (chosen is null) return;

        request.WatermarkAssetId = chosen.Id;
        // A stored position outside 0..8, such as 9, leaves the request's position unchanged.
        if (chosen.DefaultPosition is >= 0 and <= 8)
            request.WatermarkPosition = (WatermarkPosition)chosen.DefaultPosition;
    }
}
