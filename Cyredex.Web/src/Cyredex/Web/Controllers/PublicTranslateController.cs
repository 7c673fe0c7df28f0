/*
 * Serves public pages, addressed by share token, where anyone holding an original video request's
 * link can edit its translation and queue a translated copy. Index loads the original and builds
 * editor rows, either from its stored review chunks or from cached verse text. Generate checks the
 * chosen edition and caps the number of copies in flight for that original. It then clones the
 * original with the submitted text, saves the clone, enqueues a Hangfire job and redirects to
 * Status under the clone's own new token. Status resolves only clones, so an original's token and
 * a clone's token open different pages.
 */
using System.Security.Cryptography;
using System.Text.Json;
using Cyredex.Application.Interfaces;
using Cyredex.Domain.Entities;
using Cyredex.Infrastructure.Persistence;
using Cyredex.Web.Helpers;
using Cyredex.Web.ViewModels;
using Hangfire;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;

namespace Cyredex.Web.Controllers;

public class PublicTranslateController : Controller
{
    private readonly AppDbContext _dbContext;
    private readonly IVerseCacheService _verseCacheService;
    private readonly IConfiguration _configuration;
    /// <summary>
    /// Caps how many ayahs AyahRange yields: a request for ayahs 5 to 40 shows rows for 5 through
    /// 24 only.
    /// </summary>
    private const int MaxAyahs = 20;

    public PublicTranslateController(
        AppDbContext dbContext,
        IVerseCacheService verseCacheService,
        IConfiguration configuration)
    {
        _dbContext = dbContext;
        _verseCacheService = verseCacheService;
        _configuration = configuration;
    }

    /// <summary>
    /// Read from configuration on each access, falling back to "ar.uthmani" when the key is absent;
    /// it supplies the Arabic side of each verse-built row.
    /// </summary>
    private string ArabicEdition =>
        _configuration["ExternalApis:AlQuranCloud:ArabicEdition"] ?? "ar.uthmani";

    [HttpGet("/p/{token}")]
    public async Task<IActionResult> Index(string token, CancellationToken ct)
    {
        var source = await LoadSourceAsync(token, ct);
        if (source == null)
            return NotFound();

        // A missing or unrecognised edition on the original falls back to "sq.nahi", so the rows
        // and the select list are built with an edition that passes IsValid.
        var edition = QuranEditions.IsValid(source.AlbanianEdition)
            ? source.AlbanianEdition!
            : "sq.nahi";

        var rows = await BuildEditorRowsAsync(source, edition, ct);

        // HasChunks parses the chunks again with the same test BuildEditorRowsAsync uses, so it is
        // true exactly when the rows came from review chunks.
        var model = new PublicTranslateViewModel
        {
            Token = token,
            SurahNumber = source.SurahNumber,
            AyahNumber = source.AyahNumber,
            AyahNumberEnd = source.AyahNumberEnd,
            ReciterName = await ResolveReciterNameAsync(source, ct),
            ThumbnailPath = ResolveThumbnail(source.Id),
            SelectedEdition = edition,
            EditionOptions = QuranEditions.GetSelectList(edition),
            HasChunks = TranslationRewrite.ParseChunks(source.ReviewChunksJson).Count > 0,
            Ayahs = rows,
        };

        return View(model);
    }

    // Editor rows sourced from review chunks when present,
    // otherwise built from verse text (custom override or selected/default edition).
    private async Task<List<AyahTranslationRow>> BuildEditorRowsAsync(
        VideoRequest source, string edition, CancellationToken ct)
    {
        var chunks = TranslationRewrite.ParseChunks(source.ReviewChunksJson);
        if (chunks.Count > 0)
        {
            // Counts chunks per ayah so PhraseIndex numbers the phrases within one ayah in order
            // of appearance: chunks for ayahs 3, 3, 4 get indexes 0, 1, 0.
            var counters = new Dictionary<int, int>();
            var rows = new List<AyahTranslationRow>(chunks.Count);
            foreach (var chunk in chunks)
            {
                counters.TryGetValue(chunk.AyahNumber, out var idx);
                counters[chunk.AyahNumber] = idx + 1;
                rows.Add(new AyahTranslationRow
                {
                    AyahNumber = chunk.AyahNumber,
                    PhraseIndex = idx,
                    Arabic = chunk.ArabicText,
                    Translation = TranslationRewrite.CleanText(chunk.AlbanianText),
                });
            }
            // In chunk mode no verse lookups happen and any stored custom translations are not
            // consulted.
            return rows;
        }

        // Custom translations are keyed by ayah number; a null or empty value gives an empty map,
        // so every ayah uses the edition text.
        var custom = DeserializeCustom(source.CustomTranslationsJson);
        var ayahRows = new List<AyahTranslationRow>();
        foreach (var ayah in AyahRange(source))
        {
            // Each ayah makes two sequential cache lookups: one for the configured Arabic edition
            // and one for the selected translation edition.
            var arabicVerse = await _verseCacheService.GetVerseAsync(source.SurahNumber, ayah, ArabicEdition, ct);
            var translatedVerse = await _verseCacheService.GetVerseAsync(source.SurahNumber, ayah, edition, ct);
            // A custom entry that is blank or whitespace falls back to the edition text rather
            // than producing an empty row.
            var translation = custom.TryGetValue(ayah, out var customText) && !string.IsNullOrWhiteSpace(customText)
                ? TranslationRewrite.CleanText(customText)
                : translatedVerse.Text;

            ayahRows.Add(new AyahTranslationRow
            {
                AyahNumber = ayah,
                PhraseIndex = 0,
                Arabic = arabicVerse.Text,
                Translation = translation,
            });
        }
        return ayahRows;
    }

