/*
 * These are the helper steps of the video generation job. Optional overlays (social handles,
 * reciter name, backdrop, title) are rendered to PNG files in a per-request temp directory, and
 * each builder returns null instead of throwing, so a failed overlay simply drops out of the
 * render. Ayah text is split into phrase chunks and given timing weights derived from its word and
 * non-whitespace character counts. A second video background can be joined to the first by a
 * separate ffmpeg process, and render options and asset paths are resolved from request fields and
 * files under the content root's wwwroot. Status is saved, progress is pushed, and after
 * review-chunk renders a JSON sidecar records a fingerprint, the encoder name and the normalized
 * chunks.
 */
using FFMpegCore;
using Cyredex.Application.DTOs;
using Cyredex.Application.Interfaces;
using Cyredex.Domain.Entities;
using Cyredex.Domain.Enums;
using Cyredex.Infrastructure.Persistence;
using Cyredex.Infrastructure.Rendering;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.Json;

namespace Cyredex.Infrastructure.Jobs
{
    public partial class VideoGenerationJob
    {
        // ──────── Social bar ────────

        /// <summary>
        /// Renders the user's social handles into a transparent PNG to be
        /// overlaid on the video. Returns null when the request has no social
        /// bar (SocialBarStyle == "None") or the user has no handles saved.
        /// </summary>
        private async Task<string?> BuildSocialOverlayPngAsync(
            VideoRequest request, int requestId, string tempDir, string fontsRoot)
        {
            // The comparison ignores case, so "none" also disables the bar; a null style passes
            // this check and becomes "Ghost" further down.
            if (string.Equals(request.SocialBarStyle, "None", StringComparison.OrdinalIgnoreCase))
                return null;
            if (string.IsNullOrWhiteSpace(request.UserId))
                return null;

            // This is a read-only lookup. AsNoTracking keeps the profile out of the context, so
            // the later SaveChangesAsync in SetStatusAsync has no extra entity to inspect.
            var profile = await _db.SocialProfiles.AsNoTracking()
                .FirstOrDefaultAsync(s => s.UserId == request.UserId);
            if (profile is null)
                return null;

            var entries = SocialOverlayRenderer.BuildEntries(
                profile.YoutubeHandle, profile.InstagramHandle, profile.TikTokHandle);
            // A saved profile whose handles produce no entries is treated the same as having no
            // profile.
            if (entries.Count == 0)
                return null;

            // At this point the style is either null or some value other than "None", and null
            // falls back to the "Ghost" style.
            var style = request.SocialBarStyle ?? "Ghost";
            try
            {
                var fontPath = Path.Combine(fontsRoot, "Poppins-Medium.ttf");
                var pngBytes = SocialOverlayRenderer.Render(fontPath, entries, style, request.SocialBarColor);
                // An empty byte array from the renderer means there is nothing to draw, so no file
                // is written.
                if (pngBytes.Length == 0)
                    return null;

                var pngPath = Path.Combine(tempDir, $"social_{requestId}.png");
                await File.WriteAllBytesAsync(pngPath, pngBytes);
                _logger.LogInformation("Job {Id}: social overlay PNG built ({Bytes} bytes, {N} entries)",
                    requestId, pngBytes.Length, entries.Count);
                return pngPath;
            }
            catch (Exception ex)
            {
                // Non-critical: a failed bar must never fail the whole video.
                _logger.LogWarning(ex, "Job {Id}: social overlay PNG build failed — skipping", requestId);
                return null;
            }
        }

        /// <summary>
        /// Renders the reciter name, with an optional backdrop, as a PNG in tempDir. It returns the
        /// file path, or null for a blank name, an empty render or any exception, so the intro line
        /// is simply omitted.
        /// </summary>
        private string? BuildReciterOverlayPng(
            string reciterName, int requestId, string tempDir, string fontsRoot, string? backdrop)
        {
            if (string.IsNullOrWhiteSpace(reciterName)) return null;
            try
            {
                var fontPath = Path.Combine(fontsRoot, "Poppins-Medium.ttf");
                var pngBytes = ReciterIntroRenderer.Render(fontPath, reciterName, backdrop);
                if (pngBytes.Length == 0) return null;

                var pngPath = Path.Combine(tempDir, $"reciter_{requestId}.png");
                File.WriteAllBytes(pngPath, pngBytes);
                _logger.LogInformation("Job {Id}: reciter overlay PNG built ({Bytes} bytes)", requestId, pngBytes.Length);
                return pngPath;
            }
            catch (Exception ex)
            {
                // Non-critical: never fail the whole video because this optional line failed.
                _logger.LogWarning(ex, "Job {Id}: reciter overlay PNG build failed — skipping", requestId);
                return null;
            }
        }

