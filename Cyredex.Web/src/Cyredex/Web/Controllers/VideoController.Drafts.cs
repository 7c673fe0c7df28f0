/*
 * Serves the review editor's draft-preview and automatic timing-sync endpoints, and builds the
 * phrase-by-phrase review model they edit. DraftPreview and AutoSync first confirm that the
 * request belongs to the signed-in user. They then pick the staged review audio under
 * wwwroot/temp, mark a tracker as queued and enqueue a Hangfire job on the local queue.
 * DraftStatus and AutoSyncStatus let the page poll those trackers. BuildReviewModelAsync writes
 * review_{id}.m4a from uploaded, YouTube or EveryAyah audio, then either restores saved chunks or
 * splits each ayah into timed phrase chunks. NormalizeReviewChunks parses and cleans the editor's
 * chunk JSON for both the preview and the review paths.
 */
using System.IO;
using System.Security.Claims;
using System.Text.Json;
using Cyredex.Application.DTOs;
using Cyredex.Application.Interfaces;
using Cyredex.Domain.Entities;
using Cyredex.Domain.Enums;
using Cyredex.Infrastructure;
using Cyredex.Infrastructure.Jobs;
using Cyredex.Web.ViewModels;
using Hangfire;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using FFMpegCore;

namespace Cyredex.Web.Controllers;

public partial class VideoController : Controller
{
    // ── Preview-driven edits + single editor experience ──────────────────────

    /// <summary>
    /// The single "Redakto" button: draft render of the reviewed layout
    /// (trimmed audio, timed text/title, background, watermark, style).
    /// </summary>
    [HttpPost]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> DraftPreview(
        ConfirmGenerateViewModel model,
        [FromForm] string audioUrl,
        [FromServices] DraftPreviewTracker tracker)
    {
        // The query below filters on both the id and this user id, so another user's request id
        // gets NotFound exactly like a missing one.
        var userId = User.FindFirstValue(ClaimTypes.NameIdentifier)!;
        var request = await _context.VideoRequests.AsNoTracking()
            .FirstOrDefaultAsync(v => v.Id == model.RequestId && v.UserId == userId);
        if (request is null)
            return NotFound();

        // Chunks are parsed and cleaned first; if filtering removes every chunk there is nothing
        // to render, so the page gets an error instead of a job.
        var chunks = NormalizeReviewChunks(model.ReviewChunksJson);
        if (chunks.Count == 0)
            return Json(new { ok = false, error = "Shto të paktën një pjesë me tekst para parapamjes." });

        // The client's audioUrl only chooses between the trimmed and raw review file names; the
        // actual path is always built on the server from the request id.
        var audioPath = ResolveDraftAudioPath(request.Id, audioUrl);
        if (audioPath is null)
            return Json(new { ok = false, error = "Audio e parapamjes nuk u gjet — rifresko faqen dhe provo përsëri." });

        // The job receives the normalized chunks re-serialized, not the raw form JSON. A
        // background id of zero or less falls back to the request's stored background, and a surah
        // number outside 1..114 falls back to the request's own surah.
        var spec = new DraftPreviewSpec(
            RequestId: request.Id,
            AudioPath: audioPath,
            ChunksJson: JsonSerializer.Serialize(chunks),
            BackgroundAssetId: model.BackgroundAssetId > 0 ? model.BackgroundAssetId : request.BackgroundAssetId,
            WatermarkAssetId: model.WatermarkAssetId,
            WatermarkPosition: model.WatermarkPosition,
            FontFamily: model.FontFamily,
            ArabicFontFamily: NormalizeArabicFontFamily(model.ArabicFontFamily),
            ArabicTextSizePreset: NormalizeTextSizePreset(model.ArabicTextSizePreset),
            AlbanianTextSizePreset: NormalizeTextSizePreset(model.AlbanianTextSizePreset),
            VideoStylePreset: NormalizeVideoStylePreset(model.VideoStylePreset),
            ArabicFontColor: NormalizeHexColor(model.ArabicFontColor),
            FontColor: NormalizeHexColor(model.FontColor),
            TextBackdrop: NormalizeTextBackdrop(model.TextBackdrop),
            ReferenceStyle: NormalizeReferenceStyle(model.ReferenceStyle),
            TextPositionY: model.TextPositionY,
            SurahNumber: model.SurahNumber is >= 1 and <= 114 ? model.SurahNumber : request.SurahNumber,
            ArabicWordSpacing: NormalizeArabicWordSpacing(model.ArabicWordSpacing));

        // The tracker is set to queued before the job is enqueued, so a status poll made right
        // after this response sees a queued state rather than Unknown.
        tracker.SetQueued(request.Id);
        // Hangfire serializes the method-call arguments, so the whole spec travels with the job
        // and must stay serializable.
        BackgroundJob.Enqueue<VideoGenerationJob>(HangfireQueues.Local, j => j.RenderDraftPreviewAsync(spec));
        return Json(new { ok = true, requestId = request.Id });
    }

