/*
 * Decides whether a video request can be finished by re-encoding only the changed text overlays
 * into the previously rendered MP4 instead of a full render. It compares the current review chunks
 * with a JSON sidecar from the last render. Chunk count, ayah numbers and timings must match, the
 * encoder must be the same, and a SHA-256 fingerprint of the other render settings must be
 * unchanged. Chunks whose normalized Arabic or Albanian text differ go to the composer's patch
 * routine; on success the sidecar is rewritten and the request is marked completed. Every failed
 * check or exception returns false, so the caller renders in full.
 */
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Cyredex.Application.DTOs;
using Cyredex.Application.Interfaces;
using Cyredex.Domain.Entities;
using Cyredex.Domain.Enums;
using Cyredex.Infrastructure.Persistence;
using Cyredex.Infrastructure.Rendering;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace Cyredex.Infrastructure.Jobs;

public partial class VideoGenerationJob
{
    // ── Patch-only re-render ─────────────────────────────────────────────────

    /// <summary>
    /// Fast path: when the only difference since the last successful render is the text of a few
    /// chunks, re-encode only those chunks' sub-clips and splice them into the existing MP4,
    /// keeping its audio. Any doubt → returns false and the caller does the normal full render.
    /// </summary>
    private async Task<bool> TryFastTextPatchAsync(VideoRequest request, int requestId)
    {
        try
        {
            // Only the literal value "false", in any case, disables this path; a missing or
            // different value leaves it on.
            if (string.Equals(_configuration["FFmpeg:EnableFastPatch"], "false", StringComparison.OrdinalIgnoreCase))
                return false;

            // A request with an end-screen asset always takes the full render.
            if (request.EndScreenAssetId.HasValue)
                return false;

            var chunks = NormalizeChunksForRender(request.ReviewChunksJson);
            // With no chunks there is nothing to compare against the sidecar.
            if (chunks.Count == 0)
                return false;

            var generatedDir = Path.Combine(_env.ContentRootPath, "wwwroot", "generated");
            var oldVideoPath = Path.Combine(generatedDir, $"video_{requestId}.mp4");
            var sidecarPath  = GetSidecarPath(requestId);
            // Both files are required: the old MP4 supplies the audio and the unchanged frames,
            // and the sidecar records what it was rendered from.
            if (!File.Exists(oldVideoPath) || !File.Exists(sidecarPath))
                return false;

            RenderSidecar? sidecar;
            // A sidecar that can't be read or parsed counts as absent.
            try
            {
                var json = await File.ReadAllTextAsync(sidecarPath);
                sidecar = JsonSerializer.Deserialize<RenderSidecar>(json);
            }
            catch { return false; }

            // Only version 2 sidecars are accepted, and a different chunk count means chunks were
            // added or removed.
            if (sidecar is null || sidecar.Version != 2 || sidecar.Chunks.Count != chunks.Count)
                return false;

            // Timing / uniform-media preconditions: only text may differ in the changed chunks.
            var changed = new List<int>();
            for (int i = 0; i < chunks.Count; i++)
            {
                var oldChunk = sidecar.Chunks[i];
                var newChunk = chunks[i];
                // Tolerance is 0.002 s: an old start of 12.000 against a new 12.0015 passes, but
                // 12.003 aborts the whole patch.
                if (oldChunk.AyahNumber != newChunk.AyahNumber
                    || Math.Abs(oldChunk.StartSec - newChunk.StartSec) > 0.002
                    || Math.Abs(oldChunk.DurationSec - newChunk.DurationSec) > 0.002)
                    return false;

                // Texts are compared after normalization, so surrounding whitespace, and phrase
                // separators written as spaces in the Albanian text, don't count as a change.
                if (!string.Equals(GetNormalizedChunkArabic(oldChunk), GetNormalizedChunkArabic(newChunk), StringComparison.Ordinal)
                    || !string.Equals(GetNormalizedChunkAlbanian(oldChunk), GetNormalizedChunkAlbanian(newChunk), StringComparison.Ordinal))
                    changed.Add(i);
            }

            // Encoder must be the same as in the last render.
            var encoder = await _videoComposer.GetVideoEncoderNameAsync(CancellationToken.None);
            // The patched segments are encoded with the current encoder, so it must match the one
            // recorded for the old file.
            if (!string.Equals(encoder, sidecar.Encoder, StringComparison.OrdinalIgnoreCase))
                return false;

            var tempDir  = Path.Combine(_env.ContentRootPath, "wwwroot", "temp");
            // The overlay images below are written into this temp folder, so it must exist first.
            Directory.CreateDirectory(tempDir);
            var fontsRoot = Path.Combine(_env.ContentRootPath, "wwwroot", "fonts");
            var watermarkPath      = ResolveActiveWatermarkPath(request);
            var reciterIntroName   = await ResolveReciterIntroNameAsync(request);
            var socialOverlayPng   = await BuildSocialOverlayPngAsync(request, requestId, tempDir, fontsRoot);
            // The title intro offset is zero for Quran content or when the title has its own audio
            // start; otherwise it is the intro length for the title, and the overlays are shifted
            // by it further down.
            var introSec           = request.ContentType == ContentType.Quran || request.TitleAudioStartSec.HasValue
                ? 0d
                : TitleOverlayRenderer.IntroDurationSec(request.VideoTitle);
            var reciterOverlayPng  = BuildReciterOverlayPng(reciterIntroName, requestId, tempDir, fontsRoot, request.TextBackdrop);
            var backdropOverlayPng = BuildBackdropOverlayPng(request.TextBackdrop, requestId, tempDir);

            // The social overlay PNG is built before this point because its bytes feed the
            // fingerprint; a change in any hashed setting forces a full render.
            var fingerprint = await ComputeRenderFingerprintAsync(request, socialOverlayPng, watermarkPath);
            if (!string.Equals(fingerprint, sidecar.Fingerprint, StringComparison.Ordinal))
                return false;

            // Nothing differs, so the request is completed with the existing file and its current
            // thumbnail.
            if (changed.Count == 0)
            {
                // "Re-Build Timing" / status reset with nothing actually changed — reuse the video
                // as-is instead of doing a pointless full render.
                _logger.LogInformation("Job {Id}: nothing changed since the last render — reusing the existing video", requestId);
                await CompletePatchedAsync(request, requestId, oldVideoPath, refreshThumbnail: false);
                return true;
            }

            _logger.LogInformation("Job {Id}: text-only edit detected ({Changed}/{Total} chunks) — patching instead of full render",
                requestId, changed.Count, chunks.Count);

            var renderOptions = BuildRenderOptions(request, fontsRoot);
            var baseOverlays  = await BuildReviewChunkOverlaysAsync(
                requestId, chunks, renderOptions, tempDir, $"overlay_{requestId}_review", request, fontsRoot);
            // There must be one overlay per chunk, so the indexes in changed line up with
            // overlays.
            if (baseOverlays.Count != chunks.Count)
                return false;

            // For example, an introSec of 3 moves an overlay that starts at 5.0 s to 8.0 s.
            var overlays = introSec > 0
                ? baseOverlays.Select(o => o with { StartSec = o.StartSec + introSec }).ToList()
                : baseOverlays;

            // AudioPath and OutputPath both point at the old MP4: its audio is kept and the result
            // is written to the same path.
            var composition = new TimedVideoComposition
            {
                BackgroundPath           = await PrepareBackgroundPathAsync(
                    request,
                    Path.Combine(_env.ContentRootPath, "wwwroot", "backgrounds", request.BackgroundAsset.FileName),
                    tempDir,
                    requestId,
                    CancellationToken.None),
                AudioPath                = oldVideoPath,
                Overlays                 = overlays,
                OutputPath               = oldVideoPath,
                WatermarkPath            = watermarkPath,
                WatermarkPosition        = request.WatermarkPosition,
                VideoStylePreset         = request.VideoStylePreset,
                SocialOverlayPngPath     = socialOverlayPng,
                ReciterOverlayPngPath    = reciterOverlayPng,
                BackdropOverlayPngPath   = backdropOverlayPng,
                SocialBarTiming          = request.SocialBarTiming,
                VideoBitrateKbps         = request.VideoBitrateKbps > 0 ? request.VideoBitrateKbps : 2500,
                LoopStyle                = request.BackgroundAsset.LoopStyle,
                PhotoMotion              = request.BackgroundAsset.PhotoMotion,
                Width                    = OutputHeightOf(request) * 9 / 16,
                Height                   = OutputHeightOf(request),
            };

            // Only the changed chunk indexes are re-encoded; a false result means the composer
            // declined, and the full render takes over.
            var patched = await _videoComposer.TryPatchTimedOverlaysAsync(
                composition, oldVideoPath, changed, encoder, CancellationToken.None);
            if (!patched)
                return false;

            // The sidecar is rewritten so the next attempt compares against the patched text.
            await WriteRenderSidecarAsync(request, requestId, usedReviewChunks: true, socialOverlayPng, watermarkPath);
            await CompletePatchedAsync(request, requestId, oldVideoPath, refreshThumbnail: true);
            return true;
        }
        catch (Exception ex)
        {
            // Any exception from file access, overlay building or the composer ends up here as a
            // plain false.
            _logger.LogWarning(ex, "Job {Id}: fast patch attempt failed — doing a full render", requestId);
            return false;
        }
    }

