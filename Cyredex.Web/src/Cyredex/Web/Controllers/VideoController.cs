/*
 * Loads one of the signed-in user's video requests into a review screen, then takes the confirmed
 * edits and queues the request for generation. LoadReviewViewModelAsync looks up the request by id
 * and owner, and checks that editable audio can still be reached. It then builds phrases and
 * timing through BuildReviewModelAsync and fills defaults for style fields that were never set.
 * ConfirmGenerate writes the posted values, mostly run through Normalize helpers, back onto the
 * same tracked entity, clears earlier output, saves, logs the action and enqueues
 * VideoGenerationJob with only the request id. Errors go to the user through TempData and a
 * redirect, or as a JSON object when the call came from XMLHttpRequest.
 */
using System.Net.Http;
using System.Security.Claims;
using System.Text.Json;
using Cyredex.Application.DTOs;
using Cyredex.Application.Interfaces;
using Cyredex.Domain.Entities;
using Cyredex.Domain.Enums;
using Cyredex.Infrastructure.Jobs;
using Cyredex.Infrastructure.Persistence;
using Cyredex.Web.Authorization;
using Cyredex.Web.ViewModels;
using Hangfire;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.SignalR;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;

namespace Cyredex.Web.Controllers;

public partial class VideoController : Controller
{
    /// <summary>
    /// Exactly one element of the returned tuple is non-null: callers render the model when it is
    /// set, and otherwise return the redirect or NotFound result unchanged.
    /// </summary>
    private async Task<(VideoReviewViewModel? model, IActionResult? redirect)> LoadReviewViewModelAsync(int id)
    {
        // The query below filters on both id and this user id, so a request owned by someone else,
        // or a missing claim, ends in NotFound.
        var userId = User.FindFirstValue(ClaimTypes.NameIdentifier);

        // The three asset navigations are loaded eagerly so the view model can be filled without
        // further lazy queries.
        var request = await _context.VideoRequests
            .Include(v => v.BackgroundAsset)
            .Include(v => v.WatermarkAsset)
            .Include(v => v.EndScreenAsset)
            .FirstOrDefaultAsync(v => v.Id == id && v.UserId == userId);

        if (request == null) return (null, NotFound());

        ReviewModelData reviewData;
        try
        {
            // A false result means there is no upload, YouTube file or finished video from which
            // the audio could be rebuilt, so review cannot continue and the user is sent back to
            // Create.
            var restored = await EnsureEditableUploadSourceAsync(request, userId, ct: HttpContext.RequestAborted);
            if (!restored)
            {
                TempData["Error"] = "Skedari origjinal i upload/YouTube nuk u gjet dhe nuk ka video finale prej nga mund te rikrijohet audio. Ngarko videon/audio edhe njehere.";
                return (null, RedirectToAction(nameof(Create)));
            }

            reviewData = await BuildReviewModelAsync(request);
        }
        catch (InvalidOperationException ex)
        {
            // The exception message is shown to the user as is, so whatever throws
            // InvalidOperationException here decides the wording seen on the Create page.
            TempData["Error"] = ex.Message;
            return (null, RedirectToAction(nameof(Create)));
        }
        catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException)
        {
            // HTTP failures and timeouts, including a TaskCanceledException raised when the
            // browser aborts the request, all get the same retry message.
            TempData["Error"] = "Nuk u arrit të lidhej me serverin e Kuranit. Provo sërish.";
            return (null, RedirectToAction(nameof(Create)));
        }

        // For AyahNumber 5 and AyahNumberEnd 9 this gives "5-9"; if the end is null or equals 5,
        // it gives just "5".
        var ayahRange = request.AyahNumberEnd is { } rangeEnd && rangeEnd != request.AyahNumber
            ? $"{request.AyahNumber}-{rangeEnd}"
            : $"{request.AyahNumber}";

        // Asset choices for backgrounds, watermarks and end screens are limited to the caller's
        // organization membership.
        var organizationId = (await _orgContext.GetMembershipAsync(HttpContext.RequestAborted)).OrganizationId;
        var reviewChoices = await LoadReviewChoicesAsync(organizationId);

