/*
 * Mobile API endpoints that let an organization member queue Quran recitation videos and then poll
 * them. Videos can use per-ayah reciter audio, an uploaded audio or video file, or audio pulled
 * from a YouTube link. Each create endpoint follows the same order: validate surah, ayah range,
 * background and watermark, check the per-user limits, build a Pending VideoRequest, apply style
 * and watermark defaults, and save it. Only then is a Hangfire VideoGenerationJob queued with the
 * saved Id. The two file-based paths also write the audio under the web root and remove both the
 * file and the row if that step fails.
 */
using System.Security.Claims;
using Cyredex.Domain.Entities;
using Cyredex.Domain.Enums;
using Cyredex.Infrastructure.Jobs;
using Cyredex.Infrastructure.Persistence;
using Cyredex.Web.Authorization;
using Hangfire;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;

using YoutubeExplode;

namespace Cyredex.Web.Controllers.Api.Mobile;

[ApiController]
[Route("api/mobile/videos")]
[Authorize(AuthenticationSchemes = "Identity.Bearer", Policy = "RequireVideoCreatorOrAbove")]
public partial class MobileVideosController : ControllerBase
{
    /// <summary>
    /// The ayah count is inclusive of both ends, so ayah 5 to 24 is 20 ayahs and allowed, while 5
    /// to 25 is 21 and rejected.
    /// </summary>
    private const int MaxAyahRange = 20;
    /// <summary>
    /// 200 * 1024 * 1024 = 209,715,200 bytes, compared against IFormFile.Length in
    /// CreateFromUpload.
    /// </summary>
    private const long MaxUploadBytes = 200L * 1024 * 1024; // 200 MB
    private const int MaxYoutubeFetchAttempts = 3;

    /// <summary>
    /// Case-insensitive, so ".MP3" passes as well as ".mp3". Entries carry the leading dot because
    /// Path.GetExtension returns it; a file name with no extension yields an empty string and is
    /// rejected.
    /// </summary>
    private static readonly HashSet<string> AllowedAudioVideoExts = new(StringComparer.OrdinalIgnoreCase)
    {
        // Audio
        ".mp3", ".wav", ".aac", ".m4a", ".m4b", ".ogg", ".oga", ".opus",
        ".flac", ".wma", ".aiff", ".aif", ".amr",
        ".mpeg", ".mpga", ".mp2", ".mp1",
        // Video
        ".mp4", ".mov", ".mkv", ".webm", ".avi", ".mpg", ".m4v", ".3gp", ".flv", ".ts", ".wmv",
    };
    private readonly Cyredex.Infrastructure.Persistence.AppDbContext _db;
    private readonly Cyredex.Infrastructure.Jobs.VideoProgressTracker _progress;
    private readonly Microsoft.AspNetCore.Hosting.IWebHostEnvironment _env;
    private readonly Microsoft.Extensions.Configuration.IConfiguration _configuration;
    private readonly Cyredex.Web.Authorization.ICurrentOrgContext _orgContext;

    public MobileVideosController(
        AppDbContext dbContext,
        VideoProgressTracker progressTracker,
        IWebHostEnvironment env,
        IConfiguration configuration,
        ICurrentOrgContext orgContext)
    {
        _db = dbContext;
        _progress = progressTracker;
        _env = env;
        _configuration = configuration;
        _orgContext = orgContext;
    }

