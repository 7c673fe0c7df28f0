/*
 * Turns a word-level Whisper transcription of preview audio into a timed list of review chunks by
 * aligning it against canonical Arabic text, then publishes the JSON result to the auto-sync
 * tracker. The public entry point marks the request as processing and loads it. For Quran content
 * it fetches up to twenty ayahs of Arabic and translation text; for Hadith content the Arabic of
 * the caller's review chunks becomes the canonical segments. Both paths align the words, check
 * whether the alignment is trustworthy, split each translation across the merged spans, sort by
 * start time and stretch durations to close gaps. Any exception thrown inside the entry point's
 * try block, including one from the Hadith path, is logged and passed to SetFailed with its
 * message.
 */
namespace Cyredex.Infrastructure.Jobs;

using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using System.Text.Json;
using Cyredex.Application.DTOs;
using Cyredex.Domain.Enums;
using Cyredex.Infrastructure.Transcription;

public partial class VideoGenerationJob
{
    /// <summary>
    /// Whisper review-flow alignment: transcribes the preview audio word by word,
    /// aligns it against the selected ayahs and publishes the resulting chunk
    /// timeline to the auto-sync tracker.
    /// </summary>
    public async Task RunWhisperAutoSyncAsync(int requestId, string audioPath, string? reviewChunksJson = null)
    {
        _autoSyncTracker.SetProcessing(requestId);
        try
        {
            // Checking the audio file first makes a missing preview fail fast, before the database
            // lookup and the transcription work.
            if (!File.Exists(audioPath))
                throw new FileNotFoundException("Audio e parapamjes nuk u gjet — rihap faqen e editimit.", audioPath);

            var request = await _db.VideoRequests.AsNoTracking()
                .FirstOrDefaultAsync(v => v.Id == requestId)
                ?? throw new InvalidOperationException($"VideoRequest {requestId} nuk u gjet.");

            // Hadith has no surah → its own per-segment path.
            if (request.ContentType == ContentType.Hadith)
            {
                // Exceptions from the Hadith path propagate to the catch below, so they are
                // reported to the tracker the same way.
                await RunWhisperAutoSyncHadithAsync(requestId, audioPath, reviewChunksJson);
                return;
            }

            var startAyah = request.AyahNumber;
            // The range is capped at twenty ayahs. For example, start 5 with no end gives 5..5,
            // and start 5 with end 40 gives min(40, 24) = 24.
            var endAyah = Math.Min(request.AyahNumberEnd ?? startAyah, startAyah + 20 - 1);

            // Custom translations (from the coverage review editor) override the
            // default per-ayah translations.
            var custom = string.IsNullOrEmpty(request.CustomTranslationsJson)
                ? new Dictionary<int, string>()
                : JsonSerializer.Deserialize<Dictionary<int, string>>(request.CustomTranslationsJson) ?? new();

            var arabicByAyah = new Dictionary<int, string>();
            var albanianByAyah = new Dictionary<int, string>();
            for (var ayah = startAyah; ayah <= endAyah; ayah++)
            {
                var arabic = await _verseCacheService.GetVerseAsync(request.SurahNumber, ayah, ArabicEdition, CancellationToken.None);
                // Ayahs whose Arabic text is empty are skipped entirely, so their translation is
                // never fetched and they never become canonical.
                if (!string.IsNullOrEmpty(arabic.Text))
                {
                    var albanian = await _verseCacheService.GetVerseAsync(request.SurahNumber, ayah, request.AlbanianEdition, CancellationToken.None);
                    arabicByAyah[ayah] = arabic.Text;
                    // A custom translation for the ayah number replaces the edition text, even
                    // when the custom text is empty.
                    albanianByAyah[ayah] = custom.TryGetValue(ayah, out var custRow) ? custRow : albanian.Text;
                }
            }
            if (arabicByAyah.Count == 0)
                throw new InvalidOperationException("Asnjë ajet nuk u gjet për këtë interval.");

            // EnsureReadyAsync must run before IsAvailable is read, because availability is only
            // checked after the service has been prepared.
            await _transcriptionService.EnsureReadyAsync(CancellationToken.None);
            if (!_transcriptionService.IsAvailable)
                throw new InvalidOperationException("Whisper nuk është i disponueshëm në këtë makinë.");
            var words = await _transcriptionService.TranscribeWordsAsync(audioPath, CancellationToken.None);

            // Canonical ayahs are ordered by ayah number, and their words come from a split on
            // single spaces with empty entries dropped.
            var canonical = arabicByAyah
                .OrderBy(kv => kv.Key)
                .Select(kv => new QuranWordAligner.CanonicalAyah(
                    kv.Key, kv.Value.Split(' ', StringSplitOptions.RemoveEmptyEntries)))
                .ToList();
            var aligned = QuranWordAligner.Align(words, canonical);

            _logger.LogInformation(
                "AutoSync {Id}: aligned {Words} words → {Chunks} chunks, coverage {Cov:P0}",
                requestId, words.Count, aligned.Chunks.Count, aligned.Coverage);

            // Reject a misaligned recording up front instead of showing a
            // confidently-wrong chunk timeline the user would have to scrap.
            if (!IsWhisperAlignmentTrustworthy(aligned, canonical))
                throw new InvalidOperationException(
                    $"Alignment i pasigurt (mbulim {aligned.Coverage:P0}) — audio ndoshta nuk përputhet me ajetet e zgjedhura. Sinkronizo manualisht.");

            var refined = new List<ReviewChunk>();
            // Chunks are grouped per ayah in ayah order. The TryGetValue guard drops any aligned
            // chunk whose ayah number was not among the canonical ayahs.
            foreach (var g in aligned.Chunks.GroupBy(c => c.AyahNumber).OrderBy(g => g.Key))
            {
                if (arabicByAyah.TryGetValue(g.Key, out var arabicText))
                {
                    var timeline = MergeTinyWhisperChunks(g.ToList());
                    var arabicWordCount = arabicText
                        .Split(' ', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).Length;
                    // The word count uses TrimEntries as well, so it can differ from the canonical
                    // split above when words carry surrounding whitespace.
                    var ayahTranslations = SplitTranslationByArabicSpans(
                        albanianByAyah.GetValueOrDefault(g.Key, string.Empty), timeline, arabicWordCount);
                    for (var i = 0; i < timeline.Count; i++)
                    {
                        var chunk = timeline[i];
                        // The index is clamped to the last translation piece. With three timeline
                        // spans and two pieces, spans 0 and 1 get pieces 0 and 1 and span 2
                        // repeats piece 1. With no pieces the text is empty.
                        var text = (ayahTranslations.Count > 0
                                ? ayahTranslations[Math.Min(i, ayahTranslations.Count - 1)]
                                : string.Empty)
                            .Replace(PhraseSeparator, " ", StringComparison.Ordinal)
                            .Trim();
                        // Start is clamped to at least 0 and duration to at least 0.2 s, both
                        // rounded to milliseconds.
                        refined.Add(new ReviewChunk(
                            chunk.AyahNumber,
                            chunk.ArabicText,
                            text,
                            Math.Round(Math.Max(0.0, chunk.StartSec), 3),
                            Math.Round(Math.Max(0.2, chunk.EndSec - chunk.StartSec), 3),
                            false));
                    }
                }
            }

            if (refined.Count == 0)
                throw new InvalidOperationException("Whisper nuk gjeti asnjë fjalë të përputhur me tekstin.");

            // Sorting by start time across all ayahs is required, because the gap-closing loop
            // compares each chunk with the one that follows it.
            refined = refined.OrderBy(c => c.StartSec).ToList();
            // Close the gaps: each chunk runs until the next one starts; the last
            // one gets a short tail.
            for (var i = 0; i < refined.Count; i++)
            {
                var end = refined[i].StartSec + refined[i].DurationSec;
                // For example, a chunk starting at 1.0 with duration 0.8 followed by one at 2.1
                // gets end max(1.8, 2.1) = 2.1, so its duration becomes 1.1. If the next chunk
                // starts before 1.8, the end stays at 1.8. The last chunk gets 0.45 s added.
                end = i < refined.Count - 1 ? Math.Max(end, refined[i + 1].StartSec) : end + 0.45;
                refined[i] = refined[i] with
                {
                    DurationSec = Math.Round(Math.Max(0.2, end - refined[i].StartSec), 3)
                };
            }

            // The tracker stores the timeline as serialized JSON.
            _autoSyncTracker.SetReady(requestId, JsonSerializer.Serialize(refined));
            _logger.LogInformation("AutoSync {Id}: ready — {N} chunks", requestId, refined.Count);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "AutoSync {Id} failed: {Message}", requestId, ex.Message);
            // Only the exception message is handed to the tracker; the full exception goes only to
            // the log.
            _autoSyncTracker.SetFailed(requestId, ex.Message);
        }
    }

    /// <summary>
    /// Hadith equivalent of <see cref="RunWhisperAutoSyncAsync"/>: the review
    /// chunks themselves are the canonical text. Title chunks and chunks without
    /// Arabic keep their timing; when word-level alignment is not trustworthy the
    /// timeline falls back to proportional timing.
    /// </summary>
    private async Task RunWhisperAutoSyncHadithAsync(
        int requestId, string audioPath, string? reviewChunksJson)
    {
        List<ReviewChunk> current;
        try
        {
            // Property matching is case-insensitive. Null or whitespace input yields an empty
            // list, which ends in the "nothing to sync" exception below.
            current = string.IsNullOrWhiteSpace(reviewChunksJson)
                ? new List<ReviewChunk>()
                : JsonSerializer.Deserialize<List<ReviewChunk>>(
                    reviewChunksJson, new JsonSerializerOptions { PropertyNameCaseInsensitive = true })
                  ?? new List<ReviewChunk>();
        }
        catch (JsonException)
        {
            // Malformed JSON is treated like an empty chunk list rather than surfacing a
            // JsonException.
            current = new List<ReviewChunk>();
        }

        // Order is the chunk's index in current. It serves as the canonical id, so aligned chunks
        // can be mapped back to their source chunk.
        var syncable = current
            .Select((c, i) => (Chunk: c, Order: i))
            .Where(x => !x.Chunk.IsTitle && !string.IsNullOrWhiteSpace(x.Chunk.ArabicText))
            .ToList();
        if (syncable.Count == 0)
            throw new InvalidOperationException(
                "Asnjë pjesë me tekst arabisht për t'u sinkronizuar — shto tekstin arab te pjesët para se ta nisësh auto-sync.");

        await _transcriptionService.EnsureReadyAsync(CancellationToken.None);
        if (!_transcriptionService.IsAvailable)
            throw new InvalidOperationException("Whisper nuk është i disponueshëm në këtë makinë.");
        var words = await _transcriptionService.TranscribeWordsAsync(audioPath, CancellationToken.None);

        // The canonical "ayah number" here is the list index, not the chunk's own AyahNumber.
        var canonical = syncable
            .Select(x => new QuranWordAligner.CanonicalAyah(
                x.Order,
                x.Chunk.ArabicText.Split(' ', StringSplitOptions.RemoveEmptyEntries)))
            .ToList();
        var aligned = QuranWordAligner.Align(words, canonical);

        _logger.LogInformation(
            "AutoSync(Hadith) {Id}: aligned {Words} words → {Chunks} chunks, coverage {Cov:P0}",
            requestId, words.Count, aligned.Chunks.Count, aligned.Coverage);

        List<ReviewChunk> refined;
        if (IsHadithAlignmentTrustworthy(aligned, canonical))
        {
            refined = new List<ReviewChunk>();
            foreach (var g in aligned.Chunks.GroupBy(c => c.AyahNumber).OrderBy(g => g.Key))
            {
                // g.Key is an index into current from the Order above. The output row takes
                // source.AyahNumber, which restores the real number.
                var source = current[g.Key];
                var timeline = MergeTinyWhisperChunks(g.ToList());
                var arabicWordCount = source.ArabicText
                    .Split(' ', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).Length;
                var translations = SplitTranslationByArabicSpans(source.AlbanianText, timeline, arabicWordCount);
                for (var i = 0; i < timeline.Count; i++)
                {
                    var chunk = timeline[i];
                    // Unlike the Quran path, an empty split falls back to the segment's whole
                    // translation instead of empty text.
                    var text = (translations.Count > 0
                            ? translations[Math.Min(i, translations.Count - 1)]
                            : source.AlbanianText)
                        .Replace(PhraseSeparator, " ", StringComparison.Ordinal)
                        .Trim();
                    refined.Add(new ReviewChunk(
                        source.AyahNumber,
                        chunk.ArabicText,
                        text,
                        Math.Round(Math.Max(0.0, chunk.StartSec), 3),
                        Math.Round(Math.Max(0.2, chunk.EndSec - chunk.StartSec), 3),
                        false));
                }
            }
        }
        else
        {
            _logger.LogWarning(
                "AutoSync(Hadith) {Id}: word-level alignment not trustworthy (coverage {Cov:P0}) — falling back to proportional timing",
                requestId, aligned.Coverage);
            // When the alignment is rejected, timing for the syncable chunks comes from the
            // transcribed words, distributed proportionally across the segments.
            refined = BuildProportionalHadithChunks(syncable, words);
        }

        // Gaps are closed before title and non-Arabic chunks are added back, so their fixed
        // timings never stretch or limit the synced durations.
        refined = refined.OrderBy(c => c.StartSec).ToList();
        for (var i = 0; i < refined.Count; i++)
        {
            var end = refined[i].StartSec + refined[i].DurationSec;
            end = i < refined.Count - 1 ? Math.Max(end, refined[i + 1].StartSec) : end + 0.45;
            refined[i] = refined[i] with
            {
                DurationSec = Math.Round(Math.Max(0.2, end - refined[i].StartSec), 3)
            };
        }

        // Title chunks and chunks without Arabic keep their own timing.
        var untouched = current
            .Select((c, i) => (Chunk: c, Order: i))
            .Where(x => x.Chunk.IsTitle || string.IsNullOrWhiteSpace(x.Chunk.ArabicText))
            .Select(x => x.Chunk);
        // Untouched chunks are appended unchanged, keeping their original StartSec and
        // DurationSec.
        refined.AddRange(untouched);
        // The final sort interleaves the untouched chunks with the synced ones by start time.
        // Overlaps between the two groups are not adjusted.
        refined = refined.OrderBy(c => c.StartSec).ToList();

        _autoSyncTracker.SetReady(requestId, JsonSerializer.Serialize(refined));
        _logger.LogInformation("AutoSync(Hadith) {Id}: ready — {N} chunks", requestId, refined.Count);
    }

    /// <summary>
    /// The alignment is accepted only if every test below passes; any failure sends the caller to
    /// proportional timing.
    /// </summary>
    private static bool IsHadithAlignmentTrustworthy(
        QuranWordAligner.AlignmentResult alignment,
        IReadOnlyList<QuranWordAligner.CanonicalAyah> canonical)
    {
        var totalWords = canonical.Sum(a => a.Words.Count);
        // A case with no canonical words or no aligned chunks is rejected outright, which also
        // rules out division-style edge cases in the later checks.
        if (totalWords == 0 || alignment.Chunks.Count == 0)
            return false;
        // Under 55% coverage, too few transcribed words matched the segment text for word-level
        // timing to be used.
        if (alignment.Coverage < 0.55)
            return false;
        // More chunks than canonical words indicates a fragmented alignment.
        if (alignment.Chunks.Count > totalWords)
            return false;
        // Every segment must be matched at least once.
        if (alignment.Chunks.Select(c => c.AyahNumber).Distinct().Count() < canonical.Count)
            return false;
        // Each chunk must run forward and last between 0.05 s and 30 s. A single zero-length or
        // runaway span rejects the whole alignment.
        return !alignment.Chunks.Any(c =>
            c.EndSec <= c.StartSec
            || c.EndSec - c.StartSec > 30.0
            || c.EndSec - c.StartSec < 0.05);
    }
}
