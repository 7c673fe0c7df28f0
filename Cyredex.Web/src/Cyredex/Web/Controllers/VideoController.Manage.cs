/*
 * Serves the management actions for one user's generated videos: the status page, regenerating a
 * request with new style settings, saving review chunks as a draft, restarting pending work,
 * cancelling and deleting. Every lookup matches both the request id and the signed-in user's
 * NameIdentifier claim, so another user's request gives NotFound just like a missing one.
 * Regenerate and ReEnqueue pass work to Hangfire by enqueuing VideoGenerationJob.ExecuteAsync on
 * the local queue with the request id, after the row is saved. Form style values pass through
 * Normalize helpers before they are stored, and outcomes reach the user through TempData and
 * redirects to Status or MyVideos.
 */
using System.Security.Claims;
using System.Text.Json;
using Cyredex.Application.DTOs;
using Cyredex.Domain.Entities;
using Cyredex.Domain.Enums;
using Cyredex.Infrastructure.Jobs;
using Cyredex.Domain;
using Cyredex.Infrastructure.Persistence;
using Cyredex.Web.ViewModels;
using Hangfire;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;

using Cyredex.Application.Interfaces;
using Cyredex.Infrastructure.Services;

namespace Cyredex.Web.Controllers;

public partial class VideoController : Controller
{
    /// <summary>
    /// Builds the status page for one of the caller's requests. Every query is read-only with
    /// AsNoTracking, because nothing is saved here.
    /// </summary>
    [HttpGet]
    public async Task<IActionResult> Status(int id)
    {
        var userId = User.FindFirstValue(ClaimTypes.NameIdentifier);
        var request = await _context.VideoRequests
            .AsNoTracking()
            .Include(v => v.BackgroundAsset)
            .FirstOrDefaultAsync(v => v.Id == id && v.UserId == userId);

        if (request == null)
            return NotFound();

        // Each platform credential is loaded only to show whether that account is connected and
        // its channel or username. A missing row means the account is not connected.
        var ytCredential = await _context.YouTubeCredentials
            .AsNoTracking().FirstOrDefaultAsync(c => c.UserId == userId);
        var igCredential = await _context.InstagramCredentials
            .AsNoTracking().FirstOrDefaultAsync(c => c.UserId == userId);
        var ttCredential = await _context.TikTokCredentials
            .AsNoTracking().FirstOrDefaultAsync(c => c.UserId == userId);
        // The catalogue reciter is found by matching Code to the request's ReciterId. It is used
        // only for the fallback display name below and may be null.
        var reciter = await _context.Reciters.AsNoTracking()
            .FirstOrDefaultAsync(r => r.Code == request.ReciterId);

        // Determine ayah range
        int ayahStart = request.AyahNumber;
        // A single-ayah request has no end, so the range collapses to one ayah. For example, ayah
        // 5 with no end gives 5..5.
        int ayahEnd = request.AyahNumberEnd ?? ayahStart;

        // Stays empty for non-Quran content, so the view gets no ayah rows.
        var ayahTexts = new List<AyahEditDto>();

        if (request.ContentType == ContentType.Quran)
        {
            // One query fetches both the Arabic text and the request's chosen Albanian edition for
            // the whole range. The results are then split by edition in memory.
            var verses = await _context.Verses.AsNoTracking()
                .Where(v => v.SurahNumber == request.SurahNumber
                         && v.AyahNumber >= ayahStart
                         && v.AyahNumber <= ayahEnd
                         && (v.Edition == ArabicEdition || v.Edition == request.AlbanianEdition))
                .ToListAsync();

            var arabicMap = verses.Where(v => v.Edition == ArabicEdition)
                .ToDictionary(v => v.AyahNumber, v => v.Text);
            var albanianMap = verses.Where(v => v.Edition == request.AlbanianEdition)
                .ToDictionary(v => v.AyahNumber, v => v.Text);

            // Load saved custom translations
            var customTranslations = !string.IsNullOrEmpty(request.CustomTranslationsJson)
                ? JsonSerializer.Deserialize<Dictionary<int, string>>(request.CustomTranslationsJson) ?? []
                : [];

            // Yields one row per ayah in the range even when a verse is missing from either
            // edition, using empty text for gaps. A saved custom translation for that ayah number
            // takes priority over the edition text. Example: range 3..5 gives Range(3, 3), which
            // is ayahs 3, 4 and 5.
            ayahTexts = Enumerable.Range(ayahStart, ayahEnd - ayahStart + 1)
                .Select(a => new
                {
                    number = a,
                    arab = arabicMap.GetValueOrDefault(a, ""),
                    albanianRaw = customTranslations.TryGetValue(a, out var custom) ? custom : albanianMap.GetValueOrDefault(a, "")
                })
                .Select(x =>
                {
                    // Arabic is shortened to its first 40 characters plus an ellipsis for a
                    // compact preview. A 55-character verse shows 40 characters followed by "...".
                    var arabShort = x.arab.Length > 40 ? x.arab[..40] + "..." : x.arab;
                    // Phrase separators stored in the translation text, custom or edition, become
                    // spaces, so the edit field shows continuous prose.
                    var albanian = x.albanianRaw.Replace(PhraseSeparator, " ");
                    return new AyahEditDto(x.number, arabShort, albanian);
                })
                .ToList();
        }

        // Uploaded audio shows the user-given reciter name or nothing. YouTube audio falls back to
        // the word YouTube. Catalogue audio uses the reciter's display name or, if no reciter was
        // found, the raw ReciterId.
        var vm = new VideoStatusViewModel
        {
            RequestId = request.Id,
            ContentType = request.ContentType,
            Status = request.Status,
            OutputFilePath = request.OutputFilePath,
            ErrorMessage = request.ErrorMessage,
            SurahNumber = request.SurahNumber,
            AyahNumber = request.AyahNumber,
            AyahNumberEnd = request.AyahNumberEnd,
            ReciterName = request.AudioSource switch
            {
                AudioSourceType.UserUpload => request.UploadedReciterName ?? string.Empty,
                AudioSourceType.YouTube => request.UploadedReciterName ?? "YouTube",
                _ => reciter?.DisplayName ?? request.ReciterId.ToString()
            },
            CreatedAt = request.CreatedAt,
            UpdatedAt = request.UpdatedAt,
            FontFamily = request.FontFamily,
            ArabicFontFamily = request.ArabicFontFamily,
            ArabicWordSpacing = request.ArabicWordSpacing,
            VideoStylePreset = request.VideoStylePreset,
            TextSizePreset = request.TextSizePreset,
            ArabicFontColor = request.ArabicFontColor,
            FontColor = request.FontColor,
            TextBackdrop = request.TextBackdrop,
            ReferenceStyle = request.ReferenceStyle,
            TextPositionY = request.TextPositionY,
            AlbanianEdition = request.AlbanianEdition,
            WatermarkPosition = request.WatermarkPosition,
            AudioSource = request.AudioSource,
            UploadedReciterName = request.UploadedReciterName,
            AyahTexts = ayahTexts,
            ShareToken = request.ShareToken,
            HasYouTubeConnected = ytCredential != null,
            YouTubeChannelTitle = ytCredential?.ChannelTitle,
            YoutubeVideoId = request.YoutubeVideoId,
            HasInstagramConnected = igCredential != null,
            InstagramUsername = igCredential?.InstagramUsername,
            InstagramMediaId = request.InstagramMediaId,
            HasTikTokConnected = ttCredential != null,
            TikTokUsername = ttCredential?.Username,
            TikTokPublishId = request.TikTokPublishId
        };

        return View(vm);
    }

