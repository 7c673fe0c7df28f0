/*
 * Creates new video generation requests from saved settings and queues them for rendering. Batch
 * splits an ayah range into fixed-size chunks and builds one request per chunk from an
 * organization template through ApplyTemplateAsync, optionally rotating shuffled favorite
 * backgrounds. It saves all requests at once, then enqueues one background job per saved id.
 * Duplicate copies an owned request as a queued draft and opens its review page without enqueuing
 * anything. ContinueNext copies the visual settings onto the next Quran range, checks generation
 * limits and enqueues that single request right away.
 */
using Cyredex.Application.Interfaces;
using Cyredex.Domain.Entities;
using Cyredex.Domain.Enums;
using Cyredex.Infrastructure.Jobs;
using Cyredex.Infrastructure.Persistence;
using Cyredex.Web.Authorization;
using Cyredex.Web.Helpers;
using Cyredex.Web.ViewModels;
using Hangfire;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Configuration;
using System.Security.Claims;
using System.Security.Cryptography;

namespace Cyredex.Web.Controllers;

public partial class VideoController : Controller
{
    // ==================== BATCH (SERI VIDEOSH) ====================

    [HttpPost]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> Batch(BatchCreateViewModel model)
    {
        // May be null; later calls fall back to an empty string for logging.
        var userId = User.FindFirstValue(ClaimTypes.NameIdentifier);
        // The null-forgiving operator assumes the caller has a membership; a null result throws
        // here instead of producing a validation error.
        var orgId = (await _orgContext.GetMembershipAsync(HttpContext.RequestAborted))!.OrganizationId;

        // Errors are collected in ModelState instead of returning early, so the form can show
        // every problem at once.
        if (model.AyahEnd < model.AyahStart)
        {
            ModelState.AddModelError(nameof(model.AyahEnd),
                "Ajeti i fundit duhet të jetë ≥ ajetin e parë.");
        }

        // The lookup is scoped to the caller's organization, so a template id from another
        // organization behaves like a missing one.
        var template = model.TemplateId is { } tId
            ? await _context.VideoTemplates.AsNoTracking()
                .FirstOrDefaultAsync(t => t.Id == tId && t.OrganizationId == orgId)
            : null;
        if (template == null)
            ModelState.AddModelError(nameof(model.TemplateId), "Template-i nuk u gjet — ruaj një nga faqja e editimit.");

        // Example: ayahs 1 to 10 at 3 per video gives ceil(10 / 3.0) = 4 videos.
        var videoCount = (int)Math.Ceiling((model.AyahEnd - model.AyahStart + 1) / (double)model.AyahsPerVideo);

        // Kap serie hode: maksimumi i lejuar u kufizua që të mos bllokohet lart worker-i local.
        var maxAllowed = MaxBatchVideos;
        // Admins keep the fixed MaxBatchVideos cap. Other users may only fill their free job
        // slots, counted across all their requests by UserId.
        if (!await IsAdminUserAsync())
        {
            var maxActive = _config.GetValue<int>("Limits:MaxActiveJobsPerUser", 3);
            var active = await _context.VideoRequests.CountAsync(v =>
                v.UserId == userId && (v.Status == VideoStatus.Queued || v.Status == VideoStatus.Processing));
            // Example: limit 3 with 1 active job allows 2; with 4 active, Math.Max clamps the
            // result to 0 instead of going negative.
            maxAllowed = Math.Max(0, maxActive - active);
        }
        if (videoCount > maxAllowed)
        {
            ModelState.AddModelError(nameof(model.AyahEnd),
                $"Seria do të krijonte {videoCount} video — maksimumi i lejuar tani është {maxAllowed}.");
        }

        // The posted model carries no dropdown items, so the options are rebuilt and only the
        // posted values are copied back.
        if (!ModelState.IsValid)
        {
            var viewModel = await BuildBatchViewModelAsync();
            viewModel.TemplateId = model.TemplateId;
            viewModel.SurahNumber = model.SurahNumber;
            viewModel.AyahStart = model.AyahStart;
            viewModel.AyahEnd = model.AyahEnd;
            viewModel.AyahsPerVideo = model.AyahsPerVideo;
            return View(viewModel);
        }

        // Fondi: template-i, ose "të preferuarit" në rotacion.
        var rotationBgIds = new List<int>();
        // Favorite active backgrounds are used first; if there are none, every active background
        // of the organization is used.
        if (model.RandomFavoriteBackground)
        {
            rotationBgIds = await _context.BackgroundAssets.AsNoTracking()
                .Where(b => b.IsActive && b.OrganizationId == orgId && b.IsFavorite)
                .Select(b => b.Id)
                .ToListAsync();
            if (rotationBgIds.Count == 0) // fallback: çdo fon aktiv i organizatës
            {
                rotationBgIds = await _context.BackgroundAssets.AsNoTracking()
                    .Where(b => b.IsActive && b.OrganizationId == orgId)
                    .Select(b => b.Id)
                    .ToListAsync();
            }
            // A Fisher–Yates shuffle gives the rotation a random start and order for each batch.
            for (int i = rotationBgIds.Count - 1; i > 0; i--)
            {
                var j = Random.Shared.Next(i + 1);
                (rotationBgIds[i], rotationBgIds[j]) = (rotationBgIds[j], rotationBgIds[i]);
            }
        }

        var requests = new List<VideoRequest>(videoCount);
        // Each pass covers AyahsPerVideo ayahs, and Math.Min shortens the last chunk: 1 to 10 at 3
        // gives 1–3, 4–6, 7–9, 10.
        for (var start = model.AyahStart; start <= model.AyahEnd; start += model.AyahsPerVideo)
        {
            var end = Math.Min(start + model.AyahsPerVideo - 1, model.AyahEnd);
            // A single-ayah chunk stores a null AyahNumberEnd. A template reciter of 0 or below
            // falls back to the default. Status starts at Processing because every saved request
            // is enqueued below. template is non-null here because a null template made ModelState
            // invalid.
            var request = new VideoRequest
            {
                SurahNumber = model.SurahNumber,
                AyahNumber = start,
                AyahNumberEnd = end > start ? end : null,
                ReciterId = (int)template!.ReciterId > 0 ? template.ReciterId : ReciterId.MaherMuaiqly,
                BackgroundAssetId = 0,
                Status = VideoStatus.Processing,
                UserId = userId,
                OrganizationId = orgId,
                ShareToken = GenerateShareToken(),
                AudioSource = AudioSourceType.EveryAyah,
                CreatedAt = DateTime.UtcNow,
                UpdatedAt = DateTime.UtcNow
            };
            // The template is loaded again for each chunk. Its background is set only while it is
            // still active; otherwise the placeholder 0 stays.
            await ApplyTemplateAsync(request, template!.Id, orgId);
            if (rotationBgIds.Count > 0)
            {
                // requests.Count is the index of the current chunk, so with two backgrounds A and
                // B the videos get A, B, A, B. This overrides the template's background.
                request.BackgroundAssetId = rotationBgIds[requests.Count % rotationBgIds.Count];
            }
            // A zero background means the template's background is gone and no rotation list
            // exists. The whole batch is abandoned before anything is saved.
            if (request.BackgroundAssetId == 0)
            {
                TempData["LimitError"] = "Sfondi i template-it nuk ekziston më — përditëso template-in nga faqja e editimit.";
                return RedirectToAction(nameof(Batch));
            }
            requests.Add(request);
        }

        // A single SaveChanges assigns ids to every request before any job is enqueued, because
        // each job receives only an id.
        _context.VideoRequests.AddRange(requests);
        await _context.SaveChangesAsync();
        await _activityLogger.LogAsync(userId ?? string.Empty, nameof(ActivityActions.VideoCreated),
            $"Seri {requests.Count} video (Surja {model.SurahNumber})", HttpContext.RequestAborted);

        foreach (var request in requests)
        {
            BackgroundJob.Enqueue<VideoGenerationJob>(
                HangfireQueues.Local,
                j => j.ExecuteAsync(request.Id));
        }

        TempData["Success"] = $"Seria u nis: {requests.Count} video për suren {model.SurahNumber} " +
            $"(ajetet {model.AyahStart}–{model.AyahEnd}, {model.AyahsPerVideo} ajete/video).";
        return RedirectToAction(nameof(MyVideos));
    }