        // Only Quran requests get a reciter dropdown, which lists active reciters by name and
        // preselects the one whose numeric code equals request.ReciterId; other content types get
        // an empty list.
        var reciters = request.ContentType == ContentType.Quran
            ? await _context.Reciters.AsNoTracking()
                .Where(r => r.IsActive)
                .OrderBy(r => r.DisplayName)
                .Select(r => new SelectListItem(r.DisplayName, ((int)r.Code).ToString(), (int)r.Code == (int)request.ReciterId))
                .ToListAsync()
            : new List<SelectListItem>();

        // Blank stored settings fall back to fixed defaults: the Arabic and Albanian size presets
        // fall back to TextSizePreset, a bitrate of 0 becomes 2500, and any height other than 1920
        // becomes 1280. Each phrase span ends at start plus duration, so 3.2 and 1.5 give 4.7.
        // IsAlbanianOnly is also true when there are no phrases at all, because All holds on an
        // empty list. IsReedit is true once ConfirmGenerate has stored chunk JSON.
        var model = new VideoReviewViewModel
        {
            RequestId = request.Id,
            ContentType = request.ContentType,
            SurahNumber = request.SurahNumber,
            AyahNumber = request.AyahNumber,
            AyahNumberEnd = request.AyahNumberEnd,
            AyahRange = ayahRange,
            CurrentReciterId = request.ReciterId,
            AlbanianEdition = request.AlbanianEdition,
            ReciterOptions = reciters,
            ReciterName = request.AudioSource switch
            {
                AudioSourceType.UserUpload => request.UploadedReciterName ?? "Audio/video i ngarkuar",
                AudioSourceType.YouTube => request.UploadedReciterName ?? "YouTube",
                _ => request.ReciterId.ToString()
            },
            FontFamily = request.FontFamily,
            ArabicFontFamily = request.ArabicFontFamily,
            ArabicWordSpacing = request.ArabicWordSpacing,
            VideoStylePreset = request.VideoStylePreset,
            TextSizePreset = request.TextSizePreset,
            ArabicTextSizePreset = string.IsNullOrWhiteSpace(request.ArabicTextSizePreset) ? request.TextSizePreset : request.ArabicTextSizePreset,
            AlbanianTextSizePreset = string.IsNullOrWhiteSpace(request.AlbanianTextSizePreset) ? request.TextSizePreset : request.AlbanianTextSizePreset,
            ArabicFontColor = request.ArabicFontColor,
            FontColor = request.FontColor,
            TextBackdrop = request.TextBackdrop,
            ReferenceStyle = request.ReferenceStyle,
            TextPositionY = request.TextPositionY,
            AudioSource = request.AudioSource,
            AutoTrimStartSec = reviewData.AutoTrimStartSec,
            AutoTrimEndSec = reviewData.AutoTrimEndSec,
            ReciterDisplayName = request.AudioSource switch
            {
                AudioSourceType.UserUpload => request.UploadedReciterName ?? string.Empty,
                AudioSourceType.YouTube => request.UploadedReciterName ?? string.Empty,
                _ => request.ReciterId.ToString()
            },
            PhraseTexts = reviewData.Phrases,
            PhraseSpans = reviewData.Phrases.Select(p => new PhraseSpanDto(p.StartSec, p.StartSec + p.DurationSec)).ToList(),
            IsAlbanianOnly = reviewData.Phrases.All(p => string.IsNullOrWhiteSpace(p.ArabicText)),
            AudioUrl = reviewData.AudioUrl,
            TotalDurationSec = reviewData.TotalDurationSec,
            AyahMarkers = reviewData.AyahMarkers,
            BackgroundAssetId = request.BackgroundAssetId,
            Background2AssetId = request.Background2AssetId,
            WatermarkAssetId = request.WatermarkAssetId,
            WatermarkPosition = request.WatermarkPosition,
            EndScreenAssetId = request.EndScreenAssetId,
            BackgroundChoices = reviewChoices.Backgrounds,
            WatermarkChoices = reviewChoices.Watermarks,
            EndScreenChoices = reviewChoices.EndScreens,
            VideoBitrateKbps = request.VideoBitrateKbps > 0 ? request.VideoBitrateKbps : 2500,
            SocialBarStyle = string.IsNullOrWhiteSpace(request.SocialBarStyle) ? "Ghost" : request.SocialBarStyle,
            SocialBarColor = string.IsNullOrWhiteSpace(request.SocialBarColor) ? "#FFFFFF" : request.SocialBarColor,
            SocialBarTiming = string.IsNullOrWhiteSpace(request.SocialBarTiming) ? "Start" : request.SocialBarTiming,
            HasSocialProfile = !string.IsNullOrWhiteSpace(userId) && await _context.SocialProfiles.AsNoTracking()
                .AnyAsync(s => s.UserId == userId && (s.YoutubeHandle != null || s.InstagramHandle != null || s.TikTokHandle != null)),
            SocialHandle = !string.IsNullOrWhiteSpace(userId)
                ? await _context.SocialProfiles.AsNoTracking()
                    .Where(s => s.UserId == userId)
                    .Select(s => s.YoutubeHandle ?? s.InstagramHandle ?? s.TikTokHandle)
                    .FirstOrDefaultAsync()
                : null,
            VideoTitle = request.VideoTitle,
            VideoTitlePosition = string.IsNullOrWhiteSpace(request.VideoTitlePosition) ? "Center" : request.VideoTitlePosition,
            TitleFontFamily = string.IsNullOrWhiteSpace(request.TitleFontFamily) ? "Montserrat" : request.TitleFontFamily,
            TitleSizePreset = string.IsNullOrWhiteSpace(request.TitleSizePreset) ? "Medium" : request.TitleSizePreset,
            TitleColor = string.IsNullOrWhiteSpace(request.TitleColor) ? "#FFFFFF" : request.TitleColor,
            TitleFrameStyle = string.IsNullOrWhiteSpace(request.TitleFrameStyle) ? "None" : request.TitleFrameStyle,
            TitleAudioStartSec = request.TitleAudioStartSec,
            TitleAudioDurationSec = request.TitleAudioDurationSec,
            TitleChunkSilence = request.TitleChunkSilence,
            EndSilence = request.EndSilence,
            WordHighlight = request.WordHighlight,
            HighlightColor = string.IsNullOrWhiteSpace(request.HighlightColor) ? "#C9A961" : request.HighlightColor,
            OutputHeight = request.OutputHeight == 1920 ? 1920 : 1280,
            HasYouTubeConnected = !string.IsNullOrWhiteSpace(userId) && await _context.YouTubeCredentials.AsNoTracking()
                .AnyAsync(c => c.UserId == userId),
            IsReedit = !string.IsNullOrWhiteSpace(request.ReviewChunksJson)
        };