    /// <summary>
    /// Marks the request completed at the fixed generated video URL and saves through the shared
    /// context. When asked, it first re-extracts the thumbnail next to the video file.
    /// </summary>
    private async Task CompletePatchedAsync(
        VideoRequest request, int requestId, string videoPath, bool refreshThumbnail)
    {
        if (refreshThumbnail)
        {
            var generatedDir = Path.GetDirectoryName(videoPath)!;
            var thumbPath    = Path.Combine(generatedDir, $"thumb_{requestId}.jpg");
            await ExtractThumbnailAsync(videoPath, thumbPath, requestId);
        }

        // The stored path is web-relative and matches the file name used for the old video.
        request.OutputFilePath = $"/generated/video_{requestId}.mp4";
        request.Status         = VideoStatus.Completed;
        request.ErrorMessage   = null;
        request.UpdatedAt      = DateTime.UtcNow;
        await _db.SaveChangesAsync();

        _logger.LogInformation("Job {Id}: completed via fast patch → {Path}", requestId, request.OutputFilePath);
    }

    /// <summary>
    /// Joins the render settings below one per line and returns the uppercase hex SHA-256 of that
    /// UTF-8 text, so a change in any listed value changes the result.
    /// </summary>
    private async Task<string> ComputeRenderFingerprintAsync(
        VideoRequest request, string? socialOverlayPngPath, string? watermarkPath)
    {
        // The social overlay is hashed by content; "-" stands for no overlay file.
        var socialHash = "-";
        if (!string.IsNullOrEmpty(socialOverlayPngPath) && File.Exists(socialOverlayPngPath))
            socialHash = Convert.ToHexString(SHA256.HashData(await File.ReadAllBytesAsync(socialOverlayPngPath)));

        // Background files are identified by FileFingerprint metadata, not by content, which keeps
        // this cheap for large videos.
        var backgroundsDir  = Path.Combine(_env.ContentRootPath, "wwwroot", "backgrounds");
        var backgroundPath  = Path.Combine(backgroundsDir, request.BackgroundAsset.FileName);
        var background2     = request.Background2Asset;
        var background2Path = background2 is not null && !string.IsNullOrWhiteSpace(background2.FileName)
            ? Path.Combine(backgroundsDir, background2.FileName)
            : null;

        // Invariant culture keeps decimal formatting identical whatever the server locale.
        var invariant = CultureInfo.InvariantCulture;
        var parts = new object?[]
        {
            "fp-v1",
            request.SurahNumber,
            request.AyahNumber,
            request.AyahNumberEnd?.ToString() ?? "-",
            (int)request.ReciterId,
            (int)request.AudioSource,
            request.UploadedAudioPath ?? "-",
            request.AudioTrimStartSec.ToString("F3", invariant),
            request.AudioTrimEndSec.ToString("F3", invariant),
            request.AlbanianEdition,
            FileFingerprint(backgroundPath),
            FileFingerprint(background2Path),
            (int)request.BackgroundAsset.LoopStyle,
            (int)request.BackgroundAsset.PhotoMotion,
            FileFingerprint(watermarkPath),
            (int)request.WatermarkPosition,
            request.EndScreenAssetId?.ToString() ?? "-",
            socialHash,
            request.SocialBarStyle,
            request.SocialBarColor,
            request.SocialBarTiming,
            request.VideoTitle ?? "-",
            request.VideoTitlePosition,
            request.TitleFontFamily,
            request.TitleSizePreset,
            request.TitleColor,
            request.TitleFrameStyle,
            request.TitleAudioStartSec?.ToString("F3", invariant) ?? "-",
            request.TitleAudioDurationSec?.ToString("F3", invariant) ?? "-",
            request.TitleChunkSilence,
            request.EndSilence,
            request.WordHighlight,
            request.HighlightColor,
            await ResolveReciterIntroNameAsync(request),
            request.FontFamily,
            request.ArabicFontFamily,
            request.ArabicWordSpacing,
            request.VideoStylePreset,
            request.TextSizePreset,
            request.ArabicTextSizePreset,
            request.AlbanianTextSizePreset,
            request.ArabicFontColor,
            request.FontColor,
            request.TextBackdrop,
            request.ReferenceStyle,
            request.TextPositionY.ToString("F4", invariant),
            request.VideoBitrateKbps,
            request.OutputHeight,
        };

        // Null entries join as empty strings; the newline separator keeps adjacent values from
        // running together.
        var text = string.Join('\n', parts);
        return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(text)));
    }

    /// <summary>
    /// Identifies a file by name, byte length and UTC last-write ticks, such as
    /// "bg.mp4|1048576|&lt;ticks&gt;", without reading its contents. A null, empty or missing path
    /// gives "-", so an added or removed file also changes the fingerprint.
    /// </summary>
    internal static string FileFingerprint(string? path)
    {
        if (string.IsNullOrEmpty(path) || !File.Exists(path))
            return "-";
        var info = new FileInfo(path);
        return $"{Path.GetFileName(path)}|{info.Length}|{File.GetLastWriteTimeUtc(path).Ticks}";
    }

    /// <summary>
    /// Arabic text is only trimmed.
    /// </summary>
    internal static string GetNormalizedChunkArabic(ReviewChunk chunk)
        => chunk.ArabicText.Trim();

    /// <summary>
    /// Null Albanian text counts as empty, and each PhraseSeparator becomes a space before
    /// trimming, so moving a phrase break doesn't count as a text change.
    /// </summary>
    internal static string GetNormalizedChunkAlbanian(ReviewChunk chunk)
        => (chunk.AlbanianText ?? string.Empty).Replace(PhraseSeparator, " ", StringComparison.Ordinal).Trim();

    private sealed record TimingChunk(int StartWord, int EndWord, double StartSec, double EndSec);

    private sealed class ManualTiming
    {
        public int AyahNumber { get; set; }
        public int PhraseIndex { get; set; }
        public double StartSec { get; set; }
        public double DurationSec { get; set; }
    }

    /// <summary>
    /// JSON shape of the sidecar: Version must be 2 for a patch, Encoder and Fingerprint come from
    /// the last render, and Chunks are its chunks compared index by index.
    /// </summary>
    private sealed record RenderSidecar(
        int Version,
        string Fingerprint,
        string Encoder,
        List<ReviewChunk> Chunks);
}