    [HttpPost("/p/{token}/generate")]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> Generate(string token, [FromForm] PublicGenerateForm form, CancellationToken ct)
    {
        var source = await LoadSourceAsync(token, ct);
        if (source == null)
            return NotFound();

        // An invalid edition puts an error message in TempData and sends the user back to the
        // editor under the same token, without creating anything.
        if (!QuranEditions.IsValid(form.Edition))
        {
            TempData["Error"] = "Gjuha e zgjedhur nuk është e vlefshme.";
            return RedirectToAction(nameof(Index), new { token });
        }

        // Only copies of this original that are still Queued or Processing are counted, so
        // finished copies do not block new ones; with three in flight, a fourth is refused.
        var childCount = await _dbContext.VideoRequests.CountAsync(
            v => v.TranslationOfRequestId == source.Id && (v.Status == Domain.Enums.VideoStatus.Queued || v.Status == Domain.Enums.VideoStatus.Processing),
            ct);
        if (childCount >= 3)
        {
            TempData["Error"] = "Ka disa përkthime që po gjenerohen tashmë për këtë video. Prit të përfundojnë para se të nisësh një tjetër.";
            return RedirectToAction(nameof(Index), new { token });
        }

        var submitted = form.Ayahs ?? new List<AyahInput>();
        // Keeps every submitted row, blanks included, in submission order, and passes this list
        // with the original's chunks to RebuildChunksByIndex.
        var aligned = submitted.Select(a => a.Text ?? string.Empty).ToList();
        // Drops blank texts, groups the rest by ayah and joins several phrases for the same ayah
        // with a marker line. For example, ayah 2 with "a" and " b " becomes
        // "a\n<<<CYREDEX_PHRASE>>>\nb".
        var customTranslations = submitted
            .Where(a => !string.IsNullOrWhiteSpace(a.Text))
            .GroupBy(a => a.Ayah)
            .ToDictionary(g => g.Key, g => string.Join("\n<<<CYREDEX_PHRASE>>>\n",
                g.Select(x => x.Text.Trim())));

        // The copy takes its visual, audio and timing settings from the original, its edition from
        // the form, a fresh share token and a link back to the original, and it starts as Queued.
        var clone = new VideoRequest
        {
            SurahNumber = source.SurahNumber,
            AyahNumber = source.AyahNumber,
            AyahNumberEnd = source.AyahNumberEnd,
            ReciterId = source.ReciterId,
            BackgroundAssetId = source.BackgroundAssetId,
            Background2AssetId = source.Background2AssetId,
            WatermarkAssetId = source.WatermarkAssetId,
            EndScreenAssetId = source.EndScreenAssetId,
            WatermarkPosition = source.WatermarkPosition,
            Status = Domain.Enums.VideoStatus.Queued,
            UserId = source.UserId,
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
            ReviewChunksJson = TranslationRewrite.RebuildChunksByIndex(source.ReviewChunksJson, aligned),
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
            ShareToken = GenerateShareToken(),
            TranslationOfRequestId = source.Id,
            CreatedAt = DateTime.UtcNow,
            UpdatedAt = DateTime.UtcNow,
        };

        _dbContext.VideoRequests.Add(clone);
        // The job is enqueued after the save and is given clone.Id as it stands once the save has
        // completed.
        await _dbContext.SaveChangesAsync(ct);

        BackgroundJob.Enqueue<Cyredex.Infrastructure.Jobs.VideoGenerationJob>(
            Cyredex.Infrastructure.Jobs.HangfireQueues.Local,
            j => j.ExecuteAsync(clone.Id));

        // Redirects with the copy's token, not the original's, because Status looks up copies
        // only.
        return RedirectToAction(nameof(Status), new { token = clone.ShareToken });
    }

