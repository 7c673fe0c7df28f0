/*
 * Serves translators working from finished videos that their owners marked as shared. Index lists
 * those videos, and Translate builds an editor with one row per review chunk or per ayah. Generate
 * saves a new pending VideoRequest that copies the source's visual and audio settings, then queues
 * it for rendering. The source row is only read and is never modified. Both the view and the post
 * first reload the source through LoadSharedAsync, so a video that stops being shared or completed
 * returns NotFound.
 */
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text.Json;
using Cyredex.Application.DTOs;
using Cyredex.Application.Interfaces;
using Cyredex.Domain.Entities;
using Cyredex.Domain.Enums;
using Cyredex.Infrastructure.Jobs;
using Cyredex.Infrastructure.Persistence;
using Hangfire;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Cyredex.Web.Helpers;
using Cyredex.Web.ViewModels;

namespace Cyredex.Web.Controllers;

/// <summary>
/// Listing of completed videos flagged as
/// <see cref="VideoRequest.SharedWithCollaborators"/>, and a translation
/// editor that lets a collaborator spawn a copy re-pointing it at a different
/// Quran language.
/// <para>
/// Each translated attempt becomes its own row. The source row keeps its own
/// translation untouched.
/// </para>
/// </summary>
[Authorize(Policy = "RequireTranslator")]
public class CollaborateController : Controller
{
    private readonly AppDbContext _db;
    private readonly IVerseCacheService _verseCache;
    private readonly IConfiguration _configuration;

    /// <summary>
    /// Caps how many ayahs AyahRange yields, which in turn limits how many verse lookups one editor
    /// page makes.
    /// </summary>
    private const int MaxAyahs = 20;

    public CollaborateController(
        AppDbContext dbContext,
        IVerseCacheService verseCacheService,
        IConfiguration configuration)
    {
        _db = dbContext;
        _verseCache = verseCacheService;
        _configuration = configuration;
    }

    private string ArabicEdition =>
        _configuration["ExternalApis:AlQuranCloud:ArabicEdition"] ?? "ar.uthmani";

    /// <summary>
    /// Null when the signed-in principal has no NameIdentifier claim; watermark queries then match
    /// only rows whose UserId is null.
    /// </summary>
    private string? CollaboratorId =>
        User.FindFirstValue(ClaimTypes.NameIdentifier);

    [HttpGet]
    public async Task<IActionResult> Index(CancellationToken ct)
    {
        // Projects only the columns the list needs, so each row's full settings are not loaded
        // just to show a card.
        var shared = await _db.VideoRequests.AsNoTracking()
            .Where(v =>
                v.SharedWithCollaborators
                && v.Status == VideoStatus.Completed)
            .OrderByDescending(v => v.UpdatedAt)
            .Select(v => new
            {
                v.Id,
                v.SurahNumber,
                v.AyahNumber,
                v.AyahNumberEnd,
                v.AudioSource,
                v.ReciterId,
                v.UploadedReciterName,
            })
            .ToListAsync(ct);

        // Loads every reciter once as a Code-to-name map, so naming each row is a lookup rather
        // than another query.
        var reciterNames = await _db.Reciters.AsNoTracking()
            .ToDictionaryAsync(r => r.Code, r => r.DisplayName, ct);

        var rows = shared.Select(v =>
        {
            // Upload and YouTube rows use the stored uploader name, or a fixed label when it is
            // blank. Every other source looks up ReciterId in the map and falls back to the id's
            // own digits when no reciter has that code.
            string reciterName = v.AudioSource switch
            {
                AudioSourceType.UserUpload =>
                    string.IsNullOrWhiteSpace(v.UploadedReciterName) ? "Audio i ngarkuar" : v.UploadedReciterName,
                AudioSourceType.YouTube =>
                    string.IsNullOrWhiteSpace(v.UploadedReciterName) ? "YouTube" : v.UploadedReciterName,
                _ => reciterNames.GetValueOrDefault(v.ReciterId, v.ReciterId.ToString()),
            };

            return new SharedVideoRow(
                v.Id, v.SurahNumber, v.AyahNumber, v.AyahNumberEnd,
                reciterName, ResolveThumbnail(v.Id));
        })
        .ToList();

        return View(new CollaborateListViewModel
        {
            Videos = rows,
        });
    }