    /// <summary>One-click Whisper timing sync — runs the sync in the background.</summary>
    [HttpPost]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> AutoSync(
        int id, [FromForm] string audioUrl, [FromForm] string? reviewChunksJson,
        [FromServices] AutoSyncTracker tracker)
    {
        var userId = User.FindFirstValue(ClaimTypes.NameIdentifier)!;
        var request = await _context.VideoRequests.AsNoTracking()
            .FirstOrDefaultAsync(v => v.Id == id && v.UserId == userId);
        if (request is null)
            return NotFound();

        var audioPath = ResolveDraftAudioPath(id, audioUrl);
        if (audioPath is null)
            return Json(new { ok = false, error = "Audio e parapamjes nuk u gjet — rifresko faqen dhe provo përsëri." });

        tracker.SetQueued(id);
        // Unlike DraftPreview, the chunk JSON is passed to the job as received, without
        // normalization.
        BackgroundJob.Enqueue<VideoGenerationJob>(HangfireQueues.Local, j => j.RunWhisperAutoSyncAsync(id, audioPath, reviewChunksJson));
        return Json(new { ok = true });
    }

    /// <summary>
    /// Applies the same ownership check as the other endpoints; a request with no tracker entry
    /// reports status Unknown with null chunks and error.
    /// </summary>
    [HttpGet]
    public async Task<IActionResult> AutoSyncStatus(int id, [FromServices] AutoSyncTracker tracker)
    {
        var userId = User.FindFirstValue(ClaimTypes.NameIdentifier)!;
        var exists = await _context.VideoRequests.AsNoTracking()
            .AnyAsync(v => v.Id == id && v.UserId == userId);
        if (!exists)
            return NotFound();

        var state = tracker.Get(id);
        return Json(new { status = state?.Status ?? "Unknown", chunksJson = state?.ChunksJson, error = state?.Error });
    }

    /// <summary>Poll the draft preview render (queued/rendering/ready/failed + video url).</summary>
    [HttpGet]
    public async Task<IActionResult> DraftStatus(int id, [FromServices] DraftPreviewTracker tracker)
    {
        var userId = User.FindFirstValue(ClaimTypes.NameIdentifier)!;
        var exists = await _context.VideoRequests.AsNoTracking()
            .AnyAsync(v => v.Id == id && v.UserId == userId);
        if (!exists)
            return NotFound();

        // Tracker state is looked up only by request id, so it is shared by every poll for that
        // request.
        var state = tracker.Get(id);
        // The video URL gets ?t= plus the ticks of the last update, so each new render produces a
        // different URL and the browser does not replay a cached draft.
        return Json(new
        {
            status = state?.Status ?? "Unknown",
            url = state?.Url is null ? null : $"{state.Url}?t={state.UpdatedUtc.Ticks}",
            error = state?.Error,
        });
    }

    /// <summary>
    /// Takes the audio URL the page is playing and returns the matching file under wwwroot/temp.
    /// For example, "/temp/review_trim_7.m4a?v=123" loses its query, then its leading slash, then
    /// its "temp/" prefix, leaving "review_trim_7.m4a". That matches the trimmed name, so
    /// review_trim_7.m4a is returned if it exists. Any other value, including null, falls back to
    /// review_7.m4a, and the method returns null if that file is missing too.
    /// </summary>
    private string? ResolveDraftAudioPath(int requestId, string? audioUrl)
    {
        var tempDir = Path.Combine(_env.WebRootPath, "temp");
        var trimmedName = $"review_trim_{requestId}.m4a";
        var rawName = $"review_{requestId}.m4a";

        // Only the cleaned file name is compared against the two fixed names; it is never combined
        // into a path itself.
        var fileName = (audioUrl ?? string.Empty).Split('?')[0].TrimStart('/');
        if (fileName.StartsWith("temp/", StringComparison.OrdinalIgnoreCase))
            fileName = fileName["temp/".Length..];

        if (fileName.Equals(trimmedName, StringComparison.OrdinalIgnoreCase))
        {
            var trimmedPath = Path.Combine(tempDir, trimmedName);
            if (System.IO.File.Exists(trimmedPath))
                return trimmedPath;
        }

        var rawPath = Path.Combine(tempDir, rawName);
        return System.IO.File.Exists(rawPath) ? rawPath : null;
    }