    [HttpGet("/p/status/{token}")]
    public async Task<IActionResult> Status(string token, CancellationToken ct)
    {
        // The TranslationOfRequestId filter restricts matches to copies, so an original's token
        // returns NotFound here.
        var clone = await _dbContext.VideoRequests
            .AsNoTracking()
            .FirstOrDefaultAsync(v => v.ShareToken == token && v.TranslationOfRequestId != null, ct);

        if (clone == null)
            return NotFound();

        // The thumbnail is looked up only once the copy is Completed; before that, the path stays
        // null.
        var model = new PublicTranslateStatusViewModel
        {
            Token = token,
            RequestId = clone.Id,
            LanguageLabel = QuranEditions.LabelFor(clone.AlbanianEdition),
            SurahNumber = clone.SurahNumber,
            AyahNumber = clone.AyahNumber,
            AyahNumberEnd = clone.AyahNumberEnd,
            Status = clone.Status,
            OutputFilePath = clone.OutputFilePath,
            ThumbnailPath = clone.Status == Domain.Enums.VideoStatus.Completed
                ? ResolveThumbnail(clone.Id)
                : null,
        };

        return View(model);
    }

    /// <summary>
    /// Matches only originals with a surah number of 1 or more; a copy's token yields null, so
    /// Index and Generate answer NotFound.
    /// </summary>
    private Task<VideoRequest?> LoadSourceAsync(string token, CancellationToken ct)
    {
        return _dbContext.VideoRequests
            .AsNoTracking()
            .FirstOrDefaultAsync(v => v.ShareToken == token && v.TranslationOfRequestId == null && v.SurahNumber >= 1, ct);
    }

    private IEnumerable<int> AyahRange(VideoRequest v)
    {
        // A missing end, or an end not after the start, yields a single ayah: a start of 7 with an
        // end of null or 3 gives just 7. Otherwise the end is clamped to MaxAyahs ayahs.
        var end = !v.AyahNumberEnd.HasValue || v.AyahNumberEnd.Value <= v.AyahNumber
            ? v.AyahNumber
            : Math.Min(v.AyahNumberEnd.Value, v.AyahNumber + MaxAyahs - 1);
        for (var ayah = v.AyahNumber; ayah <= end; ayah++)
            yield return ayah;
    }

    private static Dictionary<int, string> DeserializeCustom(string? json)
    {
        if (string.IsNullOrEmpty(json))
            return new Dictionary<int, string>();
        // A JSON literal null deserialises to null and is replaced by an empty map; malformed JSON
        // throws a JsonException, which is not caught here.
        return JsonSerializer.Deserialize<Dictionary<int, string>>(json) ?? new Dictionary<int, string>();
    }

    private async Task<string> ResolveReciterNameAsync(VideoRequest v, CancellationToken ct)
    {
        // Uploaded and YouTube audio use the stored reciter name, with a fixed label when it is
        // missing. Other sources look up the display name by comparing codes as integers and fall
        // back to ReciterId's string form when no row matches.
        switch (v.AudioSource)
        {
            case Domain.Enums.AudioSourceType.UserUpload:
                return v.UploadedReciterName ?? "Audio i ngarkuar";
            case Domain.Enums.AudioSourceType.YouTube:
                return v.UploadedReciterName ?? "YouTube";
            default:
                var name = await _dbContext.Reciters
                    .AsNoTracking()
                    .Where(r => (int)r.Code == (int)v.ReciterId)
                    .Select(r => r.DisplayName)
                    .FirstOrDefaultAsync(ct);
                return name ?? v.ReciterId.ToString();
        }
    }

    private string? ResolveThumbnail(int id)
    {
        // The file is checked under wwwroot/generated relative to the process's current directory,
        // and a web-relative URL is returned only when the file exists.
        var path = Path.Combine(Directory.GetCurrentDirectory(), "wwwroot", "generated", $"thumb_{id}.jpg");
        if (!System.IO.File.Exists(path))
            return null;
        return $"/generated/thumb_{id}.jpg";
    }

    private static string GenerateShareToken()
    {
        // Nine random bytes encode to exactly twelve Base64 characters with no padding, and the
        // replacements make the token safe to use in a URL path.
        var bytes = RandomNumberGenerator.GetBytes(9);
        return Convert.ToBase64String(bytes).Replace("+", "-").Replace("/", "_").Replace("=", "");
    }

    /// <summary>
    /// Bound from the posted form: Ayahs holds one entry per editor row in page order, and Edition
    /// is checked with QuranEditions.IsValid before use.
    /// </summary>
    public sealed class PublicGenerateForm
    {
        public List<AyahInput>? Ayahs { get; set; }
        public string Edition { get; set; } = string.Empty;
    }

    public sealed class AyahInput
    {
        public int Ayah { get; set; }
        public string Text { get; set; } = string.Empty;
    }
}