    [HttpGet]
    public async Task<IActionResult> Translate(int id, CancellationToken ct)
    {
        var source = await LoadSharedAsync(id, ct);
        if (source is null)
            return NotFound();

        // An unset or unrecognised edition on the source falls back to "sq.nahi", so the dropdown
        // and the verse lookups always get a valid edition.
        var edition = QuranEditions.IsValid(source.AlbanianEdition)
            ? source.AlbanianEdition!
            : "sq.nahi";

        var rows = await BuildEditorRowsAsync(source, edition, ct);

        var watermarks = await LoadWatermarksAsync(ct);

        var vm = new CollaborateTranslateViewModel
        {
            SourceId = source.Id,
            SurahNumber = source.SurahNumber,
            AyahNumber = source.AyahNumber,
            AyahNumberEnd = source.AyahNumberEnd,
            ReciterName = await ResolveReciterNameAsync(source, ct),
            ThumbnailPath = ResolveThumbnail(source.Id),
            SelectedEdition = edition,
            EditionOptions = QuranEditions.GetSelectList(edition),
            HasChunks = TranslationRewrite.ParseChunks(source.ReviewChunksJson).Count > 0,
            Ayahs = rows,
            Watermarks = watermarks,
            SelectedWatermarkId = watermarks.FirstOrDefault(w => w.IsDefault)?.Id ?? 0,
        };
        return View(vm);
    }

    /// <summary>
    /// Chooses one of two sources for the editor. Non-empty review chunks win and are used without
    /// any verse lookup. Otherwise each ayah in AyahRange gets the Arabic text from the cache, plus
    /// the saved custom translation when it has text, or else the chosen edition's text.
    /// </summary>
    private async Task<List<AyahTranslationRow>> BuildEditorRowsAsync(
        VideoRequest source, string edition, CancellationToken ct)
    {
        // Reviewer/manual chunks each hold their own Arabic and translation;
        // when present they are used as-is, one editor row per chunk.
        var chunks = TranslationRewrite.ParseChunks(source.ReviewChunksJson);
        if (chunks.Count > 0)
        {
            var counters = new Dictionary<int, int>();
            var rows = new List<AyahTranslationRow>(chunks.Count);
            foreach (var c in chunks)
            {
                // Numbers phrases within each ayah in chunk order. Chunks for ayahs 3, 3, 4 get
                // PhraseIndex 0, 1, 0.
                var idx = counters.TryGetValue(c.AyahNumber, out var n) ? n : 0;
                counters[c.AyahNumber] = idx + 1;
                rows.Add(new AyahTranslationRow
                {
                    AyahNumber = c.AyahNumber,
                    PhraseIndex = idx,
                    Arabic = c.ArabicText,
                    Translation = TranslationRewrite.CleanText(c.AlbanianText),
                });
            }
            return rows;
        }

        var custom = DeserializeCustom(source.CustomTranslationsJson);
        var ayahRows = new List<AyahTranslationRow>();
        foreach (var ayah in AyahRange(source))
        {
            // Two cache lookups per ayah, in sequence: the Arabic edition from configuration, then
            // the translation edition.
            var arabic = await _verseCache.GetVerseAsync(source.SurahNumber, ayah, ArabicEdition, ct);
            var translation = await _verseCache.GetVerseAsync(source.SurahNumber, ayah, edition, ct);
            ayahRows.Add(new AyahTranslationRow
            {
                AyahNumber = ayah,
                PhraseIndex = 0,
                Arabic = arabic.Text,
                Translation = custom.TryGetValue(ayah, out var c) && !string.IsNullOrWhiteSpace(c)
                    ? TranslationRewrite.CleanText(c)
                    : translation.Text,
            });
        }
        return ayahRows;
    }