    /// <summary>
    /// Creates a new request instead of changing the original. Content, assets, audio source,
    /// manual timings and review chunks are copied from the original, while style fields come from
    /// the form.
    /// </summary>
    [HttpPost]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> Regenerate(RegenerateViewModel model)
    {
        var userId = User.FindFirstValue(ClaimTypes.NameIdentifier);

        // Load the original video request to get its settings
        var original = await _context.VideoRequests
            .AsNoTracking()
            .FirstOrDefaultAsync(v => v.Id == model.OriginalId && v.UserId == userId);

        if (original == null)
            return NotFound();

        // Save custom ayah translations as a JSON dictionary
        var dict = model.Translations
            .Where(kv => !string.IsNullOrWhiteSpace(kv.Value))
            .ToDictionary(kv => kv.Key, kv => kv.Value.Trim());

        // Empty or whitespace-only translations are dropped and the rest trimmed. If none remain,
        // CustomTranslationsJson stays null and Status shows edition text. Hadith content always
        // gets the reference style "Hidden". A bitrate of zero or less on the original becomes
        // 2500.
        var request = new VideoRequest
        {
            ContentType = original.ContentType,
            SurahNumber = original.SurahNumber,
            AyahNumber = original.AyahNumber,
            AyahNumberEnd = original.AyahNumberEnd,
            ReciterId = original.ReciterId,
            BackgroundAssetId = original.BackgroundAssetId,
            WatermarkAssetId = original.WatermarkAssetId,
            EndScreenAssetId = original.EndScreenAssetId,
            AudioSource = original.AudioSource,
            UploadedAudioPath = original.UploadedAudioPath,
            UploadedReciterName = NormalizeOptionalText(
                model.UploadedReciterName ?? original.UploadedReciterName, 120),
            Status = VideoStatus.Queued,
            UserId = userId,
            OrganizationId = original.OrganizationId,
            FontFamily = model.FontFamily,
            ArabicFontFamily = NormalizeArabicFontFamily(model.ArabicFontFamily),
            VideoStylePreset = NormalizeVideoStylePreset(model.VideoStylePreset),
            TextSizePreset = NormalizeTextSizePreset(model.TextSizePreset),
            ArabicTextSizePreset = NormalizeTextSizePreset(model.ArabicTextSizePreset),
            AlbanianTextSizePreset = NormalizeTextSizePreset(model.AlbanianTextSizePreset),
            ArabicFontColor = NormalizeHexColor(model.ArabicFontColor),
            FontColor = NormalizeHexColor(model.FontColor),
            TextBackdrop = NormalizeTextBackdrop(model.TextBackdrop),
            ReferenceStyle = original.ContentType == ContentType.Hadith
                ? "Hidden"
                : NormalizeReferenceStyle(model.ReferenceStyle),
            TextPositionY = model.TextPositionY,
            AlbanianEdition = model.AlbanianEdition,
            WatermarkPosition = model.WatermarkPosition,
            CustomTranslationsJson = dict.Count > 0 ? JsonSerializer.Serialize(dict) : null,
            ManualTimingsJson = original.ManualTimingsJson, // Preserve timings
            ReviewChunksJson = original.ReviewChunksJson,   // Preserve manual breaks
            VideoBitrateKbps = original.VideoBitrateKbps > 0 ? original.VideoBitrateKbps : 2500,
            CreatedAt = DateTime.UtcNow,
            UpdatedAt = DateTime.UtcNow
        };

        // Saved first so the new request has a database id, which the source check and the queued
        // job both use.
        _context.VideoRequests.Add(request);
        await _context.SaveChangesAsync();

        // Checks that the new request has a source to rebuild from, given the original's output
        // path. The check is cancelled if the HTTP request is aborted.
        var hasSourceForEdited = await EnsureEditableUploadSourceAsync(
            request, userId, original.OutputFilePath, HttpContext.RequestAborted);

        // Without a usable source, the just-saved row is deleted again. No queued request is left
        // behind, and the user returns to MyVideos with an error message.
        if (!hasSourceForEdited)
        {
            _context.VideoRequests.Remove(request);
            await _context.SaveChangesAsync();

            TempData["Error"] =
                "Skedari origjinal i upload/YouTube nuk u gjet dhe nuk ka video finale prej nga mund te rikrijohet audio. Ngarko videon/audio edhe njehere.";
            return RedirectToAction("MyVideos");
        }

        // Enqueued only after the row and its source are in place, since the job receives nothing
        // but the id.
        var jobId = BackgroundJob.Enqueue<VideoGenerationJob>(
            HangfireQueues.Local, j => j.ExecuteAsync(request.Id));

        return RedirectToAction(nameof(Status), new { id = request.Id });
    }