    /// <summary>
    /// Lists the organization's templates with the most recently updated first. It makes the same
    /// non-null membership assumption as Batch.
    /// </summary>
    private async Task<BatchCreateViewModel> BuildBatchViewModelAsync()
    {
        var organizationId = (await _orgContext.GetMembershipAsync(HttpContext.RequestAborted))!.OrganizationId;
        return new BatchCreateViewModel
        {
            TemplateOptions = await _context.VideoTemplates.AsNoTracking()
                .Where(t => t.OrganizationId == organizationId)
                .OrderByDescending(t => t.UpdatedAt)
                .Select(t => new SelectListItem(t.Name, t.Id.ToString()))
                .ToListAsync(),
        };
    }

    /// <summary>
    /// Kopjon të gjitha cilësimet prodhuese të template-it mbi kërkesën (vetëm asetet
    /// aktive).
    /// </summary>
    private async Task ApplyTemplateAsync(VideoRequest request, int templateId, int organizationId)
    {
        // A missing template returns without changes, leaving the caller's placeholder values in
        // place.
        var template = await _context.VideoTemplates.AsNoTracking()
            .FirstOrDefaultAsync(t => t.Id == templateId && t.OrganizationId == organizationId);
        if (template == null)
        {
            return;
        }

        // Each asset id is copied only if that asset still exists and is active, checked by id
        // alone. Otherwise the request keeps the value it already had.
        if (template.BackgroundAssetId is { } bgId &&
            await _context.BackgroundAssets.AsNoTracking().AnyAsync(b => b.Id == bgId && b.IsActive))
            request.BackgroundAssetId = bgId;

        if (template.Background2AssetId is { } bg2Id &&
            await _context.BackgroundAssets.AsNoTracking().AnyAsync(b => b.Id == bg2Id && b.IsActive))
            request.Background2AssetId = bg2Id;

        if (template.WatermarkAssetId is { } wmId &&
            await _context.WatermarkAssets.AsNoTracking().AnyAsync(w => w.Id == wmId && w.IsActive))
            request.WatermarkAssetId = wmId;

        if (template.EndScreenAssetId is { } esId &&
            await _context.EndScreenAssets.AsNoTracking().AnyAsync(e => e.Id == esId && e.IsActive))
            request.EndScreenAssetId = esId;

        // Unlike the asset ids, these style fields are always overwritten. Most of them pass
        // through the Normalize helpers first.
        request.WatermarkPosition = template.WatermarkPosition;
        request.FontFamily = template.FontFamily;
        request.ArabicFontFamily = NormalizeArabicFontFamily(template.ArabicFontFamily);
        request.ArabicWordSpacing = NormalizeArabicWordSpacing(template.ArabicWordSpacing);
        request.VideoStylePreset = NormalizeVideoStylePreset(template.VideoStylePreset);
        request.TextSizePreset = NormalizeTextSizePreset(template.TextSizePreset);
        request.ArabicTextSizePreset = NormalizeTextSizePreset(template.ArabicTextSizePreset);
        request.AlbanianTextSizePreset = NormalizeTextSizePreset(template.AlbanianTextSizePreset);
        request.ArabicFontColor = NormalizeHexColor(template.ArabicFontColor);
        request.FontColor = NormalizeHexColor(template.FontColor);
        request.TextBackdrop = NormalizeTextBackdrop(template.TextBackdrop);
        request.ReferenceStyle = NormalizeReferenceStyle(template.ReferenceStyle);
        request.TextPositionY = template.TextPositionY;
        request.AlbanianEdition = template.AlbanianEdition;
        // Only 2500 and 4000 are accepted; any other value, such as 3000, becomes 2500.
        request.VideoBitrateKbps = template.VideoBitrateKbps is 2500 or 4000
            ? template.VideoBitrateKbps
            : 2500;
        request.SocialBarStyle = NormalizeSocialBarStyle(template.SocialBarStyle);
        request.SocialBarColor = NormalizeHexColor(template.SocialBarColor);
        request.SocialBarTiming = NormalizeSocialBarTiming(template.SocialBarTiming);
        request.WordHighlight = template.WordHighlight;
        request.HighlightColor = NormalizeHexColor(template.HighlightColor);
        // Any height other than 1920 becomes 1280.
        request.OutputHeight = template.OutputHeight == 1920 ? 1920 : 1280;
        request.TitleFontFamily = string.IsNullOrWhiteSpace(template.TitleFontFamily) ? "Montserrat" : template.TitleFontFamily;
        request.TitleSizePreset = NormalizeTextSizePreset(template.TitleSizePreset);
        request.TitleColor = NormalizeHexColor(template.TitleColor);
        // The comparison ignores case, so "oriental" becomes "Oriental"; null or any other value
        // becomes "None".
        request.TitleFrameStyle = string.Equals(template.TitleFrameStyle, "Oriental", StringComparison.OrdinalIgnoreCase)
            ? "Oriental"
            : "None";
    }

