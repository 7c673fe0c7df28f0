/*
 * Turns a recitation audio file and per-ayah Arabic and Albanian text into timed PNG overlays for
 * a video. The Whisper path transcribes the audio, aligns the words to the canonical ayah text
 * with QuranWordAligner, and returns null unless the alignment passes the trust checks and covers
 * every requested ayah. Accepted chunks then feed either per-word karaoke overlays or per-chunk
 * phrase overlays, and both stretch each overlay until the next one starts. The other two builders
 * split each ayah into phrases and time them through the video composer, either detecting ayah
 * boundaries first or taking them as given. Every overlay is rendered by the text render service
 * and written as a PNG into tempDir.
 */
using Cyredex.Application.DTOs;
using Cyredex.Application.Interfaces;
using Cyredex.Domain.Entities;
using Cyredex.Infrastructure.Transcription;
using static Cyredex.Infrastructure.Transcription.QuranWordAligner;
using Microsoft.Extensions.Logging;

namespace Cyredex.Infrastructure.Jobs;

public partial class VideoGenerationJob
{
    /// <summary>
    /// Returns null rather than throwing when the alignment fails the checks, so a null result
    /// means the Whisper timing should not be used for this request.
    /// </summary>
    private async Task<IReadOnlyList<AlignedChunk>?> AlignWhisperChunksAsync(
        int requestId,
        string fullAudioPath,
        int ayahStart,
        int ayahEnd,
        IReadOnlyDictionary<int, string> arabicByAyah)
    {
        _logger.LogInformation("Job {Id}: transcribing uploaded audio with Whisper", requestId);
        var words = await _transcriptionService.TranscribeWordsAsync(fullAudioPath, CancellationToken.None);

        var canonical = new List<CanonicalAyah>();
        // arabicByAyah must hold every ayah in the range, or the indexer throws. Words are split
        // on single spaces, the same way the builders split them later, so aligner word indexes
        // point at the same words when rendering.
        for (var ayah = ayahStart; ayah <= ayahEnd; ayah++)
            canonical.Add(new CanonicalAyah(ayah, arabicByAyah[ayah].Split(' ', StringSplitOptions.RemoveEmptyEntries)));

        var alignment = QuranWordAligner.Align(words, canonical);
        _logger.LogInformation(
            "Job {Id}: Whisper aligned {Words} words → {Chunks} chunks, coverage {Cov:P0}",
            requestId, words.Count, alignment.Chunks.Count, alignment.Coverage);

        if (!IsWhisperAlignmentTrustworthy(alignment, canonical))
        {
            _logger.LogWarning(
                "Job {Id}: Whisper alignment rejected (coverage {Cov:P0}, chunks {Chunks})",
                requestId, alignment.Coverage, alignment.Chunks.Count);
            return null;
        }

        // Every ayah in the range needs at least one chunk. For ayahs 1–3 with chunks only for 1
        // and 3, this yields [2] and the alignment is rejected.
        var missingAyahs = Enumerable.Range(ayahStart, ayahEnd - ayahStart + 1)
            .Where(ayah => alignment.Chunks.All(chunk => chunk.AyahNumber != ayah))
            .ToArray();
        if (missingAyahs.Length > 0)
        {
            _logger.LogWarning(
                "Job {Id}: Whisper alignment rejected because ayahs are missing: {Ayahs}",
                requestId, string.Join(", ", missingAyahs));
            return null;
        }

        return alignment.Chunks;
    }
    /// <summary>
    /// Builds one overlay per Quranic word — each shows the full ayah with that word highlighted.
    /// Best readability when Whisper word timestamps are available and the ayah is not huge.
    /// </summary>
    private async Task<List<TimedOverlay>> BuildKaraokeFromAlignedChunksAsync(
        int requestId,
        IReadOnlyList<AlignedChunk> alignedChunks,
        IReadOnlyDictionary<int, string> arabicByAyah,
        IReadOnlyDictionary<int, string> albanianByAyah,
        RenderOptions renderOpts,
        string highlightColor,
        string tempDir)
    {
        // Word indexes are inclusive, so a chunk spanning 2..5 counts 4 words. Each word becomes
        // its own rendered PNG, so zero or more than 60 words returns an empty list instead of any
        // overlays.
        var totalWords = alignedChunks.Sum(c => c.WordEndIndex - c.WordStartIndex + 1);
        if (totalWords == 0 || totalWords > 60)
        {
            _logger.LogInformation(
                "Job {Id}: karaoke skipped ({Words} words — falls back to phrase sync)", requestId, totalWords);
            return new List<TimedOverlay>();
        }

        var color = string.IsNullOrWhiteSpace(highlightColor) ? "#C9A961" : highlightColor;
        var overlays = new List<TimedOverlay>();

        // Ayahs are taken in ascending order, and each overlay renders the whole ayah text; only
        // ActiveWordIndex changes between frames.
        foreach (var byAyah in alignedChunks.GroupBy(c => c.AyahNumber).OrderBy(g => g.Key))
        {
            var ayah = byAyah.Key;
            var arabicWords = arabicByAyah[ayah].Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (arabicWords.Length == 0) continue;

            // Unlike the indexer on arabicByAyah, a missing translation here yields an empty
            // string rather than an exception.
            var albanian = albanianByAyah.GetValueOrDefault(ayah, string.Empty);

            foreach (var chunk in byAyah.OrderBy(c => c.StartSec))
            {
                // Both indexes are clamped into the ayah's word range, and endW is never below
                // startW, so wordCount is at least 1 and the division below is safe.
                var startW = Math.Clamp(chunk.WordStartIndex, 0, arabicWords.Length - 1);
                var endW = Math.Clamp(chunk.WordEndIndex, startW, arabicWords.Length - 1);
                var wordCount = endW - startW + 1;
                // The chunk's time is shared evenly among its words, with a floor of 0.12 s. For a
                // chunk from 3.0 s to 4.2 s with 3 words, step is 0.4 and the words start at 3.0,
                // 3.4 and 3.8 s.
                var span = Math.Max(0.12, chunk.EndSec - chunk.StartSec);
                var step = span / wordCount;

                for (var w = 0; w < wordCount; w++)
                {
                    var wordStart = chunk.StartSec + (w * step);
                    var stepOpts = renderOpts with
                    {
                        ActiveWordIndex = startW + w,
                        HighlightColor = color
                    };

                    var png = await _textRenderService.RenderOverlayAsync(
                        new[] { new AyahPair(arabicByAyah[ayah], albanian, ayah) },
                        stepOpts, CancellationToken.None);
                    // The running overlay count is part of the file name, so names stay distinct
                    // even when the same ayah yields many frames.
                    var overlayPath = Path.Combine(tempDir, $"overlay_{requestId}_{ayah}_kw{overlays.Count}.png");
                    await File.WriteAllBytesAsync(overlayPath, png);

                    overlays.Add(new TimedOverlay(overlayPath, wordStart, step));
                }
            }
        }

        _logger.LogInformation("Job {Id}: karaoke word overlays from Whisper ({N})", requestId, overlays.Count);
        return ExtendOverlaysUntilNextStart(overlays);
    }

