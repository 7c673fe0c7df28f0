using System.Diagnostics;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using Cyredex.Application.DTOs;
using Cyredex.Application.Interfaces;
using Cyredex.Domain.Enums;
using FFMpegCore;
using Microsoft.Extensions.Logging;
using SkiaSharp;

namespace Cyredex.Infrastructure.Rendering;

/// <summary>
/// Renders the vertical videos and runs the audio helpers by starting the ffmpeg binary that
/// FFMpegCore is configured with (see DependencyInjection); durations come from FFProbe.
/// </summary>
public partial class FFmpegComposer : IVideoComposerService
{
    private const int Fps = 30;
    // A keyframe at least every 2 s gives the patcher cut points close to any overlay window.
    private const int GopFrames = Fps * 2;
    private const string SilenceThreshold = "-35dB";
    private static readonly string[] ImageExtensions = [".jpg", ".jpeg", ".png", ".webp", ".bmp"];
    private static string? _encoderName;

    private readonly ILogger<FFmpegComposer> _logger;

    public FFmpegComposer(ILogger<FFmpegComposer> logger)
    {
        _logger = logger;
    }

    /// <summary>
    /// The untimed render: the single overlay stays on for the whole recitation, and a reciter
    /// name becomes the same intro pill the timed renders use.
    /// </summary>
    public async Task ComposeAsync(VideoComposition composition, CancellationToken ct)
    {
        var audioSec = await ProbeDurationAsync(composition.AudioPath, ct);
        var workDir = CreateWorkDir();
        try
        {
            string? reciterPng = null;
            if (!string.IsNullOrWhiteSpace(composition.ReciterName))
            {
                reciterPng = Path.Combine(workDir, "reciter.png");
                await File.WriteAllBytesAsync(
                    reciterPng, ReciterIntroRenderer.Render(composition.ReciterFontPath ?? string.Empty, composition.ReciterName), ct);
            }

            var timed = new TimedVideoComposition
            {
                BackgroundPath       = composition.BackgroundPath,
                AudioPath            = composition.AudioPath,
                Overlays             = string.IsNullOrWhiteSpace(composition.OverlayPngPath)
                    ? []
                    : [new TimedOverlay(composition.OverlayPngPath, 0, audioSec)],
                OutputPath           = composition.OutputPath,
                WatermarkPath        = composition.WatermarkPath,
                WatermarkPosition    = composition.WatermarkPosition,
                EndScreenPath        = composition.EndScreenPath,
                EndScreenDurationSec = composition.EndScreenDurationSec,
                VideoStylePreset     = composition.VideoStylePreset,
                ReciterOverlayPngPath = reciterPng,
                Width                = composition.Width,
                Height               = composition.Height,
                VideoBitrateKbps     = composition.VideoBitrateKbps,
            };
            await ComposeCoreAsync(timed, composition.BackgroundStartOffset.TotalSeconds, ct);
        }
        finally
        {
            TryDeleteDirectory(workDir);
        }
    }

    public Task ComposeTimedOverlaysAsync(TimedVideoComposition composition, CancellationToken ct)
        => ComposeCoreAsync(composition, 0, ct);