        /// <summary>
        /// Renders a PNG from the backdrop value alone, with no font or text involved. An empty
        /// result or any exception yields null, and the video renders without the backdrop layer.
        /// </summary>
        private string? BuildBackdropOverlayPng(string backdrop, int requestId, string tempDir)
        {
            try
            {
                var pngBytes = BackdropOverlayRenderer.Render(backdrop);
                if (pngBytes.Length == 0) return null;
                var pngPath = Path.Combine(tempDir, $"backdrop_{requestId}.png");
                File.WriteAllBytes(pngPath, pngBytes);
                _logger.LogInformation("Job {Id}: backdrop overlay PNG built ({Bytes} bytes)", requestId, pngBytes.Length);
                return pngPath;
            }
            catch (Exception ex)
            {
                // Non-critical: never fail the whole video because this optional line failed.
                _logger.LogWarning(ex, "Job {Id}: backdrop overlay PNG build failed — skipping", requestId);
                return null;
            }
        }

        private string? BuildTitleOverlayPngAsync(
            VideoRequest request, int requestId, string tempDir, string fontsRoot)
        {
            if (string.IsNullOrWhiteSpace(request.VideoTitle)) return null;
            try
            {
                // The font file is picked by the title font family and the point size by the size
                // preset; both mappings live in RenderAssetMap.
                var fontPath = Path.Combine(fontsRoot, RenderAssetMap.FontFileName(request.TitleFontFamily));
                var fontSize = RenderAssetMap.TitleFontSize(request.TitleSizePreset);
                // Size the title overlay to whichever canvas this request renders at
                // (height 1920 or 1280; width follows from the 9:16 aspect ratio).
                var outputHeight = OutputHeightOf(request);
                // The width is derived from the height: 1920 * 9 / 16 = 1080 and 1280 * 9 / 16 =
                // 720. Both divide exactly, so the overlay matches the canvas built in
                // BuildRenderOptions.
                var pngBytes = TitleOverlayRenderer.Render(
                    fontPath, request.VideoTitle, request.VideoTitlePosition, request.TitleColor, fontSize,
                    outputHeight * 9 / 16, outputHeight, request.TitleFrameStyle);
                if (pngBytes.Length == 0) return null;

                var pngPath = Path.Combine(tempDir, $"title_{requestId}.png");
                File.WriteAllBytes(pngPath, pngBytes);
                _logger.LogInformation("Job {Id}: title overlay PNG built ({Bytes} bytes)", requestId, pngBytes.Length);
                return pngPath;
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Job {Id}: title overlay PNG build failed — skipping", requestId);
                return null;
            }
        }