    /// <summary>
    /// One overlay per aligned chunk of words, shown while the audio is on those words.
    /// </summary>
    private async Task<List<TimedOverlay>> BuildWhisperOverlaysFromChunksAsync(
        int requestId,
        IReadOnlyList<AlignedChunk> alignedChunks,
        IReadOnlyDictionary<int, string> arabicByAyah,
        IReadOnlyDictionary<int, string> albanianByAyah,
        RenderOptions renderOpts,
        string tempDir)
    {
        var overlays = new List<TimedOverlay>(alignedChunks.Count);

        foreach (var byAyah in alignedChunks.GroupBy(c => c.AyahNumber).OrderBy(g => g.Key))
        {
            // Merging happens before the translation is split, so the number of Albanian phrases
            // follows the merged chunk count.
            var chunks = MergeTinyWhisperChunks(byAyah.ToList());
            var ayahWordCount = arabicByAyah[byAyah.Key]
                .Split(' ', StringSplitOptions.RemoveEmptyEntries)
                .Length;
            // Here the Albanian text is read with the indexer, so a missing translation for an
            // aligned ayah throws.
            var albanianPhrases = SplitTranslationByArabicSpans(
                albanianByAyah[byAyah.Key], chunks, ayahWordCount);

            for (var i = 0; i < chunks.Count; i++)
            {
                var chunk = chunks[i];
                // Math.Min reuses the last phrase if there are fewer phrases than chunks.
                // PhraseSeparator markers are replaced with spaces so they never appear in the
                // rendered text.
                var albanian = albanianPhrases[Math.Min(i, albanianPhrases.Count - 1)]
                    .Replace(PhraseSeparator, " ", StringComparison.Ordinal)
                    .Trim();
                var png = await _textRenderService.RenderOverlayAsync(
                    new[] { new AyahPair(chunk.ArabicText, albanian, chunk.AyahNumber) },
                    renderOpts, CancellationToken.None);
                var overlayPath = Path.Combine(tempDir, $"overlay_{requestId}_c{overlays.Count}.png");
                await File.WriteAllBytesAsync(overlayPath, png);

                overlays.Add(new TimedOverlay(overlayPath, chunk.StartSec, chunk.EndSec - chunk.StartSec));
                _logger.LogInformation(
                    "Job {Id}: whisper chunk ayah {A} [{S:F2}-{E:F2}s] \"{T}\"",
                    requestId, chunk.AyahNumber, chunk.StartSec, chunk.EndSec, chunk.ArabicText);
            }
        }

        return ExtendOverlaysUntilNextStart(overlays);
    }