    /// <summary>
    /// Takes a JSON body. The query tracks the entity, so changes made to it are written by
    /// SaveChangesAsync.
    /// </summary>
    [HttpPost]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> SaveDraft(int id, [FromBody] SaveDraftRequest body)
    {
        var userId = User.FindFirstValue(ClaimTypes.NameIdentifier);
        var request = await _context.VideoRequests
            .FirstOrDefaultAsync(v => v.Id == id && v.UserId == userId);

        if (request == null)
            return NotFound();

        // Nothing is written when normalization yields no chunks. The stored draft, reciter name
        // and UpdatedAt stay as they were, yet the client still receives 200 OK.
        var chunks = NormalizeReviewChunks(body.ChunksJson);
        if (chunks.Count > 0)
        {
            request.ReviewChunksJson = JsonSerializer.Serialize(chunks);
            request.UpdatedAt = DateTime.UtcNow;
            
            // A blank reciter name keeps the stored one. A given name goes through
            // NormalizeOptionalText with a limit of 120.
            if (!string.IsNullOrWhiteSpace(body.ReciterName))
                request.UploadedReciterName = NormalizeOptionalText(body.ReciterName, 120);

            await _context.SaveChangesAsync();
        }

        return Ok();
    }

    /// <summary>
    /// Only Pending requests can be restarted. Any other status redirects back to Status with a
    /// message, and no job is queued.
    /// </summary>
    [HttpPost]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> ReEnqueue(int id)
    {
        var userId = User.FindFirstValue(ClaimTypes.NameIdentifier);
        var request = await _context.VideoRequests
            .FirstOrDefaultAsync(v => v.Id == id && v.UserId == userId);

        if (request == null)
            return NotFound();

        if (request.Status != VideoStatus.Pending)
        {
            TempData["LimitError"] = "Vetëm videot në pritje mund të rinisen.";
            return RedirectToAction(nameof(Status), new { id });
        }

        // Only the timestamp changes; the status stays Pending. The job is enqueued after the
        // save.
        request.UpdatedAt = DateTime.UtcNow;

        await _context.SaveChangesAsync();

        BackgroundJob.Enqueue<VideoGenerationJob>(
            HangfireQueues.Local, j => j.ExecuteAsync(request.Id));

        TempData["Success"] = "Gjenerimi u nis sërish.";
        return RedirectToAction(nameof(Status), new { id });
    }
    /// <summary>
    /// Only Pending or Queued requests can be cancelled. Any other status returns to MyVideos with
    /// a message and is left unchanged.
    /// </summary>
    [HttpPost]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> Cancel(int id)
    {
        var userId = User.FindFirstValue(ClaimTypes.NameIdentifier);
        var request = await _context.VideoRequests
            .FirstOrDefaultAsync(v => v.Id == id && v.UserId == userId);

        if (request == null)
            return NotFound();

        if (request.Status is not (VideoStatus.Pending or VideoStatus.Queued))
        {
            TempData["LimitError"] = "Vetëm videot aktive mund të anulohen.";
            return RedirectToAction("MyVideos");
        }

        request.Status = VideoStatus.Cancelled;
        request.UpdatedAt = DateTime.UtcNow;

        await _context.SaveChangesAsync();

        TempData["Success"] = $"Video #{id} u anulua.";
        return RedirectToAction("MyVideos");
    }

