/*
 * Turns uploaded audio or video into a finished subtitle video, and separately re-times editor
 * review chunks against preview audio. The retime path transcribes words, aligns each syncable
 * chunk's words to the transcript, then either keeps the aligned spans in forward order or spreads
 * the chunks by word count when too few match. It reports to the auto-sync tracker instead of
 * throwing. The upload path resolves a source file, extracts and trims audio, and picks overlay
 * timings from a chain of fallbacks. It pads the audio with silences where needed, composes the
 * video, and writes the request's final status back through the database context.
 */
using System.Text.Json;
using Cyredex.Application.DTOs;
using Cyredex.Application.Interfaces;
using Cyredex.Domain.Entities;
using System.Collections.Generic;
using Cyredex.Domain.Enums;
using Hangfire;
using Cyredex.Infrastructure.Persistence;
using Microsoft.EntityFrameworkCore;
using FFMpegCore;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using SkiaSharp;
using IOFile = System.IO.File;
using IODirectory = System.IO.Directory;
using IOPath = System.IO.Path;

namespace Cyredex.Infrastructure.Jobs;

public partial class VideoGenerationJob
{
    /// <summary>Whisper-heavy timing phase: re-times the review chunks against the
    /// preview audio and reports the result through the auto-sync tracker.</summary>
    public async Task RunWhisperRetimeChunksAsync(int requestId, string audioPath, string reviewChunksJson)
    {
        // The tracker is set to processing before any check, so every later outcome, including a
        // missing file or empty input, ends in SetReady or SetFailed from this method.
        _autoSyncTracker.SetProcessing(requestId);
        try
        {
            if (!IOFile.Exists(audioPath))
                throw new FileNotFoundException("Audio e parapamjes nuk u gjet — rihap faqen e editimit.", audioPath);

            List<ReviewChunk> current;
            try
            {
                // Blank or malformed JSON both give an empty list, which then fails the syncable
                // check below with an InvalidOperationException rather than a parse error.
                current = string.IsNullOrWhiteSpace(reviewChunksJson)
                    ? new List<ReviewChunk>()
                    : JsonSerializer.Deserialize<List<ReviewChunk>>(reviewChunksJson, new JsonSerializerOptions { PropertyNameCaseInsensitive = true }) ?? new List<ReviewChunk>();
            }
            catch (JsonException)
            {
                current = new List<ReviewChunk>();
            }
            // Each chunk keeps its index in the original list; that index is the key the aligner
            // matches on. Title chunks and chunks with no Arabic text are left out here and
            // re-added untouched at the end.
            var syncable = current
                .Select((c, i) => (c, i))
                .Where(x => !x.Item1.IsTitle && !string.IsNullOrWhiteSpace(x.Item1.ArabicText))
                .OrderBy(x => x.Item1.StartSec)
                .ToList();
            if (syncable.Count == 0)
                throw new InvalidOperationException("Asnjë pjesë me tekst arabisht për t'u sinkronizuar.");

            // Readiness is awaited before the availability check, so IsAvailable reflects the
            // service after any setup it performs.
            await _transcriptionService.EnsureReadyAsync();
            if (!_transcriptionService.IsAvailable)
                throw new InvalidOperationException("Whisper nuk është i disponueshëm në këtë makinë.");

            var recited = await _transcriptionService.TranscribeWordsAsync(audioPath);

            // Align each chunk's canonical words against the recited words, keyed by
            // the chunk's index, then take each key's min→max span.
            var canonicals = syncable
                .Select(x => new Cyredex.Infrastructure.Transcription.QuranWordAligner.CanonicalAyah(x.Item2, x.Item1.ArabicText.Split(' ', StringSplitOptions.RemoveEmptyEntries)))
                .ToList();
            // Coverage from this result is only logged. The match count decides between aligned
            // and proportional timing.
            var bestMatch = Cyredex.Infrastructure.Transcription.QuranWordAligner.Align(recited, canonicals);
            // ayah → (min start, max end) across its chunks, from the alignment.
            var ayahSpan = bestMatch.Chunks
                .GroupBy(c => c.AyahNumber)
                .ToDictionary(
                    g => g.Key,
                    g => (Start: g.Min(c => c.StartSec), End: g.Max(c => c.EndSec)));

            _logger.LogInformation("Retime {Id}: {Found}/{Total} chunks found, coverage {Cov:P0}",
                requestId, ayahSpan.Count, syncable.Count, bestMatch.Coverage);

            List<ReviewChunk> synced;
            // At least 60% of the syncable chunks, and never fewer than one, must have an aligned
            // span. For example, with 10 chunks 6 matches are needed, and 5 falls back to
            // proportional timing. With 1 chunk, that chunk must match.
            if (ayahSpan.Count < Math.Max(1, syncable.Count * 0.6))
            {
                synced = BuildProportionalHadithChunks(syncable, recited);
            }
            else
            {
                // Lenient matches overlap (they snap to a word and can co-claim it),
                // which left overlapped subtitles displaying at once. Enforce FORWARD
                // MONOTONICITY; unmatched chunks get a one-second estimate after the
                // previous one.
                synced = new List<ReviewChunk>();
                // Starting at -1.0 lets the first matched chunk pass the prevStart + 0.2 test for
                // any start at or after -0.8.
                var prevStart = -1.0;
                // The fallback clock starts at the first recited word, or 0 when nothing was
                // transcribed.
                var recoveredClock = recited.Count > 0 ? recited.Min(w => w.StartSec) : 0d;
                foreach (var (c, ayahNo) in syncable)
                {
                    double start;
                    double end;
                    // A match is used only if it begins more than 0.2 s after the previous chunk's
                    // start. A span at 3.0 s after a chunk that began at 2.9 s is rejected and
                    // estimated instead.
                    if (ayahSpan.TryGetValue(ayahNo, out var span) && span.Start > prevStart + 0.2)
                    {
                        start = span.Start;
                        end = span.End;
                    }
                    else
                    {
                        // An estimate never goes back before the end of the last placed chunk nor
                        // within 0.2 s of its start. With recoveredClock 5.0 and prevStart 3.0 the
                        // chunk gets 5.0–6.0.
                        var estimatedStart = Math.Max(recoveredClock, prevStart + 0.2);
                        start = estimatedStart;
                        end = estimatedStart + 1.0;
                    }
                    // Starts are clamped to 0 and durations to at least 0.2 s, both rounded to
                    // milliseconds.
                    synced.Add(c with { StartSec = Math.Round(Math.Max(0, start), 3), DurationSec = Math.Round(Math.Max(0.2, end - start), 3) });
                    prevStart = start;
                    // The clock moves to the later of this chunk's end and 0.2 s past its start,
                    // so the next estimate lands after it.
                    recoveredClock = Math.Max(end, start + 0.2);
                }
            }

            // Restore review order, then STRETCH each chunk's end into the silent gap
            // until the next chunk (the aligner gives tight word-end times, which let a
            // chunk vanish inside the pause before the next one). This keeps verses
            // on-screen through the breath.
            synced = synced.OrderBy(c => c.StartSec).ToList();
            // Each end grows to the next chunk's start but never shrinks. A chunk at 1.0 s lasting
            // 0.8 s, followed by one at 2.5 s, becomes 1.5 s long. The last chunk gains a fixed
            // 0.45 s tail.
            for (var i = 0; i < synced.Count; i++)
            {
                var start = synced[i].StartSec;
                var end = synced[i].StartSec + synced[i].DurationSec;
                end = i < synced.Count - 1 ? Math.Max(end, synced[i + 1].StartSec) : end + 0.45;
                synced[i] = synced[i] with { DurationSec = Math.Round(Math.Max(0.2, end - start), 3) };
            }
            // Titles and text-less chunks keep their editor timings; they come from the original
            // list, so they were not stretched or shifted.
            synced.AddRange(current.Where(c => c.IsTitle || string.IsNullOrWhiteSpace(c.ArabicText)));
            synced = synced.OrderBy(c => c.StartSec).ToList();

            // The serialized list, with all chunks sorted by start, is the only successful result;
            // nothing is returned to the caller.
            _autoSyncTracker.SetReady(requestId, JsonSerializer.Serialize(synced));
        }
        catch (Exception ex)
        {
            // All failures are logged and stored as the tracker's failure message; the exception
            // is not rethrown.
            _logger.LogWarning(ex, "Retime {Id} failed: {Message}", requestId, ex.Message);
            _autoSyncTracker.SetFailed(requestId, ex.Message);
        }
    }