    /// <summary>
    /// Gives each chunk the part of the translation that matches its share of the Arabic words.
    /// Returns an empty list for no chunks, and a list with one entry per chunk otherwise.
    /// </summary>
    private static List<string> SplitTranslationByArabicSpans(
        string translation,
        IReadOnlyList<AlignedChunk> chunks,
        int ayahWordCount)
    {
        if (chunks.Count == 0)
            return new List<string>();

        // A translation that already carries phrase separators is split on those instead of being
        // split by proportion.
        if (translation.Contains(PhraseSeparator, StringComparison.Ordinal))
            return SplitIntoPhraseChunks(translation, chunks.Count);

        var words = translation.Split(' ', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).ToList();
        // With no translation words or an unknown Arabic word count, every chunk gets the whole
        // trimmed translation.
        if (words.Count == 0 || ayahWordCount <= 0)
            return Enumerable.Repeat(translation.Trim(), chunks.Count).ToList();

        return chunks.Select(chunk =>
        {
            // Example: 10 Arabic words, 15 translation words, chunk words 4..6. That gives
            // fractions 0.4 and 0.7, start floor(6)=6 and end ceil(10.5)=11, so translation words
            // 6–10. Because of floor and ceil, neighbouring chunks can share a word, and each
            // chunk gets at least one word.
            var startFraction = Math.Clamp(chunk.WordStartIndex / (double)ayahWordCount, 0, 1);
            var endFraction = Math.Clamp((chunk.WordEndIndex + 1) / (double)ayahWordCount, startFraction, 1);
            var start = Math.Clamp((int)Math.Floor(startFraction * words.Count), 0, words.Count - 1);
            var endExclusive = Math.Clamp((int)Math.Ceiling(endFraction * words.Count), start + 1, words.Count);
            return string.Join(' ', words.Skip(start).Take(endExclusive - start));
        }).ToList();
    }

    /// <summary>
    /// Players often glitch when text vanishes for several frames between two
    /// consecutive phrases. Extend each visible phrase until the next phrase starts.
    /// </summary>
    private static List<TimedOverlay> ExtendOverlaysUntilNextStart(IReadOnlyList<TimedOverlay> overlays)
    {
        // With zero or one overlay the list is copied unchanged, so a lone overlay does not get
        // the trailing 0.45 s.
        if (overlays.Count <= 1)
            return overlays.ToList();

        // Durations only grow: an overlay from 2.0 s lasting 1.5 s with the next one at 4.0 s
        // becomes 2.0 s long. If the next overlay starts earlier (at 3.0 s), the 1.5 s is kept and
        // the two overlap. The last overlay gets 0.45 s extra, and no duration falls below 0.1 s.
        var ordered = overlays.OrderBy(o => o.StartSec).ToList();
        var ext = new List<TimedOverlay>(ordered.Count);
        for (var i = 0; i < ordered.Count; i++)
        {
            var cur = ordered[i];
            var desiredEnd = cur.StartSec + cur.DurationSec;
            if (i < ordered.Count - 1)
                desiredEnd = Math.Max(desiredEnd, ordered[i + 1].StartSec);
            else
                desiredEnd += 0.45;

            ext.Add(cur with
            {
                DurationSec = Math.Max(0.1, desiredEnd - cur.StartSec)
            });
        }

        return ext;
    }