    /// <summary>
    /// Cuts the previous video at the keyframes around each changed overlay, re-renders only
    /// those parts from the composition and splices them back with the old audio, by stream
    /// copy. False when the previous video cannot be patched (missing, other size, an end screen,
    /// or a change that spans the whole video).
    /// </summary>
    public async Task<bool> TryPatchTimedOverlaysAsync(
        TimedVideoComposition composition,
        string previousVideoPath,
        IReadOnlyList<int> changedOverlayIndices,
        string? videoEncoder,
        CancellationToken ct)
    {
        if (!File.Exists(previousVideoPath)
            || changedOverlayIndices.Count == 0
            || changedOverlayIndices.Any(i => i < 0 || i >= composition.Overlays.Count)
            || !string.IsNullOrWhiteSpace(composition.EndScreenPath))
            return false;

        var previous = await FFProbe.AnalyseAsync(previousVideoPath, cancellationToken: ct);
        var (width, height) = EvenSize(composition);
        if (previous.PrimaryVideoStream is not { } video || previous.PrimaryAudioStream is null
            || video.Width != width || video.Height != height)
            return false;

        var encoder = videoEncoder ?? await GetVideoEncoderNameAsync(ct);
        var videoSec = video.Duration.TotalSeconds > 0 ? video.Duration.TotalSeconds : previous.Duration.TotalSeconds;
        var windows = changedOverlayIndices
            .Select(i => composition.Overlays[i])
            .Select(o => (Start: o.StartSec, End: o.StartSec + o.DurationSec))
            .ToList();

        var keyframeText = await RunProcessAsync(GlobalFFOptions.GetFFProbeBinaryPath(),
        [
            "-v", "error", "-select_streams", "v:0", "-skip_frame", "nokey",
            "-show_entries", "frame=pts_time", "-of", "csv=p=0", previousVideoPath
        ], ct);
        var keyframes = keyframeText
            .Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .Select(k => double.TryParse(k.TrimEnd(','), NumberStyles.Float, CultureInfo.InvariantCulture, out var t) ? t : -1)
            .Where(t => t >= 0)
            .ToList();

        var cuts = new SortedSet<double>();
        foreach (var (start, end) in windows)
        {
            var before = keyframes.Where(k => k <= start + 0.001).DefaultIfEmpty(0).Max();
            var after = keyframes.Where(k => k >= end - 0.001).DefaultIfEmpty(videoSec).Min();
            if (before > 0.001) cuts.Add(before);
            if (after < videoSec - 0.001) cuts.Add(after);
        }
        // Without a cut the "patch" would be the whole video, which is just a full compose.
        if (cuts.Count == 0)
            return false;

        var workDir = CreateWorkDir();
        try
        {
            // Split points sit a millisecond before each keyframe, so rounding cannot push the
            // split onto the following keyframe. Negative timestamps are kept, otherwise the first
            // part is shifted by the B-frame delay and the splice drifts from the sound.
            await RunFfmpegAsync(
            [
                "-i", previousVideoPath, "-map", "0:v:0", "-c", "copy", "-avoid_negative_ts", "disabled",
                "-f", "segment", "-reset_timestamps", "1",
                "-segment_times", string.Join(',', cuts.Select(k => Format(k - 0.001))),
                Path.Combine(workDir, "part%04d.mp4")
            ], ct);

            var bounds = new List<double> { 0 };
            bounds.AddRange(cuts);
            bounds.Add(videoSec);
            var parts = Directory.GetFiles(workDir, "part*.mp4").Order(StringComparer.Ordinal).ToList();
            if (parts.Count != bounds.Count - 1)
                return false;

            var audioSec = await ProbeDurationAsync(composition.AudioPath, ct);
            for (var i = 0; i < parts.Count; i++)
            {
                var (partStart, partEnd) = (bounds[i], bounds[i + 1]);
                if (!windows.Any(w => w.Start < partEnd && w.End > partStart))
                    continue;

                var patchPath = Path.Combine(workDir, $"patch{i:D4}.mp4");
                var args = await BuildRenderArgsAsync(composition, 0, audioSec, (partStart, partEnd), encoder, workDir, ct);
                args.AddRange(["-an", "-f", "mp4", patchPath]);
                await RunFfmpegAsync(args, ct);
                parts[i] = patchPath;
            }

            var listPath = WriteConcatList(parts, workDir);
            var patchedPath = Path.Combine(workDir, "patched.mp4");
            await RunFfmpegAsync(
            [
                "-f", "concat", "-safe", "0", "-i", listPath, "-i", previousVideoPath,
                "-map", "0:v:0", "-map", "1:a:0", "-c", "copy", "-movflags", "+faststart", "-f", "mp4", patchedPath
            ], ct);
            File.Move(patchedPath, composition.OutputPath, overwrite: true);

            _logger.LogInformation("Patched {Count} overlay(s) into {Path}", changedOverlayIndices.Count, composition.OutputPath);
            return true;
        }
        finally
        {
            TryDeleteDirectory(workDir);
        }
    }

    /// <summary>
    /// libx264 when this ffmpeg build has it, otherwise the built-in mpeg4 encoder; looked up once
    /// per process.
    /// </summary>
    public async Task<string> GetVideoEncoderNameAsync(CancellationToken ct)
    {
        if (_encoderName is not null)
            return _encoderName;

        var encoders = await RunFfmpegAsync(["-encoders"], ct);
        return _encoderName = Regex.IsMatch(encoders, @"\slibx264\s") ? "libx264" : "mpeg4";
    }

    public async Task<string> ConcatAudioAsync(IReadOnlyList<string> audioPaths, string outputPath, CancellationToken ct = default)
    {
        // Every piece is brought to one sample rate and layout, because the concat filter needs them
        // equal (EveryAyah MP3s, generated silence and uploads differ).
        var args = new List<string>();
        var filter = new StringBuilder();
        for (var i = 0; i < audioPaths.Count; i++)
        {
            args.AddRange(["-i", audioPaths[i]]);
            filter.Append($"[{i}:a:0]aformat=sample_fmts=fltp:sample_rates=44100:channel_layouts=stereo[a{i}];");
        }
        for (var i = 0; i < audioPaths.Count; i++)
            filter.Append($"[a{i}]");
        filter.Append($"concat=n={audioPaths.Count}:v=0:a=1[out]");

        args.AddRange(["-filter_complex", filter.ToString(), "-map", "[out]", outputPath]);
        await RunFfmpegAsync(args, ct);
        return outputPath;
    }