    [HttpPost]
    public async Task<IActionResult> Create(CreateMobileVideoRequest model, CancellationToken ct)
    {
        // Create is the only path that reads ReciterId. The upload and YouTube paths take their
        // audio elsewhere and leave it unset.
        if (!Enum.IsDefined(typeof(ReciterId), model.ReciterId))
            return BadRequest(new { message = "Recitesi nuk është i vlefshëm." });

        var userId = User.FindFirstValue(ClaimTypes.NameIdentifier);
        var membership = await _orgContext.GetMembershipAsync(ct);
        var organizationId = membership.OrganizationId;

        // ValidateCommonAsync returns a user-facing message or null. The first failing rule wins,
        // so at most one message is returned.
        var validationError = await ValidateCommonAsync(model.SurahNumber, model.AyahNumber, model.AyahNumberEnd, model.BackgroundAssetId, organizationId, ct);
        if (validationError is not null) return BadRequest(new { message = validationError });

        if (!await WatermarkBelongsToOrganizationAsync(model.WatermarkAssetId, organizationId, ct))
            return BadRequest(new { message = "Watermark-u i zgjedhur nuk u gjet." });

        // Limits are checked before the new row is added, so the request being created is not in
        // either count.
        var limits = await CheckLimitsAsync(userId, ct);
        if (limits is not null) return StatusCode(429, new { message = limits });

        var request = new VideoRequest
        {
            SurahNumber = model.SurahNumber,
            AyahNumber = model.AyahNumber,
            AyahNumberEnd = model.AyahNumberEnd,
            ReciterId = (ReciterId)model.ReciterId,
            BackgroundAssetId = model.BackgroundAssetId,
            Status = VideoStatus.Pending,
            UserId = userId,
            OrganizationId = organizationId,
            ShareToken = GenerateShareToken(),
            AudioSource = AudioSourceType.EveryAyah,
            CreatedAt = DateTime.UtcNow,
            UpdatedAt = DateTime.UtcNow,
        };
        // Style is applied after the initializer and may set WatermarkAssetId from the model. The
        // brand default is consulted only when the caller gave no watermark.
        ApplyStyle(request, model);
        if (model.WatermarkAssetId is null)
            await ApplyBrandDefaultWatermarkAsync(request, organizationId, ct);

        _db.VideoRequests.Add(request);
        // Saving first assigns request.Id, which the job needs. Enqueuing before this line would
        // pass an unassigned Id.
        await _db.SaveChangesAsync(ct);

        BackgroundJob.Enqueue<VideoGenerationJob>(HangfireQueues.Local, j => j.ExecuteAsync(request.Id));

        return Ok(new { id = request.Id });
    }

    [HttpPost("upload")]
    public async Task<IActionResult> CreateFromUpload([FromForm] CreateMobileVideoUploadRequest model, CancellationToken ct)
    {
        var userId = User.FindFirstValue(ClaimTypes.NameIdentifier);
        var membership = await _orgContext.GetMembershipAsync(ct);
        var organizationId = membership.OrganizationId;

        var validationError = await ValidateCommonAsync(model.SurahNumber, model.AyahNumber, model.AyahNumberEnd, model.BackgroundAssetId, organizationId, ct);
        if (validationError is not null) return BadRequest(new { message = validationError });

        if (!await WatermarkBelongsToOrganizationAsync(model.WatermarkAssetId, organizationId, ct))
            return BadRequest(new { message = "Watermark-u i zgjedhur nuk u gjet." });

        // The null and zero-length checks come before the size and extension checks, so an empty
        // upload gets the "please upload" message.
        if (model.UploadedAudio is null || model.UploadedAudio.Length == 0)
            return BadRequest(new { message = "Ju lutemi ngarkoni një skedar audio ose video." });

        if (model.UploadedAudio.Length > MaxUploadBytes)
            return BadRequest(new { message = "Skedari nuk mund të jetë më i madh se 200 MB." });

        var ext = Path.GetExtension(model.UploadedAudio.FileName);
        if (!AllowedAudioVideoExts.Contains(ext))
            return BadRequest(new { message = "Format i pa lejuar. Lejohen formatet e zakonshme audio dhe video." });

        var limits = await CheckLimitsAsync(userId, ct);
        if (limits is not null) return StatusCode(429, new { message = limits });

        // Unlike Create, this leaves ReciterId unset and records the free-text reciter name. It is
        // whitespace-collapsed and cut to 120 characters.
        var request = new VideoRequest
        {
            SurahNumber = model.SurahNumber,
            AyahNumber = model.AyahNumber,
            AyahNumberEnd = model.AyahNumberEnd,
            BackgroundAssetId = model.BackgroundAssetId,
            Status = VideoStatus.Pending,
            UserId = userId,
            OrganizationId = organizationId,
            ShareToken = GenerateShareToken(),
            AudioSource = AudioSourceType.UserUpload,
            UploadedReciterName = NormalizeOptionalText(model.UploadedReciterName, 120),
            CreatedAt = DateTime.UtcNow,
            UpdatedAt = DateTime.UtcNow,
        };
        ApplyStyle(request, model);
        if (model.WatermarkAssetId is null)
            await ApplyBrandDefaultWatermarkAsync(request, organizationId, ct);

        _db.VideoRequests.Add(request);
        // The row is saved before the file is written because the file name embeds request.Id.
        await _db.SaveChangesAsync(ct);

        // Files are grouped per user under wwwroot/audio-uploads. A missing user id falls back to
        // the "anon" folder. CreateDirectory does nothing if the folder exists.
        var targetDir = Path.Combine(_env.WebRootPath, "audio-uploads", userId ?? "anon");
        Directory.CreateDirectory(targetDir);
        // The extension is lowercased, so "clip.MP4" for request 42 becomes audio_42.mp4.
        var savedPath = Path.Combine(targetDir, $"audio_{request.Id}{ext.ToLowerInvariant()}");

        try
        {
            // The await using block closes the stream before the path is stored, so the file is
            // complete once the row points to it.
            await using (var fs = System.IO.File.Create(savedPath))
                await model.UploadedAudio.CopyToAsync(fs, ct);

            request.UploadedAudioPath = savedPath;
            await _db.SaveChangesAsync(ct);
        }
        catch
        {
            // Cleanup removes the partial file and the pending row so no job is queued for missing
            // audio. CancellationToken.None lets the delete go through even when the original
            // token caused the failure. The exception is then rethrown.
            DeleteFileIfExists(savedPath);
            _db.VideoRequests.Remove(request);
            await _db.SaveChangesAsync(CancellationToken.None);
            throw;
        }

        BackgroundJob.Enqueue<VideoGenerationJob>(HangfireQueues.Local, j => j.ExecuteAsync(request.Id));

        return Ok(new { id = request.Id });
    }