    /// <summary>
    /// Stages the review audio, measures its length, places ayah markers and suggests trim points.
    /// It then returns either the saved editor layout or freshly split phrases for each ayah with
    /// start and duration in seconds.
    /// </summary>
    private async Task<ReviewModelData> BuildReviewModelAsync(VideoRequest request)
    {
        var ayahStart = request.AyahNumber;
        var ayahEnd = request.AyahNumberEnd ?? ayahStart;
        // A null end ayah means a single ayah; for example, ayahs 255 to 257 give a count of 3.
        var ayahCount = ayahEnd - ayahStart + 1;
        var customTranslations = !string.IsNullOrEmpty(request.CustomTranslationsJson)
            ? JsonSerializer.Deserialize<Dictionary<int, string>>(request.CustomTranslationsJson) ?? new Dictionary<int, string>()
            : new Dictionary<int, string>();
        var tempDir = Path.Combine(_env.WebRootPath, "temp");
        Directory.CreateDirectory(tempDir);
        var reviewAudioPath = Path.Combine(tempDir, $"review_{request.Id}.m4a");
        IReadOnlyList<(double Start, double Length)>? detectedSegments = null;
        IReadOnlyDictionary<int, QuranAyahTiming> knownTimings = new Dictionary<int, QuranAyahTiming>();
        string? phraseAudioPath = null;

        // Uploaded and YouTube audio are used only when the stored file still exists. Ayah segment
        // detection runs only for Quran content, weighted by verse durations.
        if (request.AudioSource is AudioSourceType.UserUpload or AudioSourceType.YouTube &&
            !string.IsNullOrWhiteSpace(request.UploadedAudioPath) &&
            System.IO.File.Exists(request.UploadedAudioPath))
        {
            await _ffmpegService.ExtractAudioAsync(request.UploadedAudioPath, reviewAudioPath);
            phraseAudioPath = reviewAudioPath;
            if (request.ContentType == ContentType.Quran)
            {
                var weights = await GetVerseWeightDurationsAsync(request, ayahStart, ayahEnd);
                detectedSegments = await _ffmpegService.DetectAyahSegmentsAsync(reviewAudioPath, ayahCount, weights);
            }
        }
        else if (request.AudioSource == AudioSourceType.EveryAyah)
        {
            // For EveryAyah, each ayah file is probed and its start is the running total of the
            // durations before it. For example, durations of 4.2 s and 6.0 s give segments (0,
            // 4.2) and (4.2, 6.0).
            var cumulative = 0.0;
            var segments = new List<(double, double)>();
            var audioPaths = new List<string>();
            for (var ayah = ayahStart; ayah <= ayahEnd; ayah++)
            {
                var audioPath = await _everyAyahClient.GetAudioPathAsync(request.ReciterId, request.SurahNumber, ayah);
                audioPaths.Add(audioPath);
                var audioInfo = await FFProbe.AnalyseAsync(audioPath);
                var segmentDuration = audioInfo.Duration.TotalSeconds;
                segments.Add((cumulative, segmentDuration));
                cumulative += segmentDuration;
            }

            // The files are concatenated in the same order they were probed, so the cumulative
            // offsets match positions in review_{id}.m4a.
            await _ffmpegService.ConcatAudioAsync(audioPaths, reviewAudioPath);
            phraseAudioPath = reviewAudioPath;
            detectedSegments = segments;
            knownTimings = await _quranTimingService.GetWordTimingsAsync(new(
                request.ReciterId,
                request.SurahNumber,
                ayahStart,
                ayahEnd));
        }

        string? audioUrl = null;
        var totalDuration = 0d;
        // If no review file was produced, audioUrl stays null and the total duration stays 0. The
        // v= ticks make each build a new URL, so the player does not reuse stale audio.
        if (System.IO.File.Exists(reviewAudioPath))
        {
            audioUrl = $"/temp/review_{request.Id}.m4a?v={DateTime.UtcNow.Ticks}";
            var info = await FFProbe.AnalyseAsync(reviewAudioPath);
            totalDuration = info.Duration.TotalSeconds;
        }

        var markers = new List<AyahMarkerDto>();
        if (detectedSegments is not null)
        {
            // At most one marker per ayah is produced, and never more than the number of detected
            // segments.
            for (var ayah = 0; ayah < ayahCount && ayah < detectedSegments.Count; ayah++)
                markers.Add(new AyahMarkerDto(ayahStart + ayah, Math.Round(detectedSegments[ayah].Start, 2)));
        }

        // Smart trim: let the composer detect the leading/trailing silence once so
        // the review editor handles can open pre-snapped to where words actually
        // begin and end. Only done for uploaded or YouTube audio.
        var autoTrimStart = 0d;
        // Both trim values stay 0 for EveryAyah audio, when the review file is missing, or when
        // silence detection throws.
        var autoTrimEnd = 0d;
        if (request.AudioSource is AudioSourceType.UserUpload or AudioSourceType.YouTube &&
            System.IO.File.Exists(reviewAudioPath))
        {
            try
            {
                var (silenceStart, silenceEnd) = await _ffmpegService.DetectSilenceBoundariesAsync(reviewAudioPath);
                autoTrimStart = silenceStart;
                autoTrimEnd = silenceEnd;
            }
            catch
            {
                // Silence detection is best-effort polish; the reviewer still has
                // manual trim handles to fall back on.
            }
        }

        // Once the editor has run, reopening it must reproduce that same arrangement
        // (including manual edits, extra phrase-breaks, and titles) instead of
        // recomputing boundaries from scratch.
        if (!string.IsNullOrWhiteSpace(request.ReviewChunksJson))
        {
            // Saved chunks take precedence over any recomputation, but the markers, duration and
            // trim suggestions still come from the freshly staged audio.
            var savedChunks = NormalizeReviewChunks(request.ReviewChunksJson);
            if (savedChunks.Count > 0)
            {
                var result = new List<PhraseReviewDto>(savedChunks.Count);
                var indexPerAyah = new Dictionary<int, int>();
                foreach (var chunk in savedChunks)
                {
                    // Phrase indexes are numbered per ayah in start-time order; chunks for ayahs
                    // 1, 1, 2 get indexes 0, 1, 0.
                    var idx = indexPerAyah.TryGetValue(chunk.AyahNumber, out var prev) ? prev : 0;
                    indexPerAyah[chunk.AyahNumber] = idx + 1;
                    result.Add(new PhraseReviewDto(
                        chunk.AyahNumber, idx, chunk.ArabicText, chunk.AlbanianText,
                        Math.Round(chunk.StartSec, 2), Math.Round(chunk.DurationSec, 2), chunk.IsTitle));
                }

                return new ReviewModelData(result, audioUrl, Math.Round(totalDuration, 2), markers, autoTrimStart, autoTrimEnd);
            }
        }

        // Bismillah title: the recitation is only the bismillah — never split/offer
        // it as verse phrases.
        if (request.ContentType == ContentType.BismillahTitle)
        {
            // A single untitled chunk with empty text covers the whole recording and lasts at
            // least 0.5 s, even when the duration is 0.
            var whole = new PhraseReviewDto(1, 0, string.Empty, string.Empty, 0, Math.Max(0.5, totalDuration), false);
            return new ReviewModelData(new List<PhraseReviewDto> { whole }, audioUrl, Math.Round(totalDuration, 2), markers, autoTrimStart, autoTrimEnd);
        }

        var phrases = new List<PhraseReviewDto>();
        for (var ayah = 0; ayah < ayahCount; ayah++)
        {
            var ayahNumber = ayahStart + ayah;
            var arabic = await _verseCacheService.GetVerseAsync(request.SurahNumber, ayahNumber, ArabicEdition);
            // CustomTranslationsJson, when set, is what will actually be shown on the
            // rendered video — mirror that here so review matches instead of silently
            // previewing the edition's own translation.
            var edition = await _verseCacheService.GetVerseAsync(request.SurahNumber, ayahNumber, request.AlbanianEdition);
            var translationText = customTranslations.TryGetValue(ayahNumber, out var custom) ? custom : edition.Text;
            // Word timings are used only when ayah segments also exist, which the EveryAyah path
            // always supplies together. The ayah loop index selects this ayah's segment.
            var ayahKnownTimings = detectedSegments is not null && knownTimings.TryGetValue(ayahNumber, out var timing)
                ? BuildKnownTimingPhraseSegments(timing, CountWords(arabic.Text), detectedSegments[ayah].Start, detectedSegments[ayah].Length)
                : null;
            // The phrase count comes from the known-timing groups if any exist. Otherwise it is 1
            // when nothing was detected, else it is estimated from the Arabic text and the ayah's
            // length.
            var phraseCount = ayahKnownTimings?.Count ?? (detectedSegments is null ? 1
                : DeterminePhraseCount(arabic.Text, detectedSegments[ayah].Length));
            var arabicPhrases = SplitIntoPhraseChunks(arabic.Text, phraseCount);
            var albanianPhrases = SplitIntoPhraseChunks(translationText, phraseCount);
            // Segment sources are tried in order: known word timings, then audio-based phrase
            // detection inside the ayah window. With no detection or no audio, the fallback is an
            // equal split of a nominal 0–4 s span.
            IReadOnlyList<(double Start, double Length)> phraseSegments = ayahKnownTimings ?? (detectedSegments is null || phraseAudioPath is null
                ? BuildEqualPhraseSegments(0, 4, arabicPhrases.Count)
                : await _ffmpegService.DetectPhraseSegmentsAsync(
                    phraseAudioPath,
                    detectedSegments[ayah].Start,
                    detectedSegments[ayah].Length,
                    arabicPhrases.Select(GetTextTimingWeight).ToList()));

            for (var phrase = 0; phrase < arabicPhrases.Count; phrase++)
            {
                // If there are fewer segments or Albanian phrases than Arabic phrases, the last
                // one is reused for the remaining phrases instead of indexing out of range.
                var segment = phraseSegments[Math.Min(phrase, phraseSegments.Count - 1)];
                var duration = segment.Length;
                phrases.Add(new PhraseReviewDto(
                    ayahNumber,
                    phrase,
                    arabicPhrases[phrase],
                    albanianPhrases[Math.Min(phrase, albanianPhrases.Count - 1)],
                    Math.Round(segment.Start, 2),
                    Math.Round(duration, 2),
                    false));
            }
        }

        return new ReviewModelData(phrases, audioUrl, Math.Round(totalDuration, 2), markers, autoTrimStart, autoTrimEnd);
    }