    public async Task<string> GenerateSilentAudioAsync(double durationSec, string outputPath, CancellationToken ct = default)
    {
        await RunFfmpegAsync(
            ["-f", "lavfi", "-i", "anullsrc=r=44100:cl=stereo", "-t", Format(durationSec), outputPath], ct);
        return outputPath;
    }

    /// <summary>
    /// Joins clips by stream copy, so they must share codec, size and frame rate (as the renders
    /// of this composer do).
    /// </summary>
    public async Task<string> ConcatVideosAsync(IReadOnlyList<string> videoPaths, string outputPath, CancellationToken ct)
    {
        var workDir = CreateWorkDir();
        try
        {
            var listPath = WriteConcatList(videoPaths, workDir);
            await RunFfmpegAsync(
                ["-f", "concat", "-safe", "0", "-i", listPath, "-c", "copy", "-movflags", "+faststart", "-f", "mp4", outputPath], ct);
            return outputPath;
        }
        finally
        {
            TryDeleteDirectory(workDir);
        }
    }

    public async Task<string> ExtractAudioAsync(string inputPath, string outputPath, CancellationToken ct = default)
    {
        await RunFfmpegAsync(["-i", inputPath, "-map", "0:a:0", "-vn", outputPath], ct);
        return outputPath;
    }

    public async Task<string> ExtractAudioSegmentAsync(string inputPath, string outputPath, double startSec, double durationSec, CancellationToken ct = default)
    {
        await RunFfmpegAsync(
            ["-ss", Format(startSec), "-t", Format(durationSec), "-i", inputPath, "-map", "0:a:0", "-vn", outputPath], ct);
        return outputPath;
    }

    /// <summary>
    /// The reference durations are scaled onto the spoken span; each boundary then moves to the
    /// middle of the nearest pause within half of the shorter neighbouring ayah. Without usable
    /// references (null or a different count) every ayah weighs the same.
    /// </summary>
    public async Task<IReadOnlyList<(double BeginSec, double DurationSec)>> DetectAyahSegmentsAsync(
        string audioPath,
        int ayahCount,
        IReadOnlyList<double> referenceDurationsSec,
        CancellationToken ct = default)
    {
        var totalSec = await ProbeDurationAsync(audioPath, ct);
        var silences = await DetectSilencesAsync(audioPath, 0, totalSec, 0.3, ct);
        var (begin, end) = SpeechBounds(silences, totalSec);
        return SplitAtPauses(silences, begin, end, referenceDurationsSec, Math.Max(1, ayahCount));
    }

    public async Task<IReadOnlyList<(double BeginSec, double DurationSec)>> DetectPhraseSegmentsAsync(
        string audioPath,
        double ayahStartSec,
        double ayahDurationSec,
        IReadOnlyList<double> phraseWeights,
        CancellationToken ct = default)
    {
        var silences = await DetectSilencesAsync(audioPath, ayahStartSec, ayahDurationSec, 0.15, ct);
        return SplitAtPauses(silences, ayahStartSec, ayahStartSec + ayahDurationSec, phraseWeights, Math.Max(1, phraseWeights.Count));
    }

    /// <summary>
    /// A file that is silent throughout gives the whole file.
    /// </summary>
    public async Task<(double BeginSec, double DurationSec)> DetectSilenceBoundariesAsync(string audioPath, CancellationToken ct = default)
    {
        var totalSec = await ProbeDurationAsync(audioPath, ct);
        var (begin, end) = SpeechBounds(await DetectSilencesAsync(audioPath, 0, totalSec, 0.3, ct), totalSec);
        return (begin, totalSec - end);
    }

    /// <summary>
    /// Lays the full-frame PNG over the first durationSec seconds, re-encoding the picture at the
    /// input's bitrate and copying the sound.
    /// </summary>
    public async Task AddSocialOverlayAsync(string inputPath, string outputPath, string overlayPngPath, int durationSec, CancellationToken ct)
    {
        var probe = await FFProbe.AnalyseAsync(inputPath, cancellationToken: ct);
        var video = probe.PrimaryVideoStream ?? throw new InvalidOperationException($"No video stream in {inputPath}.");
        var kbps = video.BitRate > 0 ? (int)(video.BitRate / 1000) : 2500;
        var encoder = await GetVideoEncoderNameAsync(ct);

        var filter = $"[1:v]scale={video.Width}:{video.Height},format=rgba[social];" +
                     $"[0:v][social]overlay=0:0:enable='between(t,0,{durationSec})',format=yuv420p[v]";
        var args = new List<string> { "-i", inputPath, "-i", overlayPngPath, "-filter_complex", filter, "-map", "[v]", "-map", "0:a?" };
        args.AddRange(VideoCodecArgs(encoder, kbps, fast: false));
        args.AddRange(["-c:a", "copy", "-movflags", "+faststart", "-f", "mp4", outputPath]);
        await RunFfmpegAsync(args, ct);
    }

