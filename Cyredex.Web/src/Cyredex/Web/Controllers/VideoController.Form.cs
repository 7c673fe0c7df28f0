/*
 * Builds the video creation form model and fills it with suggestions from the user's recent
 * requests. BuildFormAsync gathers active reciters, a background asset id and templates, all
 * scoped to the current membership's organization. PopulateRecentRangesAsync takes an existing
 * model and works from the user's latest Quran requests that are not translations. From them it
 * presets the reciter and edition, proposes the next range to continue, and lists a few recent
 * ranges.
 */
using Cyredex.Domain.Entities;
using Cyredex.Domain.Enums;
using Cyredex.Infrastructure.Services;
using Cyredex.Web.Authorization;
using Cyredex.Web.Helpers;
using Cyredex.Web.ViewModels;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.EntityFrameworkCore;
using System.Security.Claims;

namespace Cyredex.Web.Controllers
{
    public partial class VideoController : Controller
    {
        internal async Task<CreateVideoViewModel> BuildFormAsync()
        {
            // The membership lookup uses the request's abort token, so a cancelled request stops
            // it.
            var organizationId = (await _orgContext.GetMembershipAsync(HttpContext.RequestAborted)).OrganizationId;
            // Option values are the reciter's numeric Code enum, not its row id.
            var reciters = await _context.Reciters.AsNoTracking().Where(r => r.IsActive)
                .OrderBy(r => r.DisplayName)
                .Select(r => new SelectListItem(r.DisplayName, ((int)r.Code).ToString()))
                .ToListAsync();

            // Zgjidhet sfondi aktiv i organizatës; në mungesë, ai global.
            var backgroundAssetId = await _context.BackgroundAssets.AsNoTracking()
                .Where(b => b.IsActive && b.OrganizationId == organizationId)
                .OrderByDescending(b => b.Id)
                .Select(b => (int?)b.Id)
                .FirstOrDefaultAsync()
                ?? await _context.BackgroundAssets.AsNoTracking()
                    .Where(b => b.IsActive && b.UserId == null)
                    .OrderBy(b => b.Id)
                    .Select(b => (int?)b.Id)
                    .FirstOrDefaultAsync()
                ?? 0;

            // Ordering puts default templates first, then the most recently updated, so a default
            // heads the dropdown.
            var templates = await _context.VideoTemplates.AsNoTracking()
                .Where(t => t.OrganizationId == organizationId)
                .OrderByDescending(t => t.IsDefault).ThenByDescending(t => t.UpdatedAt)
                .Select(t => new { t.Id, t.Name, t.IsDefault })
                .ToListAsync();
            // This is null when the organization has no default template; if several are flagged,
            // the most recently updated one wins.
            var defaultTemplateId = templates.FirstOrDefault(t => t.IsDefault)?.Id;

            return new CreateVideoViewModel
            {
                ReciterOptions = reciters,
                BackgroundAssetId = backgroundAssetId,
                TemplateOptions = templates.Select(t => new SelectListItem(
                    t.IsDefault ? $"⭐ {t.Name}" : t.Name, t.Id.ToString())).ToList(),
                DefaultTemplateId = defaultTemplateId,
            };
        }

        private async Task PopulateRecentRangesAsync(CreateVideoViewModel vm)
        {
            var userId = User.FindFirstValue(ClaimTypes.NameIdentifier);

            // Only the 40 newest qualifying requests are read, newest first, so index 0 is the
            // latest.
            var recent = await _context.VideoRequests.AsNoTracking()
                .Where(v => v.UserId == userId && v.ContentType == ContentType.Quran && v.TranslationOfRequestId == null)
                .OrderByDescending(v => v.CreatedAt)
                .Take(40)
                .Select(v => new
                {
                    v.SurahNumber, v.AyahNumber, v.AyahNumberEnd, v.ReciterId, v.AlbanianEdition, v.AudioSource,
                })
                .ToListAsync();

            // With no history, the model keeps whatever values it already had.
            if (recent.Count == 0) return;

            // The reciter comes from the newest request sourced from EveryAyah, and only if its id
            // is positive.
            var recentDirect = recent.FirstOrDefault(v => v.AudioSource == AudioSourceType.EveryAyah);
            if (recentDirect != null && recentDirect.ReciterId > 0)
                vm.ReciterId = recentDirect.ReciterId;

            // The edition is taken from the newest request whatever its audio source, but only if
            // it is valid.
            if (QuranEditions.IsValid(recent[0].AlbanianEdition))
                vm.AlbanianEdition = recent[0].AlbanianEdition;

            var last = recent[0];
            // When NextRange returns no value, no continue suggestion is set.
            var next = QuranSurahs.NextRange(last.SurahNumber, last.AyahNumber, last.AyahNumberEnd);
            if (next.HasValue)
                vm.ContinueSuggestion = new RecentRangeViewModel(next.Value.Surah, next.Value.AyahStart, next.Value.AyahEnd);

            // The end is kept only when it exceeds the start, so 2:5–2:5 shows as 2:5. Distinct
            // runs before Take, which yields up to four newest ranges.
            vm.RecentRanges = recent
                .Select(v => new RecentRangeViewModel(v.SurahNumber, v.AyahNumber, v.AyahNumberEnd > v.AyahNumber ? v.AyahNumberEnd : null))
                .Distinct()
                .Take(4)
                .ToList();
        }
    }
}