    [HttpPost]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> Duplicate(int id)
    {
        var userId = User.FindFirstValue(ClaimTypes.NameIdentifier);
        // Filtering on UserId means another user's video gives the same 404 as a missing one.
        var original = await _context.VideoRequests.AsNoTracking()
            .FirstOrDefaultAsync(v => v.Id == id && v.UserId == userId);
        if (original == null)
        {
            return NotFound();
        }

        // Everything is copied, including translations, manual timings, review chunks, title audio
        // and the uploaded audio path. The clone therefore refers to the same uploaded file, while
        // a fresh share token keeps its link separate. Status is Queued and no job is enqueued, so
        // the copy waits to be edited on the review page.
        var clone = new VideoRequest
        {
            ContentType = original.ContentType,
            SurahNumber = original.SurahNumber,
            AyahNumber = original.AyahNumber,
            AyahNumberEnd = original.AyahNumberEnd,
            ReciterId = original.ReciterId,
            BackgroundAssetId = original.BackgroundAssetId,
            Background2AssetId = original.Background2AssetId,
            WatermarkAssetId = original.WatermarkAssetId,
            EndScreenAssetId = original.EndScreenAssetId,
            WatermarkPosition = original.WatermarkPosition,
            Status = VideoStatus.Queued,
            UserId = userId!,
            OrganizationId = original.OrganizationId,
            FontFamily = original.FontFamily,
            ArabicFontFamily = original.ArabicFontFamily,
            ArabicWordSpacing = original.ArabicWordSpacing,
            VideoStylePreset = original.VideoStylePreset,
            TextSizePreset = original.TextSizePreset,
            ArabicTextSizePreset = original.ArabicTextSizePreset,
            AlbanianTextSizePreset = original.AlbanianTextSizePreset,
            ArabicFontColor = original.ArabicFontColor,
            FontColor = original.FontColor,
            TextBackdrop = original.TextBackdrop,
            ReferenceStyle = original.ReferenceStyle,
            TextPositionY = original.TextPositionY,
            CustomTranslationsJson = original.CustomTranslationsJson,
            ManualTimingsJson = original.ManualTimingsJson,
            ReviewChunksJson = original.ReviewChunksJson,
            AlbanianEdition = original.AlbanianEdition,
            AudioSource = original.AudioSource,
            UploadedAudioPath = original.UploadedAudioPath,
            AudioTrimStartSec = original.AudioTrimStartSec,
            AudioTrimEndSec = original.AudioTrimEndSec,
            UploadedReciterName = original.UploadedReciterName,
            ShareToken = GenerateShareToken(),
            VideoBitrateKbps = original.VideoBitrateKbps,
            SocialBarStyle = original.SocialBarStyle,
            SocialBarColor = original.SocialBarColor,
            SocialBarTiming = original.SocialBarTiming,
            VideoTitle = original.VideoTitle,
            VideoTitlePosition = original.VideoTitlePosition,
            TitleFontFamily = original.TitleFontFamily,
            TitleSizePreset = original.TitleSizePreset,
            TitleColor = original.TitleColor,
            TitleFrameStyle = original.TitleFrameStyle,
            TitleAudioStartSec = original.TitleAudioStartSec,
            TitleAudioDurationSec = original.TitleAudioDurationSec,
            TitleChunkSilence = original.TitleChunkSilence,
            EndSilence = original.EndSilence,
            WordHighlight = original.WordHighlight,
            HighlightColor = original.HighlightColor,
            OutputHeight = original.OutputHeight,
            CreatedAt = DateTime.UtcNow,
            UpdatedAt = DateTime.UtcNow
        };

        _context.VideoRequests.Add(clone);
        // Saving first assigns clone.Id, which the redirect and the message need.
        await _context.SaveChangesAsync();

        TempData["Success"] = $"Videoja u dyfishua — po hapet editimi i kopjes #{clone.Id}.";
        return RedirectToAction(nameof(Review), new { id = clone.Id });
    }

