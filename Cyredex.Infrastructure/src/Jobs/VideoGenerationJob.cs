/*
 * Renders a stored video request into an MP4 plus a thumbnail, and separately renders a small
 * draft preview from an editor spec. ExecuteAsync loads the request with its assets and marks it
 * Processing. It then either finishes through a text patch, hands off to the upload/YouTube path,
 * or builds text and audio per ayah. After that it picks overlays through a chain of fallbacks,
 * prepends silence for an intro title, composes the video, and records the result. On failure it
 * stores a truncated error, reports Failed and rethrows. RenderDraftPreviewAsync reports through
 * the draft tracker instead of the database and swallows its errors.
 */
using FFMpegCore;
using Cyredex.Application.DTOs;
using Cyredex.Application.Interfaces;
using Cyredex.Domain.Entities;
using Cyredex.Domain.Enums;
using Cyredex.Infrastructure.Persistence;
using Cyredex.Infrastructure.Rendering;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using System.Text.Json;

namespace Cyredex.Infrastructure.Jobs;

public partial class VideoGenerationJob
{
    /// <summary>
    /// The same context both reads the request and persists each status change, so the entity
    /// loaded in ExecuteAsync is tracked and saved in place.
    /// </summary>
    private readonly AppDbContext _db;
    private readonly IVerseCacheService _verseCacheService;
    private readonly ITextRenderService _textRenderService;
    private readonly IEveryAyahClient _everyAyahClient;
    private readonly IVideoComposerService _videoComposer;
    private readonly ITranscriptionService _transcriptionService;
    private readonly IQuranTimingService _quranTimingService;
    /// <summary>
    /// Holds draft-preview state; RenderDraftPreviewAsync moves a request through SetProcessing,
    /// then SetReady or SetFailed.
    /// </summary>
    private readonly DraftPreviewTracker _draftTracker;
    private readonly AutoSyncTracker _autoSyncTracker;
    private readonly IVideoProgressNotifier _progressNotifier;
    private readonly Microsoft.Extensions.Hosting.IHostEnvironment _env;
    private readonly IConfiguration _configuration;
    private readonly ILogger<VideoGenerationJob> _logger;

    // Arabic edition used by the composer for the reference-text panel (diacritised, uncensored).
    private const string ArabicEdition = "ar.uthmani";
    /// <summary>
    /// Caps how many ayahs one video covers. For example, start 5 with end 40 is clamped to min(40,
    /// 5 + 20 - 1) = 24, which is 20 ayahs.
    /// </summary>
    private const int MaxAyahRange = 20;
    private const string PhraseSeparator = "\n<<<CYREDEX_PHRASE>>>\n";
    private const double EndSilenceDurationSec = 2d;
    private const int MaxKaraokeWordsPerChunk = 20;
    private const int SidecarVersion = 2;

    public VideoGenerationJob(
        AppDbContext dbContext,
        IVerseCacheService verseCacheService,
        ITextRenderService textRenderService,
        IEveryAyahClient everyAyahClient,
        IVideoComposerService videoComposerService,
        ITranscriptionService transcriptionService,
        IQuranTimingService quranTimingService,
        DraftPreviewTracker draftTracker,
        AutoSyncTracker autoSyncTracker,
        IVideoProgressNotifier progressNotifier,
        Microsoft.Extensions.Hosting.IHostEnvironment env,
        IConfiguration configuration,
        ILogger<VideoGenerationJob> logger)
    {
        _db                  = dbContext;
        _verseCacheService   = verseCacheService;
        _textRenderService   = textRenderService;
        _everyAyahClient     = everyAyahClient;
        _videoComposer       = videoComposerService;
        _transcriptionService = transcriptionService;
        _quranTimingService  = quranTimingService;
        _draftTracker        = draftTracker;
        _autoSyncTracker     = autoSyncTracker;
        _progressNotifier    = progressNotifier;
        _env                 = env;
        _configuration       = configuration;
        _logger              = logger;
    }