        /// <summary>
        /// Places the title overlay on the timeline and returns the overlay list together with the
        /// seconds by which the ayah overlays were pushed back. With no title PNG, the same list
        /// instance comes back unchanged with a shift of 0.
        /// </summary>
        private static (List<TimedOverlay> Overlays, double SilenceSec) ApplyTitleIntro(
            List<TimedOverlay> ayahOverlays, VideoRequest request, string? titlePngPath)
        {
            if (string.IsNullOrEmpty(titlePngPath))
                return (ayahOverlays, 0);

            // Preferred: user-recorded title — overlay plays during its own
            // recording window.
            if (request.TitleAudioStartSec is { } tStart
                && request.TitleAudioDurationSec is { } tDur
                && tDur > 0)
            {
                // The title sits at the start of its recorded window and is listed first. Ayah
                // overlays keep their original times, and no shift is reported because the title
                // already has its own slot in the audio.
                var shifted = new List<TimedOverlay>(ayahOverlays.Count + 1)
                {
                    new TimedOverlay(titlePngPath, tStart, tDur, IsTitle: true)
                };
                shifted.AddRange(ayahOverlays);
                return (shifted, 0);
            }

            // Fallback: a title intro of its own length at the start of the video.
            var introSec = TitleOverlayRenderer.IntroDurationSec(request.VideoTitle);
            // A non-positive intro length drops the title entirely, even though a PNG was rendered
            // for it.
            if (introSec <= 0)
                return (ayahOverlays, 0);

            var result = new List<TimedOverlay>(ayahOverlays.Count + 1)
            {
                new TimedOverlay(titlePngPath, 0, introSec, IsTitle: true)
            };
            // Shift all ayah overlays forward by introSec
            result.AddRange(ayahOverlays.Select(o => o with { StartSec = o.StartSec + introSec }));
            // The second value equals the shift applied to every ayah overlay. For example, with
            // introSec = 3, an ayah overlay spanning 0–5 s becomes 3–8 s, the title covers 0–3 s,
            // and 3 is returned.
            return (result, introSec);
        }
        
        /// <summary>
        /// These three resolvers only delegate to RenderAssetMap, so font and size mappings are
        /// changed there.
        /// </summary>
        private static string ResolveFontFileName(string? fontFamily)
        {
            return RenderAssetMap.FontFileName(fontFamily);
        }

        private static float ResolveArabicFontSize(string? preset)
        {
            return RenderAssetMap.ArabicFontSize(preset);
        }

        private static float ResolveAlbanianFontSize(string? preset)
        {
            return RenderAssetMap.AlbanianFontSize(preset);
        }
        
        /// <summary>
        /// Either condition alone is enough to keep fewer phrases. For example, 20 s with 14 words
        /// gives 1 phrase; 10 s with 20 words gives 2; 20 s with 30 words gives 3. Words are
        /// counted by single spaces only.
        /// </summary>
        private static int DeterminePhraseCount(string arabicText, double segmentDurationSec)
        {
            var wordCount = CountWords(arabicText);

            // Very short ayahs should stay large and readable.
            if (segmentDurationSec < 7.5 || wordCount <= 14)
                return 1;

            // Medium length ayah: split into 2 phrases.
            if (segmentDurationSec < 14 || wordCount <= 28)
                return 2;

            // Long ayah: split into 3 phrases.
            return 3;
        }
        