    private static bool IsWhisperAlignmentTrustworthy(
        AlignmentResult alignment,
        IReadOnlyList<CanonicalAyah> canonical)
    {
        var totalWords = canonical.Sum(a => a.Words.Count);
        if (totalWords == 0 || alignment.Chunks.Count == 0) return false;

        // Strict enough to reject stitched filler/repeated recitations, lenient enough for
        // normal recordings where a few Whisper words may be missed.
        if (alignment.Coverage < 0.78) return false;
        // An alignment with more chunks than there are canonical words is rejected outright.
        if (alignment.Chunks.Count > totalWords) return false;

        var wordsByAyah = canonical.ToDictionary(a => a.AyahNumber, a => a.Words.Count);
        // A one-word chunk is rejected unless its ayah has only one word. An ayah missing from the
        // canonical list counts as 0 words, so its one-word chunks pass this test.
        var hasUnexpectedTinyChunk = alignment.Chunks.Any(c =>
            c.WordEndIndex - c.WordStartIndex + 1 < 2 &&
            wordsByAyah.GetValueOrDefault(c.AyahNumber, 0) > 1);
        if (hasUnexpectedTinyChunk) return false;

        // Every chunk must have a positive duration from 0.08 s up to 22 s.
        return !alignment.Chunks.Any(c => c.EndSec <= c.StartSec || c.EndSec - c.StartSec > 22 || c.EndSec - c.StartSec < 0.08);
    }

    /// <summary>
    /// Folds short chunks into the chunk before them when both belong to the same ayah. The first
    /// chunk in time order is kept as is even if it is tiny.
    /// </summary>
    private static List<AlignedChunk> MergeTinyWhisperChunks(IReadOnlyList<AlignedChunk> chunks)
    {
        if (chunks.Count <= 1) return chunks.ToList();

        var merged = new List<AlignedChunk>();
        foreach (var chunk in chunks.OrderBy(c => c.StartSec))
        {
            if (merged.Count == 0)
            {
                merged.Add(chunk);
                continue;
            }

            var previous = merged[^1];
            var chunkWordCount = chunk.WordEndIndex - chunk.WordStartIndex + 1;
            // Tiny means under 1.10 s or under 4 words. Close means it starts less than 0.70 s
            // after the previous end, and an overlap also counts. Example: previous 5.0–7.0 s with
            // words 0–4, then chunk 7.3–7.9 s with words 5–6, merge into 5.0–7.9 s with words 0–6.
            // A run of tiny chunks keeps folding into the same entry.
            var isTiny = chunk.EndSec - chunk.StartSec < 1.10 || chunkWordCount < 4;
            var closeToPrevious = chunk.StartSec - previous.EndSec < 0.70;
            var sameAyah = chunk.AyahNumber == previous.AyahNumber;

            if (isTiny && closeToPrevious && sameAyah)
            {
                merged[^1] = previous with
                {
                    ArabicText = $"{previous.ArabicText} {chunk.ArabicText}",
                    EndSec = Math.Max(previous.EndSec, chunk.EndSec),
                    WordStartIndex = Math.Min(previous.WordStartIndex, chunk.WordStartIndex),
                    WordEndIndex = Math.Max(previous.WordEndIndex, chunk.WordEndIndex)
                };
                continue;
            }

            merged.Add(chunk);
        }

        return merged;
    }