    [HttpPost("youtube")]
    public async Task<IActionResult> CreateFromYoutube(CreateMobileVideoYoutubeRequest model, CancellationToken ct)
    {
        var userId = User.FindFirstValue(ClaimTypes.NameIdentifier);
        var membership = await _orgContext.GetMembershipAsync(ct);
        var organizationId = membership.OrganizationId;

        var validationError = await ValidateCommonAsync(model.SurahNumber, model.AyahNumber, model.AyahNumberEnd, model.BackgroundAssetId, organizationId, ct);
        if (validationError is not null) return BadRequest(new { message = validationError });

        if (!await WatermarkBelongsToOrganizationAsync(model.WatermarkAssetId, organizationId, ct))
            return BadRequest(new { message = "Watermark-u i zgjedhur nuk u gjet." });

        if (string.IsNullOrWhiteSpace(model.YoutubeUrl) || !IsValidYoutubeUrl(model.YoutubeUrl.Trim()))
            return BadRequest(new { message = "URL jo e vlefshme. Shembull: https://www.youtube.com/watch?v=..." });

        var limits = await CheckLimitsAsync(userId, ct);
        if (limits is not null) return StatusCode(429, new { message = limits });

        var request = new VideoRequest
        {
            SurahNumber = model.SurahNumber,
            AyahNumber = model.AyahNumber,
            AyahNumberEnd = model.AyahNumberEnd,
            BackgroundAssetId = model.BackgroundAssetId,
            Status = VideoStatus.Pending,
            UserId = userId,
            OrganizationId = organizationId,
            ShareToken = GenerateShareToken(),
            AudioSource = AudioSourceType.YouTube,
            UploadedReciterName = NormalizeOptionalText(model.UploadedReciterName, 120),
            CreatedAt = DateTime.UtcNow,
            UpdatedAt = DateTime.UtcNow,
        };
        ApplyStyle(request, model);
        if (model.WatermarkAssetId is null)
            await ApplyBrandDefaultWatermarkAsync(request, organizationId, ct);

        _db.VideoRequests.Add(request);
        await _db.SaveChangesAsync(ct);

        var targetDir = Path.Combine(_env.WebRootPath, "audio-uploads", userId ?? "anon");
        Directory.CreateDirectory(targetDir);
        // YouTube audio is always stored with the .m4a extension, regardless of the source format.
        var savedPath = Path.Combine(targetDir, $"audio_{request.Id}.m4a");

        try
        {
            await VideoController.DownloadYoutubeAudioAsync(model.YoutubeUrl.Trim(), savedPath);
            // A download that returns without leaving a non-empty file is treated as a failure and
            // routed into the same cleanup.
            if (!System.IO.File.Exists(savedPath) || new FileInfo(savedPath).Length == 0)
                throw new InvalidOperationException("YouTube audio nuk u ruajt në disk.");

            request.UploadedAudioPath = savedPath;
            await _db.SaveChangesAsync(ct);
        }
        catch (Exception ex)
        {
            DeleteFileIfExists(savedPath);
            _db.VideoRequests.Remove(request);
            await _db.SaveChangesAsync(CancellationToken.None);

            // VideoUnavailableException gets a fixed message. Any other error shows its own
            // message cut to at most 180 characters.
            var userMsg = ex is YoutubeExplode.Exceptions.VideoUnavailableException
                ? "Shkarkimi nga YouTube dështoi — YouTube po bllokon përkohësisht kërkesat nga serveri (jo problem i linkut). Provo përsëri pas pak minutash."
                : "Shkarkimi nga YouTube dështoi: " + ex.Message[..Math.Min(ex.Message.Length, 180)];

            return BadRequest(new { message = userMsg });
        }

        BackgroundJob.Enqueue<VideoGenerationJob>(HangfireQueues.Local, j => j.ExecuteAsync(request.Id));

        return Ok(new { id = request.Id });
    }