    /// <summary>
    /// Hadith/duaa when Whisper can't hear the Arabic: chunks are already in audio
    /// order so spread them by word count across the word transcript's time span (or a small
    /// synthetic clock if Whisper found nothing). Approximate but keeps the preview
    /// moving instead of freezing on the first verse.
    /// </summary>
    private static List<ReviewChunk> BuildProportionalHadithChunks(
        List<(ReviewChunk Chunk, int Idx)> syncable,
        IReadOnlyList<TranscribedWord> recited)
    {
        // The time window runs from the first recited word's start to the last word's end. With no
        // words it is 2 s per chunk starting at 0, and the same length is used when the end is not
        // after the start.
        var t0 = recited.Count > 0 ? recited.Min(w => w.StartSec) : 0d;
        var t1 = recited.Count > 0 ? recited.Max(w => w.EndSec) : t0 + syncable.Count * 2.0;
        if (t1 <= t0) t1 = t0 + syncable.Count * 2.0;
        var span = t1 - t0;

        // Weights are word counts, with a floor of 1.
        var weights = syncable
            .Select(x => Math.Max(1, x.Chunk.ArabicText.Split(' ', StringSplitOptions.RemoveEmptyEntries).Length))
            .ToList();
        var total = weights.Sum();

        var synced = new List<ReviewChunk>(syncable.Count);
        var cursor = t0;
        for (var i = 0; i < syncable.Count; i++)
        {
            // Each chunk gets its word share of the window. With weights 2, 3 and 5 over 20 s, the
            // lengths are 4 s, 6 s and 10 s. The 0.6 s minimum can push the last end past the
            // window.
            var share = (double)weights[i] / total;
            var segLen = Math.Max(0.6, span * share);
            synced.Add(syncable[i].Chunk with
            {
                StartSec = Math.Round(cursor, 3),
                DurationSec = Math.Round(segLen, 3),
            });
            // Chunks are laid end to end in list order, which is the start-sorted order the caller
            // built.
            cursor += segLen;
        }
        return synced;
    }

