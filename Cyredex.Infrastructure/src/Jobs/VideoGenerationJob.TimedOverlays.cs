/*
 * Turns timing data into timed PNG overlays for a video job and handles the job's uploaded-audio
 * files. Each builder takes one timing source: manual per-phrase JSON, user-authored review
 * chunks, or known Quran word timings. Each renders text through _textRenderService, or
 * TitleOverlayRenderer for titles, writes a PNG into tempDir and records a TimedOverlay with a
 * start and a duration. The two known-timing builders rescale clip-local word times into each
 * ayah's final-video segment. They then pass their list through ExtendOverlaysUntilNextStart. The
 * remaining helpers delete uploaded audio, recover an editable source from the generated output
 * and map stored web paths onto the content root.
 */
using System.Text.Json;
using Cyredex.Application.DTOs;
using Cyredex.Application.Interfaces;
using Cyredex.Domain.Constants;
using Cyredex.Domain.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using SkiaSharp;
using Cyredex.Infrastructure.Rendering;

namespace Cyredex.Infrastructure.Jobs;

public partial class VideoGenerationJob
{
    /// <summary>
    /// Only the dictionary's values are used; the string keys are ignored. Timings are grouped by
    /// ayah, and each ayah's Arabic and Albanian text is split into as many phrase chunks as that
    /// ayah has timings, giving one overlay per timing.
    /// </summary>
    private async Task<List<TimedOverlay>> BuildManualTimingOverlaysAsync(
        int requestId,
        string? manualTimingsJson,
        IReadOnlyDictionary<int, string> arabicByAyah,
        IReadOnlyDictionary<int, string> albanianByAyah,
        RenderOptions renderOpts,
        string tempDir)
    {
        // A null, empty or whitespace string yields an empty list before anything is rendered.
        if (string.IsNullOrWhiteSpace(manualTimingsJson))
        {
            return new List<TimedOverlay>();
        }

        Dictionary<string, ManualTiming>? dict;
        // Any deserialization exception is swallowed, so malformed JSON produces no overlays
        // instead of failing the job.
        try
        {
            dict = JsonSerializer.Deserialize<Dictionary<string, ManualTiming>>(manualTimingsJson);
        }
        catch
        {
            return new List<TimedOverlay>();
        }

        if (dict is null || dict.Count == 0)
        {
            return new List<TimedOverlay>();
        }

        var overlays = new List<TimedOverlay>();
        var grouped = dict.Values
            .Where(t => t.DurationSec > 0)
            .OrderBy(t => t.StartSec)
            .GroupBy(t => t.AyahNumber)
            .OrderBy(g => g.Key);

        foreach (var group in grouped)
        {
            var ayah = group.Key;
            // An ayah missing from either text map is skipped silently.
            if (!arabicByAyah.TryGetValue(ayah, out var arabic) || !albanianByAyah.TryGetValue(ayah, out var alb))
            {
                continue;
            }

            var orderedTimings = group.OrderBy(t => t.PhraseIndex).ToList();
            var arabicPhrases = SplitIntoPhraseChunks(arabic, orderedTimings.Count);
            var albanianPhrases = SplitIntoPhraseChunks(alb, orderedTimings.Count);

            for (var i = 0; i < orderedTimings.Count; i++)
            {
                var t = orderedTimings[i];
                // Math.Min reuses the last chunk when the split returns fewer chunks than timings.
                // With 3 timings and 2 chunks, timing index 2 gets chunk 1.
                var arabicPhrase = arabicPhrases[Math.Min(i, arabicPhrases.Count - 1)];
                var albPhrase = albanianPhrases[Math.Min(i, albanianPhrases.Count - 1)];
                var png = await _textRenderService.RenderOverlayAsync(new List<AyahPair> { new(arabicPhrase, albPhrase, ayah) }, renderOpts);
                // The file name carries the request id, the ayah and the 1-based phrase number, so
                // overlays in one tempDir do not collide.
                var overlayPath = Path.Combine(tempDir, $"overlay_{requestId}_{ayah}_manual_phrase{i + 1}.png");
                await File.WriteAllBytesAsync(overlayPath, png);
                // The start is clamped to at least 0 and the duration is floored at 0.2 s.
                overlays.Add(new TimedOverlay(overlayPath, Math.Max(0, t.StartSec), Math.Max(0.2, t.DurationSec)));
            }
        }

        // The final sort by StartSec interleaves phrases across ayahs, because the loop emitted
        // them ayah by ayah.
        return overlays.Count > 0 ? overlays.OrderBy(o => o.StartSec).ToList() : new List<TimedOverlay>();
    }