    [HttpPost]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> Generate(
        int id, [FromForm] CollaborateGenerateForm form, CancellationToken ct)
    {
        var source = await LoadSharedAsync(id, ct);
        if (source is null)
            return NotFound();

        var collaboratorId = CollaboratorId;

        if (!QuranEditions.IsValid(form.Edition))
        {
            TempData["Error"] = "Gjuha e zgjedhur nuk është e vlefshme.";
            return RedirectToAction(nameof(Translate), new { id });
        }

        // Re-resolve the watermark against the caller's own active assets
        // rather than trusting the source's pick. Unknown/foreign ids fall
        // back to no watermark.
        int? watermarkAssetId = form.WatermarkAssetId > 0
            ? (await _db.WatermarkAssets.AnyAsync(
                    w => w.Id == form.WatermarkAssetId && w.UserId == collaboratorId && w.IsActive, ct)
                ? form.WatermarkAssetId
                : null)
            : null;

        // A form posted with no ayah entries still builds a clone; it then has no custom
        // translations, and the chunk rebuild gets an empty list.
        var ayahs = form.Ayahs ?? new List<PublicTranslateController.AyahInput>();

        // Empty strings are kept here on purpose, so that position N still lines up with chunk N
        // when RebuildChunksByIndex matches phrases by index.
        var chunkedPhrases = ayahs.Select(a => a.Text ?? string.Empty).ToList();

        // Skip entries that are empty after trimming so they don't end up
        // in CustomTranslationsJson.
        var customTranslations = ayahs
            .Where(a => !string.IsNullOrWhiteSpace(a.Text))
            .GroupBy(a => a.Ayah)
            .ToDictionary(
                g => g.Key,
                g => string.Join(
                    "\n<<<CYREDEX_PHRASE>>>\n",
                    g.Select(x => x.Text.Trim())));

        // Independent fresh job — copy the source's attributes so the new
        // video looks identical except for the language, watermark and
        // translated phrases.
        var clone = new VideoRequest
        {
            SurahNumber = source.SurahNumber,
            AyahNumber = source.AyahNumber,
            AyahNumberEnd = source.AyahNumberEnd,
            ReciterId = source.ReciterId,
            BackgroundAssetId = source.BackgroundAssetId,
            Background2AssetId = source.Background2AssetId,
            WatermarkAssetId = watermarkAssetId,
            WatermarkPosition = source.WatermarkPosition,
            EndScreenAssetId = null,
            Status = VideoStatus.Pending,
            UserId = collaboratorId,
            OrganizationId = source.OrganizationId,
            FontFamily = source.FontFamily,
            VideoStylePreset = source.VideoStylePreset,
            TextSizePreset = source.TextSizePreset,
            ArabicTextSizePreset = source.ArabicTextSizePreset,
            AlbanianTextSizePreset = source.AlbanianTextSizePreset,
            ArabicFontColor = source.ArabicFontColor,
            FontColor = source.FontColor,
            TextBackdrop = source.TextBackdrop,
            ReferenceStyle = source.ReferenceStyle,
            TextPositionY = source.TextPositionY,
            AlbanianEdition = form.Edition,
            CustomTranslationsJson = customTranslations.Count > 0
                ? JsonSerializer.Serialize(customTranslations)
                : null,
            ReviewChunksJson = TranslationRewrite.RebuildChunksByIndex(
                source.ReviewChunksJson, chunkedPhrases),
            ManualTimingsJson = source.ManualTimingsJson,
            WordHighlight = source.WordHighlight,
            HighlightColor = source.HighlightColor,
            AudioSource = source.AudioSource,
            UploadedAudioPath = source.UploadedAudioPath,
            AudioTrimStartSec = source.AudioTrimStartSec,
            AudioTrimEndSec = source.AudioTrimEndSec,
            UploadedReciterName = source.UploadedReciterName,
            VideoBitrateKbps = source.VideoBitrateKbps,
            SocialBarStyle = source.SocialBarStyle,
            SocialBarColor = source.SocialBarColor,
            SocialBarTiming = source.SocialBarTiming,
            VideoTitle = source.VideoTitle,
            VideoTitlePosition = source.VideoTitlePosition,
            OutputHeight = source.OutputHeight,

            // Fresh share token so the clone can be shared independently
            // of the source.
            ShareToken = GenerateShareToken(),

            CreatedAt = DateTime.UtcNow,
            UpdatedAt = DateTime.UtcNow,
        };

        // The save must finish first so that clone.Id holds its database-generated value. The job
        // and the redirect both use that id.
        _db.VideoRequests.Add(clone);
        await _db.SaveChangesAsync(ct);

        // Runs on the local Hangfire queue. The job only receives the id and must reload the row,
        // which is why it is saved before this call.
        BackgroundJob.Enqueue<VideoGenerationJob>(HangfireQueues.Local, j => j.ExecuteAsync(clone.Id));

        TempData["Success"] = "Përkthimi u nis — videoja po gjenerohet.";
        return RedirectToAction("Status", "Video", new { id = clone.Id });
    }

