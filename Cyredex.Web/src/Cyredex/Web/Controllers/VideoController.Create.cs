/*
 * Handles the first step of making a video. The GET Create action builds the form, optionally
 * prefilled with a surah and verse range. The POST Create action validates the submission by
 * content type and audio source, then saves a VideoRequest. From there it either queues rendering
 * at once (quick-generate) or stores the user's audio, from an upload or a YouTube download, and
 * sends the user to Review. The row is saved before any file is written because file names use the
 * generated Id, and if storing the audio fails the row is removed again. Review and Studio load
 * the same model through LoadReviewViewModelAsync and differ only in the view they render.
 */
using Cyredex.Application.Interfaces;
using Cyredex.Domain.Entities;
using Cyredex.Domain.Enums;
using Cyredex.Infrastructure.Jobs;
using Cyredex.Infrastructure.Persistence;
using Cyredex.Web.ViewModels;
using Hangfire;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Caching.Memory;
using System.Net.Http.Headers;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text.Json;

namespace Cyredex.Web.Controllers;

[Authorize]
public partial class VideoController : Controller
{
    private readonly AppDbContext _context;
    private readonly IWebHostEnvironment _env;
    private readonly IVerseCacheService _verseCacheService;
    /// <summary>
    /// Holds the injected IVideoComposerService; the field name differs from the interface it
    /// stores.
    /// </summary>
    private readonly IVideoComposerService _ffmpegService;
    private readonly IEveryAyahClient _everyAyahClient;
    private readonly IQuranTimingService _quranTimingService;
    private readonly Microsoft.Extensions.Configuration.IConfiguration _config;
    private readonly Cyredex.Web.Authorization.ICurrentOrgContext _orgContext;
    private readonly Cyredex.Application.Interfaces.IActivityLogger _activityLogger;
    private readonly Microsoft.Extensions.Logging.ILogger<VideoController> _logger;

    /// <summary>
    /// 200 * 1024 * 1024 = 209,715,200 bytes, which still fits in int before it is widened to long.
    /// </summary>
    private const long MaxUploadBytes = 200 * 1024 * 1024; // 200 MB
    private const string ArabicEdition = "ar.uthmani";
    private const string PhraseSeparator = "\n<<<CYREDEX_PHRASE>>>\n";
    private const int MaxBatchVideos = 50;
    private const int MaxYoutubeFetchAttempts = 3;

    public VideoController(
        AppDbContext dbContext,
        IWebHostEnvironment env,
        IVerseCacheService verseCacheService,
        IVideoComposerService videoComposerService,
        IEveryAyahClient everyAyahClient,
        IQuranTimingService quranTimingService,
        Microsoft.Extensions.Configuration.IConfiguration configuration,
        Cyredex.Web.Authorization.ICurrentOrgContext orgContext,
        Cyredex.Application.Interfaces.IActivityLogger activityLogger,
        Microsoft.Extensions.Logging.ILogger<VideoController> logger)
    {
        _context = dbContext;
        _env = env;
        _verseCacheService = verseCacheService;
        _ffmpegService = videoComposerService;
        _everyAyahClient = everyAyahClient;
        _quranTimingService = quranTimingService;
        _config = configuration;
        _orgContext = orgContext;
        _activityLogger = activityLogger;
        _logger = logger;
    }

    [HttpGet]
    public async Task<IActionResult> Create(int? surah, int? from, int? to, ContentType? type)
    {
        // Runs before BuildFormAsync so the form's asset lists are built after any seeding has
        // happened.
        await EnsureBackgroundsSeededAsync();

        var vm = await BuildFormAsync();
        // The default template starts preselected; the POST action applies whatever TemplateId
        // comes back.
        vm.TemplateId = vm.DefaultTemplateId;

        await PopulateRecentRangesAsync(vm);

        // A content type in the query string overrides the form default only when it is supplied.
        if (type is { } t) vm.ContentType = t;

        // A missing or out-of-range surah leaves the surah and verse fields at the form's
        // defaults.
        if (surah is >= 1 and <= 114)
        {
            var verseCount = Helpers.QuranSurahs.VerseCount(surah.Value);
            vm.SurahNumber = surah.Value;
            // The start verse is clamped into the surah's length; for surah 1 (7 verses), from=10
            // becomes 7 and from=0 becomes 1.
            vm.AyahNumber = Math.Clamp(from ?? 1, 1, verseCount);
            // An end is kept only when it is past the start, then capped at the surah's length and
            // at start+19, so a link never preselects more than the 20 verses the POST allows.
            // Example: surah 2, from=280, to=300 gives min(min(300,286),299) = 286. If to equals
            // from, the end is null and the request covers a single verse.
            vm.AyahNumberEnd = to is > 0 && to.Value > vm.AyahNumber
                ? Math.Min(Math.Min(to.Value, verseCount), vm.AyahNumber + 19)
                : null;
        }

        return View(vm);
    }

