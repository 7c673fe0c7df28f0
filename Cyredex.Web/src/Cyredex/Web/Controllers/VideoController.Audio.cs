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
using Cyredex.Web.ViewModels;

namespace Cyredex.Web.Controllers;

public partial class VideoController : Controller
{
    // Toggle share-with-collaborators flag on a video I own.
    [HttpPost]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> ToggleShare(int id)
    {
        var userId = User.FindFirstValue(ClaimTypes.NameIdentifier)!;
        var request = await _context.VideoRequests.FirstOrDefaultAsync(v => v.Id == id && v.UserId == userId);
        if (request == null) return NotFound();
        // The flag flips on each call, so posting twice restores the original state.
        request.SharedWithCollaborators = !request.SharedWithCollaborators;
        request.UpdatedAt = DateTime.UtcNow;
        await _context.SaveChangesAsync();
        TempData["Success"] = request.SharedWithCollaborators
            ? "Videoja u bë e disponueshme për përkthyesit."
            : "Videoja nuk ndahet më me përkthyesit.";
        return RedirectToAction(nameof(MyVideos));
    }

    private static void DeleteFileIfExists(string path)
    {
        if (string.IsNullOrWhiteSpace(path)) return;
        // Deletion failures are ignored so cleanup never fails the request.
        try { if (System.IO.File.Exists(path)) System.IO.File.Delete(path); } catch { /* best effort */ }
    }

    private static void MoveFileReplace(string sourcePath, string destinationPath)
    {
        // File.Move without overwrite fails when the destination exists, so any existing file is
        // removed first.
        if (System.IO.File.Exists(destinationPath)) System.IO.File.Delete(destinationPath);
        System.IO.File.Move(sourcePath, destinationPath);
    }

    /// <summary>
    /// Lejon ri-regjenerimin pas ndryshimit të ndarjeve duke siguruar që zërat e ngarkuar vazhdojnë nga disku.
    /// Kthen false nëse asgjë nuk mund të rigjenerohet (asnjë audio e përdorshme).
    /// </summary>
    private async Task<bool> EnsureEditableUploadSourceAsync(
        VideoRequest request,
        string? userId,
        string? fallbackOutputPath = null,
        CancellationToken ct = default)
    {
        // EveryAyah audio is fetched per ayah, so it needs no stored file to stay editable.
        if (request.AudioSource is not (AudioSourceType.UserUpload or AudioSourceType.YouTube))
            return true;

        // An existing upload is already usable, so nothing is copied.
        if (!string.IsNullOrWhiteSpace(request.UploadedAudioPath) && System.IO.File.Exists(request.UploadedAudioPath))
            return true;

        var resolved = ResolveWebRootPath(fallbackOutputPath ?? request.OutputFilePath);
        if (string.IsNullOrWhiteSpace(resolved) || !System.IO.File.Exists(resolved))
            return false;

        var extension = System.IO.Path.GetExtension(resolved);
        // An output with an unknown or missing extension is stored as .mp4.
        if (string.IsNullOrWhiteSpace(extension) || !AllowedAudioVideoExts.Contains(extension))
            extension = ".mp4";

        var dir = System.IO.Path.Combine(_env.WebRootPath, "audio-uploads", userId ?? "anon");
        System.IO.Directory.CreateDirectory(dir);

        var destination = System.IO.Path.Combine(
            dir,
            $"audio_{request.Id}_editable{extension.ToLowerInvariant()}");

        // The copy is skipped when the output already is the destination, since the file would
        // otherwise be copied onto itself.
        if (!Path.GetFullPath(resolved).Equals(Path.GetFullPath(destination), StringComparison.OrdinalIgnoreCase))
            System.IO.File.Copy(resolved, destination, overwrite: true);

        request.UploadedAudioPath = destination;
        request.UpdatedAt = DateTime.UtcNow;
        await _context.SaveChangesAsync(ct);
        return true;
    }

    private string? ResolveWebRootPath(string? path)
    {
        if (string.IsNullOrWhiteSpace(path)) return null;
        // A rooted path without a leading slash, such as a drive path, is already absolute. A
        // leading slash marks a site URL to be placed under the web root.
        if (System.IO.Path.IsPathRooted(path) && !path.StartsWith('/') && !path.StartsWith('\\'))
            return path;

        var relative = path.TrimStart('/', '\\')
            .Replace('/', System.IO.Path.DirectorySeparatorChar)
            .Replace('\\', System.IO.Path.DirectorySeparatorChar);
        return System.IO.Path.Combine(_env.WebRootPath, relative);
    }