    [HttpGet("{id:int}")]
    public async Task<IActionResult> GetStatus(int id, CancellationToken ct)
    {
        var userId = User.FindFirstValue(ClaimTypes.NameIdentifier);
        // Filtering on UserId as well as Id means another user's video returns 404, not its data.
        var video = await _db.VideoRequests.AsNoTracking()
            .FirstOrDefaultAsync(v => v.Id == id && v.UserId == userId, ct);
        if (video is null)
            return NotFound();

        string? thumbnailUrl = null;
        // A thumbnail URL is offered only for completed videos whose thumb_{id}.jpg actually
        // exists under wwwroot/generated.
        if (video.Status == VideoStatus.Completed)
        {
            var thumbPath = Path.Combine(_env.WebRootPath, "generated", $"thumb_{id}.jpg");
            if (System.IO.File.Exists(thumbPath))
                thumbnailUrl = $"/generated/thumb_{id}.jpg";
        }

        // Live progress comes from the in-memory tracker, not the database. When it has no entry,
        // percent and message are returned as null.
        var progress = _progress.Get(id);

        return Ok(new
        {
            id = video.Id,
            status = video.Status.ToString(),
            statusCode = (int)video.Status,
            isCompleted = video.Status == VideoStatus.Completed,
            isFailed = video.Status == VideoStatus.Failed,
            isProcessing = video.Status == VideoStatus.Processing,
            outputFilePath = video.OutputFilePath,
            thumbnailPath = thumbnailUrl,
            errorMessage = video.ErrorMessage,
            percent = progress?.Percent,
            message = progress?.Message,
            updatedAt = video.UpdatedAt,
        });
    }

    [HttpGet]
    public async Task<IActionResult> List(CancellationToken ct)
    {
        var userId = User.FindFirstValue(ClaimTypes.NameIdentifier);

        // Rows with a TranslationOfRequestId are left out, so only top-level requests are listed,
        // newest first.
        var items = await _db.VideoRequests.AsNoTracking()
            .Where(v => v.UserId == userId && v.TranslationOfRequestId == null)
            .OrderByDescending(v => v.CreatedAt)
            .Select(v => new
            {
                id              = v.Id,
                status          = v.Status.ToString(),
                statusCode      = (int)v.Status,
                surahNumber     = v.SurahNumber,
                ayahNumber      = v.AyahNumber,
                ayahNumberEnd   = v.AyahNumberEnd,
                outputFilePath  = v.OutputFilePath,
                thumbnailPath   = v.Status == VideoStatus.Completed
                                    ? string.Format("/generated/thumb_{0}.jpg", v.Id)
                                    : (string?)null,
                createdAt       = v.CreatedAt,
                updatedAt       = v.UpdatedAt,
            })
            .ToListAsync(ct);

        return Ok(items);
    }

    private async Task<string?> ValidateCommonAsync(int surah, int ayah, int? ayahEnd, int backgroundAssetId, int organizationId, CancellationToken ct)
    {
        // Ayah numbers are bounded by the chosen surah's length.
        if (surah is < 1 or > 114) return "Numri i sures nuk është i vlefshëm.";
        // The upper bound depends on the surah. Checking surah first keeps VerseCount from
        // receiving a number outside 1–114.
        var maxAyah = Helpers.QuranSurahs.VerseCount(surah);
        if (ayah < 1 || ayah > maxAyah) return "Numri i ajetit nuk është i vlefshëm.";
        // A null end means a single-ayah video, so the range rules are skipped.
        if (ayahEnd is not null)
        {
            if (ayahEnd.Value < ayah)
                return "Ajeti i fundit nuk mund të jetë më i vogël se ajeti i parë.";
            if (ayahEnd.Value > maxAyah)
                return $"Ajeti i fundit nuk mund të jetë më i madh se {maxAyah}.";
            if ((ayahEnd.Value - ayah + 1) > MaxAyahRange)
                return $"Maksimumi i lejuar është {MaxAyahRange} ajete në një video.";
        }

        // The background must be active and either belong to the caller's organization or have a
        // null UserId.
        var bgExists = await _db.BackgroundAssets.AsNoTracking()
            .AnyAsync(b => b.Id == backgroundAssetId && b.IsActive
                && (b.OrganizationId == organizationId || b.UserId == null), ct);
        if (!bgExists)
            return "Sfondi i zgjedhur nuk u gjet.";

        return null;
    }