    // Returns a Shqip error string if the caller exceeds per-user or per-org rate limits, else null.
    // Pass excludeRequestId when re-generating an existing video (so it doesn't count itself).
    private async Task<string?> CheckGenerationLimitsAsync(string userId, int? excludeRequestId = null)
    {
        // Admins bypass both the active-job limit and the hourly limit.
        if (await IsAdminUserAsync()) return null;

        // Defaults to 3 when the configuration key is absent.
        var maxActive = _config.GetValue("Limits:MaxActiveJobsPerUser", 3);
        // When excludeRequestId is null the Id comparison is true for every row, so nothing is
        // excluded.
        var activeCount = await _context.VideoRequests.CountAsync(v =>
            v.UserId == userId
            && (v.Id != excludeRequestId)
            && (v.Status == VideoStatus.Pending || v.Status == VideoStatus.Processing));
        // With the default of 3, a user who already has 3 Pending or Processing requests is
        // refused a fourth.
        if (activeCount >= maxActive)
            return $"Ke {activeCount} video aktive në radhë. Prit të përfundojë njëra para se të fillosh tjetrën.";

        // The hourly limit counts every request created in the last hour, whatever its status,
        // over a sliding window measured in UTC to match CreatedAt.
        var maxPerHour = _config.GetValue("Limits:MaxVideoRequestsPerHour", 10);
        var oneHourAgo = DateTime.UtcNow.AddHours(-1);
        var recentCount = await _context.VideoRequests.CountAsync(v => v.UserId == userId && v.CreatedAt >= oneHourAgo);
        if (recentCount >= maxPerHour)
            return $"Ke arritur limitin prej {maxPerHour} video/orë. Provo sërish pas pak kohe.";

        return null;
    }