    /// <summary>
    /// Divides a window into equal parts; (0, 4, 3) gives starts 0, 1.333 and 2.667, each 1.333 s
    /// long. A count of zero or less yields one segment spanning the whole window.
    /// </summary>
    private static List<(double Start, double Length)> BuildEqualPhraseSegments(double startSec, double durationSec, int count)
    {
        var chunk = durationSec / Math.Max(1, count);
        return Enumerable.Range(0, Math.Max(1, count))
            .Select(i => (startSec + i * chunk, chunk))
            .ToList();
    }

    /// <summary>
    /// Builds per-word timings into the same phrase-segment shape
    /// DetectPhraseSegmentsAsync returns, so the existing review UI/save path can
    /// consume ayah-relative sync without a second pipeline.
    ///
    /// Consecutive Arabic words are grouped into phrase-sized chunks: a long pause,
    /// a group of five words, or a word index that doesn't move forward closes the
    /// current group once it already holds at least three words.
    /// </summary>
    private static List<(double Start, double Length)>? BuildKnownTimingPhraseSegments(
        QuranAyahTiming timing, int arabicWordCount, double ayahStartSec, double ayahDurationSec)
    {
        // Entries with a word index of 0 or less are dropped and the rest are sorted by start
        // time. The 1-based word indexes are clamped into 0..arabicWordCount-1.
        var words = timing.Words.Where(w => w.WordIndex > 0).OrderBy(w => w.StartSec).ToList();
        if (words.Count == 0 || arabicWordCount == 0)
            return null;

        var groups = new List<(int FirstWord, int LastWord, double Start, double End)>();
        // The first word opens the first group; the group tracks a word-index span plus the
        // earliest start and latest end seen in it.
        var groupFirstWord = Math.Clamp(words[0].WordIndex - 1, 0, arabicWordCount - 1);
        var groupLastWord = groupFirstWord;
        var groupStart = words[0].StartSec;
        var groupEnd = words[0].EndSec;

        for (var wordIndex = 1; wordIndex < words.Count; wordIndex++)
        {
            var word = words[wordIndex];
            var idx = Math.Clamp(word.WordIndex - 1, 0, arabicWordCount - 1);
            // The pause is measured from the latest end seen in the group so far, not from the
            // previous word's end.
            var gap = word.StartSec - groupEnd;
            // Group size counts the word-index span, not the number of timing entries.
            var groupLengthSoFar = (groupLastWord - groupFirstWord) + 1;

            // A real pause (> 0.55s), the group reaching five words, or a word index
            // at or below the group's last word (a token numbered inside the previous
            // word) closes the current phrase group — but only once it holds at
            // least three words.
            if (gap > 0.55 || groupLengthSoFar >= 5 || idx <= groupLastWord)
            {
                // When a closing condition is met but the group has fewer than three words, the
                // word simply joins it. Groups can therefore exceed five words or span long
                // pauses.
                if (groupLengthSoFar >= 3)
                {
                    groups.Add((groupFirstWord, groupLastWord, groupStart, groupEnd));
                    groupFirstWord = idx;
                    groupStart = word.StartSec;
                }
            }

            // Keeps the group's last word from falling below its first word, even when an index
            // moves backwards.
            groupLastWord = Math.Max(idx, groupFirstWord);
            groupEnd = Math.Max(groupEnd, word.EndSec);
        }

        groups.Add((groupFirstWord, groupLastWord, groupStart, groupEnd));
        if (groups.Count == 0)
            return null;

        // Stretch/compress the known timings to exactly the ayah's measured audio
        // window so the very first/last word line up with where this ayah really
        // begins/ends inside the full staged recitation.
        var knownSpan = Math.Max(0.1, words.Max(w => w.EndSec));
        var scale = ayahDurationSec / knownSpan;

        return groups
            .Select(g => (ayahStartSec + g.Start * scale, Math.Max(0.35, (g.End - g.Start) * scale)))
            .ToList();
    }