    /// <summary>
    /// Crops to a 1080x1920 portrait at 30 fps without sound, the frame every render crops to
    /// anyway.
    /// </summary>
    public async Task OptimizeBackgroundAsync(string rawPath, string outputPath, CancellationToken ct)
    {
        var encoder = await GetVideoEncoderNameAsync(ct);
        var args = new List<string> { "-i", rawPath, "-an", "-vf", $"{CoverFilter(1080, 1920)},fps={Fps}" };
        args.AddRange(encoder == "libx264"
            ? ["-c:v", "libx264", "-preset", "veryfast", "-crf", "23", "-pix_fmt", "yuv420p"]
            : VideoCodecArgs(encoder, 4000, fast: false));
        args.AddRange(["-movflags", "+faststart", "-f", "mp4", outputPath]);
        await RunFfmpegAsync(args, ct);
    }

    /// <summary>
    /// Scales the photo to just cover 1080x1920 without cropping, so pan and zoom keep their
    /// margin, and stores it as JPEG whatever the source format.
    /// </summary>
    public Task OptimizeBackgroundPhotoAsync(string rawPath, string outputPath, CancellationToken ct)
        => RunFfmpegAsync(
        [
            "-i", rawPath, "-vf", "scale=1080:1920:force_original_aspect_ratio=increase:force_divisible_by=2",
            "-frames:v", "1", "-q:v", "3", "-f", "mjpeg", outputPath
        ], ct);

    /// <summary>
    /// Crops away fully transparent rows and columns and stores the logo as PNG; an image with no
    /// transparent border (or none visible at all) is stored whole.
    /// </summary>
    public async Task TrimWatermarkPaddingAsync(string rawPath, string outputPath, CancellationToken ct)
    {
        using var bitmap = SKBitmap.Decode(rawPath)
            ?? throw new InvalidOperationException($"Watermark image could not be read: {Path.GetFileName(rawPath)}");

        int left = bitmap.Width, top = bitmap.Height, right = -1, bottom = -1;
        for (var y = 0; y < bitmap.Height; y++)
        for (var x = 0; x < bitmap.Width; x++)
        {
            if (bitmap.GetPixel(x, y).Alpha == 0) continue;
            left = Math.Min(left, x);
            right = Math.Max(right, x);
            top = Math.Min(top, y);
            bottom = Math.Max(bottom, y);
        }
        var bounds = right < 0
            ? new SKRectI(0, 0, bitmap.Width, bitmap.Height)
            : new SKRectI(left, top, right + 1, bottom + 1);

        using var image = SKImage.FromBitmap(bitmap);
        using var cropped = image.Subset(bounds);
        using var png = cropped.Encode(SKEncodedImageFormat.Png, 100);
        await File.WriteAllBytesAsync(outputPath, png.ToArray(), ct);
    }

    // ── Compose ─────────────────────────────────────────────────────────────

    private async Task ComposeCoreAsync(TimedVideoComposition c, double backgroundOffsetSec, CancellationToken ct)
    {
        var encoder = await GetVideoEncoderNameAsync(ct);
        var audioSec = await ProbeDurationAsync(c.AudioPath, ct);
        var totalSec = audioSec + EndScreenSec(c);
        _logger.LogInformation("Composing {Output}: {Overlays} overlays, {Seconds:F2}s with {Encoder}",
            c.OutputPath, c.Overlays.Count, totalSec, encoder);

        var workDir = CreateWorkDir();
        try
        {
            var args = await BuildRenderArgsAsync(c, backgroundOffsetSec, audioSec, null, encoder, workDir, ct);
            args.AddRange(["-map", "1:a:0"]);
            // apad lets the end screen run past the recitation in silence; -t ends both streams.
            if (EndScreenSec(c) > 0)
                args.AddRange(["-af", "apad"]);
            args.AddRange(["-c:a", "aac", "-b:a", "192k", "-t", Format(totalSec), "-movflags", "+faststart", "-f", "mp4", c.OutputPath]);
            await RunFfmpegAsync(args, ct);
        }
        finally
        {
            TryDeleteDirectory(workDir);
        }
    }