    public async Task ExecuteAsync(int requestId)
    {
        _logger.LogInformation("Job starting for VideoRequest {Id}", requestId);

        // Load with asset navigation properties so we can resolve file paths locally.
        var request = await _db.VideoRequests
            .Include(v => v.BackgroundAsset)
            .Include(v => v.Background2Asset)
            .Include(v => v.WatermarkAsset)
            .Include(v => v.EndScreenAsset)
            .FirstOrDefaultAsync(v => v.Id == requestId);

        // A missing request is logged and returned from without throwing, and no status is
        // written.
        if (request is null)
        {
            _logger.LogWarning("VideoRequest {Id} not found — skipping job", requestId);
            return;
        }

        // This check runs before the status becomes Processing, so a cancelled request keeps its
        // Cancelled status.
        if (request.Status == VideoStatus.Cancelled)
        {
            _logger.LogInformation("VideoRequest {Id} was cancelled — skipping job", requestId);
            return;
        }

        // The returns inside this try (fast patch and upload route) still pass through the finally
        // block, so temp cleanup runs for them too; the two early returns above do not.
        try
        {
            // Clears any error left from an earlier attempt before the Processing status is saved.
            request.ErrorMessage = null;
            await SetStatusAsync(request, VideoStatus.Processing);
            await ReportProgressAsync(requestId, 5, "Duke filluar…");

            // Fast path: text-only patch of an existing render.
            if (await TryFastTextPatchAsync(request, requestId))
                return;

            // Route to alternative source types
            if (request.AudioSource is AudioSourceType.UserUpload or AudioSourceType.YouTube)
            {
                await RunUserUploadAsync(request, requestId);
                return;
            }

            // Surah must be enough for [AyahNumber .. AyahNumberEnd]; allow up to MaxAyahRange per video.
            var ayahStart = request.AyahNumber;
            // A null end means a single ayah. If the end is below the start, the loop below runs
            // zero times and indexing audioPaths[0] throws, which lands in the catch and marks the
            // request Failed.
            var ayahEnd = Math.Min(
                request.AyahNumberEnd ?? ayahStart,
                ayahStart + MaxAyahRange - 1);

            // Intermediate files go under wwwroot/temp; finished outputs go under
            // wwwroot/generated, which is why the stored path later starts with /generated/.
            var tempDir = Path.Combine(_env.ContentRootPath, "wwwroot", "temp");
            Directory.CreateDirectory(tempDir);
            var generatedDir = Path.Combine(_env.ContentRootPath, "wwwroot", "generated");
            Directory.CreateDirectory(generatedDir);
            var fontsRoot = Path.Combine(_env.ContentRootPath, "wwwroot", "fonts");

            var renderOpts = BuildRenderOptions(request, fontsRoot);

            // Optional editor-provided Albanian translations, keyed by absolute ayah number.
            // When empty (or a given ayah has no override), fall back to the cached edition.
            Dictionary<int, string> customTranslations = string.IsNullOrEmpty(request.CustomTranslationsJson)
                ? new Dictionary<int, string>()
                : JsonSerializer.Deserialize<Dictionary<int, string>>(request.CustomTranslationsJson) ?? new Dictionary<int, string>();

            // Resolve background path.
            var backgroundPath = await PrepareBackgroundPathAsync(
                request,
                Path.Combine(_env.ContentRootPath, "wwwroot", "backgrounds", request.BackgroundAsset.FileName),
                tempDir,
                requestId,
                CancellationToken.None);

            // Watermark is optional; when set, it is composed as an image overlay.
            var activeWatermark = ResolveActiveWatermarkPath(request);

            // Optional reciter intro name.
            var reciterIntroName = await ResolveReciterIntroNameAsync(request);

            // Identity overlay: a transparent PNG composited over the video.
            var socialOverlayPng = await BuildSocialOverlayPngAsync(request, requestId, tempDir, fontsRoot);

            // Intro title overlay: when present, every overlay is shifted and silence is
            // prepended so the whole render starts after it.
            var titleOverlayPng = BuildTitleOverlayPngAsync(request, requestId, tempDir, fontsRoot);

            // Reciter name overlay PNG.
            var reciterOverlayPng = BuildReciterOverlayPng(reciterIntroName, requestId, tempDir, fontsRoot, request.TextBackdrop);

            // Backdrop PNG: legibility panel between the background and Arabic/Albanian text.
            var backdropOverlayPng = BuildBackdropOverlayPng(request.TextBackdrop, requestId, tempDir);

            var tempFiles = new List<string>();
            var audioPaths = new List<string>();
            // Start offset and duration of each processed ayah inside the concatenated audio. For
            // example, ayahs of 4.2 s and 6.0 s give (0, 4.2) and (4.2, 6.0).
            var knownAyahSegments = new List<(double StartSec, double DurationSec)>();
            // Raw text per ayah kept in memory for the overlay builders.
            var arabicByAyah = new Dictionary<int, string>();
            var albanianByAyah = new Dictionary<int, string>();
            // Running end time of the audio gathered so far; each ayah's segment starts here.
            double cumulativeSec = 0;
            var ayahCount = ayahEnd - ayahStart + 1;

            for (var ayah = ayahStart; ayah <= ayahEnd; ayah++)
            {
                _logger.LogInformation("Job {Id}: processing ayah {S}:{A}", requestId, request.SurahNumber, ayah);

                // Maps loop progress into 10–45 %, dividing only after multiplying. With 4 ayahs
                // the reports are 10, 18, 27 and 36.
                await ReportProgressAsync(requestId, 10 + ((ayah - ayahStart) * 35 / ayahCount),
                    $"Ajeti {ayah - ayahStart + 1} nga {ayahCount} ({request.SurahNumber}:{ayah})…");

                // 1. Arabic verse (diacritised, used by composer for the reference-text panel)
                var arabic = await _verseCacheService.GetVerseAsync(
                    request.SurahNumber, ayah, ArabicEdition);

                // An ayah with no Arabic text adds no text, audio or segment, so the audio list
                // and segment list stay aligned with each other.
                if (string.IsNullOrEmpty(arabic.Text))
                {
                    _logger.LogWarning("Job {Id}: ajeti {S}:{A} nuk u gjet (tekst bosh) — kapërcyer", requestId, request.SurahNumber, ayah);
                    continue;
                }

                // 2. Albanian verse (edition is user-chosen)
                var albanian = await _verseCacheService.GetVerseAsync(
                    request.SurahNumber, ayah, request.AlbanianEdition);

                // User-supplied translations win over the cached edition
                var renderAlbanian = customTranslations.TryGetValue(ayah, out var textOverride)
                    ? textOverride
                    : albanian.Text;

                arabicByAyah[ayah] = arabic.Text;
                albanianByAyah[ayah] = renderAlbanian;

                // 3. Audio file
                var audioPath = await _everyAyahClient.GetAudioPathAsync(
                    request.ReciterId, request.SurahNumber, ayah);
                // The probed duration is the only source of the segment length and of the next
                // ayah's start offset.
                var audioMeta = await FFProbe.AnalyseAsync(audioPath);
                var ayahEndSec = cumulativeSec + audioMeta.Duration.TotalSeconds;
                audioPaths.Add(audioPath);
                knownAyahSegments.Add((cumulativeSec, audioMeta.Duration.TotalSeconds));
                cumulativeSec = ayahEndSec;
            }

            var outputPath = Path.Combine(generatedDir, $"video_{requestId}.mp4");
            // A single ayah uses its fetched audio file directly; only two or more are
            // concatenated into a temp m4a.
            var fullAudioPath = audioPaths[0];

            if (audioPaths.Count > 1)
            {
                fullAudioPath = Path.Combine(tempDir, $"audio_{requestId}_full.m4a");
                await _videoComposer.ConcatAudioAsync(audioPaths, fullAudioPath);
                tempFiles.Add(fullAudioPath);
            }

            // Timings are requested for the whole clamped range, including any ayah the loop
            // skipped.
            var knownTimings = await _quranTimingService.GetWordTimingsAsync(
                new QuranTimingRequest(request.ReciterId, request.SurahNumber, ayahStart, ayahEnd));

            var timedOverlays = new List<TimedOverlay>();

            // Karaoke per-word highlight from the known timings.
            if (request.WordHighlight && knownTimings.Count > 0)
            {
                // Overlay sources are tried in order: karaoke, review chunks, manual timings,
                // known word timings, then ayah segments. Each later source runs only when every
                // earlier one produced no overlays.
                timedOverlays = await BuildKaraokeWordOverlaysAsync(
                    requestId,
                    ayahStart,
                    knownAyahSegments,
                    knownTimings,
                    arabicByAyah,
                    albanianByAyah,
                    renderOpts,
                    request.HighlightColor,
                    tempDir);
            }

            // Reviewed chunks from the editor.
            if (timedOverlays.Count == 0)
            {
                timedOverlays = await BuildReviewChunkOverlaysAsync(
                    requestId,
                    NormalizeChunksForRender(request.ReviewChunksJson),
                    renderOpts,
                    tempDir,
                    overlayFilePrefix: $"overlay_{requestId}_review",
                    request: request,
                    fontsRoot: fontsRoot);
            }

            // This is true whenever karaoke or review chunks produced overlays, because it only
            // checks the count after both stages.
            bool usedReviewChunks = timedOverlays.Count > 0;

            // Legacy fallback: manual timings.
            if (timedOverlays.Count == 0)
            {
                timedOverlays = await BuildManualTimingOverlaysAsync(
                    requestId,
                    request.ManualTimingsJson,
                    arabicByAyah,
                    albanianByAyah,
                    renderOpts,
                    tempDir);
            }

            // This stage needs the same timings as karaoke. It is reached when highlighting is
            // off, or when karaoke, review chunks and manual timings all came back empty.
            if (timedOverlays.Count == 0 && knownTimings.Count > 0)
            {
                timedOverlays = await BuildKnownWordTimingOverlaysAsync(
                    requestId,
                    ayahStart,
                    knownAyahSegments,
                    knownTimings,
                    arabicByAyah,
                    albanianByAyah,
                    renderOpts,
                    tempDir);
            }

            // Last resort: phrase overlays from the known ayah segments.
            if (timedOverlays.Count == 0)
            {
                // This is the only stage that always has input once any ayah produced audio,
                // because it works from the measured segments alone.
                timedOverlays = await BuildKnownSegmentPhraseOverlaysAsync(
                    requestId,
                    fullAudioPath,
                    ayahStart,
                    knownAyahSegments,
                    arabicByAyah,
                    albanianByAyah,
                    renderOpts,
                    tempDir);
            }


            // ── Intro title overlay: prepend a silent segment and shift every overlay ──
            var (introAdjusted, introShift) = ApplyTitleIntro(timedOverlays, request, titleOverlayPng);
            // ApplyTitleIntro returns the overlays together with the number of seconds they were
            // moved.
            timedOverlays = introAdjusted;
            var composeAudioPath = fullAudioPath;
            // The audio gets matching silence only when both a positive shift and a title PNG
            // exist. For example, a 3 s shift yields 3 s of silence followed by the recitation,
            // which keeps the audio aligned with the moved overlays.
            if (introShift > 0 && titleOverlayPng is not null)
            {
                var silencePath = Path.Combine(tempDir, $"silence_{requestId}_intro.m4a");
                await _videoComposer.GenerateSilentAudioAsync(introShift, silencePath);
                tempFiles.Add(silencePath);
                composeAudioPath = Path.Combine(tempDir, $"audio_{requestId}_intro.m4a");
                await _videoComposer.ConcatAudioAsync(new[] { silencePath, fullAudioPath }, composeAudioPath);
                tempFiles.Add(composeAudioPath);
            }

            await ReportProgressAsync(requestId, 55, "Duke kompozuar videon…");

            // Width is derived from the height at 9:16, so a height of 1920 gives 1080. A bitrate
            // of zero or below falls back to 2500 kbps.
            await _videoComposer.ComposeTimedOverlaysAsync(new TimedVideoComposition
            {
                BackgroundPath  = backgroundPath,
                AudioPath       = composeAudioPath,
                Overlays        = timedOverlays,
                OutputPath      = outputPath,
                WatermarkPath   = activeWatermark,
                WatermarkPosition = request.WatermarkPosition,
                EndScreenPath   = null,
                VideoStylePreset = request.VideoStylePreset,
                VideoBitrateKbps = request.VideoBitrateKbps > 0 ? request.VideoBitrateKbps : 2500,
                SocialOverlayPngPath = socialOverlayPng,
                ReciterOverlayPngPath = reciterOverlayPng,
                BackdropOverlayPngPath = backdropOverlayPng,
                SocialBarTiming = request.SocialBarTiming,
                Width  = OutputHeightOf(request) * 9 / 16,
                Height = OutputHeightOf(request),
                LoopStyle = request.BackgroundAsset.LoopStyle,
                PhotoMotion = request.BackgroundAsset.PhotoMotion,
            }, CancellationToken.None);

            await ReportProgressAsync(requestId, 92, "Duke finalizuar…");

            // Thumbnail: first frame
            var thumbFile = Path.Combine(generatedDir, $"thumb_{requestId}.jpg");
            await ExtractThumbnailAsync(outputPath, thumbFile, requestId);

            // The stored path is web-relative, matching the generated folder under wwwroot.
            request.OutputFilePath = $"/generated/video_{requestId}.mp4";
            request.Status = VideoStatus.Completed;
            request.ErrorMessage = null;
            request.UpdatedAt = DateTime.UtcNow;
            // Completed is saved before the sidecar is written. If the sidecar write throws, the
            // catch below overwrites this with Failed.
            await _db.SaveChangesAsync();

            // Write the render sidecar before the final progress report.
            await WriteRenderSidecarAsync(
                request,
                requestId,
                usedReviewChunks,
                socialOverlayPng,
                activeWatermark);

            await ReportProgressAsync(requestId, 100, "Gati!", VideoStatus.Completed);

            _logger.LogInformation("Job {Id}: completed → {Path}", requestId, request.OutputFilePath);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Job {Id} failed: {Message}", requestId, ex.Message);
            request.Status   = VideoStatus.Failed;
            // Keeps at most the first 1999 characters, so a 5000-character message is cut to 1999
            // and a shorter one is stored whole.
            request.ErrorMessage = ex.Message[..Math.Min(ex.Message.Length, 1999)];
            request.UpdatedAt = DateTime.UtcNow;
            await _db.SaveChangesAsync();
            // Notify listeners of the failure
            await ReportProgressAsync(requestId, 100, "Dështoi", VideoStatus.Failed);
            // Rethrows after recording the failure, so the caller still sees the exception.
            throw;
        }
        finally
        {
            // Removes this request's temp files whether the render succeeded or failed.
            CleanupTempFiles(requestId);
        }
    }

