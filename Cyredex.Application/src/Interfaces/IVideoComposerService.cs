/*
 * Contract for the media steps behind a video: composing plain or timed-overlay videos, joining
 * audio and video files, extracting audio or a slice of it, making silent audio, and finding ayah,
 * phrase and silence timing. It also adds a social overlay and prepares background clips and
 * photos. Timing results are begin and duration pairs in seconds, and the methods that return a
 * string all take an output path.
 */
using Cyredex.Application.DTOs;

namespace Cyredex.Application.Interfaces;

public interface IVideoComposerService
{
    Task ComposeAsync(VideoComposition composition, CancellationToken ct);
    Task ComposeTimedOverlaysAsync(TimedVideoComposition composition, CancellationToken ct);

    /// <summary>
    /// Takes the earlier render, the indices of the overlays that changed and an optional encoder
    /// name; the boolean result tells the caller whether the patch was made.
    /// </summary>
    Task<bool> TryPatchTimedOverlaysAsync(
        TimedVideoComposition composition,
        string previousVideoPath,
        IReadOnlyList<int> changedOverlayIndices,
        string? videoEncoder,
        CancellationToken ct);

    Task<string> GetVideoEncoderNameAsync(CancellationToken ct);
    Task<string> ConcatAudioAsync(IReadOnlyList<string> audioPaths, string outputPath, CancellationToken ct = default);
    Task<string> GenerateSilentAudioAsync(double durationSec, string outputPath, CancellationToken ct = default);
    Task<string> ConcatVideosAsync(IReadOnlyList<string> videoPaths, string outputPath, CancellationToken ct);
    Task<string> ExtractAudioAsync(string inputPath, string outputPath, CancellationToken ct = default);
    Task<string> ExtractAudioSegmentAsync(string inputPath, string outputPath, double startSec, double durationSec, CancellationToken ct = default);
    /// <summary>
    /// Given the expected ayah count and one list of reference durations in seconds, returns begin
    /// and duration pairs for the ayahs found in the audio.
    /// </summary>
    Task<IReadOnlyList<(double BeginSec, double DurationSec)>> DetectAyahSegmentsAsync(
        string audioPath,
        int ayahCount,
        IReadOnlyList<double> referenceDurationsSec,
        CancellationToken ct = default);
    /// <summary>
    /// Works inside one ayah's span, given by its start and duration in seconds, and returns begin
    /// and duration pairs for the phrases guided by the weight list.
    /// </summary>
    Task<IReadOnlyList<(double BeginSec, double DurationSec)>> DetectPhraseSegmentsAsync(
        string audioPath,
        double ayahStartSec,
        double ayahDurationSec,
        IReadOnlyList<double> phraseWeights,
        CancellationToken ct = default);
    /// <summary>
    /// Gives the silence at the start and the silence at the end of the audio, in seconds: the
    /// review editor trims both.
    /// </summary>
    Task<(double BeginSec, double DurationSec)> DetectSilenceBoundariesAsync(string audioPath, CancellationToken ct = default);
    Task AddSocialOverlayAsync(string inputPath, string outputPath, string overlayPngPath, int durationSec, CancellationToken ct);
    Task OptimizeBackgroundAsync(string rawPath, string outputPath, CancellationToken ct);
    Task OptimizeBackgroundPhotoAsync(string rawPath, string outputPath, CancellationToken ct);
    Task TrimWatermarkPaddingAsync(string rawPath, string outputPath, CancellationToken ct);
}