    /// <summary>
    /// Inputs, filter graph and video codec options for a render; the caller adds the sound and
    /// the output. Input 0 is the background and, for a full render, input 1 the audio. A window
    /// renders only that part of the timeline, and overlays outside it are left out.
    /// </summary>
    private async Task<List<string>> BuildRenderArgsAsync(
        TimedVideoComposition c,
        double backgroundOffsetSec,
        double audioSec,
        (double Start, double End)? window,
        string encoder,
        string workDir,
        CancellationToken ct)
    {
        var (w, h) = EvenSize(c);
        var endScreenSec = EndScreenSec(c);
        var totalSec = audioSec + endScreenSec;
        var args = new List<string>();
        var filter = new StringBuilder();

        if (IsImage(c.BackgroundPath))
        {
            args.AddRange(["-i", c.BackgroundPath]);
            filter.Append($"[0:v]{PhotoMotionFilter(c.PhotoMotion, w, h, totalSec)}");
        }
        else
        {
            var source = c.BackgroundPath;
            var stretch = string.Empty;
            var loop = false;
            var clipSec = await ProbeDurationAsync(c.BackgroundPath, ct) - backgroundOffsetSec;
            if (clipSec > 0 && clipSec < totalSec)
            {
                if (c.LoopStyle == BackgroundLoopStyle.Retime)
                {
                    stretch = $"*{Format(totalSec / clipSec)}";
                }
                else
                {
                    source = await BuildLoopClipAsync(c, backgroundOffsetSec, clipSec, w, h, encoder, workDir, ct);
                    backgroundOffsetSec = 0;
                    loop = true;
                }
            }
            if (backgroundOffsetSec > 0) args.AddRange(["-ss", Format(backgroundOffsetSec)]);
            if (loop) args.AddRange(["-stream_loop", "-1"]);
            args.AddRange(["-i", source]);
            filter.Append($"[0:v]setpts=(PTS-STARTPTS){stretch},{CoverFilter(w, h)},fps={Fps}");
        }
        filter.Append(",format=yuv420p[v0]");

        if (window is null)
            args.AddRange(["-i", c.AudioPath]);

        var label = "v0";
        var count = 0;
        void AddOverlay(string[] input, string prepare, string position, string enable)
        {
            var index = args.Count(a => a == "-i");
            args.AddRange(input);
            count++;
            filter.Append($";[{index}:v]{prepare}[o{count}];[{label}][o{count}]overlay={position}{enable}[v{count}]");
            label = $"v{count}";
        }
        void AddTimedOverlay(string? path, string prepare, string position, double start, double end)
        {
            if (string.IsNullOrWhiteSpace(path) || (window is { } win && (start >= win.End || end <= win.Start)))
                return;
            AddOverlay(["-i", path], prepare, position, $":enable='between(t,{Format(start)},{Format(end)})'");
        }

        var fullFrame = $"scale={w}:{h},format=rgba";
        AddTimedOverlay(c.BackdropOverlayPngPath, fullFrame, "0:0", 0, audioSec);

        // The timed overlays go in as a few image sequences, each holding overlays whose windows
        // do not overlap, rather than one input apiece: every input keeps its decoded frame in
        // memory, and a karaoke render has hundreds of full-frame PNGs.
        var lanes = new List<List<TimedOverlay>>();
        foreach (var overlay in c.Overlays
                     .Where(o => !string.IsNullOrWhiteSpace(o.OverlayPngPath) && o.DurationSec > 0
                                 && (window is not { } win || (o.StartSec < win.End && o.StartSec + o.DurationSec > win.Start)))
                     .OrderBy(o => o.StartSec))
        {
            var lane = lanes.FirstOrDefault(l => l[^1].StartSec + l[^1].DurationSec <= overlay.StartSec + 0.0005);
            if (lane is null)
                lanes.Add(lane = []);
            lane.Add(overlay);
        }
        for (var i = 0; i < lanes.Count; i++)
        {
            // With -reinit_filter 0 a PNG of another size or format is absorbed by the scale
            // filter instead of rebuilding the whole graph mid-render.
            AddOverlay(["-reinit_filter", "0", "-f", "concat", "-safe", "0", "-i", WriteOverlayLane(lanes[i], w, h, workDir, i)],
                fullFrame, "0:0", string.Empty);
        }

        var socialSec = Math.Min(c.SocialOverlayDurationSec, audioSec);
        AddTimedOverlay(c.ReciterOverlayPngPath, fullFrame, "0:0", 0, socialSec);
        var (socialStart, socialEnd) = c.SocialBarTiming switch
        {
            "End"  => (audioSec - socialSec, audioSec),
            "Full" => (0d, audioSec),
            _      => (0d, socialSec),
        };
        AddTimedOverlay(c.SocialOverlayPngPath, fullFrame, "0:0", socialStart, socialEnd);

        // The logo fits a box a fifth of the frame width, a fortieth of the width from the edges.
        var box = w / 5;
        AddTimedOverlay(c.WatermarkPath,
            $"scale={box}:{box}:force_original_aspect_ratio=decrease,format=rgba",
            WatermarkPositionExpr(c.WatermarkPosition, w / 40),
            0, audioSec);

        // The end screen starts when the recitation ends; a clip's last frame holds to the end.
        if (endScreenSec > 0)
            AddTimedOverlay(c.EndScreenPath,
                $"setpts=PTS-STARTPTS+{Format(audioSec)}/TB,scale={w}:{h}:force_original_aspect_ratio=decrease," +
                $"pad={w}:{h}:(ow-iw)/2:(oh-ih)/2,setsar=1,format=rgba",
                "0:0", audioSec, totalSec + 1);

        filter.Append($";[{label}]format=yuv420p");
        if (window is { } part)
        {
            // Half a frame early on both ends, so each boundary frame falls on exactly one side.
            var half = 0.5 / Fps;
            filter.Append($",trim=start={Format(part.Start - half)}:end={Format(part.End - half)},setpts=PTS-STARTPTS");
        }
        filter.Append("[vout]");

        args.AddRange(["-filter_complex", filter.ToString(), "-map", "[vout]"]);
        args.AddRange(VideoCodecArgs(encoder, c.VideoBitrateKbps, c.FastDraft));
        return args;
    }