    [HttpPost]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> ContinueNext(int id)
    {
        var userId = User.FindFirstValue(ClaimTypes.NameIdentifier);
        var original = await _context.VideoRequests.AsNoTracking()
            .FirstOrDefaultAsync(v => v.Id == id && v.UserId == userId);
        if (original == null)
        {
            return NotFound();
        }

        // The continuation is always built with EveryAyah audio and Quran content, so any other
        // kind of source video is turned away.
        if (original.ContentType != ContentType.Quran || original.AudioSource != AudioSourceType.EveryAyah)
        {
            TempData["Error"] = "\"Ajetet e radhës\" punon vetëm për videot e Kuranit me audio EveryAyah.";
            return RedirectToAction(nameof(Status), new { id });
        }

        // A null result is treated as having no further range.
        var next = QuranSurahs.NextRange(
            original.SurahNumber, original.AyahNumber, original.AyahNumberEnd);
        if (next is null)
        {
            TempData["Success"] = "Mashallah — ky ishte ajeti i fundit i Kuranit.";
            return RedirectToAction(nameof(Status), new { id });
        }

        // Sa të tjerat: respekton kuotën e përshtatur dhe maksimumin global të ritmit.
        var limitError = await CheckGenerationLimitsAsync(userId!);
        if (limitError is not null)
        {
            TempData["LimitError"] = limitError;
            return RedirectToAction(nameof(MyVideos));
        }

        // The original's organization is used when present, otherwise the current membership's;
        // both may be null.
        var organizationId = original.OrganizationId
            ?? (await _orgContext.GetMembershipAsync(HttpContext.RequestAborted))?.OrganizationId;

        // Settings tied to the previous ayahs (custom translations, manual timings, review chunks,
        // title text and title audio) are cleared, while the visual settings carry over. Status is
        // Processing because the job is enqueued right after saving.
        var clone = new VideoRequest
        {
            ContentType = ContentType.Quran,
            SurahNumber = next.Value.Surah,
            AyahNumber = next.Value.AyahStart,
            AyahNumberEnd = next.Value.AyahEnd,
            ReciterId = original.ReciterId,
            AudioSource = AudioSourceType.EveryAyah,
            AlbanianEdition = original.AlbanianEdition,
            BackgroundAssetId = original.BackgroundAssetId,
            Background2AssetId = original.Background2AssetId,
            WatermarkAssetId = original.WatermarkAssetId,
            EndScreenAssetId = original.EndScreenAssetId,
            WatermarkPosition = original.WatermarkPosition,
            Status = VideoStatus.Processing,
            UserId = userId!,
            OrganizationId = organizationId,
            ShareToken = GenerateShareToken(),
            FontFamily = original.FontFamily,
            ArabicFontFamily = original.ArabicFontFamily,
            ArabicWordSpacing = original.ArabicWordSpacing,
            VideoStylePreset = original.VideoStylePreset,
            TextSizePreset = original.TextSizePreset,
            ArabicTextSizePreset = original.ArabicTextSizePreset,
            AlbanianTextSizePreset = original.AlbanianTextSizePreset,
            ArabicFontColor = original.ArabicFontColor,
            FontColor = original.FontColor,
            TextBackdrop = original.TextBackdrop,
            ReferenceStyle = original.ReferenceStyle,
            TextPositionY = original.TextPositionY,
            CustomTranslationsJson = null,
            ManualTimingsJson = null,
            ReviewChunksJson = null,
            VideoTitle = null,
            TitleAudioStartSec = null,
            TitleAudioDurationSec = null,
            VideoTitlePosition = original.VideoTitlePosition,
            TitleFontFamily = original.TitleFontFamily,
            TitleSizePreset = original.TitleSizePreset,
            TitleColor = original.TitleColor,
            TitleFrameStyle = original.TitleFrameStyle,
            VideoBitrateKbps = original.VideoBitrateKbps,
            SocialBarStyle = original.SocialBarStyle,
            SocialBarColor = original.SocialBarColor,
            SocialBarTiming = original.SocialBarTiming,
            EndSilence = original.EndSilence,
            WordHighlight = original.WordHighlight,
            HighlightColor = original.HighlightColor,
            OutputHeight = original.OutputHeight,
            CreatedAt = DateTime.UtcNow,
            UpdatedAt = DateTime.UtcNow
        };

        _context.VideoRequests.Add(clone);
        // The save must come before enqueuing so that clone.Id exists for the job.
        await _context.SaveChangesAsync();
        await _activityLogger.LogAsync(userId ?? string.Empty, nameof(ActivityActions.VideoGenerated),
            $"Video #{clone.Id} (vazhdim i #{original.Id})", HttpContext.RequestAborted);

        BackgroundJob.Enqueue<VideoGenerationJob>(
            HangfireQueues.Local,
            j => j.ExecuteAsync(clone.Id));

        // Builds the range label, for example "5–7", or just "5" when the next range has no end
        // ayah.
        var end = next.Value.AyahEnd is { } e ? $"{next.Value.AyahStart}–{e}" : $"{next.Value.AyahStart}";
        TempData["Success"] = $"Po gjenerohet vazhdimi: Surja {next.Value.Surah}, ajetet {end}.";
        return RedirectToAction(nameof(Status), new { id = clone.Id });
    }
}