    /// <summary>
    /// Swap-in a new audio track on an existing video request. Three modes:
    ///   "everyayah": pick a different reciter for verse-by-verse audio (Quran only)
    ///   "upload"   : drop a local mp3/wav/mp4 file
    ///   "youtube"  : paste a YouTube URL whose audio gets downloaded
    /// In every mode we reset the existing trim to (0,0). The ReviewChunks text
    /// and the Quran verse range are kept — they describe the verse being
    /// recited; only the chunk timings are re-fitted to the new audio.
    /// Returns { ok: bool, resync: bool, message?: string }.
    /// </summary>
    [HttpPost]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> ReplaceAudio(
        int id,
        [FromForm] string mode,
        [FromForm] int? reciterId,
        IFormFile? file,
        [FromForm] string? youtubeUrl,
        [FromForm] string? reciterName,
        [FromForm] string? chunksJson)
    {
        var userId = User.FindFirstValue(ClaimTypes.NameIdentifier)!;
        var request = await _context.VideoRequests.FirstOrDefaultAsync(v => v.Id == id && v.UserId == userId);
        if (request == null) return NotFound();
        // Swapping audio while a render is running is refused.
        if (request.Status == VideoStatus.Processing)
            return Json(new { ok = false, message = "Videoja po gjenerohet — prit sa të përfundojë." });

        // Prefer chunks sent from the page (live wizard/preview). Fall back to stored chunks.
        // We re-time them server-side against the new audio's actual duration so text
        // can't drift out of sync when audio length differs from the previous audio.
        var chunks = NormalizeReviewChunks(chunksJson);
        // If the page sent no usable chunks, the stored chunks are re-timed instead.
        if (chunks.Count == 0) chunks = NormalizeReviewChunks(request.ReviewChunksJson);

        var oldUpload = request.UploadedAudioPath;
        var resync = false;

        switch (mode)
        {
            case "everyayah":
                // No file to keep; just update ReciterId.
                if (request.ContentType != ContentType.Quran)
                    return Json(new { ok = false, message = "Recituesit e EveryAyah janë vetëm për Kuranin." });
                // Reciters are matched by their numeric Code, and only active ones are accepted.
                if (reciterId is null || !await _context.Reciters.AnyAsync(r => (int)r.Code == reciterId && r.IsActive))
                    return Json(new { ok = false, message = "Zgjidh recituesin." });
                request.AudioSource = AudioSourceType.EveryAyah;
                request.ReciterId = (ReciterId)reciterId.Value;
                request.UploadedAudioPath = null;
                break;

            case "upload":
                if (file == null || file.Length == 0) return Json(new { ok = false, message = "Zgjidh skedarin audio ose video." });
                if (file.Length > MaxUploadBytes)     return Json(new { ok = false, message = "Skedari nuk mund të jetë më i madh se 200 MB." });
                var ext = Path.GetExtension(file.FileName).ToLowerInvariant();
                if (!AllowedAudioVideoExts.Contains(ext)) return Json(new { ok = false, message = "Format i palejuar — lejohen mp3, wav, m4a, ogg, mp4, mov…" });
                var path = NewUploadPath(request.Id, userId, ext);
                await using (var fs = System.IO.File.Create(path)) await file.CopyToAsync(fs);
                request.AudioSource       = AudioSourceType.UserUpload;
                request.UploadedAudioPath = path;
                resync = true;
                break;

            case "youtube":
                if (string.IsNullOrWhiteSpace(youtubeUrl)) return Json(new { ok = false, message = "Vendos linkun e YouTube." });
                var ydlPath = NewUploadPath(request.Id, userId, ".m4a");
                try
                {
                    await DownloadYoutubeAudioAsync(youtubeUrl.Trim(), ydlPath, TempData);
                    // A missing or empty file after download counts as a failed download.
                    if (!System.IO.File.Exists(ydlPath) || new FileInfo(ydlPath).Length == 0)
                        throw new InvalidOperationException("Audio nuk u ruajt.");
                }
                catch (Exception ex)
                {
                    // The partial download is removed so a failed attempt leaves no file behind.
                    DeleteFileIfExists(ydlPath);
                    return Json(new
                    {
                        ok = false,
                        message = ex is YoutubeExplode.Exceptions.VideoUnavailableException
                            ? "YouTube po bllokon përkohësisht shkarkimin (jo problem i linkut). Provo pas pak minutash."
                            : "Shkarkimi nga YouTube dështoi: " + ex.Message[..Math.Min(ex.Message.Length, 160)],
                    });
                }
                request.AudioSource       = AudioSourceType.YouTube;
                request.UploadedAudioPath = ydlPath;
                resync = true;
                break;

            default:
                return BadRequest();
        }

        // Reset trim — the chunk text stays as-is.
        request.AudioTrimStartSec = 0;
        // A trim of 0 and 0 means the whole new track is used.
        request.AudioTrimEndSec   = 0;
        // The new audio likely has a different (no) title recording — clear the
        // old title cut so the user doesn't get a stale chunk from the
        // previous reciter. They can re-set the title in Make Ready if needed.
        request.TitleAudioStartSec = null;
        request.TitleAudioDurationSec = null;

        // Track the reciter name of the new upload (or youtube).
        if (request.AudioSource != AudioSourceType.EveryAyah)
            request.UploadedReciterName = NormalizeOptionalText(reciterName, maxLength: 120);

        // Re-time the chunks against the NEW audio so the rendered text
        // (Arabic/Albanian/timecodes) lines up correctly with the new audio's
        // real spoken duration — even if it's faster or slower than the previous
        // sample. The chunk *text* and title are preserved.
        if (chunks.Count > 0)
        {
            try
            {
                // EveryAyah audio is built per ayah, so it is re-timed per ayah. Uploaded and
                // YouTube audio is one file, so it is scaled as a whole.
                chunks = request.AudioSource == AudioSourceType.EveryAyah
                    ? await RetimeChunksForEveryAyahAsync(request, chunks)
                    : await ScaleChunksToAudioAsync(chunks, request.UploadedAudioPath!);
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                _logger.LogWarning(ex, "ReplaceAudio {Id}: retiming failed, keeping old timings", id);
            }

            // Chunks are written back even when re-timing failed, in which case they keep their
            // previous timings.
            request.ReviewChunksJson = JsonSerializer.Serialize(chunks);
        }
        request.UpdatedAt            = DateTime.UtcNow;
        await _context.SaveChangesAsync();

        // The old file is removed only after the new path is saved, so the stored path never
        // points at a deleted file. The inequality check keeps a path that was reused from being
        // deleted.
        if (!string.IsNullOrWhiteSpace(oldUpload) && oldUpload != request.UploadedAudioPath)
            DeleteFileIfExists(oldUpload);

        return Json(new { ok = true, resync });
    }