    /// <summary>
    /// Makes a clip that loops without a jump: Crossfade blends its last second into its start,
    /// Boomerang plays it forward then backward.
    /// </summary>
    private async Task<string> BuildLoopClipAsync(
        TimedVideoComposition c, double offsetSec, double clipSec, int w, int h, string encoder, string workDir, CancellationToken ct)
    {
        var codec = VideoCodecArgs(encoder, c.VideoBitrateKbps * 3, c.FastDraft).ToList();
        var prepare = $"setpts=PTS-STARTPTS,{CoverFilter(w, h)},fps={Fps},format=yuv420p";
        var loopPath = Path.Combine(workDir, "background_loop.mp4");
        if (c.LoopStyle == BackgroundLoopStyle.Crossfade)
        {
            var fade = Math.Min(1.0, clipSec / 4);
            var filter = $"[0:v]{prepare},split[a][b];" +
                         $"[a]trim=start={Format(fade)},setpts=PTS-STARTPTS[body];[b]trim=end={Format(fade)},setpts=PTS-STARTPTS[head];" +
                         $"[body][head]xfade=transition=fade:duration={Format(fade)}:offset={Format(clipSec - 2 * fade)}[out]";
            await RunFfmpegAsync(
                ["-ss", Format(offsetSec), "-i", c.BackgroundPath, "-filter_complex", filter, "-map", "[out]", "-an", .. codec, "-f", "mp4", loopPath], ct);
            return loopPath;
        }

        var forward = Path.Combine(workDir, "loop_forward.mp4");
        await RunFfmpegAsync(
            ["-ss", Format(offsetSec), "-t", Format(clipSec), "-i", c.BackgroundPath, "-vf", prepare, "-an", .. codec, "-f", "mp4", forward], ct);
        // The reverse filter holds every frame it reverses, gigabytes for a whole full-size clip,
        // so the backward half is made a second at a time, last second first.
        var pieces = new List<string> { forward };
        for (var second = (int)Math.Ceiling(clipSec) - 1; second >= 0; second--)
        {
            var piece = Path.Combine(workDir, $"loop_reverse{second}.mp4");
            await RunFfmpegAsync(
                ["-ss", second.ToString(CultureInfo.InvariantCulture), "-t", "1", "-i", forward, "-vf", "reverse", .. codec, "-f", "mp4", piece], ct);
            pieces.Add(piece);
        }
        await RunFfmpegAsync(
            ["-f", "concat", "-safe", "0", "-i", WriteConcatList(pieces, workDir, "loop.txt"), "-c", "copy", "-f", "mp4", loopPath], ct);
        return loopPath;
    }

    /// <summary>
    /// One still becomes totalSec of frames: zoom from 1 to 1.15 (or back), a left-to-right pan
    /// at 1.15, or none. The still is scaled to twice the frame first so the motion stays smooth.
    /// </summary>
    private static string PhotoMotionFilter(PhotoMotion motion, int w, int h, double totalSec)
    {
        var frames = (int)Math.Ceiling(totalSec * Fps) + 1;
        var (zoom, x, y) = motion switch
        {
            PhotoMotion.ZoomIn  => ($"1+0.15*on/{frames}", "(iw-iw/zoom)/2", "(ih-ih/zoom)/2"),
            PhotoMotion.ZoomOut => ($"1.15-0.15*on/{frames}", "(iw-iw/zoom)/2", "(ih-ih/zoom)/2"),
            PhotoMotion.Pan     => ("1.15", $"(iw-iw/zoom)*on/{frames}", "(ih-ih/zoom)/2"),
            _                   => ("1", "0", "0"),
        };
        return $"{CoverFilter(w * 2, h * 2)},zoompan=z='{zoom}':x='{x}':y='{y}':d={frames}:s={w}x{h}:fps={Fps},setsar=1";
    }