    /// <summary>
    /// Form binding target for Generate. Ayahs reuses the input type of PublicTranslateController,
    /// so both editors post the same shape.
    /// </summary>
    public sealed class CollaborateGenerateForm
    {
        public string Edition { get; set; } = string.Empty;
        public int WatermarkAssetId { get; set; }
        public List<PublicTranslateController.AyahInput>? Ayahs { get; set; }
    }

    /// <summary>
    /// The single gate for both actions: a matching id alone is not enough, the row must also be
    /// shared and completed. AsNoTracking is fine because the source is only read.
    /// </summary>
    private Task<VideoRequest?> LoadSharedAsync(int id, CancellationToken ct)
    {
        return _db.VideoRequests.AsNoTracking()
            .FirstOrDefaultAsync(v =>
                v.Id == id
                && v.SharedWithCollaborators
                && v.Status == VideoStatus.Completed, ct);
    }

    private async Task<List<WatermarkOption>> LoadWatermarksAsync(CancellationToken ct)
    {
        var collaboratorId = CollaboratorId;

        // Lists only the caller's active assets, default first and then newest first. The URL is
        // built from the owner id and file name under /assets/watermarks.
        return await _db.WatermarkAssets.AsNoTracking()
            .Where(w => w.UserId == collaboratorId && w.IsActive)
            .OrderByDescending(w => w.IsDefault)
            .ThenByDescending(w => w.CreatedAt)
            .Select(w => new WatermarkOption(
                w.Id,
                w.DisplayName,
                $"/assets/watermarks/{w.UserId}/{w.FileName}",
                w.IsDefault))
            .ToListAsync(ct);
    }

    private IEnumerable<int> AyahRange(VideoRequest v)
    {
        // A missing end, or one not after the start, gives a single ayah. Start 5 and end 30
        // yields 5 to min(30, 5+20-1=24), which is 20 ayahs.
        var end = v.AyahNumberEnd.HasValue && v.AyahNumberEnd.Value > v.AyahNumber
            ? Math.Min(v.AyahNumberEnd.Value, v.AyahNumber + MaxAyahs - 1)
            : v.AyahNumber;
        for (var a = v.AyahNumber; a <= end; a++)
            yield return a;
    }

    /// <summary>
    /// A null or empty string gives an empty map, and so does JSON that reads as null, through the
    /// ?? fallback.
    /// </summary>
    private static Dictionary<int, string> DeserializeCustom(string? json)
        => (string.IsNullOrEmpty(json)
            ? null
            : JsonSerializer.Deserialize<Dictionary<int, string>>(json)) ?? new();

    private async Task<string> ResolveReciterNameAsync(VideoRequest v, CancellationToken ct)
    {
        // Unlike Index, only a null name falls back to the label here; a whitespace name is
        // returned as it is.
        if (v.AudioSource == AudioSourceType.UserUpload)
            return v.UploadedReciterName ?? "Audio i ngarkuar";
        if (v.AudioSource == AudioSourceType.YouTube)
            return v.UploadedReciterName ?? "YouTube";
        var name = await _db.Reciters.AsNoTracking()
            .Where(r => r.Code == v.ReciterId)
            .Select(r => r.DisplayName)
            .FirstOrDefaultAsync(ct);
        // Queries a single reciter by code, falling back to the id's digits when none matches.
        return name ?? v.ReciterId.ToString();
    }

    private string? ResolveThumbnail(int id)
    {
        // Checks the generated thumbnail on disk, relative to the process working directory. It
        // returns the matching web path, or null when no file exists.
        var thumbPath = Path.Combine(Directory.GetCurrentDirectory(),
            "wwwroot", "generated", $"thumb_{id}.jpg");
        return System.IO.File.Exists(thumbPath)
            ? $"/generated/thumb_{id}.jpg"
            : null;
    }

    // 9 random bytes as URL-safe base64 without padding.
    private static string GenerateShareToken()
    {
        // 9 bytes is a multiple of 3, so the token is always 12 characters before the
        // replacements.
        var bytes = RandomNumberGenerator.GetBytes(9);
        return Convert.ToBase64String(bytes)
            .Replace("+", "-").Replace("/", "_").Replace("=", "");
    }
}
