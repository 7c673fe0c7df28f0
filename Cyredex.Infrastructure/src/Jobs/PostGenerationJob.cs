/*
 * Loads one text post with its background and watermark assets, marks it as processing, and
 * renders either a quote card or a subtitled video into wwwroot/generated, recording web paths and
 * the final status on the post. ExecuteAsync owns the lifecycle. It saves status before and after
 * the work, sends the post by kind to GenerateCardAsync or GenerateSubtitledAsync, and always
 * removes the per-post temp folder. Both generators change the same tracked TextPost entity, so
 * their output paths are stored only by ExecuteAsync's final SaveChangesAsync. All media work goes
 * through RunFFmpegAsync, which runs the ffmpeg binary directly and turns a nonzero exit into an
 * exception that fails the job.
 */
using System.Diagnostics;
using Cyredex.Application.DTOs;
using Cyredex.Application.Interfaces;
using Cyredex.Application.PostStyles;
using Cyredex.Domain.Entities;
using Cyredex.Domain.Enums;
using Cyredex.Infrastructure.Persistence;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using YoutubeExplode;
using YoutubeExplode.Videos.Streams;

namespace Cyredex.Infrastructure.Jobs;

/// <summary>
/// Hangfire job that produces a text-post piece: a styled quote card (PNG photo or
/// short MP4), or a source video with burned-in subtitles. Sets Status to
/// Processing/Ready/Failed on TextPost. Does NOT spend credits.
/// </summary>
public partial class PostGenerationJob
{
    /// <summary>
    /// The single context tracks the loaded post; the generators only set its properties, and
    /// ExecuteAsync's SaveChangesAsync calls write them to the database.
    /// </summary>
    private readonly AppDbContext       db;
    private readonly IPostCardRenderer  cardRenderer;
    private readonly ISpeechCaptionService captionService;
    private readonly IHostEnvironment   env;
    private readonly ILogger<PostGenerationJob> logger;
    private const int MaxYoutubeFetchAttempts = 3;

    public PostGenerationJob(
        AppDbContext        dbContext,
        IPostCardRenderer   cardRenderer,
        ISpeechCaptionService captionService,
        IHostEnvironment    env,
        ILogger<PostGenerationJob> logger)
    {
        db              = dbContext;
        this.cardRenderer   = cardRenderer;
        this.captionService = captionService;
        this.env            = env;
        this.logger         = logger;
    }