    /// <summary>
    /// Column and row of the 3x3 grid (reading order, 0..8) as overlay x:y expressions.
    /// </summary>
    private static string WatermarkPositionExpr(WatermarkPosition position, int margin)
    {
        var index = (int)position is >= 0 and <= 8 ? (int)position : (int)WatermarkPosition.BottomRight;
        var x = (index % 3) switch
        {
            0 => $"{margin}",
            1 => "(main_w-overlay_w)/2",
            _ => $"main_w-overlay_w-{margin}",
        };
        var y = (index / 3) switch
        {
            0 => $"{margin}",
            1 => "(main_h-overlay_h)/2",
            _ => $"main_h-overlay_h-{margin}",
        };
        return $"{x}:{y}";
    }

    private static IEnumerable<string> VideoCodecArgs(string encoder, int bitrateKbps, bool fast)
    {
        var kbps = bitrateKbps > 0 ? bitrateKbps : 2500;
        var args = new List<string> { "-c:v", encoder };
        if (encoder == "libx264")
            args.AddRange(["-preset", fast ? "ultrafast" : "veryfast"]);
        args.AddRange(
        [
            "-b:v", $"{kbps}k", "-maxrate", $"{kbps * 3 / 2}k", "-bufsize", $"{kbps * 2}k",
            "-g", GopFrames.ToString(CultureInfo.InvariantCulture), "-pix_fmt", "yuv420p"
        ]);
        return args;
    }

    private static string CoverFilter(int w, int h)
        => $"scale={w}:{h}:force_original_aspect_ratio=increase,crop={w}:{h},setsar=1";

    private static (int Width, int Height) EvenSize(TimedVideoComposition c)
        => (Math.Max(2, c.Width / 2 * 2), Math.Max(2, c.Height / 2 * 2));

    private static double EndScreenSec(TimedVideoComposition c)
        => !string.IsNullOrWhiteSpace(c.EndScreenPath) && File.Exists(c.EndScreenPath)
            ? Math.Max(0, c.EndScreenDurationSec)
            : 0;

    private static bool IsImage(string path)
        => ImageExtensions.Contains(Path.GetExtension(path).ToLowerInvariant());

    // ── Silence detection ───────────────────────────────────────────────────