        return (model, null);
    }

    /// <summary>
    /// Handles the posted review form, and the anti-forgery check runs before any database work.
    /// </summary>
    [HttpPost]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> ConfirmGenerate(ConfirmGenerateViewModel model)
    {
        // This flag decides the response type for every outcome below: JSON for script calls,
        // TempData plus redirect for normal form posts.
        var isAjax = this.Request.Headers.XRequestedWith == "XMLHttpRequest";
        var userId = User.FindFirstValue(ClaimTypes.NameIdentifier);
        var request = await _context.VideoRequests
            .FirstOrDefaultAsync(v => v.Id == model.RequestId && v.UserId == userId);

        if (request == null) return NotFound();

        // Limits are checked before the entity is changed, so a rejected request leaves the
        // tracked entity unmodified.
        var limitError = await CheckGenerationLimitsAsync(userId, model.RequestId);
        if (limitError is not null)
        {
            if (isAjax)
                return Json(new { success = false, message = limitError });
            TempData["LimitError"] = limitError;
            return RedirectToAction(nameof(MyVideos));
        }

        var reviewChunks = NormalizeReviewChunks(model.ReviewChunksJson);

        if (request.ContentType == ContentType.Quran)
        {
            // Computed before the assignments below, because it compares the posted values with
            // the values still stored. A surah outside 1–114 or an ayah outside 1–286 is ignored
            // in both places; for example, a posted surah 0 neither counts as a change nor
            // replaces the stored one. A reciter change counts only when audio comes from
            // EveryAyah.
            var quranSelectionChanged =
                (model.SurahNumber is >= 1 and <= 114 && model.SurahNumber != request.SurahNumber) ||
                (model.AyahNumber is >= 1 and <= 286 && model.AyahNumber != request.AyahNumber) ||
                (model.AyahNumberEnd is > 0 ? model.AyahNumberEnd : null) != request.AyahNumberEnd ||
                (request.AudioSource == AudioSourceType.EveryAyah && model.ReciterId != request.ReciterId);

            if (model.SurahNumber is >= 1 and <= 114)
                request.SurahNumber = model.SurahNumber;

            if (model.AyahNumber is >= 1 and <= 286)
                request.AyahNumber = model.AyahNumber;

            // An end ayah of 0 or below is stored as null, which means a single ayah.
            request.AyahNumberEnd = model.AyahNumberEnd is > 0 ? model.AyahNumberEnd : null;

            if (request.AudioSource == AudioSourceType.EveryAyah)
                request.ReciterId = model.ReciterId;

            if (!string.IsNullOrWhiteSpace(model.AlbanianEdition))
                request.AlbanianEdition = model.AlbanianEdition;

            // Chunks edited for the old surah, ayah or reciter no longer match the new selection,
            // so they are dropped rather than saved.
            if (quranSelectionChanged)
                reviewChunks = new List<ReviewChunk>();
        }
        else if (reviewChunks.Count == 0)
        {
            // Non-Quran content has no fetched text to fall back on, so it cannot be generated
            // without chunks; nothing has been saved at this point.
            if (isAjax) return Json(new { success = false, message = "Shto tekstin e hadithit para se ta gjenerosh." });

            TempData["Error"] = "Shto tekstin e hadithit para se ta gjenerosh.";
            return RedirectToAction(nameof(Review), new { id = request.Id });
        }

        // An empty list is stored as null, so the next review load reports IsReedit as false.
        request.ReviewChunksJson = reviewChunks.Count > 0
            ? JsonSerializer.Serialize(reviewChunks)
            : null;
        request.CustomTranslationsJson = BuildCustomTranslationsFromChunks(reviewChunks);
        request.ManualTimingsJson = null;
        request.FontFamily = model.FontFamily;
        request.ArabicFontFamily = NormalizeArabicFontFamily(model.ArabicFontFamily);
        request.ArabicWordSpacing = NormalizeArabicWordSpacing(model.ArabicWordSpacing);
        request.VideoStylePreset = NormalizeVideoStylePreset(model.VideoStylePreset);
        request.TextSizePreset = NormalizeTextSizePreset(model.TextSizePreset);
        request.ArabicTextSizePreset = NormalizeTextSizePreset(model.ArabicTextSizePreset);
        request.AlbanianTextSizePreset = NormalizeTextSizePreset(model.AlbanianTextSizePreset);
        request.ArabicFontColor = NormalizeHexColor(model.ArabicFontColor);
        request.FontColor = NormalizeHexColor(model.FontColor);
        request.TextBackdrop = NormalizeTextBackdrop(model.TextBackdrop);
        // Hadith videos always hide the reference, whatever the form sent.
        request.ReferenceStyle = request.ContentType == ContentType.Hadith
            ? "Hidden"
            : NormalizeReferenceStyle(model.ReferenceStyle);
        request.TextPositionY = model.TextPositionY;
        // Only uploaded and YouTube audio take a free-text reciter name, with 120 passed as the
        // length limit; EveryAyah requests keep the reciter id.
        if (request.AudioSource is AudioSourceType.UserUpload or AudioSourceType.YouTube)
            request.UploadedReciterName = NormalizeOptionalText(model.ReciterName, 120);

        // Runs after the style fields are assigned but before the save below, so a false result
        // returns without reaching that save.
        var hasEditableAudio = await EnsureEditableUploadSourceAsync(
            request,
            userId,
            ct: HttpContext.RequestAborted);

        if (!hasEditableAudio)
        {
            if (isAjax)
                return Json(new { success = false, message = "Skedari origjinal i upload/YouTube nuk u gjet dhe nuk ka video finale prej nga mund te rikrijohet audio. Ngarko videon/audio edhe njehere." });

            TempData["Error"] = "Skedari origjinal i upload/YouTube nuk u gjet dhe nuk ka video finale prej nga mund te rikrijohet audio. Ngarko videon/audio edhe njehere.";
            return RedirectToAction(nameof(Create));
        }

        // A background is replaced only when the posted id is positive, while the second
        // background, watermark and end-screen ids are overwritten as posted, including null.
        if (model.BackgroundAssetId > 0)
            request.BackgroundAssetId = model.BackgroundAssetId;

        request.Background2AssetId = model.Background2AssetId;

        request.WatermarkAssetId = model.WatermarkAssetId;
        request.WatermarkPosition = model.WatermarkPosition;
        request.EndScreenAssetId = model.EndScreenAssetId;
        // Only 2500 and 4000 are accepted; a posted 3000, for example, is stored as 2500.
        request.VideoBitrateKbps = model.VideoBitrateKbps == 2500 || model.VideoBitrateKbps == 4000 ? model.VideoBitrateKbps : 2500;
        request.SocialBarStyle = NormalizeSocialBarStyle(model.SocialBarStyle);
        request.SocialBarColor = NormalizeHexColor(model.SocialBarColor);
        request.SocialBarTiming = NormalizeSocialBarTiming(model.SocialBarTiming);
        request.VideoTitle = string.IsNullOrWhiteSpace(model.VideoTitle) ? null : model.VideoTitle.Trim();
        request.VideoTitlePosition = NormalizeVideoTitlePosition(model.VideoTitlePosition);
        request.TitleFontFamily = string.IsNullOrWhiteSpace(model.TitleFontFamily) ? "Montserrat" : model.TitleFontFamily;
        request.TitleSizePreset = NormalizeTextSizePreset(model.TitleSizePreset);
        request.TitleColor = NormalizeHexColor(model.TitleColor);
        // Matched without regard to case, so "oriental" is stored as "Oriental" and any other
        // value as "None".
        request.TitleFrameStyle = string.Equals(model.TitleFrameStyle, "Oriental", StringComparison.OrdinalIgnoreCase)
            ? "Oriental"
            : "None";

        // Title audio is kept only for Quran requests with uploaded or YouTube audio, a start of
        // at least 0 and a duration above 0. For example, a posted duration of 0 clears both
        // values.
        if (request.ContentType == ContentType.Quran && request.AudioSource is AudioSourceType.UserUpload or AudioSourceType.YouTube
            && model.TitleAudioStartSec is >= 0 && model.TitleAudioDurationSec is > 0)
        {
            request.TitleAudioStartSec = model.TitleAudioStartSec;
            request.TitleAudioDurationSec = model.TitleAudioDurationSec;
        }
        else
        {
            request.TitleAudioStartSec = null;
            request.TitleAudioDurationSec = null;
        }

        // Title chunk silence applies only to Hadith, and every other content type stores false.
        request.TitleChunkSilence = request.ContentType == ContentType.Hadith && model.TitleChunkSilence;
        request.EndSilence = model.EndSilence;
        request.WordHighlight = model.WordHighlight;
        request.HighlightColor = NormalizeHexColor(model.HighlightColor);
        request.OutputHeight = model.OutputHeight == 1920 ? 1920 : 1280;

        // Resetting the status, error and output path lets the status page treat the request as
        // newly queued instead of showing the previous result.
        request.Status = VideoStatus.Queued;
        request.ErrorMessage = null;
        request.OutputFilePath = null;
        request.UpdatedAt = DateTime.UtcNow;

        if (request.AudioSource is AudioSourceType.UserUpload or AudioSourceType.YouTube)
        {
            // Negative trims are clamped, so -1.5 becomes 0; requests using other audio sources
            // keep the trims they already had.
            request.AudioTrimStartSec = Math.Max(0, model.TrimStartSec);
            request.AudioTrimEndSec = Math.Max(0, model.TrimEndSec);
        }

        // The save happens before enqueueing because the job receives only the id and reads the
        // rest of the request from the database.
        await _context.SaveChangesAsync();
        await _activityLogger.LogAsync(userId ?? string.Empty, "VideoGenerated", $"Video #{request.Id}", HttpContext.RequestAborted);
        // The job goes to the HangfireQueues.Local queue, and because only request.Id is captured,
        // the job sees the row as saved above.
        BackgroundJob.Enqueue<VideoGenerationJob>(HangfireQueues.Local, j => j.ExecuteAsync(request.Id));

        // Script callers get the id so they can follow progress themselves, while form posts are
        // redirected to the Status page.
        if (isAjax)
            return Json(new { success = true, requestId = request.Id });

        return RedirectToAction(nameof(Status), new { id = request.Id });
    }
}