    [HttpPost]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> Delete(int id)
    {
        var userId = User.FindFirstValue(ClaimTypes.NameIdentifier);
        var request = await _context.VideoRequests
            .FirstOrDefaultAsync(v => v.Id == id && v.UserId == userId);

        if (request == null)
            return NotFound();

        // Delete the output file if it exists
        DeleteFileIfExists(ResolveWebRootPath(request.OutputFilePath) ?? string.Empty);

        // Delete the thumbnail if it exists
        var thumbPath = Path.Combine(_env.WebRootPath, "generated", $"thumb_{id}.jpg");
        // The thumbnail path is built from the request id under the web root's generated folder,
        // so it is found without a stored path. A null resolved output path was passed above as an
        // empty string.
        DeleteFileIfExists(thumbPath);

        // Delete the audio file if uploaded
        if (request.AudioSource is AudioSourceType.UserUpload or AudioSourceType.YouTube)
            DeleteFileIfExists(request.UploadedAudioPath);

        // The row is removed only after its files. The activity entry is logged after the save,
        // with an empty string if the user id is null.
        _context.VideoRequests.Remove(request);
        await _context.SaveChangesAsync();

        await _activityLogger.LogAsync(userId ?? string.Empty, "VideoDeleted", $"Video #{id}", HttpContext.RequestAborted);

        TempData["Success"] = $"Video #{id} u fshi me sukses.";
        return RedirectToAction("MyVideos");
    }

    /// <summary>
    /// Renders the batch page from BuildBatchViewModelAsync. No request lookup happens here.
    /// </summary>
    [HttpGet]
    public async Task<IActionResult> Batch()
    {
        var model = await BuildBatchViewModelAsync();
        return View(model);
    }
}