    /// <summary>
    /// Renders the quick low-resolution draft that lets the editor preview its edits
    /// before the full render.
    /// </summary>
    public async Task RenderDraftPreviewAsync(DraftPreviewSpec spec)
    {
        var requestId = spec.RequestId;
        // The preview is marked Processing before any checks, so every outcome below moves it on
        // to Ready or Failed.
        _draftTracker.SetProcessing(requestId);
        var tempDir = Path.Combine(_env.ContentRootPath, "wwwroot", "temp");
        Directory.CreateDirectory(tempDir);

        try
        {
            // The audio path comes from the spec and must already exist on disk; when it is gone
            // the preview fails with a message telling the user to reopen the edit page.
            if (!File.Exists(spec.AudioPath))
                throw new FileNotFoundException("Audio e parapamjes nuk u gjet — rihap faqen e editimit.", spec.AudioPath);

            // This is a read-only lookup, so nothing is tracked or saved by the draft path.
            var background = await _db.BackgroundAssets.AsNoTracking()
                .FirstOrDefaultAsync(b => b.Id == spec.BackgroundAssetId);
            var backgroundPath = background is null
                ? null
                : Path.Combine(_env.ContentRootPath, "wwwroot", "backgrounds", background.FileName);
            // A missing asset row and a missing file both end in the same not-found error.
            if (backgroundPath is null || !File.Exists(backgroundPath))
                throw new FileNotFoundException("Sfondi i zgjedhur nuk u gjet në disk.");

            // Watermark is best-effort for speed: skipped if missing.
            string? watermarkPath = null;
            // A watermark is used only if its row is active and its file exists; otherwise the
            // preview simply goes without one.
            if (spec.WatermarkAssetId is { } wmId)
            {
                var wm = await _db.WatermarkAssets.AsNoTracking()
                    .FirstOrDefaultAsync(w => w.Id == wmId && w.IsActive);
                if (wm is not null)
                {
                    var candidate = Path.Combine(_env.ContentRootPath, "wwwroot", "assets",
                        "watermarks", wm.UserId, wm.FileName);
                    watermarkPath = File.Exists(candidate) ? candidate : null;
                }
            }

            var fontsRoot = Path.Combine(_env.ContentRootPath, "wwwroot", "fonts");
            // Options come entirely from the spec; no social, title, reciter or backdrop overlay
            // PNGs are built for drafts.
            var renderOpts = new RenderOptions
            {
                ArabicFontPath = Path.Combine(fontsRoot, RenderAssetMap.ArabicFontFileName(spec.ArabicFontFamily)),
                AlbanianFontPath = Path.Combine(fontsRoot, ResolveFontFileName(spec.FontFamily)),
                ArabicFontSize = ResolveArabicFontSize(spec.ArabicTextSizePreset),
                AlbanianFontSize = ResolveAlbanianFontSize(spec.AlbanianTextSizePreset),
                VideoStylePreset = spec.VideoStylePreset,
                ArabicFontColor = spec.ArabicFontColor,
                FontColor = spec.FontColor,
                TextBackdrop = spec.TextBackdrop,
                ReferenceStyle = spec.ReferenceStyle,
                TextPositionY = spec.TextPositionY,
                SurahNumber = spec.SurahNumber,
                ArabicWordSpacing = spec.ArabicWordSpacing,
            };

            // Draft preview calls the same overlay builder the production render uses.
            var overlays = await BuildReviewChunkOverlaysAsync(
                requestId,
                NormalizeChunksForRender(spec.ChunksJson),
                renderOpts,
                tempDir,
                overlayFilePrefix: $"draftov_{requestId}_");

            // An empty chunk list fails the preview instead of composing a video with no text.
            if (overlays.Count == 0)
                throw new InvalidOperationException("Asnjë pjesë me tekst — shto të paktën një pjesë para parapamjes.");

            var outputPath = Path.Combine(tempDir, $"draft_{requestId}.mp4");
            // A fixed 360×640 frame at 800 kbps with FastDraft keeps the preview quick; the 9:16
            // shape matches the full render.
            await _videoComposer.ComposeTimedOverlaysAsync(new TimedVideoComposition
            {
                BackgroundPath   = backgroundPath,
                AudioPath        = spec.AudioPath,
                Overlays         = overlays,
                OutputPath       = outputPath,
                WatermarkPath    = watermarkPath,
                WatermarkPosition = spec.WatermarkPosition,
                Width            = 360,
                Height           = 640,
                VideoBitrateKbps = 800,
                FastDraft        = true,
            }, CancellationToken.None);

            // The output is served from the temp folder under the same request-based name each
            // time, so a new draft replaces the previous file.
            _draftTracker.SetReady(requestId, $"/temp/draft_{requestId}.mp4");
            _logger.LogInformation("Draft preview {Id}: ready ({N} overlays)", requestId, overlays.Count);
        }
        catch (Exception ex)
        {
            // Errors are logged and handed to the tracker but not rethrown, so the caller sees
            // failure only through the tracker state.
            _logger.LogWarning(ex, "Draft preview {Id} failed: {Message}", requestId, ex.Message);
            _draftTracker.SetFailed(requestId, ex.Message);
        }
        finally
        {
            // Only overlay PNGs with this request's draft prefix are removed; the draft MP4 stays,
            // since the tracker points to it.
            foreach (var f in Directory.EnumerateFiles(tempDir, $"draftov_{requestId}_*.png"))
            {
                // A file that cannot be deleted is logged and skipped, so the remaining files are
                // still removed.
                try { File.Delete(f); }
                catch (Exception ex) { _logger.LogWarning(ex, "Could not delete draft overlay: {File}", f); }
            }
        }
    }
}