        /// <summary>
        /// When the text contains PhraseSeparator, its non-blank parts are returned as they are,
        /// and requestedCount is ignored. If every part is blank, the code falls through to
        /// splitting the whole text by words.
        /// </summary>
        private static List<string> SplitIntoPhraseChunks(string text, int requestedCount)
        {
            if (text.Contains(PhraseSeparator, StringComparison.Ordinal))
            {
                var preSplit = text
                    .Split(PhraseSeparator, StringSplitOptions.None)
                    .Select(p => p.Trim())
                    .Where(p => !string.IsNullOrWhiteSpace(p))
                    .ToList();

                if (preSplit.Count > 0)
                    return preSplit;
            }

            var words = text
                .Split(' ', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                .ToList();

            // Text with no words still yields one (empty) chunk, so callers always receive at
            // least one element.
            if (words.Count == 0)
                return [string.Empty];

            // The count is never above the word count, so no chunk ends up empty; a requested
            // count of 0 or less becomes 1.
            var chunkCount = Math.Clamp(requestedCount, 1, words.Count);
            var chunks = new List<string>(chunkCount);

            for (var i = 0; i < chunkCount; i++)
            {
                // Boundaries fall at rounded multiples of words/chunks. For 10 words in 3 chunks,
                // the ends are round(3.33) = 3, round(6.67) = 7 and 10, giving chunk sizes of 3, 4
                // and 3. For 5 words in 2 chunks, 2.5 rounds away from zero to 3, giving sizes 3
                // and 2.
                var start = (int)Math.Round(i * words.Count / (double)chunkCount, MidpointRounding.AwayFromZero);
                var end = (int)Math.Round((i + 1) * words.Count / (double)chunkCount, MidpointRounding.AwayFromZero);
                // These clamps keep start inside the list and end at least one past start, so
                // every chunk takes at least one word.
                start = Math.Clamp(start, 0, words.Count - 1);
                end = Math.Clamp(end, start + 1, words.Count);

                var chunkWords = words.Skip(start).Take(end - start);
                chunks.Add(string.Join(' ', chunkWords));
            }

            return chunks;
        }
        
        /// <summary>
        /// The weight is 0.85 per word plus 0.10 per non-whitespace character. For example, 4 words
        /// with 20 characters gives 3.4 + 2.0 = 5.4. The floor of 1 gives empty text a small
        /// positive share.
        /// </summary>
        private static double GetTextTimingWeight(string text)
        {
            var words = CountWords(text);
            var chars = text.Count(c => !char.IsWhiteSpace(c));
            return Math.Max(1, words * 0.85 + chars * 0.10);
        }

        private static int CountWords(string text)
        {
            // Only the space character separates words; tabs or newlines inside a token do not
            // split it.
            return text.Split(' ', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).Length;
        }
        
        /// <summary>
        /// Returns one weight per ayah, in ayah order from ayahStart to ayahEnd, using the same
        /// formula as GetTextTimingWeight. A start above the end yields an empty list rather than
        /// null. Any fetch failure returns null, so the caller times the segments from silence
        /// alone.
        /// </summary>
        private async Task<IReadOnlyList<double>?> GetVerseWeightDurationsAsync(VideoRequest request, int ayahStart, int ayahEnd)
        {
            try
            {
                var weights = new List<double>();
                for (var ayah = ayahStart; ayah <= ayahEnd; ayah++)
                {
                    // The lookup runs with CancellationToken.None, so job cancellation does not
                    // interrupt these fetches.
                    var verse = await _verseCacheService.GetVerseAsync(request.SurahNumber, ayah, ArabicEdition, CancellationToken.None);
                    var words = verse.Text.Split(' ', StringSplitOptions.RemoveEmptyEntries).Length;
                    var chars = verse.Text.Count(c => !char.IsWhiteSpace(c));
                    weights.Add(Math.Max(1, words * 0.85 + chars * 0.10));
                }

                return weights;
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Could not build verse timing weights; using silence-only timing.");
                return null;
            }
        }

        // ──────── Helpers ────────

        private void CleanupTempFiles(int requestId)
        {
            var tempDir = Path.Combine(_env.ContentRootPath, "wwwroot", "temp");
            // Only files whose second name part is the request id are matched ("x_{requestId}_…"),
            // so another request's file for ayah {requestId} stays. Names ending in
            // "_{requestId}.png", such as the overlay PNGs, are not caught by this pattern.
            foreach (var file in Directory.EnumerateFiles(tempDir, $"*_{requestId}_*").Where(f => Path.GetFileName(f).Split('_')[1] == requestId.ToString()))
            {
                // A file that cannot be deleted is logged and skipped, and the remaining matches
                // are still processed.
                try { File.Delete(file); }
                catch (Exception ex) { _logger.LogWarning(ex, "Could not delete temp file: {File}", file); }
            }
        }
        
        /// <summary>
        /// Mutates the tracked request and saves it. SaveChangesAsync persists every pending change
        /// in the context, not only the status and the UTC timestamp.
        /// </summary>
        private async Task SetStatusAsync(VideoRequest request, VideoStatus status)
        {
            request.Status = status;
            request.UpdatedAt = DateTime.UtcNow;
            await _db.SaveChangesAsync();
        }

        private async Task ReportProgressAsync(int requestId, int percent, string message, VideoStatus status = VideoStatus.Processing)
        {
            try
            {
                // The percent is clamped to 0–100 before sending; for example, 120 is reported as
                // 100. The status enum is sent as its integer value.
                await _progressNotifier.ReportAsync(
                    new VideoProgressUpdate(requestId, Math.Clamp(percent, 0, 100), message, (int)status),
                    CancellationToken.None);
            }
            catch (Exception ex)
            {
                // A failed progress push is logged only at Debug level and never interrupts the
                // render.
                _logger.LogDebug(ex, "Progress report failed for {Id} ({Percent}%)", requestId, percent);
            }
        }
        
        private async Task ExtractThumbnailAsync(string videoPath, string thumbnailPath, int requestId)
        {
            try
            {
                // Seeking one second into the input avoids a possibly blank first frame. The mjpeg
                // encoder writes a single frame (-vframes 1), and -q:v 2 sits near the
                // high-quality end of the JPEG quality scale.
                await FFMpegArguments
                    .FromFileInput(videoPath, addArguments: opts => opts.Seek(TimeSpan.FromSeconds(1)))
                    .OutputToFile(thumbnailPath, overwrite: true, opts =>
                        opts.WithVideoCodec("mjpeg")
                            .WithCustomArgument("-vframes 1 -q:v 2"))
                    .ProcessAsynchronously();
            }
            catch (Exception ex)
            {
                // The thumbnail is optional, so a failure is logged and the job continues without
                // it.
                _logger.LogWarning(ex, "Job {Id}: thumbnail extraction failed (non-critical)", requestId);
            }
        }
        
        /// <summary>Returns the resolved file path for the user's active, non-deleted end screen or null.</summary>
        private string? ResolveEndScreenPath(VideoRequest request)
        {
            var asset = request.EndScreenAsset;
            if (asset is null || !asset.IsActive) return null;
            // End screens are stored under end-screens/{userId}/{fileName}. A record whose file is
            // absent yields null rather than a path that ffmpeg would later fail to open.
            var path = Path.Combine(_env.ContentRootPath, "wwwroot", "assets", "end-screens", asset.UserId, asset.FileName);
            return File.Exists(path) ? path : null;
        }

        /// <summary>
        /// If the request has a 2nd background, concatenates bg1 + bg2 into a single
        /// temp MP4 so the background-loop demuxer treats it as one continuous background.
        /// Falls back to bg1Path if only one background is selected or concat fails.
        /// </summary>
        private async Task<string> PrepareBackgroundPathAsync(
            VideoRequest request, string bg1Path, string tempDir,
            int requestId, CancellationToken ct)
        {
            if (request.Background2Asset is null || string.IsNullOrWhiteSpace(request.Background2Asset.FileName))
                return bg1Path; // only 1 background — nothing to concat

            // The second background is resolved from wwwroot/backgrounds by file name alone.
            var bg2Path = Path.Combine(_env.ContentRootPath, "wwwroot", "backgrounds", request.Background2Asset.FileName);
            if (!File.Exists(bg2Path))
            {
                _logger.LogWarning("Job {Id}: bg2 file not found ({File}), using bg1 only", requestId, bg2Path);
                return bg1Path;
            }

            // Determine if both are videos or both are images — mix only works between same types
            var bg1IsMp4 = bg1Path.EndsWith(".mp4", StringComparison.OrdinalIgnoreCase)
                        || bg1Path.EndsWith(".webm", StringComparison.OrdinalIgnoreCase);
            var bg2IsMp4 = bg2Path.EndsWith(".mp4", StringComparison.OrdinalIgnoreCase)
                        || bg2Path.EndsWith(".webm", StringComparison.OrdinalIgnoreCase);

            // The check looks only at the file extension: .mp4 and .webm count as video, and
            // anything else as an image.
            if (!bg1IsMp4 || !bg2IsMp4)
            {
                // Mixed types (image + video) — cannot concat cleanly, use bg1 only
                return bg1Path;
            }
            var combinedPath = Path.Combine(tempDir, $"bg_combined_{requestId}.mp4");
            _logger.LogInformation("Job {Id}: concat bg1 + bg2 → {Out}", requestId, combinedPath);

            // Each input is scaled to fit inside 1080x1920 with its aspect ratio kept, padded with
            // centred bars, and set to 30 fps with square pixels. The concat filter needs both
            // streams to share size, rate and SAR, which these settings guarantee.
            const string scaleFilter = "scale=1080:1920:force_original_aspect_ratio=decrease,pad=1080:1920:(ow-iw)/2:(oh-ih)/2,fps=30,setsar=1";
            var filter =
                $"[0:v]{scaleFilter}[v0];" +
                $"[1:v]{scaleFilter}[v1];" +
                $"[v0][v1]concat=n=2:v=1:a=0[outv]";

            // Both output streams are redirected so they can be drained. Without draining, ffmpeg
            // could stall on a full pipe.
            var startInfo = new ProcessStartInfo
            {
                FileName               = FfmpegExePath(),
                UseShellExecute        = false,
                RedirectStandardError  = true,
                RedirectStandardOutput = true,
                CreateNoWindow         = true,
            };
            // ArgumentList passes each value as a separate argument, so paths containing spaces
            // need no quoting. -y overwrites an existing output, and -an leaves out audio, so the
            // result is video only.
            foreach (var arg in new[]
                     {
                         "-y", "-i", bg1Path, "-i", bg2Path,
                         "-filter_complex", filter,
                         "-map", "[outv]",
                         "-c:v", "libx264", "-preset", "veryfast", "-crf", "26",
                         "-maxrate", "3000k", "-bufsize", "6000k", "-an",
                         combinedPath
                     })
                startInfo.ArgumentList.Add(arg);

            using var proc = new Process
            {
                StartInfo = startInfo
            };
            proc.Start();
            // Both streams are read before waiting for exit, so a large amount of stderr output
            // cannot block the process.
            var stderrTask = proc.StandardError.ReadToEndAsync(ct);
            var stdoutTask = proc.StandardOutput.ReadToEndAsync(ct);
            try { await proc.WaitForExitAsync(ct); }
            catch (OperationCanceledException)
            {
                // On cancellation, ffmpeg and any child processes are killed, errors from the kill
                // are ignored, and the cancellation is rethrown to the caller.
                try { proc.Kill(entireProcessTree: true); } catch (Exception) { }
                throw;
            }
            await Task.WhenAll(stderrTask, stdoutTask);

            // A non-zero exit or a missing output file falls back to the first background, so a
            // concat failure never stops the job.
            if (proc.ExitCode != 0 || !File.Exists(combinedPath))
            {
                _logger.LogWarning("Job {Id}: bg concat failed (exit {Code}), falling back to bg1",
                    requestId, proc.ExitCode);
                return bg1Path;
            }
            return combinedPath;
        }

        /// <summary>
        /// The executable sits in FFMpegCore's configured binary folder, with the .exe suffix only
        /// on Windows.
        /// </summary>
        private static string FfmpegExePath()
            => Path.Combine(GlobalFFOptions.Current.BinaryFolder,
                OperatingSystem.IsWindows() ? "ffmpeg.exe" : "ffmpeg");

        private async Task<string> ResolveReciterIntroNameAsync(VideoRequest request)
        {
            // Uploaded and YouTube audio use the name the user typed, which may be empty, in which
            // case no reciter overlay is built. Other sources look the reciter up by Code, and
            // when no row matches they fall back to the ReciterId itself.
            return request.AudioSource switch
            {
                AudioSourceType.UserUpload or AudioSourceType.YouTube
                    => request.UploadedReciterName ?? string.Empty,
                _ => (await _db.Reciters.AsNoTracking()
                          .FirstOrDefaultAsync(r => r.Code == request.ReciterId))?
                          .DisplayName
                     ?? request.ReciterId.ToString()
            };
        }

        /// <summary>
        /// Any stored height other than exactly 1920 (for example 1080 or 0) renders at 1280.
        /// </summary>
        private static int OutputHeightOf(VideoRequest request)
            => request.OutputHeight == 1920 ? 1920 : 1280;

        private RenderOptions BuildRenderOptions(VideoRequest request, string fontsRoot)
        {
            return new RenderOptions
            {
                // Canvas height is 1920 or 1280; width follows from the 9:16
                // aspect ratio (1080x1920 · 720x1280).
                Width                    = OutputHeightOf(request) * 9 / 16,
                Height                   = OutputHeightOf(request),
                ArabicFontPath           = Path.Combine(fontsRoot, RenderAssetMap.ArabicFontFileName(request.ArabicFontFamily)),
                AlbanianFontPath         = Path.Combine(fontsRoot, ResolveFontFileName(request.FontFamily)),
                ArabicFontSize           = ResolveArabicFontSize(request.ArabicTextSizePreset),
                AlbanianFontSize         = ResolveAlbanianFontSize(request.AlbanianTextSizePreset),
                VideoStylePreset         = request.VideoStylePreset,
                ArabicFontColor          = request.ArabicFontColor,
                FontColor                = request.FontColor,
                TextBackdrop             = request.TextBackdrop,
                ReferenceStyle           = request.ReferenceStyle,
                TextPositionY            = request.TextPositionY,
                SurahNumber              = request.SurahNumber,
                ArabicWordSpacing        = request.ArabicWordSpacing
            };
        }

        // Returns the active watermark PNG path, or null if none configured / file missing.
        private string? ResolveActiveWatermarkPath(VideoRequest request)
        {
            var wm = request.WatermarkAsset;
            if (wm is null || !wm.IsActive)
                return null;
            var path = Path.Combine(_env.ContentRootPath, "wwwroot", "assets", "watermarks", wm.UserId, wm.FileName);
            return File.Exists(path) ? path : null;
        }
        
        /// <summary>
        /// Normalizes a deserialized <c>ReviewChunksJson</c> for rendering: drops
        /// zero-length entries, filters to title-or-text chunks, sorts by start.
        /// </summary>
        private static List<ReviewChunk> NormalizeChunksForRender(string? reviewChunksJson)
        {
            // Blank JSON, or JSON that fails to parse, gives an empty list, so rendering continues
            // without review chunks.
            if (string.IsNullOrWhiteSpace(reviewChunksJson))
                return [];
            List<ReviewChunk>? parsed;
            try { parsed = JsonSerializer.Deserialize<List<ReviewChunk>>(reviewChunksJson); }
            catch { return []; }
            // A chunk is kept only if it has a positive duration and is either a title or carries
            // Arabic or Albanian text. OrderBy is stable, so chunks with equal start times keep
            // their stored order.
            return (parsed ?? [])
                .Where(c => c.DurationSec > 0 && (c.IsTitle || !string.IsNullOrWhiteSpace(c.ArabicText) || !string.IsNullOrWhiteSpace(c.AlbanianText)))
                .OrderBy(c => c.StartSec)
                .ToList();
        }

        // ──────── Render sidecar ────────

        private string GetSidecarPath(int requestId)
            => Path.Combine(_env.ContentRootPath, "wwwroot", "generated", $"render_{requestId}.json");

        /// <summary>
        /// Writes the render sidecar (see <see cref="RenderSidecar"/>) for renders
        /// that used review chunks and have no end screen attached. Otherwise an
        /// existing sidecar is deleted.
        /// </summary>
        private async Task WriteRenderSidecarAsync(
            VideoRequest request, int requestId, bool usedReviewChunks,
            string? socialOverlayPngPath, string? watermarkPath)
        {
            var sidecarPath = GetSidecarPath(requestId);
            try
            {
                // Deleting the old file here stops a sidecar from an earlier render from
                // describing this output, which either has an end screen or was rendered without
                // review chunks.
                if (!usedReviewChunks || request.EndScreenAssetId.HasValue)
                {
                    if (File.Exists(sidecarPath))
                        File.Delete(sidecarPath);
                    return;
                }

                // The fingerprint is computed from the request together with the social overlay
                // and watermark paths actually used.
                var fingerprint = await ComputeRenderFingerprintAsync(request, socialOverlayPngPath, watermarkPath);
                var encoder     = await _videoComposer.GetVideoEncoderNameAsync(CancellationToken.None);

                var sidecar = new RenderSidecar(
                    Version: 2,
                    Fingerprint: fingerprint,
                    Encoder: encoder,
                    Chunks: NormalizeChunksForRender(request.ReviewChunksJson));
                // The file is written with the default serializer options and replaces any
                // existing sidecar at that path.
                await File.WriteAllTextAsync(sidecarPath, JsonSerializer.Serialize(sidecar));
            }
            catch (Exception ex)
            {
                // Non-critical: a missing/stale sidecar only means the next
                // review edit does a full render instead of a fast patch.
                _logger.LogWarning(ex, "Job {Id}: could not write render sidecar — next edit will do a full render", requestId);
            }
        }

    }
}
