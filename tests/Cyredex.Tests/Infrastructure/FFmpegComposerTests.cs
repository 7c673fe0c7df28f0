/*
 * Drives FFmpegComposer with the real ffmpeg and ffprobe executables. Tiny inputs are generated
 * with ffmpeg's lavfi sources into a per-test temporary directory. Outputs are checked with
 * FFProbe, or by reading one averaged pixel from a frame. Lavfi and PixelAt both go through
 * RunFfmpeg, which fails the test with ffmpeg's error output on any non-zero exit.
 * ToneSilenceToneAsync builds a known 4-second track from the composer's own silence and concat
 * methods, so the silence and segmentation tests rely on those two methods as well.
 */
using System.Diagnostics;
using Cyredex.Application.DTOs;
using Cyredex.Domain.Enums;
using Cyredex.Infrastructure.Rendering;
using FFMpegCore;
using Microsoft.Extensions.Logging.Abstractions;

namespace Cyredex.Tests.Infrastructure;

/// <summary>
/// Runs the real ffmpeg on tiny lavfi-generated inputs.
/// </summary>
public class FFmpegComposerTests : IDisposable
{
    private readonly string _dir = Directory.CreateTempSubdirectory("composer-tests").FullName;
    /// <summary>
    /// Built with a null logger, so no logging setup is needed. Each test gets its own composer.
    /// </summary>
    private readonly FFmpegComposer _composer = new(NullLogger<FFmpegComposer>.Instance);

    public void Dispose() => Directory.Delete(_dir, recursive: true);

    [Fact]
    public async Task ComposeTimedOverlays_LoopsShortBackgroundToAudioLength_AtRequestedSize()
    {
        // The 1 s background is shorter than the 2.5 s audio, which forces the composer to loop
        // it.
        var background = await Lavfi("testsrc=size=320x240:rate=30:duration=1", "bg.mp4");
        var audio = await Lavfi("sine=frequency=440:duration=2.5", "audio.m4a");
        // A single half-transparent red RGBA frame serves as both the timed overlay and the
        // watermark.
        var overlay = await Lavfi("color=c=red@0.5:size=1080x1920,format=rgba", "overlay.png", "-frames:v", "1");
        var output = Path.Combine(_dir, "out.mp4");

        // The overlay shows from 0.5 s for 1 s. Boomerang looping and FastDraft are switched on,
        // and the output size is 180×320.
        await _composer.ComposeTimedOverlaysAsync(new TimedVideoComposition
        {
            BackgroundPath = background, AudioPath = audio, OutputPath = output,
            Overlays = [new TimedOverlay(overlay, 0.5, 1)], WatermarkPath = overlay,
            Width = 180, Height = 320, LoopStyle = BackgroundLoopStyle.Boomerang, FastDraft = true,
        }, CancellationToken.None);

        var info = await FFProbe.AnalyseAsync(output);
        Assert.Equal((180, 320), (info.PrimaryVideoStream!.Width, info.PrimaryVideoStream.Height));
        Assert.NotNull(info.PrimaryAudioStream);
        // The video length follows the 2.5 s audio, not the 1 s background, within 0.15 s.
        Assert.Equal(2.5, info.PrimaryVideoStream.Duration.TotalSeconds, 0.15);
    }