    /// <summary>
    /// Queue a Whisper re-timing job for the draft wizard audio file.
    /// </summary>
    [HttpPost]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> RetimeAudio(
        int id,
        [FromForm] string? audioUrl,
        [FromForm] string? reviewChunksJson,
        [FromServices] AutoSyncTracker tracker)
    {
        var userId = User.FindFirstValue(ClaimTypes.NameIdentifier)!;
        var exists = await _context.VideoRequests.AnyAsync(v => v.Id == id && v.UserId == userId);
        if (!exists) return NotFound();

        // A missing draft audio file stops the request before any job is queued.
        var audioPath = ResolveDraftAudioPath(id, audioUrl);
        if (audioPath == null)
            return Json(new { ok = false, message = "Audio e parapamjes nuk u gjet — rifresko faqen." });

        // The tracker is marked as queued before the job is enqueued, so a status check made right
        // away sees it.
        tracker.SetQueued(id);
        BackgroundJob.Enqueue<VideoGenerationJob>(HangfireQueues.Local,
            j => j.RunWhisperRetimeChunksAsync(id, audioPath, reviewChunksJson));

        return Json(new { ok = true });
    }

    private string NewUploadPath(int requestId, string? userId, string ext)
    {
        var dir = System.IO.Path.Combine(_env.WebRootPath, "audio-uploads", userId ?? "anon");
        System.IO.Directory.CreateDirectory(dir);
        // The tick suffix gives every upload a new file name, so the replaced file's path always
        // differs from the new one.
        return System.IO.Path.Combine(dir, $"audio_{requestId}_{DateTime.UtcNow.Ticks}{ext}");
    }