    /// <summary>
    /// User-authored review chunks (per-phrase Arabic + translation, each with its own
    /// sync). One overlay per chunk (or per word when word highlighting is on), emitted
    /// in the given order with the user's own timings.
    /// </summary>
    private async Task<List<TimedOverlay>> BuildReviewChunkOverlaysAsync(
        int requestId,
        IReadOnlyList<ReviewChunk> ordered,
        RenderOptions renderOpts,
        string tempDir,
        string overlayFilePrefix,
        Cyredex.Domain.Entities.VideoRequest? request = null,
        string? fontsRoot = null)
    {
        // With no chunks there is nothing to render, and the log line below is skipped too.
        if (ordered.Count == 0)
        {
            return new List<TimedOverlay>();
        }

        // The capacity is only a hint; word highlighting adds several overlays per chunk.
        var overlays = new List<TimedOverlay>(ordered.Count);
        for (var i = 0; i < ordered.Count; i++)
        {
            var chunk = ordered[i];

            // Title chunk: render the request's title text as a time-bounded overlay
            // instead of going through the verse pipeline.
            if (chunk.IsTitle)
            {
                // If request, fontsRoot or the title text is missing, the title chunk yields no
                // overlay. The continue below still keeps it out of the verse rendering path.
                if (request is not null && fontsRoot is not null
                    && !string.IsNullOrWhiteSpace(request.VideoTitle))
                {
                    var titleFontPath = Path.Combine(fontsRoot,
                        RenderAssetMap.FontFileName(request.TitleFontFamily));
                    var titleFontSize = RenderAssetMap.TitleFontSize(request.TitleSizePreset);
                    var titlePngBytes = TitleOverlayRenderer.Render(
                        titleFontPath,
                        request.VideoTitle,
                        request.VideoTitlePosition,
                        request.TitleColor,
                        titleFontSize,
                        renderOpts.Width,
                        renderOpts.Height,
                        request.TitleFrameStyle);

                    // An empty byte array from the renderer means no title image, so no file or
                    // overlay is added.
                    if (titlePngBytes.Length != 0)
                    {
                        // The chunk index i keeps each title file name unique within the prefix.
                        var titleOverlayPath = Path.Combine(tempDir, $"{overlayFilePrefix}{i}_title.png");
                        await File.WriteAllBytesAsync(titleOverlayPath, titlePngBytes);
                        overlays.Add(new TimedOverlay(
                            titleOverlayPath,
                            Math.Max(0, chunk.StartSec),
                            Math.Max(0.2, chunk.DurationSec),
                            IsTitle: true));
                    }
                }
                continue;
            }

            // PhraseSeparator is replaced with spaces in the translation, while the Arabic text is
            // only trimmed.
            var albanian = (chunk.AlbanianText ?? string.Empty)
                .Replace(PhraseSeparator, " ", StringComparison.Ordinal)
                .Trim();
            var arabic = (chunk.ArabicText ?? string.Empty).Trim();

            // Word-by-word highlight: split this chunk's Arabic into its own words and
            // emit one overlay per word over the chunk's duration, each with word i's
            // color applied. Skipped for empty/single-word chunks or chunks with more
            // than 20 words.
            if (request is not null
                && request.WordHighlight
                && arabic.Length > 0)
            {
                // Words are counted by single-space splitting with empty entries removed.
                var words = arabic.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (words.Length > 1 && words.Length <= 20)
                {
                    var pickedColor = string.IsNullOrWhiteSpace(request.HighlightColor)
                        ? "#C9A961"
                        : request.HighlightColor;
                    var chunkStart = Math.Max(0, chunk.StartSec);
                    var chunkDuration = Math.Max(0.2, chunk.DurationSec);
                    // Example: a 3.0 s chunk with 4 words gives step 0.75. Word 3 then starts at
                    // chunkStart + 2.25.
                    var step = chunkDuration / words.Length;

                    for (var w = 0; w < words.Length; w++)
                    {
                        // The record copy changes only the active word index and the colour. Every
                        // word overlay renders the whole chunk with word w highlighted.
                        var wordRenderOpts = renderOpts with
                        {
                            ActiveWordIndex = w,
                            HighlightColor = pickedColor
                        };

                        var png = await _textRenderService.RenderOverlayAsync(
                            new List<AyahPair> { new(arabic, albanian, chunk.AyahNumber) },
                            wordRenderOpts);
                        var wordPath = Path.Combine(tempDir, $"{overlayFilePrefix}{i}_w{w}.png");
                        await File.WriteAllBytesAsync(wordPath, png);

                        var wordStart = chunkStart + (w * step);
                        // The last word takes the remainder, chunkDuration − w·step, so the word
                        // durations add up exactly to the chunk duration despite floating-point
                        // rounding.
                        var wordDuration = w == words.Length - 1
                            ? chunkDuration - (w * step)
                            : step;
                        overlays.Add(new TimedOverlay(
                            wordPath,
                            wordStart,
                            Math.Max(0.05, wordDuration)));
                    }
                    continue;
                }
            }

            var overlayPng = await _textRenderService.RenderOverlayAsync(
                new List<AyahPair> { new(arabic, albanian, chunk.AyahNumber) },
                renderOpts);
            var overlayPath = Path.Combine(tempDir, $"{overlayFilePrefix}{i}.png");
            await File.WriteAllBytesAsync(overlayPath, overlayPng);
            overlays.Add(new TimedOverlay(
                overlayPath,
                Math.Max(0, chunk.StartSec),
                Math.Max(0.2, chunk.DurationSec)));
        }

        // The logged count is the number of overlays, which exceeds the chunk count when word
        // highlighting expands chunks.
        _logger.LogInformation(
            "Job {Id}: using {N} user-authored review chunks (perfect manual sync)",
            requestId,
            overlays.Count);
        return overlays;
    }