    [Fact]
    public async Task Compose_PhotoBackgroundWithEndScreen_RunsEndScreenPastTheAudio()
    {
        // A single frame saved as JPEG acts as a still-photo background.
        var photo = await Lavfi("testsrc=size=640x480", "photo.jpg", "-frames:v", "1");
        var endScreen = await Lavfi("color=c=blue:size=320x320", "end.png", "-frames:v", "1");
        var audio = await Lavfi("sine=frequency=440:duration=1.5", "audio.m4a");
        var output = Path.Combine(_dir, "out.mp4");

        // The odd width 181 is requested on purpose.
        await _composer.ComposeAsync(new VideoComposition
        {
            BackgroundPath = photo, AudioPath = audio, OutputPath = output,
            EndScreenPath = endScreen, EndScreenDurationSec = 1, Width = 181, Height = 320,
        }, CancellationToken.None);

        var info = await FFProbe.AnalyseAsync(output);
        // The width comes out as 180 because the composer makes odd dimensions even; H.264 in
        // 4:2:0 chroma needs even sizes.
        Assert.Equal((180, 320), (info.PrimaryVideoStream!.Width, info.PrimaryVideoStream.Height));
        // 1.5 s of audio plus the 1 s end screen gives 2.5 s. The audio stream also lasts 2.5 s,
        // so it is padded past its own end.
        Assert.Equal(2.5, info.PrimaryVideoStream.Duration.TotalSeconds, 0.15);
        Assert.Equal(2.5, info.PrimaryAudioStream!.Duration.TotalSeconds, 0.15);
    }

    [Fact]
    public async Task TryPatchTimedOverlays_ReplacesOnlyTheChangedOverlay()
    {
        // The background is a black 5 s clip, so any pixel without an overlay reads dark.
        var background = await Lavfi("color=c=black:size=320x240:rate=30:duration=5", "bg.mp4");
        var audio = await Lavfi("sine=frequency=440:duration=5", "audio.m4a");
        var red = await Lavfi("color=c=red:size=1080x1920", "red.png", "-frames:v", "1");
        var blue = await Lavfi("color=c=blue:size=1080x1920", "blue.png", "-frames:v", "1");
        var output = Path.Combine(_dir, "out.mp4");
        // Two full-frame red overlays are shown at 0–1 s and 3–4 s. TimedOverlay's second and
        // third arguments are the start and the duration.
        var composition = new TimedVideoComposition
        {
            BackgroundPath = background, AudioPath = audio, OutputPath = output,
            Overlays = [new TimedOverlay(red, 0, 1), new TimedOverlay(red, 3, 1)], Width = 180, Height = 320,
        };
        // A full compose runs first, so there is a file to patch.
        await _composer.ComposeTimedOverlaysAsync(composition, CancellationToken.None);

        // Only the second overlay turns blue, and the list [1] names that index as the changed
        // one. The rendered output doubles as the audio source, and the patch is written back to
        // the same path.
        var patched = await _composer.TryPatchTimedOverlaysAsync(
            composition with { AudioPath = output, Overlays = [new TimedOverlay(red, 0, 1), new TimedOverlay(blue, 3, 1)] },
            output, [1], null, CancellationToken.None);

        Assert.True(patched);
        var info = await FFProbe.AnalyseAsync(output);
        Assert.Equal(5, info.PrimaryVideoStream!.Duration.TotalSeconds, 0.15);
        Assert.NotNull(info.PrimaryAudioStream);
        // At 0.5 s the untouched red overlay remains, at 3.5 s the new blue one shows, and at 2.5
        // s the black background shows through. The thresholds leave room for compression.
        Assert.True(await PixelAt(output, 0.5) is [> 200, < 60, < 60]);
        Assert.True(await PixelAt(output, 3.5) is [< 60, < 60, > 200]);
        Assert.True(await PixelAt(output, 2.5) is [< 40, < 40, < 40]);
    }

    [Fact]
    public async Task ConcatAudio_JoinsPiecesEndToEnd()
    {
        var speech = await ToneSilenceToneAsync();

        // The five pieces 0.5 + 1 + 1 + 1 + 0.5 add up to 4.0 s.
        Assert.Equal(4.0, (await FFProbe.AnalyseAsync(speech)).Duration.TotalSeconds, 0.1);
    }

    [Fact]
    public async Task DetectSilenceBoundaries_GivesTheSilenceToTrimAtEachEnd()
    {
        // The leading and trailing silence are the two 0.5 s edge pieces.
        var (begin, trailing) = await _composer.DetectSilenceBoundariesAsync(await ToneSilenceToneAsync());

        Assert.Equal(0.5, begin, 0.1);
        Assert.Equal(0.5, trailing, 0.1);
    }