    private async Task<List<ReviewChunk>> RetimeChunksForEveryAyahAsync(
        VideoRequest request,
        List<ReviewChunk> chunks)
    {
        var ayahStart = request.AyahNumber;
        var ayahEnd = request.AyahNumberEnd ?? ayahStart;

        // Compute each recited ayah's start offset + duration on the new reciter's audio stream.
        var ayahStartSec = new Dictionary<int, (double Start, double Duration)>();
        var cumulative = 0.0;
        for (var ayah = ayahStart; ayah <= ayahEnd; ayah++)
        {
            var filePath = await _everyAyahClient.GetAudioPathAsync(request.ReciterId, request.SurahNumber, ayah);
            var media = await FFMpegCore.FFProbe.AnalyseAsync(filePath);
            // Starts accumulate across ayah files. For example, ayahs lasting 4.2s and 6.0s start
            // at 0 and 4.2 on the joined stream.
            ayahStartSec[ayah] = (cumulative, media.Duration.TotalSeconds);
            cumulative += media.Duration.TotalSeconds;
        }

        IReadOnlyDictionary<int, QuranAyahTiming> timings =
            new Dictionary<int, QuranAyahTiming>();
        try
        {
            timings = await _quranTimingService.GetWordTimingsAsync(
                new QuranTimingRequest(request.ReciterId, request.SurahNumber, ayahStart, ayahEnd));
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _logger.LogInformation(ex, "ReplaceAudio: no word timings for reciter {Reciter}", request.ReciterId);
        }

        var result = new List<ReviewChunk>(chunks.Count);
        foreach (var group in chunks.Where(c => !c.IsTitle).GroupBy(c => c.AyahNumber))
        {
            var ordered = group.OrderBy(c => c.StartSec).ToList();
            // Chunks whose ayah lies outside the request's ayah range keep their old timings
            // unchanged.
            if (!ayahStartSec.TryGetValue(group.Key, out var seg))
            {
                result.AddRange(ordered);
                continue;
            }

            // Each weight is at least 1, so a chunk with no Arabic words still gets time and the
            // total is never zero.
            var weights = ordered.Select(c => Math.Max(1, CountWords(c.ArabicText))).ToList();
            var total = weights.Sum();

            // Build a word-aligned timeline: each chunk starts at its first Arabic word's real
            // (word-level) start, falling back to word-count interpolation when timings are
            // missing. This keeps text roughly in sync with qari's voice without overlapping
            // the next chunk.
            Func<int, double> chunkStart = w => seg.Duration * w / total;
            if (timings.TryGetValue(group.Key, out var ayahTiming) && ayahTiming.Words.Count > 0)
            {
                // Word timings use a 1-based WordIndex, while chunkStart takes a 0-based count of
                // words already used, so index n is keyed as n-1. Entries with WordIndex 0 are
                // dropped.
                var starts = ayahTiming.Words
                    .Where(x => x.WordIndex > 0)
                    .ToDictionary(x => x.WordIndex - 1, x => x.StartSec);
                // This stretches the timing source's scale onto the probed file length. For
                // example, if the last word ends at 8s and the file is 10s, the scale is 1.25, so
                // a word at 2s maps to 2.5s. The 0.1 floor avoids dividing by zero.
                var scale = seg.Duration / Math.Max(0.1, ayahTiming.Words.Max(x => x.EndSec));
                double? StartOf(int w) =>
                    starts.TryGetValue(w, out var t) ? t * scale : null;
                chunkStart = w =>
                {
                    return StartOf(w) ?? seg.Duration * w / total;
                };
            }

            // Keep chunk starts in order, at least 0.2s apart and inside the ayah where it is long enough.
            var rel = new double[ordered.Count];
            var wordOffset = 0;
            for (int i = 0; i < ordered.Count; i++)
            {
                rel[i] = i == 0
                    ? 0
                    : Math.Max(rel[i - 1] + 0.2, Math.Min(chunkStart(wordOffset), seg.Duration - 0.2));
                wordOffset += weights[i];
            }
            for (int i = 0; i < ordered.Count; i++)
            {
                var end = i + 1 < ordered.Count ? rel[i + 1] : seg.Duration;
                result.Add(ordered[i] with
                {
                    StartSec = Math.Round(seg.Start + rel[i], 3),
                    DurationSec = Math.Round(Math.Max(0.2, end - rel[i]), 3),
                });
            }
        }
        // Title chunks are not re-timed and keep their existing start and duration.
        result.AddRange(chunks.Where(c => c.IsTitle));

        // Chunks are re-sorted by time because titles and untouched groups are appended out of
        // order.
        return result.OrderBy(c => c.StartSec).ToList();
    }