    [HttpPost]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> Create(CreateVideoViewModel model)
    {
        // Validate based on ContentType
        if (model.ContentType == ContentType.Quran)
        {
            // Errors are collected rather than returned early, so every invalid field is reported
            // together.
            if (model.SurahNumber < 1 || model.SurahNumber > 114)
                ModelState.AddModelError(nameof(model.SurahNumber), "Numri i sures duhet të jetë mes 1 dhe 114.");

            // 286 is the largest verse number in any surah. For a valid surah the check compares
            // against the length of the chosen surah.
            var maxAyah = model.SurahNumber is >= 1 and <= 114 ? Helpers.QuranSurahs.VerseCount(model.SurahNumber) : 286;
            if (model.AyahNumber < 1 || model.AyahNumber > maxAyah)
                ModelState.AddModelError(nameof(model.AyahNumber), $"Numri i ajetit duhet të jetë mes 1 dhe {maxAyah}.");

            // The end-verse checks are exclusive of one another and the count is inclusive: verses
            // 5 to 24 (20 verses) pass, while 5 to 25 (21 verses) fail.
            if (model.AyahNumberEnd.HasValue)
            {
                if (model.AyahNumberEnd.Value < model.AyahNumber)
                    ModelState.AddModelError(nameof(model.AyahNumberEnd), "Ajeti i fundit nuk mund të jetë më i vogël se ajeti i parë.");
                else if (model.AyahNumberEnd.Value > maxAyah)
                    ModelState.AddModelError(nameof(model.AyahNumberEnd), $"Ajeti i fundit nuk mund të jetë më i madh se {maxAyah}.");
                else if (model.AyahNumberEnd.Value - model.AyahNumber + 1 > 20)
                    ModelState.AddModelError(nameof(model.AyahNumberEnd), "Maksimumi i lejuar është 20 ajete në një video.");
            }

            // Only validate reciter when the user wants EveryAyah to fetch the audio
            if (model.AudioSource == AudioSourceType.EveryAyah && model.ReciterId == ReciterId.None)
                ModelState.AddModelError(nameof(model.ReciterId), "Ju lutemi zgjidhni recitesin.");
        }
        else
        {
            // Hadith: audio source must be upload or YouTube (no EveryAyah)
            if (model.AudioSource == AudioSourceType.EveryAyah)
                ModelState.AddModelError(nameof(model.AudioSource), "Për hadithe zgjidh 'Ngarko skedar' ose 'YouTube'.");
        }

        // Validate uploaded file (audio/video → composer extracts & converts the audio track)
        if (model.AudioSource == AudioSourceType.UserUpload)
        {
            // Only the first failing rule adds an error: a missing or empty file, then the size
            // limit, then the file type.
            if (model.UploadedAudio is null || model.UploadedAudio.Length == 0)
                ModelState.AddModelError(nameof(model.UploadedAudio), "Ju lutemi ngarkoni nje skedar audio ose video.");
            else if (model.UploadedAudio.Length > MaxUploadBytes)
                ModelState.AddModelError(nameof(model.UploadedAudio), "Skedari nuk mund te jete me i madh se 200 MB.");
            else
            {
                // Path.GetExtension returns the extension with its leading dot, for example
                // ".mp3", and that form is what gets checked.
                var ext = Path.GetExtension(model.UploadedAudio.FileName);
                if (!AllowedAudioVideoExts.Contains(ext))
                    ModelState.AddModelError(nameof(model.UploadedAudio), "Format i pa lejuar. Lejohen formatet e zakonshme audio (mp3, wav, aac, m4a, ogg, opus, flac, wma, mpeg…) dhe video (mp4, mov, mkv, webm, avi…).");
            }
        }

        // Validate YouTube URL
        if (model.AudioSource == AudioSourceType.YouTube)
        {
            // The URL is trimmed before validation, and again later before it is downloaded.
            if (string.IsNullOrWhiteSpace(model.YoutubeUrl))
                ModelState.AddModelError(nameof(model.YoutubeUrl), "Ju lutemi vendosni URL-in e YouTube-it.");
            else if (!IsValidYoutubeUrl(model.YoutubeUrl.Trim()))
                ModelState.AddModelError(nameof(model.YoutubeUrl), "URL jo e vlefshme. Shembull: https://www.youtube.com/watch?v=...");
        }

        // Only the fields set below are carried from the submission onto the freshly built form.
        if (!ModelState.IsValid)
        {
            await EnsureBackgroundsSeededAsync();
            var invalidVm = await BuildFormAsync();
            invalidVm.ContentType = model.ContentType;
            invalidVm.SurahNumber = model.SurahNumber;
            invalidVm.AyahNumber = model.AyahNumber;
            invalidVm.AyahNumberEnd = model.AyahNumberEnd;
            invalidVm.ReciterId = model.ReciterId;
            invalidVm.AlbanianEdition = model.AlbanianEdition;
            invalidVm.AudioSource = model.AudioSource;
            invalidVm.UploadedReciterName = model.UploadedReciterName;
            invalidVm.YoutubeUrl = model.YoutubeUrl;
            invalidVm.TemplateId = model.TemplateId;
            return View(invalidVm);
        }

        // The user id comes from the NameIdentifier claim, which the controller's [Authorize]
        // attribute requires a signed-in user to have.
        var userId = User.FindFirstValue(ClaimTypes.NameIdentifier);
        // The organization is resolved with the request's abort token, so a cancelled request
        // stops this lookup.
        var orgId = (await _orgContext.GetMembershipAsync(HttpContext.RequestAborted)).OrganizationId;
        bool isHadith = model.ContentType == ContentType.Hadith;

        // Quick-generate: only for the simple case (Quran + preset voice), so EveryAyah does the work end to end.
        bool quickGenerate = model.QuickGenerate && !isHadith && model.AudioSource == AudioSourceType.EveryAyah;

        // Rate limits are checked here only for quick-generate, the one path that queues a render
        // straight from this action.
        if (quickGenerate)
        {
            var limitMsg = await CheckGenerationLimitsAsync(userId!);
            if (limitMsg is not null)
            {
                // TempData keeps the message across the redirect to MyVideos.
                TempData["LimitError"] = limitMsg;
                return RedirectToAction(nameof(MyVideos));
            }
        }

        // Hadith requests store surah 1, verse 1, no end verse and a fixed Arabic font in place of
        // the submitted values. Both timestamps come from DateTime.UtcNow.
        var request = new VideoRequest
        {
            ContentType = model.ContentType,
            SurahNumber = isHadith ? 1 : model.SurahNumber,
            AyahNumber = isHadith ? 1 : model.AyahNumber,
            AyahNumberEnd = isHadith ? null : model.AyahNumberEnd,
            ReciterId = model.ReciterId,
            BackgroundAssetId = model.BackgroundAssetId,
            WatermarkAssetId = model.WatermarkAssetId,
            EndScreenAssetId = model.EndScreenAssetId,
            WatermarkPosition = model.WatermarkPosition,
            Status = VideoStatus.Pending,
            UserId = userId,
            OrganizationId = orgId,
            ShareToken = GenerateShareToken(),
            FontFamily = model.FontFamily,
            ArabicFontFamily = isHadith ? "UthmanTN" : NormalizeArabicFontFamily(model.ArabicFontFamily),
            ArabicWordSpacing = NormalizeArabicWordSpacing(model.ArabicWordSpacing),
            VideoStylePreset = NormalizeVideoStylePreset(model.VideoStylePreset),
            TextSizePreset = NormalizeTextSizePreset(model.TextSizePreset),
            ArabicTextSizePreset = NormalizeTextSizePreset(model.ArabicTextSizePreset),
            AlbanianTextSizePreset = NormalizeTextSizePreset(model.AlbanianTextSizePreset),
            ArabicFontColor = NormalizeHexColor(model.ArabicFontColor),
            FontColor = NormalizeHexColor(model.FontColor),
            TextBackdrop = NormalizeTextBackdrop(model.TextBackdrop),
            ReferenceStyle = NormalizeReferenceStyle(model.ReferenceStyle),
            TextPositionY = model.TextPositionY,
            AlbanianEdition = model.AlbanianEdition,
            AudioSource = model.AudioSource,
            UploadedReciterName = NormalizeOptionalText(model.UploadedReciterName, 120),
            CreatedAt = DateTime.UtcNow,
            UpdatedAt = DateTime.UtcNow
        };

        // Apply brand defaults for unset kit assets, then a chosen template preset (explicit overrides)
        await ApplyDefaultWatermarkAsync(orgId, request);
        // With no TemplateId, only the default watermark step runs.
        if (model.TemplateId is { } tplId)
            await ApplyTemplateAsync(request, tplId, orgId);

        // Quick-generate skips Review: go straight to render via the local Hangfire queue
        if (quickGenerate)
        {
            // The status is set before the first save, so a quick-generate row is never stored as
            // Pending.
            request.Status = VideoStatus.Processing;
        }

        // SaveChangesAsync assigns request.Id, which the activity log, the audio file names and
        // the queued job all depend on.
        _context.VideoRequests.Add(request);
        await _context.SaveChangesAsync();
        // A null user id is logged as an empty string.
        await _activityLogger.LogAsync(userId ?? string.Empty, "VideoCreated", $"Video #{request.Id}", HttpContext.RequestAborted);
        if (quickGenerate)
            await _activityLogger.LogAsync(userId ?? string.Empty, "VideoGenerated", $"Video #{request.Id}", HttpContext.RequestAborted);

        if (quickGenerate)
        {
            // The job receives only the id, and it is enqueued after the save, so the row already
            // exists when the job reads it.
            BackgroundJob.Enqueue<VideoGenerationJob>(HangfireQueues.Local, j => j.ExecuteAsync(request.Id));
            return RedirectToAction(nameof(Status), new { id = request.Id });
        }

        string savedPath;

        // Upload path: the file is written to disk under the new request's Id, and its path is
        // saved on the request.
        if (model.AudioSource == AudioSourceType.UserUpload && model.UploadedAudio is not null)
        {
            var ext = Path.GetExtension(model.UploadedAudio.FileName).ToLowerInvariant();
            // Each user has a folder under the web root, and "anon" is used when no user id is
            // present.
            var userFolder = Path.Combine(_env.WebRootPath, "audio-uploads", userId ?? "anon");
            Directory.CreateDirectory(userFolder);

            // Request 42 with an upload named "Clip.MP3" is stored as audio_42.mp3, because the
            // extension is lower-cased.
            savedPath = Path.Combine(userFolder, $"audio_{request.Id}{ext}");
            try
            {
                // The file stream is closed before the path is recorded, so the saved path always
                // points at a finished file.
                await using (var fs = System.IO.File.Create(savedPath))
                    await model.UploadedAudio.CopyToAsync(fs);

                request.UploadedAudioPath = savedPath;
                await _context.SaveChangesAsync();
            }
            catch
            {
                // Any failure removes the partial file and the request row, then rethrows so the
                // error still reaches the caller.
                DeleteFileIfExists(savedPath);
                _context.VideoRequests.Remove(request);
                await _context.SaveChangesAsync();
                throw;
            }
        }

        if (model.AudioSource == AudioSourceType.YouTube && !string.IsNullOrWhiteSpace(model.YoutubeUrl))
        {
            var userFolder = Path.Combine(_env.WebRootPath, "audio-uploads", userId ?? "anon");
            Directory.CreateDirectory(userFolder);
            // Downloaded YouTube audio is always saved with an .m4a name.
            var outputPath = Path.Combine(userFolder, $"audio_{request.Id}.m4a");

            try
            {
                await DownloadYoutubeAudioAsync(model.YoutubeUrl.Trim(), outputPath);
                // A missing or zero-length file counts as a failed download even if no exception
                // was thrown.
                if (!System.IO.File.Exists(outputPath) || new FileInfo(outputPath).Length == 0)
                    throw new InvalidOperationException("YouTube audio nuk u ruajt ne disk.");

                request.UploadedAudioPath = outputPath;
                await _context.SaveChangesAsync();
            }
            catch (Exception ex)
            {
                // Roll back the request so the user can retry with a different URL
                DeleteFileIfExists(outputPath);
                // The row and any partial file are removed before the form is shown again.
                _context.VideoRequests.Remove(request);
                await _context.SaveChangesAsync();

                // VideoUnavailableException gets its own message. Any other error message is cut
                // to its first 180 characters.
                TempData["Error"] = ex is YoutubeExplode.Exceptions.VideoUnavailableException
                    ? "Shkarkimi nga YouTube dështoi — YouTube po bllokon përkohësisht kërkesat nga serveri (jo problem i linkut). Provo përsëri pas pak minutash."
                    : "Shkarkimi nga YouTube dështoi: " + ex.Message[..Math.Min(ex.Message.Length, 180)];

                // The form is rebuilt with only the content, audio and verse fields, and it is
                // returned directly instead of redirecting.
                await EnsureBackgroundsSeededAsync();
                var reVm = await BuildFormAsync();
                reVm.ContentType = model.ContentType;
                reVm.AudioSource = model.AudioSource;
                reVm.YoutubeUrl = model.YoutubeUrl;
                reVm.SurahNumber = model.SurahNumber;
                reVm.AyahNumber = model.AyahNumber;
                reVm.AyahNumberEnd = model.AyahNumberEnd;
                return View(reVm);
            }
        }

        // Upload, YouTube and non-quick EveryAyah requests all stop at Review before any rendering
        // is queued.
        return RedirectToAction(nameof(Review), new { id = request.Id });
    }

    [HttpGet]
    public async Task<IActionResult> Review(int id)
    {
        // The helper returns either a model or a redirect; when a redirect is present it is
        // returned instead of the view.
        var (vm, redirect) = await LoadReviewViewModelAsync(id);
        return redirect ?? View(vm);
    }

    public async Task<IActionResult> Studio(int id)
    {
        // Studio has no HTTP verb attribute, so it answers any method, and it shows the same data
        // as Review in the "Studio" view.
        var (vm, redirect) = await LoadReviewViewModelAsync(id);
        return redirect ?? View("Studio", vm);
    }
}