    /// <summary>
    /// Pauses found by ffmpeg's silencedetect in [startSec, startSec + durationSec], in file time.
    /// </summary>
    private async Task<List<(double Start, double End)>> DetectSilencesAsync(
        string audioPath, double startSec, double durationSec, double minSilenceSec, CancellationToken ct)
    {
        var log = await RunFfmpegAsync(
        [
            "-ss", Format(startSec), "-t", Format(durationSec), "-i", audioPath, "-map", "0:a:0",
            "-af", $"silencedetect=n={SilenceThreshold}:d={Format(minSilenceSec)}", "-f", "null", "-"
        ], ct);

        var silences = new List<(double Start, double End)>();
        double? open = null;
        foreach (Match m in SilenceLogRegex().Matches(log))
        {
            var value = double.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture);
            if (m.Groups[1].Value == "start")
                open = value;
            else if (open is { } s)
            {
                silences.Add((startSec + Math.Max(0, s), startSec + value));
                open = null;
            }
        }
        // A pause still open at the end runs to the end of the span.
        if (open is { } last)
            silences.Add((startSec + Math.Max(0, last), startSec + durationSec));
        return silences;
    }

    private static (double Begin, double End) SpeechBounds(IReadOnlyList<(double Start, double End)> silences, double totalSec)
    {
        const double edge = 0.05;
        var begin = silences.Where(s => s.Start <= edge).Select(s => s.End).DefaultIfEmpty(0).Max();
        var end = silences.Where(s => s.End >= totalSec - edge).Select(s => s.Start).DefaultIfEmpty(totalSec).Min();
        return begin < end ? (begin, end) : (0, totalSec);
    }

    /// <summary>
    /// Splits [begin, end] into count contiguous parts sized by weights (equal when the weights do
    /// not fit), moving each cut to the middle of the nearest pause within half of the shorter
    /// part beside it.
    /// </summary>
    private static List<(double BeginSec, double DurationSec)> SplitAtPauses(
        IReadOnlyList<(double Start, double End)> silences, double begin, double end, IReadOnlyList<double>? weights, int count)
    {
        var w = weights is not null && weights.Count == count && weights.All(x => x > 0)
            ? weights
            : Enumerable.Repeat(1d, count).ToList();
        var weightSum = w.Sum();
        var span = end - begin;
        var pauses = silences
            .Where(s => s.Start > begin && s.End < end)
            .Select(s => (s.Start + s.End) / 2)
            .ToList();

        var cuts = new List<double> { begin };
        var acc = 0d;
        for (var i = 0; i < count - 1; i++)
        {
            acc += w[i];
            var expected = begin + span * acc / weightSum;
            var tolerance = span * Math.Min(w[i], w[i + 1]) / weightSum / 2;
            var previous = cuts[^1];
            cuts.Add(pauses
                .Where(p => p > previous && Math.Abs(p - expected) <= tolerance)
                .OrderBy(p => Math.Abs(p - expected))
                .DefaultIfEmpty(expected)
                .First());
        }
        cuts.Add(end);

        return Enumerable.Range(0, count).Select(i => (cuts[i], cuts[i + 1] - cuts[i])).ToList();
    }

    [GeneratedRegex(@"silence_(start|end): (-?[0-9.]+)")]
    private static partial Regex SilenceLogRegex();

    // ── Process helpers ─────────────────────────────────────────────────────

    private static async Task<double> ProbeDurationAsync(string path, CancellationToken ct)
        => (await FFProbe.AnalyseAsync(path, cancellationToken: ct)).Duration.TotalSeconds;

    private static Task<string> RunFfmpegAsync(IEnumerable<string> args, CancellationToken ct)
        => RunProcessAsync(GlobalFFOptions.GetFFMpegBinaryPath(), ["-hide_banner", "-nostdin", "-nostats", "-y", .. args], ct);

    /// <summary>
    /// Runs the binary and returns stdout followed by stderr (silencedetect reports on stderr).
    /// A nonzero exit throws with the end of stderr, where ffmpeg puts the actual error.
    /// </summary>
    private static async Task<string> RunProcessAsync(string fileName, IEnumerable<string> args, CancellationToken ct)
    {
        var psi = new ProcessStartInfo
        {
            FileName               = fileName,
            RedirectStandardOutput = true,
            RedirectStandardError  = true,
            UseShellExecute        = false,
            CreateNoWindow         = true,
        };
        foreach (var arg in args)
            psi.ArgumentList.Add(arg);

        using var proc = Process.Start(psi) ?? throw new InvalidOperationException($"{Path.GetFileName(fileName)} could not be started.");
        // Both pipes are drained while the process runs, so a full buffer cannot block it.
        var stdoutTask = proc.StandardOutput.ReadToEndAsync(CancellationToken.None);
        var stderrTask = proc.StandardError.ReadToEndAsync(CancellationToken.None);
        try
        {
            await proc.WaitForExitAsync(ct);
        }
        catch (OperationCanceledException)
        {
            try { proc.Kill(entireProcessTree: true); } catch (InvalidOperationException) { }
            throw;
        }

        var stdout = await stdoutTask;
        var stderr = await stderrTask;
        if (proc.ExitCode != 0)
        {
            var err = stderr.Trim();
            throw new InvalidOperationException(
                $"{Path.GetFileName(fileName)} failed (exit {proc.ExitCode}): {(err.Length > 600 ? err[^600..] : err)}");
        }
        return stdout + stderr;
    }

    private static string WriteConcatList(IEnumerable<string> paths, string workDir, string fileName = "concat.txt")
    {
        var listPath = Path.Combine(workDir, fileName);
        File.WriteAllLines(listPath, paths.Select(ConcatFileLine));
        return listPath;
    }

    /// <summary>
    /// An ffconcat script showing each overlay for its window, with a transparent frame in the
    /// gaps and after the last one (ffmpeg holds the last frame of a sequence).
    /// </summary>
    private static string WriteOverlayLane(IReadOnlyList<TimedOverlay> lane, int w, int h, string workDir, int index)
    {
        var blank = Path.Combine(workDir, "blank.png");
        if (!File.Exists(blank))
        {
            using var bitmap = new SKBitmap(w, h, SKColorType.Rgba8888, SKAlphaType.Unpremul);
            bitmap.Erase(SKColors.Transparent);
            using var png = bitmap.Encode(SKEncodedImageFormat.Png, 100);
            File.WriteAllBytes(blank, png.ToArray());
        }

        var lines = new List<string> { "ffconcat version 1.0" };
        var time = 0d;
        foreach (var overlay in lane)
        {
            var start = Math.Max(time, overlay.StartSec);
            if (start > time)
                lines.AddRange([ConcatFileLine(blank), $"duration {Format(start - time)}"]);
            time = overlay.StartSec + overlay.DurationSec;
            lines.AddRange([ConcatFileLine(overlay.OverlayPngPath), $"duration {Format(time - start)}"]);
        }
        lines.Add(ConcatFileLine(blank));

        var lanePath = Path.Combine(workDir, $"overlays{index}.txt");
        File.WriteAllLines(lanePath, lines);
        return lanePath;
    }

    private static string ConcatFileLine(string path)
        => $"file '{Path.GetFullPath(path).Replace("'", @"'\''")}'";

    private static string CreateWorkDir()
        => Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "cyredex-ffmpeg", Guid.NewGuid().ToString("N"))).FullName;

    private void TryDeleteDirectory(string dir)
    {
        try { Directory.Delete(dir, recursive: true); }
        catch (Exception ex) { _logger.LogWarning(ex, "Could not delete temp dir {Dir}", dir); }
    }

    private static string Format(double value)
        => value.ToString("0.######", CultureInfo.InvariantCulture);
}