    /// <summary>
    /// Linearly rescale every chunk's startSec/durationSec so that the last chunk
    /// finishes at the audio's actual probed total duration. This keeps the stored
    /// review text aligned with any uploaded/YouTube recording even if its tempo
    /// differs from the placeholder timings.
    /// </summary>
    private static async Task<List<ReviewChunk>> ScaleChunksToAudioAsync(
        List<ReviewChunk> chunks, string audioPath)
    {
        var media = await FFMpegCore.FFProbe.AnalyseAsync(audioPath);
        var audioTotal = media.Duration.TotalSeconds;
        var maxChunk = chunks.Max(c => c.StartSec + c.DurationSec);
        // If the probe gives no duration, or the chunks have no extent, the timings are returned
        // as they were.
        if (audioTotal <= 0 || maxChunk <= 0) return chunks;

        // This is one uniform factor. For example, 90s of audio with chunks ending at 60s gives k
        // = 1.5, so a chunk at 10s lasting 4s becomes 15s lasting 6s.
        var k = audioTotal / maxChunk;
        return chunks.Select(c => c with
        {
            StartSec = Math.Round(c.StartSec * k, 3),
            DurationSec = Math.Round(Math.Max(0.2, c.DurationSec * k), 3),
        }).ToList();
    }

    /// <summary>
    /// Preview the trimmed audio track. Does NOT persist — the page's wizard
    /// "Apliko këtë ndryshim" button is what actually saves AudioTrimStartSec/EndSec.
    /// Splitting preview from apply lets the user audition the new trim window
    /// (e.g. with/without the title) at zero server-write cost, and only commit
    /// when they're happy.
    /// </summary>
    [HttpPost]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> ApplyTrimPreview(
        int id,
        [FromBody] TrimPreviewRequest body,
        CancellationToken ct)
    {
        var userId = User.FindFirstValue(ClaimTypes.NameIdentifier)!;
        // This is read without tracking because the preview never saves changes.
        var request = await _context.VideoRequests.AsNoTracking()
            .FirstOrDefaultAsync(v => v.Id == id && v.UserId == userId, ct);
        if (request == null) return NotFound();

        // Only a stored source audio file can be preview-rendered here.
        var audioPath = request.UploadedAudioPath;
        if (string.IsNullOrWhiteSpace(audioPath) || !System.IO.File.Exists(audioPath))
            return BadRequest(new { message = "Audio origjinale nuk u gjet." });

        var media = await FFMpegCore.FFProbe.AnalyseAsync(audioPath, cancellationToken: ct);
        var totalSec = media.Duration.TotalSeconds;
        var trimStart = Math.Max(0, body.Start);
        var trimEnd = Math.Max(0, body.End);
        // The duration never drops below 0.5s, even when the trims exceed the track. For example,
        // a 30s track trimmed 5s at the start and 3s at the end gives 22s.
        var durSec = Math.Max(0.5, totalSec - trimStart - trimEnd);

        var tempDir = System.IO.Path.Combine(_env.WebRootPath, "temp");
        System.IO.Directory.CreateDirectory(tempDir);
        // There is one preview file per request, and each preview overwrites the last one.
        var tempOut = System.IO.Path.Combine(tempDir, $"review_trim_{id}.m4a");

        await _ffmpegService.ExtractAudioSegmentAsync(audioPath, tempOut, trimStart, durSec, ct);

        // The changing query value makes the browser fetch the new preview instead of a cached
        // copy at the same name.
        var url = $"/temp/review_trim_{id}.m4a?v={DateTime.UtcNow.Ticks}";
        return Ok(new
        {
            previewUrl = url,
            resultingDurationSec = Math.Round(durSec, 3),
        });
    }
}