    /// <summary>
    /// Compose video for a user-uploaded audio or video file: resolve timings,
    /// build the overlays and run the compose pipeline.
    /// </summary>
    private async Task RunUserUploadAsync(VideoRequest request, int requestId)
    {
        // Temp and output folders under the content root's wwwroot are created if absent;
        // CreateDirectory does nothing when they exist.
        var tempDir = IOPath.Combine(_env.ContentRootPath, "wwwroot", "temp");
        IODirectory.CreateDirectory(tempDir);
        var generatedDir = IOPath.Combine(_env.ContentRootPath, "wwwroot", "generated");
        IODirectory.CreateDirectory(generatedDir);

        try
        {
            if (string.IsNullOrEmpty(request.UploadedAudioPath) || !IOFile.Exists(request.UploadedAudioPath))
            {
                // When the stored source is gone, a recovered path replaces it and is saved at
                // once, so later runs use the recovered file. With no recovery the job fails with
                // a FileNotFoundException.
                var recoveredSource = TryRecoverUploadSourceFromOutput(request, requestId);
                if (recoveredSource is null)
                    throw new FileNotFoundException(
                        "Skedari origjinal nuk u gjet dhe video finale nuk ekziston per ta perdorur si burim.",
                        request.UploadedAudioPath);
                request.UploadedAudioPath = recoveredSource;
                request.UpdatedAt = DateTime.UtcNow;
                await _db.SaveChangesAsync();
            }
            var audioExt = IOPath.GetExtension(request.UploadedAudioPath).ToLowerInvariant();
            var fullAudioPath = request.UploadedAudioPath;

            // Extract audio from video files (.mp4, .mov, .mkv, .webm, .avi)
            var isVideoUpload = audioExt is ".mp4" or ".mov" or ".mkv" or ".webm" or ".avi";
            // The extension check uses the lower-cased extension. For these containers the audio
            // track is written to a temp .m4a and used as the audio from here on.
            if (isVideoUpload)
            {
                var extractedPath = IOPath.Combine(tempDir, $"extract_{requestId}_audio.m4a");
                _logger.LogInformation("Job {Id}: extracting audio from video upload", requestId);
                fullAudioPath = await _videoComposer.ExtractAudioAsync(
                    request.UploadedAudioPath, extractedPath, CancellationToken.None);
            }

            // Apply trim — slice the uploaded audio down to [start .. duration - end]
            if (request.AudioTrimStartSec > 0.01 || request.AudioTrimEndSec > 0.01)
            {
                // Trimming probes the current audio, which may already be the extracted track. For
                // 60 s audio with a 2 s start trim and a 3 s end trim, the segment starts at 2 s
                // and lasts 55 s. The length never drops below 0.5 s.
                var probe = await FFProbe.AnalyseAsync(fullAudioPath);
                var trimStart = Math.Max(0, request.AudioTrimStartSec);
                var trimEnd = Math.Max(0, request.AudioTrimEndSec);
                var newLength = Math.Max(0.5, probe.Duration.TotalSeconds - trimStart - trimEnd);
                var trimmedPath = IOPath.Combine(tempDir, $"audio_{requestId}_trim.m4a");
                await _videoComposer.ExtractAudioSegmentAsync(fullAudioPath, trimmedPath, trimStart, newLength);
                fullAudioPath = trimmedPath;
                _logger.LogInformation("Job {Id}: trim applied [{Start:F2}s .. -{End:F2}s] → {Dur:F2}s",
                    requestId, trimStart, trimEnd, newLength);
            }

            // The range is capped at 20 ayahs. Start 5 with no end gives 5..5, and start 5 with
            // end 40 gives 5..24.
            var ayahStart = request.AyahNumber;
            var ayahEnd = Math.Min(request.AyahNumberEnd ?? ayahStart, ayahStart + 20 - 1);

            // Custom translations map ayah numbers to text; a JSON null gives an empty map.
            var customTranslations = !string.IsNullOrEmpty(request.CustomTranslationsJson)
                ? JsonSerializer.Deserialize<Dictionary<int, string>>(request.CustomTranslationsJson) ?? new()
                : new Dictionary<int, string>();

            // Load fonts and resolve background
            var fontsRoot = IOPath.Combine(_env.ContentRootPath, "wwwroot", "fonts");
            // The render options built here are passed to every overlay builder below.
            var opts = BuildRenderOptions(request, fontsRoot);

            // Resolve background, with the selected background asset as fallback.
            var backgroundsRoot = IOPath.Combine(_env.ContentRootPath, "wwwroot", "backgrounds");
            // The selected background asset's file is the fallback passed to background
            // preparation.
            var fallbackPath = IOPath.Combine(backgroundsRoot, request.BackgroundAsset.FileName);
            var backgroundPath = await PrepareBackgroundPathAsync(
                request, fallbackPath, tempDir, requestId, CancellationToken.None);

            // Active watermark via centralized path resolver
            var activeWatermark = ResolveActiveWatermarkPath(request);
            var reciterIntroName = await ResolveReciterIntroNameAsync(request);

            var social = await BuildSocialOverlayPngAsync(request, requestId, tempDir, fontsRoot);
            // No title card for this content type; its title comes from the review chunks.
            string? titleOverlayPng = request.ContentType == ContentType.Hadith
                ? null
                : BuildTitleOverlayPngAsync(request, requestId, tempDir, fontsRoot);
            // The reciter and backdrop overlays are built for all content types; only the title
            // card depends on the type.
            var reciterOverlayPng = BuildReciterOverlayPng(reciterIntroName, requestId, tempDir, fontsRoot, request.TextBackdrop);
            var backdropOverlayPng = BuildBackdropOverlayPng(request.TextBackdrop, requestId, tempDir);

            var arabicByAyah = new Dictionary<int, string>();
            var albanianByAyah = new Dictionary<int, string>();
            // Verse text is fetched only for Quran content. Other types rely on review chunks or
            // manual timings for their text.
            if (request.ContentType == ContentType.Quran)
            {
                for (int ayah = ayahStart; ayah <= ayahEnd; ayah++)
                {
                    var arabic = await _verseCacheService.GetVerseAsync(request.SurahNumber, ayah, ArabicEdition);
                    // An ayah without Arabic text is skipped in both maps, so later steps see a
                    // gap for it rather than an empty entry.
                    if (string.IsNullOrEmpty(arabic.Text))
                    {
                        _logger.LogWarning(
                            "UserUpload job {Id}: ajeti {S}:{A} nuk u gjet — kapërcyer",
                            requestId, request.SurahNumber, ayah);
                        continue;
                    }
                    var fallback = await _verseCacheService.GetVerseAsync(
                        request.SurahNumber, ayah, request.AlbanianEdition);
                    arabicByAyah[ayah] = arabic.Text;
                    // A custom translation replaces the edition text for that ayah.
                    albanianByAyah[ayah] = customTranslations.TryGetValue(ayah, out var custom)
                        ? custom
                        : fallback.Text;
                }
            }

            // The output name depends only on the request id, so a re-run writes over the previous
            // file.
            var outputFile = $"video_{requestId}.mp4";
            var outputPath = IOPath.Combine(generatedDir, outputFile);

            // ── Timing strategy (in priority order) ──
            // 0. Review chunks from the editor
            // 1. Manual per-ayah timings
            // 2. Whisper word alignment
            // 3. Energy-based phrase detection (fallback when Whisper unavailable)

            // Editor-verified per-chunk timings take priority.
            var optimizedChunks = NormalizeChunksForRender(request.ReviewChunksJson);
            // The audio used for composing can differ from fullAudioPath once silences are
            // inserted; alignment and energy detection below still read fullAudioPath.
            var composeAudioPath = fullAudioPath;

            // Title prep: after the audio preceding the title chunk, insert a silence
            // of the title chunk's duration, then the rest of the recitation. Chunks
            // at or after the title start move forward by that duration.
            if (request.ContentType == ContentType.Hadith
                && optimizedChunks.FirstOrDefault(c => c.IsTitle) is { } titleChunk
                && !string.IsNullOrWhiteSpace(request.VideoTitle)
                && request.TitleChunkSilence)
            {
                // Extract title narrator audio
                var probeTh = await FFProbe.AnalyseAsync(fullAudioPath);
                // For a title chunk at 4.0 s lasting 3.0 s in 30 s audio, the parts are 0–4 s, 3 s
                // of silence, and 4–30 s, giving 33 s. A chunk at 4.0 s moves to 7.0 s, one at 2.0
                // s stays, and the title chunk itself stays at 4.0 s so it shows over the silence.
                var duration = probeTh.Duration.TotalSeconds;
                var titleAudioPath = await _videoComposer.ExtractAudioSegmentAsync(
                    fullAudioPath, IOPath.Combine(tempDir, $"th_{requestId}_a.m4a"),
                    0, titleChunk.StartSec);
                var silencePath = await _videoComposer.GenerateSilentAudioAsync(
                    titleChunk.DurationSec,
                    IOPath.Combine(tempDir, $"th_{requestId}_s.m4a"));
                var mainAudioPath = await _videoComposer.ExtractAudioSegmentAsync(
                    fullAudioPath, IOPath.Combine(tempDir, $"th_{requestId}_b.m4a"),
                    titleChunk.StartSec, duration - titleChunk.StartSec);
                // Full audio: title narrator + silence + recitation
                composeAudioPath = await _videoComposer.ConcatAudioAsync(
                    new[] { titleAudioPath, silencePath, mainAudioPath },
                    IOPath.Combine(tempDir, $"th_{requestId}_full.m4a"));
                // Shift chunk offsets (non-title chunks at or after the title only)
                optimizedChunks = optimizedChunks
                    .Select(c => c.IsTitle ? c : c with { StartSec = c.StartSec >= titleChunk.StartSec ? c.StartSec + titleChunk.DurationSec : c.StartSec })
                    .ToList();
            }
            // Review-chunk overlays come first; any later source is tried only while the overlay
            // list is still empty.
            var timedOverlays = await BuildReviewChunkOverlaysAsync(
                requestId, optimizedChunks, opts, tempDir,
                $"overlay_{requestId}_review", request, fontsRoot);
            var usedReviewChunks = timedOverlays.Count > 0;
            // Manual per-ayah timings are the next source, using the verse maps filled above.
            if (timedOverlays.Count == 0)
            {
                timedOverlays = await BuildManualTimingOverlaysAsync(
                    requestId, request.ManualTimingsJson, arabicByAyah, albanianByAyah,
                    opts, tempDir);
            }

            // The transcription service is prepared only when both earlier sources gave nothing.
            var whisperSucceeded = false;
            if (timedOverlays.Count == 0)
            {
                await _transcriptionService.EnsureReadyAsync();
            }
            if (timedOverlays.Count == 0 && _transcriptionService.IsAvailable)
            {
                try
                {
                    var alignedChunks = await AlignWhisperChunksAsync(
                        requestId, fullAudioPath, ayahStart, ayahEnd, arabicByAyah);
                    if (alignedChunks is not null)
                    {
                        // Word highlighting tries karaoke overlays first; if that yields nothing,
                        // plain chunk overlays are built from the same alignment.
                        if (request.WordHighlight)
                        {
                            timedOverlays = await BuildKaraokeFromAlignedChunksAsync(
                                requestId, alignedChunks, arabicByAyah, albanianByAyah, opts, request.HighlightColor, tempDir);
                        }

                        if (timedOverlays.Count == 0)
                        {
                            timedOverlays = await BuildWhisperOverlaysFromChunksAsync(
                                requestId, alignedChunks, arabicByAyah, albanianByAyah, opts, tempDir);
                        }

                        // A null alignment leaves this false, and so does an alignment that
                        // produced no overlays.
                        whisperSucceeded = timedOverlays.Count > 0;
                    }
                }
                catch (Exception ex)
                {
                    // Alignment errors are logged and swallowed so energy detection can still run.
                    _logger.LogWarning(ex, "Job {Id}: Whisper alignment failed — falling back to energy detection", requestId);
                }
            }

            // Energy-based detection is the last source and runs whenever the list is still empty.
            if (timedOverlays.Count == 0 && !whisperSucceeded)
            {
                _logger.LogInformation("Job {Id}: using energy-based phrase detection (Whisper unavailable or low confidence)", requestId);
                timedOverlays = await BuildEnergyOverlaysAsync(request, requestId, fullAudioPath, ayahStart, ayahEnd, arabicByAyah, albanianByAyah, opts, tempDir);
            }

            // ── Title intro — but NOT for content whose title is already a timed
            //    review chunk ──
            double introDuration = 0;
            // Non-Hadith content can get a title intro, which also returns how long the intro
            // lasts.
            if (request.ContentType != ContentType.Hadith)
            {
                (timedOverlays, introDuration) = ApplyTitleIntro(timedOverlays, request, titleOverlayPng);
            }
            // Pad audio at start if we inserted a title-intro card
            if (introDuration > 0 && titleOverlayPng != null)
            {
                // Title prep runs only for Hadith, so for content that reaches this point
                // composeAudioPath still equals fullAudioPath. The intro silence is placed before
                // the full audio.
                var silencePath = IOPath.Combine(tempDir, $"silence_{requestId}_intro.m4a");
                await _videoComposer.GenerateSilentAudioAsync(introDuration, silencePath);
                var padded = IOPath.Combine(tempDir, $"audio_{requestId}_intro.m4a");
                await _videoComposer.ConcatAudioAsync(new[] { silencePath, fullAudioPath }, padded);
                composeAudioPath = padded;
            }

            // The 2 s end silence is added after whatever audio is current, including any intro
            // padding.
            if (request.EndSilence)
            {
                var endSilence = IOPath.Combine(tempDir, $"silence_{requestId}_end.m4a");
                await _videoComposer.GenerateSilentAudioAsync(2.0, endSilence);
                var padded = IOPath.Combine(tempDir, $"audio_{requestId}_endsil.m4a");
                await _videoComposer.ConcatAudioAsync(new[] { composeAudioPath, endSilence }, padded);
                composeAudioPath = padded;
            }

            await ReportProgressAsync(requestId, 55, "Duke kompozuar videon…", VideoStatus.Processing);
            // A bitrate of zero or below falls back to 2500 kbps.
            var videoBitrate = request.VideoBitrateKbps > 0 ? request.VideoBitrateKbps : 2500; // Default 2.5Mbps
            // The width is nine sixteenths of the output height in integer math, so a height of
            // 1920 gives 1080.
            await _videoComposer.ComposeTimedOverlaysAsync(new TimedVideoComposition
            {
                BackgroundPath    = backgroundPath,
                AudioPath         = composeAudioPath,
                Overlays          = timedOverlays,
                OutputPath        = outputPath,
                WatermarkPath     = activeWatermark,
                WatermarkPosition = request.WatermarkPosition,
                EndScreenPath     = null,
                VideoStylePreset  = request.VideoStylePreset,
                SocialOverlayPngPath  = social,
                ReciterOverlayPngPath = reciterOverlayPng,
                BackdropOverlayPngPath = backdropOverlayPng,
                SocialBarTiming       = request.SocialBarTiming,
                VideoBitrateKbps      = videoBitrate,
                LoopStyle    = request.BackgroundAsset.LoopStyle,
                PhotoMotion  = request.BackgroundAsset.PhotoMotion,
                Width  = OutputHeightOf(request) * 9 / 16,
                Height = OutputHeightOf(request),
            }, CancellationToken.None);

            await ReportProgressAsync(requestId, 92, "Duke finalizuar…", VideoStatus.Processing);

            // The thumbnail is taken from the finished video and sits beside it in the generated
            // folder.
            var thumbFile = $"thumb_{requestId}.jpg";
            var thumbPath = IOPath.Combine(generatedDir, thumbFile);
            await ExtractThumbnailAsync(outputPath, thumbPath, requestId);

            // The completed status and output path are saved before the sidecar is written and
            // before progress reaches 100.
            request.OutputFilePath = $"/generated/{outputFile}";
            request.Status       = VideoStatus.Completed;
            request.ErrorMessage = null;
            request.UpdatedAt    = DateTime.UtcNow;
            await _db.SaveChangesAsync();

            await WriteRenderSidecarAsync(request, requestId, usedReviewChunks, social, activeWatermark);

            await ReportProgressAsync(requestId, 100, "Gati!", VideoStatus.Completed);
            _logger.LogInformation("Job {Id}: user-upload completed → {Path}",
                requestId, request.OutputFilePath);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Job {Id} user-upload failed: {Message}", requestId, ex.Message);
            request.Status = VideoStatus.Failed;
            // The stored message is cut to at most 1999 characters.
            request.ErrorMessage = ex.Message.Length > 1999
                ? ex.Message[..1999]
                : ex.Message;
            request.UpdatedAt = DateTime.UtcNow;
            await _db.SaveChangesAsync();
            await ReportProgressAsync(requestId, 100, "Dështoi", VideoStatus.Failed);
            // After saving the failed state and reporting it, the exception is rethrown so the
            // caller also sees the failure.
            throw;
        }
        finally
        {
            // Temp files for this request id are cleaned up on success and on failure alike.
            CleanupTempFiles(requestId);
        }
    }

}