    private async Task<bool> WatermarkBelongsToOrganizationAsync(int? watermarkAssetId, int organizationId, CancellationToken ct)
    {
        // No watermark chosen counts as valid. Only a supplied id must match an asset in the same
        // organization.
        if (watermarkAssetId is null) return true;
        var id = watermarkAssetId.Value;
        return await _db.WatermarkAssets.AsNoTracking()
            .AnyAsync(w => w.Id == id && w.OrganizationId == organizationId, ct);
    }

    private async Task<string?> CheckLimitsAsync(string? userId, CancellationToken ct)
    {
        // Both limits come from configuration, defaulting to 3 active jobs and 10 requests per
        // hour.
        var maxActive = _configuration.GetValue<int>("Limits:MaxActiveJobsPerUser", 3);
        // Only Queued and Pending count as active, so Processing, Completed and Failed videos do
        // not block a new request.
        var activeCount = await _db.VideoRequests.CountAsync(
            v => v.UserId == userId && (v.Status == VideoStatus.Queued || v.Status == VideoStatus.Pending), ct);
        if (activeCount >= maxActive)
            return $"Ke {activeCount} video aktive në radhë. Prit të përfundojë njëra para se të fillosh tjetrën.";

        var maxPerHour = _configuration.GetValue<int>("Limits:MaxVideoRequestsPerHour", 10);
        // This is a rolling window. Every request created in the last 60 minutes counts, whatever
        // its status.
        var oneHourAgo = DateTime.UtcNow.AddHours(-1);
        var recentCount = await _db.VideoRequests.CountAsync(
            v => v.UserId == userId && v.CreatedAt >= oneHourAgo, ct);
        if (recentCount >= maxPerHour)
            return $"Ke arritur limitin prej {maxPerHour} video/orë. Provo sërish pas pak kohe.";

        return null;
    }

    private static void ApplyStyle(VideoRequest request, MobileVideoStyleInput style)
    {
        // An empty or whitespace font falls back to Poppins. Other values are trimmed but not
        // checked against a list.
        request.FontFamily = string.IsNullOrWhiteSpace(style.FontFamily) ? "Poppins" : style.FontFamily.Trim();
        request.ArabicTextSizePreset = NormalizeTextSizePreset(style.ArabicTextSizePreset);
        request.AlbanianTextSizePreset = NormalizeTextSizePreset(style.AlbanianTextSizePreset);
        request.ArabicFontColor = NormalizeHexColor(style.ArabicFontColor);
        request.FontColor = NormalizeHexColor(style.FontColor);
        request.TextBackdrop = NormalizeTextBackdrop(style.TextBackdrop);
        request.ReferenceStyle = NormalizeReferenceStyle(style.ReferenceStyle);
        // A missing position defaults to 0.5, and any value is clamped into 0.1–0.9; for example
        // 1.2 becomes 0.9 and 0.0 becomes 0.1.
        request.TextPositionY = Math.Clamp(style.TextPositionY ?? 0.5f, 0.1f, 0.9f);
        request.AlbanianEdition = string.IsNullOrWhiteSpace(style.AlbanianEdition) ? "sq.nahi" : style.AlbanianEdition.Trim();
        if (style.WatermarkAssetId.HasValue)
        {
            request.WatermarkAssetId = style.WatermarkAssetId.Value;
            // Positions outside 0–8 are ignored, so the request keeps whatever WatermarkPosition
            // it already had.
            if (style.WatermarkPosition is >= 0 and <= 8)
                request.WatermarkPosition = (WatermarkPosition)style.WatermarkPosition.Value;
        }
    }

    /// <summary>
    /// Matching is exact and case-sensitive; "large" or null falls through to "Medium".
    /// </summary>
    private static string NormalizeTextSizePreset(string? value)
        => value switch
        {
            "Smaller" => "Smaller",
            "Small" => "Small",
            "Large" => "Large",
            _ => "Medium",
        };