    // Expected on the wire from the review editor:
    //   [{ "ayahNumber": 255, "arabicText": "...", "albanianText": "...",
    //      "startSec": 12.5, "durationSec": 3.2, "isTitle": false }, ...]
    private static List<ReviewChunk> NormalizeReviewChunks(string? json)
    {
        // Empty, whitespace, malformed or null-deserializing JSON each yield an empty list rather
        // than an exception.
        if (string.IsNullOrWhiteSpace(json))
            return new List<ReviewChunk>();

        List<ReviewChunk>? items;
        try
        {
            items = JsonSerializer.Deserialize<List<ReviewChunk>>(json,
                new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
        }
        catch (JsonException)
        {
            return new List<ReviewChunk>();
        }

        if (items is null)
            return new List<ReviewChunk>();

        // Titles are kept even without text, and chunks with both texts blank are dropped. The
        // rest are sorted by start, trimmed and rounded to 3 decimals, with start clamped to at
        // least 0 and duration to at least 0.2; for example, start -1.2 becomes 0 and duration
        // 0.05 becomes 0.2.
        return items
            .Where(c => c.IsTitle || !string.IsNullOrWhiteSpace(c.ArabicText) || !string.IsNullOrWhiteSpace(c.AlbanianText))
            .OrderBy(c => c.StartSec)
            .Select(c => new ReviewChunk(
                AyahNumber: c.AyahNumber,
                ArabicText: (c.ArabicText ?? string.Empty).Trim(),
                AlbanianText: (c.AlbanianText ?? string.Empty).Trim(),
                StartSec: Math.Max(0, Math.Round(c.StartSec, 3)),
                DurationSec: Math.Max(0.2, Math.Round(c.DurationSec, 3)),
                IsTitle: c.IsTitle))
            .ToList();
    }
}