    /// <summary>
    /// Runs the whole job for one post id; a missing or cancelled post makes it return quietly, so
    /// those cases never reach Failed and never touch the temp folder.
    /// </summary>
    public async Task ExecuteAsync(int postId)
    {
        logger.LogInformation("PostJob starting for {Id}", postId);

        // Both assets are included because ResolveMedia and ResolveWatermarkPath read their
        // FileName and UserId straight from the entity.
        TextPost? post = await db.TextPosts
            .Include(p => p.BackgroundAsset)
            .Include(p => p.WatermarkAsset)
            .FirstOrDefaultAsync(p => p.Id == postId);
        if (post is null) { logger.LogWarning("TextPost {Id} not found", postId); return; }
        // Only Cancelled stops the job here; any other status, including Ready, is processed again
        // and its outputs overwritten.
        if (post.Status == VideoStatus.Cancelled) return;

        // The temp folder is keyed by post id, so jobs for different posts never share
        // intermediate files such as frame.jpg or sub.ass.
        string tempRoot = Path.Combine(env.ContentRootPath, "wwwroot", "temp", $"post_{postId}");

        try
        {
            // Saved before any rendering so readers see Processing during the long ffmpeg and
            // transcription steps, with the previous run's error cleared.
            post.ErrorMessage = null;
            post.Status       = VideoStatus.Processing;
            post.UpdatedAt    = DateTime.UtcNow;
            await db.SaveChangesAsync();

            Directory.CreateDirectory(tempRoot);
            string generatedDir = Path.Combine(env.ContentRootPath, "wwwroot", "generated");
            Directory.CreateDirectory(generatedDir);

            // Any kind other than Card takes the subtitle path.
            if (post.Kind == PostKind.TextCard)
                await GenerateCardAsync(post, postId, tempRoot, generatedDir);
            else
                await GenerateSubtitledAsync(post, postId, tempRoot, generatedDir);

            // Reached only when the generator did not throw; this save also stores the
            // OutputFilePath and ThumbnailPath the generator set.
            post.Status       = VideoStatus.Completed;
            post.ErrorMessage = null;
            post.UpdatedAt    = DateTime.UtcNow;
            await db.SaveChangesAsync();
            logger.LogInformation("PostJob {Id} completed → {Path}", postId, post.OutputFilePath);
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "PostJob {Id} failed: {Message}", postId, ex.Message);
            post.Status       = VideoStatus.Failed;
            // Keeps at most the first 1999 characters, so a 5000-character ffmpeg stderr dump
            // becomes 1999 characters and a 40-character message stays whole.
            post.ErrorMessage = ex.Message[..Math.Min(ex.Message.Length, 1999)];
            post.UpdatedAt    = DateTime.UtcNow;
            await db.SaveChangesAsync();
            // Rethrown after the Failed state is saved so the job itself is also recorded as
            // failed.
            throw;
        }
        finally
        {
            // Runs after success and after the rethrow alike, so intermediate files never outlive
            // the job.
            TryDeleteDir(tempRoot);
        }
    }

    // ---------------------------------------------------------------------

    private async Task GenerateCardAsync(
        TextPost post, int postId, string tempRoot, string generatedDir)
    {
        // Card output takes one of three routes: a PNG photo that returns early, a looping
        // background video under a transparent text overlay, or a single rendered still encoded as
        // video.
        var (w, h) = DimsOf(post);
        var style   = PostStyleCatalog.Get(post.StyleKey);
        string fontPath = Path.Combine(env.ContentRootPath, "wwwroot", "fonts",
                          Infrastructure.Rendering.RenderAssetMap.FontFileName(style.FontFamily));
        // A background whose file is gone resolves to a null path, so the card silently falls back
        // to a plain styled card instead of failing.
        var media = ResolveMedia(post);
        string? mediaPath = media.Path;
        bool isVideo      = media.IsVideo;
        string? watermarkPath = ResolveWatermarkPath(post);

        // Photo output needs no video encode and no separate thumbnail, so ThumbnailPath reuses
        // the PNG.
        if (post.OutputKind == PostOutputKind.Photo)
        {
            // Photo mode: display the background video's frame at 1s (or the background
            // image) as a full-bleed photo with styled quote text overlaid, not a video.
            string? basePhoto = null;
            if (mediaPath is not null)
            {
                if (isVideo)
                {
                    // A video background contributes only the frame at one second, written to the
                    // temp folder as a high-quality JPEG.
                    basePhoto = Path.Combine(tempRoot, "frame.jpg");
                    await RunFFmpegAsync(new List<string> {
                        "-y", "-ss", "1", "-i", mediaPath, "-vframes", "1", "-q:v", "2", basePhoto });
                }
                else
                    basePhoto = mediaPath;
            }

            // Opaque render; with a null BasePhotoPath the card is text on the style's own
            // background.
            byte[] png = await cardRenderer.RenderAsync(new PostCardOptions
            {
                Width = w, Height = h, StyleKey = post.StyleKey,
                BodyText = post.BodyText, Attribution = post.Attribution,
                Translator = post.Translator, FontPath = fontPath,
                TextColorOverride = post.TextColor, TextBackdrop = post.TextBackdrop,
                TextPositionY = post.TextPositionY,
                FontScale = post.FontScale,
                WatermarkPath = watermarkPath,
                Transparent = false,
                BasePhotoPath = basePhoto
            });
            await File.WriteAllBytesAsync(Path.Combine(generatedDir, $"post_{postId}.png"), png);
            post.OutputFilePath = $"/generated/post_{postId}.png";
            post.ThumbnailPath  = post.OutputFilePath;
            return;
        }

        // A 45-second request becomes 30 and a 1-second request becomes 3.
        double dur = Math.Clamp(post.VideoDurationSec, 3, 30);
        string outVideo = Path.Combine(generatedDir, $"post_{postId}.mp4");
        string durStr  = dur.ToString("0.###", System.Globalization.CultureInfo.InvariantCulture);
        // The fade-out starts 0.6 s before the end so it finishes on the last frame; for 10 s the
        // string is "9.4", and for 3 s it is "2.4".
        string fadeOut = Math.Max(0, dur - 0.6).ToString("0.###", System.Globalization.CultureInfo.InvariantCulture);

        if (mediaPath is not null && isVideo)
        {
            // Looping motion-background video: loop source, play it under the still
            // overlay with a silent audio track.
            string overlayPath = Path.Combine(tempRoot, "overlay.png");
            // Rendered transparent so only text and watermark are drawn and the looping video
            // shows through where the PNG is empty.
            byte[] overlay = await cardRenderer.RenderAsync(new PostCardOptions
            {
                Width = w, Height = h, StyleKey = post.StyleKey,
                BodyText = post.BodyText, Attribution = post.Attribution,
                Translator = post.Translator, FontPath = fontPath,
                TextColorOverride = post.TextColor, TextBackdrop = post.TextBackdrop,
                TextPositionY = post.TextPositionY,
                FontScale = post.FontScale,
                WatermarkPath = watermarkPath,
                Transparent = true
            });
            await File.WriteAllBytesAsync(overlayPath, overlay);

            // The background is scaled to cover w×h, then cropped to exactly w×h with square
            // pixels, so the full-size overlay can sit at 0:0; it fades in over 0.5 s and out over
            // 0.6 s.
            string filter =
                $"[0:v]scale={w}:{h}:force_original_aspect_ratio=increase,crop={w}:{h},setsar=1[bg];" +
                $"[1:v]format=rgba[ov];[bg][ov]overlay=0:0[c];" +
                $"[c]fade=t=in:st=0:d=0.5,fade=t=out:st={fadeOut}:d=0.6,format=yuv420p[v]";

            // Inputs are 0 the endlessly looped video, 1 the looped overlay PNG and 2 generated
            // silent stereo audio; because the first two never end, the output -t is what stops
            // encoding at dur seconds.
            await RunFFmpegAsync(new List<string> {
                "-y", "-stream_loop", "-1", "-i", mediaPath,
                "-loop", "1", "-i", overlayPath,
                "-f", "lavfi", "-t", durStr,
                    "-i", "anullsrc=channel_layout=stereo:sample_rate=44100",
                "-filter_complex", filter,
                "-map", "[v]", "-map", "2:a",
                "-t", durStr,
                "-c:v", "libx264", "-preset", "veryfast", "-crf", "20", "-pix_fmt", "yuv420p",
                "-c:a", "aac", "-b:a", "128k", "-movflags", "+faststart", outVideo
            });
        }
        else
        {
            // Still (photo) OR plain text card: render a single PNG (text drawn
            // directly on the photo), then encode that still as a looping video.
            string? photoFg = mediaPath; // null when no source image
            // A still background is passed as the base photo, so text is drawn into one opaque PNG
            // rather than composited by ffmpeg.
            string stillPng = Path.Combine(tempRoot, "still.png");
            byte[] still = await cardRenderer.RenderAsync(new PostCardOptions
            {
                Width = w, Height = h, StyleKey = post.StyleKey,
                BodyText = post.BodyText, Attribution = post.Attribution,
                Translator = post.Translator, FontPath = fontPath,
                TextColorOverride = post.TextColor, TextBackdrop = post.TextBackdrop,
                TextPositionY = post.TextPositionY,
                FontScale = post.FontScale,
                WatermarkPath = watermarkPath,
                Transparent = false,
                BasePhotoPath = photoFg
            });
            await File.WriteAllBytesAsync(stillPng, still);
            string filter = $"[0:v]fade=t=in:st=0:d=0.6,fade=t=out:st={fadeOut}:d=0.6,format=yuv420p[v]";
            // Input 0 is the looped PNG and input 1 the silent audio, mapped as [v] and 1:a; the
            // fade-in here is 0.6 s rather than 0.5 s.
            await RunFFmpegAsync(new List<string> {
                "-y", "-loop", "1", "-i", stillPng,
                "-f", "lavfi", "-t", durStr, "-i", "anullsrc=channel_layout=stereo:sample_rate=44100",
                "-filter_complex", filter,
                "-map", "[v]", "-map", "1:a",
                "-t", durStr,
                "-c:v", "libx264", "-preset", "veryfast", "-crf", "20", "-pix_fmt", "yuv420p",
                "-c:a", "aac", "-b:a", "128k", "-movflags", "+faststart", outVideo
            });
        }

        // ThumbnailPath is assigned even when extraction logged a failure, because
        // ExtractThumbnailAsync never throws.
        post.OutputFilePath = $"/generated/post_{postId}.mp4";
        string thumbPath = Path.Combine(generatedDir, $"postthumb_{postId}.jpg");
        await ExtractThumbnailAsync(outVideo, thumbPath);
        post.ThumbnailPath = $"/generated/postthumb_{postId}.jpg";
    }

    private async Task GenerateSubtitledAsync(
        TextPost post, int postId, string tempRoot, string generatedDir)
    {
        // The source must resolve to an existing file; otherwise the job fails with a user-facing
        // message before any encoding or transcription.
        string source = await ResolveSourceVideoAsync(post, tempRoot);
        if (string.IsNullOrEmpty(source) || !File.Exists(source))
            throw new InvalidOperationException("Nuk u gjet video burimore për titrim.");

        // The probe supplies source dimensions; a file with no video stream fails the job here.
        var probe = await FFMpegCore.FFProbe.AnalyseAsync(source);
        var videoInfo = probe.PrimaryVideoStream ?? throw new InvalidOperationException("Video burimore pa stream video.");
        int srcW = videoInfo.Width;
        int srcH = videoInfo.Height;

        int targetW, targetH;
        // Without padding, the filter below scales the video to these evened sizes
        // (1079×1920 → 1080×1920), which also tell the subtitle builder the frame it lays text out on.
        if (!post.BlurredPad)
        {
            // Keep the video's own aspect ratio (only evened for the encoder).
            targetW = EvenUp(srcW);
            targetH = EvenUp(srcH);
        }
        else
        {
            // Padded output uses the post's aspect size; for example OutputHeight 1500 gives
            // 1500×9/16 = 843, evened to 844×1500.
            var e = DimsOf(post);
            targetW = e.w;
            targetH = e.h;
        }

        // 1) Transcribe the video's own voice.
        string audio = Path.Combine(tempRoot, "audio.m4a");
        // Audio is extracted to a separate AAC file in the temp folder because the caption service
        // takes an audio path.
        await RunFFmpegAsync(new List<string> {
            "-y", "-i", source, "-vn", "-c:a", "aac", "-b:a", "160k", audio });

        // The service is prepared first and then checked; a machine without the model fails the
        // job instead of producing an unsubtitled video.
        await captionService.EnsureReadyAsync();
        if (!captionService.IsAvailable)
            throw new InvalidOperationException("Modeli Whisper nuk është i disponueshëm në këtë makinë për titrim.");

        // Transcription always uses the language code "sq"; zero segments fail the job rather than
        // producing a video with no subtitles.
        var caps = await captionService.TranscribeSegmentsAsync(audio, "sq");
        if (caps.Count == 0)
            throw new InvalidOperationException("Nuk u dallua e folur në video për të gjeneruar titra.");

        // 2) Build the ASS subtitle script from the transcribed segments.
        var subStyle = PostSubtitleStyleCatalog.Get(post.SubtitleStyleKey);
        // The script is built for the target size so subtitle positions and sizes match the final
        // frame, padded or not.
        string ass = Infrastructure.Rendering.AssSubtitleBuilder.Build(caps, subStyle, targetW, targetH);
        await File.WriteAllTextAsync(Path.Combine(tempRoot, "sub.ass"), ass);

        // 3) Stage the styled subtitle font where the ass filter's fontsdir can
        //    find it.
        string subFontsDir = Path.Combine(tempRoot, "subfonts");
        // The font is copied only when it exists; a missing font file is skipped and the job
        // continues.
        Directory.CreateDirectory(subFontsDir);
        string subFontFile = Path.Combine(env.ContentRootPath, "wwwroot", "fonts",
            Infrastructure.Rendering.RenderAssetMap.FontFileName(subStyle.FontFamily));
        if (File.Exists(subFontFile))
            File.Copy(subFontFile, Path.Combine(subFontsDir, Path.GetFileName(subFontFile)), overwrite: true);

        string outVideo = Path.Combine(generatedDir, $"post_{postId}.mp4");

        // 4) Compose: blurred pad behind the centered video, or the source at even size,
        //    then burn in the subtitles.
        string filter = post.BlurredPad
            ? $"[0:v]split[a][b];" +
              $"[b]scale={targetW}:{targetH}:force_original_aspect_ratio=increase,crop={targetW}:{targetH},gblur=sigma=22[bg];" +
              $"[a]scale={targetW}:{targetH}:force_original_aspect_ratio=decrease[fg];" +
              $"[bg][fg]overlay=(W-w)/2:(H-h)/2[v];" +
              $"[v]ass=sub.ass:fontsdir=subfonts,format=yuv420p[vout]"
            : $"[0:v]scale={targetW}:{targetH},setsar=1,ass=sub.ass:fontsdir=subfonts,format=yuv420p[vout]";

        // The relative sub.ass and subfonts in the filter resolve only because ffmpeg runs with
        // tempRoot as its working directory. With padding, a 1920×1080 source into 720×1280 gets a
        // background scaled to about 2276×1280, cropped and blurred, under a 720×405 foreground
        // centred vertically.
        await RunFFmpegAsync(new List<string> {
            "-y", "-i", source,
            "-filter_complex", filter,
            // `0:a?` so silent clips don't fail the job.
            "-map", "[vout]", "-map", "0:a?",
            "-c:v", "libx264", "-preset", "veryfast", "-crf", "20", "-pix_fmt", "yuv420p",
            "-c:a", "aac", "-b:a", "160k", "-movflags", "+faststart", outVideo
        }, workingDir: tempRoot);

        post.OutputFilePath = $"/generated/post_{postId}.mp4";
        string thumbPath = Path.Combine(generatedDir, $"postthumb_{postId}.jpg");
        await ExtractThumbnailAsync(outVideo, thumbPath);
        post.ThumbnailPath = $"/generated/postthumb_{postId}.jpg";
    }

    /// <summary>
    /// The post's target pixel size by aspect: default = 9:16 (height =
    /// OutputHeight clamped to 1280–1920, width even); EnglishSquared = 1080×1080;
    /// English4x5 = 1080×1350.
    /// </summary>
    private (int w, int h) DimsOf(TextPost post) => post.Aspect switch
    {
        PostAspect.Square1x1  => (1080, 1080),
        PostAspect.Portrait4x5      => (1080, 1350),
        _                          => (EvenUp(Math.Clamp(post.OutputHeight, 1280, 1920) * 9 / 16),
                                       Math.Clamp(post.OutputHeight, 1280, 1920))
    };

    /// <summary>
    /// Watermarks live in a per-user folder; a missing asset or file returns null and the card
    /// renders without a watermark.
    /// </summary>
    private string? ResolveWatermarkPath(TextPost post)
    {
        if (post.WatermarkAsset is null || string.IsNullOrWhiteSpace(post.WatermarkAsset.FileName))
            return null;

        string path = Path.Combine(
            env.ContentRootPath, "wwwroot", "assets", "watermarks",
            post.WatermarkAsset.UserId, post.WatermarkAsset.FileName);
        return File.Exists(path) ? path : null;
    }

    /// <summary>
    /// Background asset file → (absolute path, isVideo).
    /// Null when there's no background or the file isn't on disk anymore.
    /// </summary>
    private (string? Path, bool IsVideo) ResolveMedia(TextPost post)
    {
        if (post.BackgroundAsset is null || string.IsNullOrWhiteSpace(post.BackgroundAsset.FileName))
            return (null, false);
        string path = Path.Combine(env.ContentRootPath, "wwwroot", "backgrounds", post.BackgroundAsset.FileName);
        if (!File.Exists(path)) return (null, false);
        // Lower-casing makes ".MOV" count as video; every other extension is treated as a still
        // image.
        string ext = Path.GetExtension(path).ToLowerInvariant();
        return (path, ext is ".mp4" or ".webm" or ".mov");
    }

    /// <summary>
    /// An upload post's stored file; a YouTube post's video is downloaded into tempRoot, with up to
    /// MaxYoutubeFetchAttempts tries. An empty string means no source could be had.
    /// </summary>
    private async Task<string> ResolveSourceVideoAsync(TextPost post, string tempRoot)
    {
        if (post.SourceType != AudioSourceType.YouTube)
            return ResolvePath(post.SourceVideoPath) ?? string.Empty;
        if (string.IsNullOrWhiteSpace(post.YoutubeUrl))
            return string.Empty;

        Directory.CreateDirectory(tempRoot);
        var youtube = new YoutubeClient();
        for (int attempt = 1; ; attempt++)
        {
            try
            {
                var manifest = await youtube.Videos.Streams.GetManifestAsync(post.YoutubeUrl);
                var stream = manifest.GetMuxedStreams().GetWithHighestVideoQuality();
                string target = Path.Combine(tempRoot, $"source.{stream.Container.Name}");
                await youtube.Videos.Streams.DownloadAsync(stream, target);
                return target;
            }
            catch (Exception ex) when (attempt < MaxYoutubeFetchAttempts)
            {
                logger.LogWarning(ex, "YouTube fetch attempt {Attempt} failed for post {Id}", attempt, post.Id);
            }
        }
    }

    /// <summary>
    /// Lookup order: an existing rooted path, then the path under wwwroot ("/uploads/a.png" →
    /// wwwroot/uploads/a.png), then the path as given relative to the process directory; otherwise
    /// null.
    /// </summary>
    private string? ResolvePath(string? path)
    {
        // Accepts an existing rooted path, or a web path joined against wwwroot.
        if (string.IsNullOrWhiteSpace(path)) return null;
        if (Path.IsPathRooted(path) && File.Exists(path)) return path;

        string normalized = path.TrimStart('/', '\\').Replace('/', Path.DirectorySeparatorChar);
        string under = Path.Combine(env.ContentRootPath, "wwwroot", normalized);
        if (File.Exists(under)) return under;
        return File.Exists(path) ? path : null;
    }

    /// <summary>
    /// Rounds odd sizes up by one for the encoder, so 843 becomes 844 and 1080 stays 1080.
    /// </summary>
    private static int EvenUp(int n) => n % 2 == 0 ? n : n + 1;

    /// <summary>
    /// Grabs the frame at one second; card videos run at least 3 s. Any failure is logged and
    /// swallowed so a missing thumbnail never fails the job.
    /// </summary>
    private async Task ExtractThumbnailAsync(string videoPath, string thumbnailPath)
    {
        try
        {
            await RunFFmpegAsync(new List<string> {
                "-y", "-ss", "1", "-i", videoPath,
                "-vframes", "1", "-q:v", "3", thumbnailPath });
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "Post thumbnail extraction failed (non-critical)");
        }
    }

    private async Task RunFFmpegAsync(IReadOnlyList<string> args, string? workingDir = null)
    {
        // Uses the binary folder configured for FFMpegCore but starts the process directly, so the
        // filter graphs above are passed exactly as written.
        string ffmpeg = Path.Combine(FFMpegCore.GlobalFFOptions.Current.BinaryFolder,
                                     OperatingSystem.IsWindows() ? "ffmpeg.exe" : "ffmpeg");
        var psi = new ProcessStartInfo
        {
            FileName               = ffmpeg,
            RedirectStandardOutput = true,
            RedirectStandardError  = true,
            UseShellExecute        = false,
            CreateNoWindow         = true
        };
        // "-v error" limits stderr to errors, so the exception text stays short enough to be
        // useful in ErrorMessage.
        psi.ArgumentList.Add("-hide_banner");
        psi.ArgumentList.Add("-v");
        psi.ArgumentList.Add("error");
        foreach (var a in args) psi.ArgumentList.Add(a);
        if (!string.IsNullOrEmpty(workingDir)) psi.WorkingDirectory = workingDir;

        using var proc = Process.Start(psi)!;
        // Both streams are drained at the same time before the exit is awaited, so a full output
        // pipe cannot block ffmpeg.
        var stdoutTask = proc.StandardOutput.ReadToEndAsync();
        var stderrTask = proc.StandardError.ReadToEndAsync();
        await Task.WhenAll(stdoutTask, stderrTask);
        await proc.WaitForExitAsync();

        // The stderr text goes into the exception message, which ExecuteAsync truncates and stores
        // on the post.
        if (proc.ExitCode != 0)
            throw new InvalidOperationException($"FFmpeg failed (exit {proc.ExitCode}): {stderrTask.Result}");
    }

    private void TryDeleteDir(string dir)
    {
        // Cleanup errors are only logged so they cannot replace the job's own result or exception.
        try { if (Directory.Exists(dir)) Directory.Delete(dir, recursive: true); }
        catch (Exception ex) { logger.LogWarning(ex, "Could not delete temp dir {Dir}", dir); }
    }
}