    /// <summary>
    /// Builds per-word karaoke-style overlays for videos whose every ayah in range has
    /// known word timings. Each word of an ayah gets its own overlay (the active word colored)
    /// shown for that word's own time window. Returns empty if any ayah in range has no
    /// timings or the total word count is zero or above 50.
    /// </summary>
    private async Task<List<TimedOverlay>> BuildKaraokeWordOverlaysAsync(
        int requestId,
        int ayahStart,
        IReadOnlyList<(double StartSec, double DurationSec)> ayahSegments,
        IReadOnlyDictionary<int, QuranAyahTiming> knownTimings,
        IReadOnlyDictionary<int, string> arabicByAyah,
        IReadOnlyDictionary<int, string> albanianByAyah,
        RenderOptions renderOpts,
        string highlightColor,
        string tempDir)
    {
        // Checked up front, before rendering anything: every ayah in range must have
        // timings, and the total Arabic word count (one overlay per word) must stay
        // within 50.
        var totalWords = 0;
        // This first pass writes no files. The first ayah without word timings aborts the whole
        // build with an empty list.
        for (var i = 0; i < ayahSegments.Count; i++)
        {
            var ayah = ayahStart + i;
            if (!knownTimings.TryGetValue(ayah, out var ayahTimingCheck) || ayahTimingCheck.Words.Count == 0)
            {
                return new List<TimedOverlay>();
            }
            totalWords += arabicByAyah[ayah].Split(' ', StringSplitOptions.RemoveEmptyEntries).Length;
        }
        // At most 50 words are allowed in total, since each word costs one full render and one PNG
        // file.
        if (totalWords == 0 || totalWords > 50)
        {
            _logger.LogInformation(
                "Job {Id}: karaoke skipped ({Words} words — falls back to phrase sync)", requestId, totalWords);
            return new List<TimedOverlay>();
        }

        // A blank highlightColor falls back to the same default colour used for review chunks.
        var color = string.IsNullOrWhiteSpace(highlightColor) ? "#C9A961" : highlightColor;
        var overlays = new List<TimedOverlay>();
        for (var i = 0; i < ayahSegments.Count; i++)
        {
            var ayah = ayahStart + i;
            var (ayahStartSec, ayahDurationSec) = ayahSegments[i];
            var arabicWords = arabicByAyah[ayah].Split(' ', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            if (arabicWords.Length == 0)
            {
                continue;
            }

            var timing = knownTimings[ayah];
            // This holds the latest word end, floored at 0.1 so the scale never divides by zero.
            // Example: words ending at 4.0 in a 6.0 s segment starting at 10.0 give scale 1.5. A
            // word at 1.0–2.0 then maps to 11.5–13.0.
            var totalMs = Math.Max(0.1, timing.Words.Max(w => w.EndSec));
            var scale = ayahDurationSec / totalMs;

            // The result has one (start, end) pair per Arabic word, in the same clip-local units
            // as the timings.
            var wordTimes = MapWordTimes(timing.Words, arabicWords.Length);
            // A missing translation renders as an empty string instead of throwing.
            var albanian = albanianByAyah.GetValueOrDefault(ayah, string.Empty);
            for (var w = 0; w < arabicWords.Length; w++)
            {
                var (wordStartMs, wordEndMs) = wordTimes[w];
                var startSec = ayahStartSec + (wordStartMs * scale);
                var endSec = ayahStartSec + (wordEndMs * scale);
                var wordRenderOpts = renderOpts with { ActiveWordIndex = w, HighlightColor = color };
                // The full ayah text is rendered for each word, with only ActiveWordIndex
                // changing.
                var png = await _textRenderService.RenderOverlayAsync(
                    new List<AyahPair> { new(arabicByAyah[ayah], albanian, ayah) }, wordRenderOpts);
                var overlayPath = Path.Combine(tempDir, $"overlay_{requestId}_{ayah}_kw{w + 1}.png");
                await File.WriteAllBytesAsync(overlayPath, png);
                // Each word overlay is shown for at least 0.2 s even when its scaled window is
                // shorter.
                overlays.Add(new TimedOverlay(overlayPath, startSec, Math.Max(0.2, endSec - startSec)));
            }
        }

        _logger.LogInformation(
            "Job {Id}: karaoke word-highlight overlays ({N})", requestId, overlays.Count);
        return ExtendOverlaysUntilNextStart(overlays);
    }

    /// <summary>
    /// Maps word-level timings onto the ayah's Arabic word array. An exact count match uses
    /// the per-word timings directly; any mismatch distributes the words evenly across the
    /// span from the first word's start to the last word's end.
    /// </summary>
    private static (double StartSec, double EndSec)[] MapWordTimes(
        IReadOnlyList<QuranWordTiming> timings,
        int wordCount)
    {
        // Callers reach this only after checking that Words is non-empty, which the ordered[0]
        // access below relies on.
        var result = new (double StartSec, double EndSec)[wordCount];
        var ordered = timings.OrderBy(t => t.WordIndex).ToList();
        // When the counts match, timings sorted by WordIndex are paired with words by position.
        if (ordered.Count == wordCount)
        {
            for (var i = 0; i < wordCount; i++)
            {
                result[i] = (ordered[i].StartSec, ordered[i].EndSec);
            }
            return result;
        }

        var ayahStart = ordered[0].StartSec;
        // On a mismatch the span runs from the first sorted start to the last sorted end, and is
        // at least 0.1. Example: start 0.5, end 2.5 and 4 words give step 0.5: (0.5,1.0),
        // (1.0,1.5), (1.5,2.0), (2.0,2.5).
        var ayahDuration = Math.Max(ayahStart + 0.1, ordered[^1].EndSec) - ayahStart;
        var step = ayahDuration / wordCount;
        for (var w = 0; w < wordCount; w++)
        {
            result[w] = (ayahStart + (w * step), ayahStart + ((w + 1) * step));
        }
        return result;
    }

    /// <summary>
    /// Production path for EveryAyah videos. Explicit reciter timings are used as-is,
    /// converted from their clip-local times into final-video seconds by piecewise
    /// linear scaling per ayah.
    /// </summary>
    private async Task<List<TimedOverlay>> BuildKnownWordTimingOverlaysAsync(
        int requestId,
        int ayahStart,
        IReadOnlyList<(double StartSec, double DurationSec)> ayahSegments,
        IReadOnlyDictionary<int, QuranAyahTiming> knownTimings,
        IReadOnlyDictionary<int, string> arabicByAyah,
        IReadOnlyDictionary<int, string> albanianByAyah,
        RenderOptions renderOpts,
        string tempDir)
    {
        var overlays = new List<TimedOverlay>();
        for (var i = 0; i < ayahSegments.Count; i++)
        {
            var ayah = ayahStart + i;
            // A missing ayah returns an empty list for the whole range, even after earlier ayahs
            // have written their PNGs.
            if (!knownTimings.TryGetValue(ayah, out var ayahTiming) || ayahTiming.Words.Count == 0)
            {
                return new List<TimedOverlay>();
            }

            var (ayahStartSec, ayahDurationSec) = ayahSegments[i];
            var arabicWords = arabicByAyah[ayah]
                .Split(' ', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            if (arabicWords.Length == 0)
            {
                continue;
            }

            // The scaling matches the karaoke builder: clip-local times are stretched onto the
            // ayah's segment in the final video.
            var totalMs = Math.Max(0.1, ayahTiming.Words.Max(w => w.EndSec));
            var scale = ayahDurationSec / totalMs;
            // If every timing has a WordIndex of 0 or less, no chunks come back and this ayah gets
            // no overlays.
            var chunks = BuildTimingChunks(ayahTiming.Words, arabicWords.Length);
            var translations = SplitTranslationByWordRanges(
                albanianByAyah[ayah],
                chunks,
                arabicWords.Length);

            for (var chunkIndex = 0; chunkIndex < chunks.Count; chunkIndex++)
            {
                var chunk = chunks[chunkIndex];
                // Skip and Take pull the inclusive word range StartWord..EndWord out of the split
                // Arabic text.
                var arabicText = string.Join(' ', arabicWords.Skip(chunk.StartWord).Take(chunk.EndWord - chunk.StartWord + 1));
                // If fewer translations than chunks come back, the last one is reused.
                var translation = translations[Math.Min(chunkIndex, translations.Count - 1)];
                var startSec = ayahStartSec + (chunk.StartSec * scale);
                var endSec = ayahStartSec + (chunk.EndSec * scale);
                var png = await _textRenderService.RenderOverlayAsync(
                    new List<AyahPair> { new(arabicText, translation, ayah) },
                    renderOpts);
                var overlayPath = Path.Combine(tempDir, $"overlay_{requestId}_{ayah}_known_phrase{chunkIndex + 1}.png");
                await File.WriteAllBytesAsync(overlayPath, png);
                // Phrase overlays get a 0.35 s minimum, which is longer than the word-level
                // minimums.
                overlays.Add(new TimedOverlay(overlayPath, startSec, Math.Max(0.35, endSec - startSec)));
            }
        }

        _logger.LogInformation("Job {Id}: using known Quran word timings for EveryAyah", requestId);
        return ExtendOverlaysUntilNextStart(overlays);
    }

    /// <summary>
    /// Builds phrase chunks once from known word timings. A chunk is closed after a pause
    /// longer than 0.78 s, at eight words, or when the word index does not advance, but
    /// only once it holds at least four words.
    /// </summary>
    private static List<TimingChunk> BuildTimingChunks(IReadOnlyList<QuranWordTiming> timings, int wordCount)
    {
        // WordIndex is 1-based, so entries of 0 or less are discarded. The rest are walked in
        // start-time order, not index order.
        var ordered = timings
            .Where(w => w.WordIndex > 0)
            .OrderBy(w => w.StartSec)
            .ToList();
        if (ordered.Count == 0)
        {
            return new List<TimingChunk>();
        }

        var chunks = new List<TimingChunk>();
        // The index is converted to 0-based and clamped into the Arabic word array, so
        // out-of-range timings attach to the first or last word.
        var start = Math.Clamp(ordered[0].WordIndex - 1, 0, wordCount - 1);
        var end = start;
        var chunkStart = ordered[0].StartSec;
        var chunkEnd = ordered[0].EndSec;
        for (var i = 1; i < ordered.Count; i++)
        {
            var timing = ordered[i];
            var wordIndex = Math.Clamp(timing.WordIndex - 1, 0, wordCount - 1);
            var gap = timing.StartSec - chunkEnd;
            var existingWordCount = end - start + 1;
            // A split is wanted after a pause over 0.78 s, at eight words, or when the index
            // repeats or goes backward. It happens only once the chunk holds at least four words;
            // with three words a long pause is ignored and the word is appended.
            var shouldSplit = gap > 0.78 || existingWordCount >= 8 || wordIndex <= end;
            if (shouldSplit && existingWordCount >= 4)
            {
                chunks.Add(new TimingChunk(start, end, chunkStart, chunkEnd));
                start = wordIndex;
                chunkStart = timing.StartSec;
            }

            // The end follows the latest word index but never moves before start.
            end = Math.Max(wordIndex, start);
            // The chunk end keeps the latest end time seen, so overlapping timings cannot shrink
            // it.
            chunkEnd = Math.Max(chunkEnd, timing.EndSec);
        }
        // The last open chunk is always added, even if it is short; the merge step below deals
        // with that.
        chunks.Add(new TimingChunk(start, end, chunkStart, chunkEnd));

        // Keep ordinary reader pauses, but never leave tiny visual bursts or near-simultaneous
        // overlay rotations.
        return MergeUnsafeTimingChunks(chunks);
    }

    /// <summary>
    /// Chunks under four words or shorter than 1.0 s are folded into the preceding chunk, which
    /// extends its EndWord and EndSec. A short first chunk is then folded forward into the second.
    /// </summary>
    private static List<TimingChunk> MergeUnsafeTimingChunks(IReadOnlyList<TimingChunk> chunks)
    {
        // Zero or one chunk is returned as a new list unchanged.
        if (chunks.Count <= 1)
        {
            return chunks.ToList();
        }

        var result = new List<TimingChunk>();
        foreach (var chunk in chunks)
        {
            var wordCount = chunk.EndWord - chunk.StartWord + 1;
            var duration = chunk.EndSec - chunk.StartSec;
            if (result.Count > 0 && (wordCount < 4 || duration < 1.0))
            {
                var previous = result[^1];
                result[^1] = previous with
                {
                    EndWord = Math.Max(previous.EndWord, chunk.EndWord),
                    EndSec = Math.Max(previous.EndSec, chunk.EndSec),
                };
                continue;
            }
            result.Add(chunk);
        }

        if (result.Count > 1 && result[0].EndWord - result[0].StartWord + 1 < 4)
        {
            var first = result[0];
            var second = result[1];
            // The second chunk takes the first chunk's start word and start time, so no words or
            // time are lost when the first is removed.
            result[1] = second with { StartWord = first.StartWord, StartSec = first.StartSec };
            result.RemoveAt(0);
        }
        return result;
    }

    /// <summary>
    /// The result has one translation string per timing chunk, which lets each Arabic phrase
    /// overlay get a matching slice.
    /// </summary>
    private static List<string> SplitTranslationByWordRanges(
        string translation,
        IReadOnlyList<TimingChunk> chunks,
        int arabicWordCount)
    {
        // Explicit separators in the translation take priority over proportional word mapping.
        if (translation.Contains(PhraseSeparator, StringComparison.Ordinal))
        {
            return SplitIntoPhraseChunks(translation, chunks.Count);
        }
        var translationWords = translation.Split(' ', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).ToList();
        if (translationWords.Count == 0 || arabicWordCount <= 0)
        {
            // A translation with no words is repeated unchanged for every chunk.
            return Enumerable.Repeat(translation.Trim(), chunks.Count).ToList();
        }

        return chunks.Select(chunk =>
        {
            // Arabic word positions map proportionally onto translation words. Example: 10 Arabic
            // words, 15 translation words and chunk words 4..7 give 0.4–0.8, so from = 6 and to =
            // 12. The from + 1 floor on to gives every chunk at least one word.
            var start = Math.Clamp((double)chunk.StartWord / arabicWordCount, 0, 1);
            var end = Math.Clamp((double)(chunk.EndWord + 1) / arabicWordCount, start, 1);
            var from = Math.Clamp((int)Math.Floor(start * translationWords.Count), 0, translationWords.Count - 1);
            var to = Math.Clamp((int)Math.Ceiling(end * translationWords.Count), from + 1, translationWords.Count);
            return string.Join(' ', translationWords.Skip(from).Take(to - from));
        }).ToList();
    }

    /// <summary>
    /// This removes the uploaded file and its "_trim.m4a" sibling. Any I/O exception is logged as a
    /// warning instead of being thrown.
    /// </summary>
    private void DeleteUploadedAudio(VideoRequest request, int requestId)
    {
        if (string.IsNullOrWhiteSpace(request.UploadedAudioPath))
        {
            return;
        }

        try
        {
            if (File.Exists(request.UploadedAudioPath))
            {
                File.Delete(request.UploadedAudioPath);
                _logger.LogInformation("Job {Id}: deleted uploaded audio {Path}", requestId, request.UploadedAudioPath);
            }

            // ChangeExtension with null strips the extension, so "x/a.mp3" becomes "x/a_trim.m4a".
            // The trimmed file is checked even when the original was already gone.
            var trimmedPath = Path.ChangeExtension(request.UploadedAudioPath, null) + "_trim.m4a";
            if (File.Exists(trimmedPath))
            {
                File.Delete(trimmedPath);
            }
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Job {Id}: could not delete uploaded audio", requestId);
        }
    }

    /// <summary>
    /// This copies the generated video into the user's audio-uploads folder as an editable source.
    /// It returns null when there is no output file to copy.
    /// </summary>
    private string? TryRecoverUploadSourceFromOutput(VideoRequest request, int requestId)
    {
        var outputPath = ResolveWebRootPath(request.OutputFilePath);
        if (string.IsNullOrWhiteSpace(outputPath) || !File.Exists(outputPath))
        {
            return null;
        }

        // Requests without a UserId use an "anon" folder. CreateDirectory does nothing if the
        // folder already exists.
        var uploadsRoot = Path.Combine(_env.ContentRootPath, "wwwroot", "audio-uploads", request.UserId ?? "anon");
        Directory.CreateDirectory(uploadsRoot);

        var extension = Path.GetExtension(outputPath);
        if (string.IsNullOrWhiteSpace(extension))
        {
            // An output path with no extension is saved as .mp4.
            extension = ".mp4";
        }

        var sourcePath = Path.Combine(uploadsRoot, $"audio_{requestId}_editable{extension.ToLowerInvariant()}");
        // Full paths are compared case-insensitively, so the copy is skipped when the output
        // already is the source file. Otherwise any earlier copy is overwritten.
        if (!Path.GetFullPath(outputPath).Equals(Path.GetFullPath(sourcePath), StringComparison.OrdinalIgnoreCase))
        {
            File.Copy(outputPath, sourcePath, overwrite: true);
        }

        _logger.LogInformation(
            "Job {Id}: uploaded source missing; recovered editable source from generated video {OutputPath}",
            requestId,
            outputPath);

        return sourcePath;
    }

    private string? ResolveWebRootPath(string? path)
    {
        if (string.IsNullOrWhiteSpace(path))
        {
            return null;
        }

        // Rooted paths without a leading slash, such as a Windows drive path, are used as they
        // are. Paths starting with '/' or '\' are treated as web-root-relative, so "/videos/a.mp4"
        // resolves under ContentRootPath/wwwroot.
        if (Path.IsPathRooted(path) && !path.StartsWith('/') && !path.StartsWith('\\'))
        {
            return path;
        }

        // Leading separators are stripped so that Path.Combine does not discard the web-root
        // prefix. Both slash styles are converted to the platform separator.
        var relative = path
            .TrimStart('/', '\\')
            .Replace('/', Path.DirectorySeparatorChar)
            .Replace('\\', Path.DirectorySeparatorChar);

        return Path.Combine(_env.ContentRootPath, "wwwroot", relative);
    }
}