    /// <summary>
    /// Any unrecognized value, including null, becomes "Gold".
    /// </summary>
    private static string NormalizeReferenceStyle(string? value)
        => value switch
        {
            "White" => "White",
            "Pill" => "Pill",
            "Hidden" => "Hidden",
            _ => "Gold",
        };

    /// <summary>
    /// Any unrecognized value, including null, becomes "None", so the stored backdrop is always one
    /// of ten fixed names.
    /// </summary>
    private static string NormalizeTextBackdrop(string? value)
        => value switch
        {
            "Black" => "Black",
            "DimBlack" => "DimBlack",
            "White" => "White",
            "DimWhite" => "DimWhite",
            "DimGreen" => "DimGreen",
            "Glass" => "Glass",
            "Vignette" => "Vignette",
            "BottomWhite" => "BottomWhite",
            "BottomBlack" => "BottomBlack",
            _ => "None",
        };

    /// <summary>
    /// Only the full #RRGGBB form is accepted, after trimming. "#abc123" becomes "#ABC123", while
    /// "#abc" or "red" fall back to white.
    /// </summary>
    private static string NormalizeHexColor(string? value)
    {
        if (string.IsNullOrWhiteSpace(value)) return "#FFFFFF";
        var color = value.Trim();
        if (!System.Text.RegularExpressions.Regex.IsMatch(color, "^#[0-9A-Fa-f]{6}$")) return "#FFFFFF";
        return color.ToUpperInvariant();
    }

    private static string? NormalizeOptionalText(string? value, int maxLength)
    {
        if (string.IsNullOrWhiteSpace(value)) return null;
        // Runs of whitespace collapse to single spaces before the length cut; for example "  A   B
        // " becomes "A B".
        var normalized = System.Text.RegularExpressions.Regex.Replace(value.Trim(), "\\s+", " ");
        return normalized.Length <= maxLength ? normalized : normalized[..maxLength];
    }

    /// <summary>
    /// The pattern is anchored only at the start. It accepts watch?...v=, shorts/, live/ or
    /// youtu.be/ followed by 11 word or hyphen characters, with scheme and www optional. Anything
    /// may follow, so "youtu.be/abcdefghijk?t=5" passes.
    /// </summary>
    private static bool IsValidYoutubeUrl(string url) =>
        System.Text.RegularExpressions.Regex.IsMatch(
            url,
            @"^(https?://)?(www\.)?(youtube\.com/(watch\?.*v=|shorts/|live/)|youtu\.be/)[\w\-]{11}",
            System.Text.RegularExpressions.RegexOptions.IgnoreCase);

    private static void DeleteFileIfExists(string path)
    {
        if (string.IsNullOrWhiteSpace(path)) return;
        // Errors are swallowed so cleanup inside the catch blocks cannot replace the original
        // exception.
        try { if (System.IO.File.Exists(path)) System.IO.File.Delete(path); } catch { }
    }
    private static string GenerateShareToken()
    {
        // Nine random bytes encode to exactly 12 Base64 characters with no padding. Swapping + and
        // / gives a URL-safe token.
        var bytes = System.Security.Cryptography.RandomNumberGenerator.GetBytes(9);
        return Convert.ToBase64String(bytes)
            .Replace("+", "-")
            .Replace("/", "_")
            .Replace("=", "");
    }

    /// <summary>
    /// If the user did not pick a specific watermark, use their organization's default
    /// active watermark, or — failing that — the single active watermark if
    /// there is exactly one.
    /// </summary>
    private async Task ApplyBrandDefaultWatermarkAsync(VideoRequest request, int organizationId, CancellationToken ct)
    {
        // Only the organization's active watermarks are considered.
        var watermarks = await _db.WatermarkAssets.AsNoTracking()
            .Where(w => w.OrganizationId == organizationId && w.IsActive)
            .Select(w => new { w.Id, w.IsDefault, w.DefaultPosition })
            .ToListAsync(ct);

        // The first entry flagged IsDefault wins. Without one, a lone active watermark is used;
        // with none, or several and no default, the request keeps no watermark.
        var match = watermarks.FirstOrDefault(w => w.IsDefault)
            ?? (watermarks.Count == 1 ? watermarks[0] : null);
        if (match is null) return;

        request.WatermarkAssetId = match.Id;
        // As in ApplyStyle, a stored default position outside 0–8 is ignored rather than cast.
        if (match.DefaultPosition is >= 0 and <= 8)
            request.WatermarkPosition = (WatermarkPosition)match.DefaultPosition;
    }
}