    /// <summary>
    /// Detects ayah boundaries in the full audio using planned per-verse durations. Each ayah is
    /// then split into the same number of Arabic and Albanian phrases, and the phrases are timed
    /// with the composer using weights from the Arabic text. Unlike the Whisper builders, these
    /// overlays are not extended to close gaps.
    /// </summary>
    private async Task<List<TimedOverlay>> BuildEnergyOverlaysAsync(
        VideoRequest request,
        int requestId,
        string fullAudioPath,
        int ayahStart,
        int ayahEnd,
        IReadOnlyDictionary<int, string> arabicByAyah,
        IReadOnlyDictionary<int, string> albanianByAyah,
        RenderOptions renderOpts,
        string tempDir)
    {
        var ayahCount = ayahEnd - ayahStart + 1;
        var plannedDurations = await GetVerseWeightDurationsAsync(request, ayahStart, ayahEnd);
        var segments = await _videoComposer.DetectAyahSegmentsAsync(
            fullAudioPath, ayahCount, plannedDurations, CancellationToken.None);

        var overlays = new List<TimedOverlay>();

        for (var i = 0; i < ayahCount; i++)
        {
            var ayah = ayahStart + i;
            // The detected segments are read by position, with segment i belonging to ayahStart +
            // i, so at least ayahCount segments are needed.
            var (audioStart, audioDuration) = segments[i];
            var arabic = arabicByAyah[ayah];
            var albanian = albanianByAyah[ayah];

            var phraseCount = DeterminePhraseCount(arabic, audioDuration);
            var arabicPhrases = SplitIntoPhraseChunks(arabic, phraseCount);
            var albanianPhrases = SplitIntoPhraseChunks(albanian, phraseCount);
            var phraseWeights = arabicPhrases.Select(GetTextTimingWeight).ToList();

            var phraseSegments = await _videoComposer.DetectPhraseSegmentsAsync(
                fullAudioPath, audioStart, audioDuration, phraseWeights, CancellationToken.None);

            // The loop follows the detected phrase segments, not the phrase split. Math.Min
            // repeats the last phrase if there are more segments than phrases.
            for (var phraseIndex = 0; phraseIndex < phraseSegments.Count; phraseIndex++)
            {
                var phraseArabic  = arabicPhrases[Math.Min(phraseIndex, arabicPhrases.Count - 1)];
                var phraseAlbanian= albanianPhrases[Math.Min(phraseIndex, albanianPhrases.Count - 1)];
                var (phraseStart, phraseDuration) = phraseSegments[phraseIndex];

                var png = await _textRenderService.RenderOverlayAsync(
                    new[] { new AyahPair(phraseArabic, phraseAlbanian, ayah) },
                    renderOpts, CancellationToken.None);
                var overlayPath = Path.Combine(tempDir, $"overlay_{requestId}_{ayah}_phrase{phraseIndex + 1}.png");
                await File.WriteAllBytesAsync(overlayPath, png);

                overlays.Add(new TimedOverlay(overlayPath, phraseStart, phraseDuration));
            }
        }

        return overlays;
    }

    /// <summary>
    /// Same phrase splitting and timing as BuildEnergyOverlaysAsync, but ayah boundaries come from
    /// ayahSegments, where entry i belongs to ayah ayahStart + i. Only the overlay file names
    /// differ. Overlays are likewise not extended.
    /// </summary>
    private async Task<List<TimedOverlay>> BuildKnownSegmentPhraseOverlaysAsync(
        int requestId,
        string fullAudioPath,
        int ayahStart,
        IReadOnlyList<(double StartSec, double DurationSec)> ayahSegments,
        IReadOnlyDictionary<int, string> arabicByAyah,
        IReadOnlyDictionary<int, string> albanianByAyah,
        RenderOptions renderOpts,
        string tempDir)
    {
        var overlays = new List<TimedOverlay>();

        for (var i = 0; i < ayahSegments.Count; i++)
        {
            var ayah = ayahStart + i;
            var (audioStart, audioDuration) = ayahSegments[i];
            var arabic = arabicByAyah[ayah];
            var albanian = albanianByAyah[ayah];

            var phraseCount = DeterminePhraseCount(arabic, audioDuration);
            var arabicPhrases = SplitIntoPhraseChunks(arabic, phraseCount);
            var albanianPhrases = SplitIntoPhraseChunks(albanian, phraseCount);
            var phraseWeights = arabicPhrases.Select(GetTextTimingWeight).ToList();
            var phraseSegments = await _videoComposer.DetectPhraseSegmentsAsync(
                fullAudioPath, audioStart, audioDuration, phraseWeights, CancellationToken.None);

            for (var phraseIndex = 0; phraseIndex < phraseSegments.Count; phraseIndex++)
            {
                var phraseArabic = arabicPhrases[Math.Min(phraseIndex, arabicPhrases.Count - 1)];
                var phraseAlbanian = albanianPhrases[Math.Min(phraseIndex, albanianPhrases.Count - 1)];
                var (phraseStart, phraseDuration) = phraseSegments[phraseIndex];

                var png = await _textRenderService.RenderOverlayAsync(
                    new[] { new AyahPair(phraseArabic, phraseAlbanian, ayah) },
                    renderOpts, CancellationToken.None);
                var overlayPath = Path.Combine(tempDir, $"overlay_{requestId}_{ayah}_everyayah_phrase{phraseIndex + 1}.png");
                await File.WriteAllBytesAsync(overlayPath, png);

                overlays.Add(new TimedOverlay(overlayPath, phraseStart, phraseDuration));
            }
        }

        return overlays;
    }
}