    [Fact]
    public async Task DetectAyahSegments_MovesTheWeightedCutIntoThePause()
    {
        // Weights 1.2 : 1 put the cut at 2.14 s; the pause between the tones is centred on 2.0 s.
        var segments = await _composer.DetectAyahSegmentsAsync(await ToneSilenceToneAsync(), 2, [1.2, 1]);

        // The 2.14 s cut comes from the 3 s span between the trimmed edges (0.5 to 3.5) split 1.2
        // : 1, which gives 0.5 + 3 × 1.2 / 2.2 ≈ 2.14. The gap runs from 1.5 to 2.5, and the
        // asserted cut is its centre, 2.0.
        Assert.Equal(2, segments.Count);
        Assert.Equal(0.5, segments[0].BeginSec, 0.1);
        Assert.Equal(1.5, segments[0].DurationSec, 0.1);
        // The second segment starts at the moved cut and ends at 3.5, where the trailing silence
        // begins.
        Assert.Equal(2.0, segments[1].BeginSec, 0.1);
        Assert.Equal(1.5, segments[1].DurationSec, 0.1);
    }

    /// <summary>0.5 s silence, 1 s tone, 1 s silence, 1 s tone, 0.5 s silence.</summary>
    private async Task<string> ToneSilenceToneAsync()
    {
        // The same tone file is used for both tones in the concat list.
        var tone = await Lavfi("sine=frequency=440:duration=1", "tone.m4a");
        var edge = await _composer.GenerateSilentAudioAsync(0.5, Path.Combine(_dir, "edge.m4a"));
        var gap = await _composer.GenerateSilentAudioAsync(1, Path.Combine(_dir, "gap.m4a"));
        // The edge silence is used at both ends, which makes the track symmetric.
        return await _composer.ConcatAudioAsync([edge, tone, gap, tone, edge], Path.Combine(_dir, "speech.m4a"));
    }

    /// <summary>
    /// Seeks to sec, decodes one frame and scales it to 1×1, so the three rgb24 bytes are the
    /// frame's average red, green and blue. The overlays here cover the whole frame.
    /// </summary>
    private async Task<byte[]> PixelAt(string video, double sec)
    {
        var rgb = Path.Combine(_dir, "pixel.rgb");
        // The invariant culture keeps the seek time as "0.5" under cultures that use a decimal
        // comma.
        await RunFfmpeg("-ss", sec.ToString(System.Globalization.CultureInfo.InvariantCulture), "-i", video,
            "-frames:v", "1", "-vf", "scale=1:1", "-pix_fmt", "rgb24", "-f", "rawvideo", rgb);
        return await File.ReadAllBytesAsync(rgb);
    }

    private async Task<string> Lavfi(string source, string fileName, params string[] outputArgs)
    {
        var path = Path.Combine(_dir, fileName);
        // Output arguments come after the input and before the path, so -frames:v 1 turns a lavfi
        // source into a single still.
        await RunFfmpeg(["-f", "lavfi", "-i", source, .. outputArgs, path]);
        return path;
    }

    private static async Task RunFfmpeg(params string[] args)
    {
        var psi = new ProcessStartInfo("ffmpeg") { RedirectStandardError = true };
        // -y lets reused names such as out.mp4 and pixel.rgb be overwritten, and -v error limits
        // stderr to real errors.
        foreach (var arg in (string[])["-y", "-v", "error", .. args])
            psi.ArgumentList.Add(arg);
        using var proc = Process.Start(psi)!;
        // Stderr is read to the end before waiting, so a full pipe buffer cannot stall ffmpeg.
        var err = await proc.StandardError.ReadToEndAsync();
        await proc.WaitForExitAsync();
        // On failure, ffmpeg's error output becomes the assertion message.
        Assert.True(proc.ExitCode == 0, err);
    }
}
