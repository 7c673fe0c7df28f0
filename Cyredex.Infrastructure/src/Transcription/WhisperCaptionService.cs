/*
 * Produces phrase-timed subtitle segments from an audio or video file using a local Whisper ggml
 * model. The model is downloaded if absent and loaded lazily by EnsureReadyAsync, which
 * TranscribeSegmentsAsync calls itself, so callers need no separate setup step. Input is converted
 * to 16 kHz mono WAV by an ffmpeg child process, and each recognized segment with non-blank text
 * becomes one SubtitleSegment. The factory and the _available flag are shared state written under
 * _initLock.
 */
using System.Runtime.InteropServices;
using Cyredex.Application.DTOs;
using Cyredex.Application.Interfaces;
using FFMpegCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Whisper.net;
using Whisper.net.Ggml;

namespace Cyredex.Infrastructure.Transcription;

/// <summary>
/// Speech-to-text for subtitle SYNC: each recognised phrase is timed to the voice so subtitles
/// show at the right moment.
///
/// Deliberately separate from WhisperTranscriptionService, which forces Arabic with token
/// timestamps for hook alignment. Any ggml model type works (Tiny/Base/Small/Medium/Large);
/// captions default to Base unless Whisper:CaptionModelType or Whisper:ModelType says otherwise.
/// </summary>
public sealed class WhisperCaptionService : ISpeechCaptionService, IAsyncDisposable
{
    private readonly string _modelPath;
    private readonly GgmlType _modelType;
    private readonly ILogger<WhisperCaptionService> _logger;
    private WhisperFactory? _factory;
    private bool _available;
    private readonly SemaphoreSlim _initLock = new(1, 1);

    public WhisperCaptionService(
        IConfiguration configuration,
        IHostEnvironment env,
        ILogger<WhisperCaptionService> logger)
    {
        _logger = logger;
        // CaptionModelType takes precedence over ModelType. Unrecognized names select Base, but
        // the file name still follows the configured string: "Foo" downloads Base into
        // ggml-foo.bin, and "Large" stores LargeV3 as ggml-large.bin.
        var typeName = configuration["Whisper:CaptionModelType"] ?? configuration["Whisper:ModelType"] ?? "Base";
        _modelType = typeName switch
        {
            "Tiny" => GgmlType.Tiny,
            "Small" => GgmlType.Small,
            "Medium" => GgmlType.Medium,
            "Large" => GgmlType.LargeV3,
            _ => GgmlType.Base,
        };
        var dir = Path.Combine(env.ContentRootPath, configuration["Whisper:ModelDirectory"] ?? "models/whisper");
        // The directory is created up front so a later download can write into it.
        Directory.CreateDirectory(dir);
        _modelPath = Path.Combine(dir, $"ggml-{typeName.ToLowerInvariant()}.bin");
    }

    public bool IsAvailable => _available;

    public async Task EnsureReadyAsync(CancellationToken ct = default)
    {
        // The flag is checked both before and inside the lock, so concurrent first callers load
        // the model only once.
        if (_available) return;
        await _initLock.WaitAsync(ct);
        try
        {
            if (_available) return;
            // An existing file is reused as is; only a missing file triggers the download.
            if (!File.Exists(_modelPath))
            {
                _logger.LogInformation(
                    "WhisperCaption: downloading {Type} model → {Path}", _modelType, _modelPath);
                await using var stream = await WhisperGgmlDownloader.Default.GetGgmlModelAsync(_modelType, cancellationToken: ct);
                await using var fs = File.Create(_modelPath);
                await stream.CopyToAsync(fs, ct);
            }

            _factory = WhisperFactory.FromPath(_modelPath);
            _available = true;
            _logger.LogInformation("WhisperCaption: model loaded from {Path}", _modelPath);
        }
        catch (Exception ex)
        {
            // Any failure, including cancellation inside the try, is logged and leaves the service
            // unavailable. The next call then retries from scratch instead of receiving an
            // exception here.
            _logger.LogWarning(ex, "WhisperCaption: could not load model.");
            _available = false;
        }
        finally
        {
            _initLock.Release();
        }
    }

    /// <summary>
    /// Phrase-level timestamped transcription of <paramref name="audioPath"/> in
    /// <paramref name="language"/> (ISO 639-1, or "auto" for detection; "sq" when empty).
    /// </summary>
    public async Task<IReadOnlyList<SubtitleSegment>> TranscribeSegmentsAsync(
        string audioPath, string language, CancellationToken ct)
    {
        // A failed load surfaces as the InvalidOperationException below, not as the original
        // error.
        await EnsureReadyAsync(ct);
        if (!_available || _factory is null)
            throw new InvalidOperationException("Whisper caption model is not ready.");

        var wavBytes = await ConvertToWavBytesAsync(audioPath, ct);
        var builder = _factory.CreateBuilder()
            .WithNoContext()
            .WithThreads(Environment.ProcessorCount);
        // "auto" in any casing turns on detection, and null or whitespace falls back to "sq". Any
        // other value is passed through unchanged.
        builder = string.Equals(language, "auto", StringComparison.OrdinalIgnoreCase)
            ? builder.WithLanguageDetection()
            : builder.WithLanguage(string.IsNullOrWhiteSpace(language) ? "sq" : language);

        using var processor = builder.Build();
        var segments = new List<SubtitleSegment>();
        using var ms = new MemoryStream(wavBytes, writable: false);
        await foreach (var seg in processor.ProcessAsync(ms, ct))
        {
            var text = (seg.Text ?? string.Empty).Trim();
            if (text.Length == 0) continue;
            // Whisper's TimeSpan bounds become fractional seconds.
            segments.Add(new SubtitleSegment(seg.Start.TotalSeconds, seg.End.TotalSeconds, text));
        }

        _logger.LogInformation("WhisperCaption: {N} segments from {File}", segments.Count, Path.GetFileName(audioPath));
        return segments;
    }

    /// <summary>16 kHz mono WAV bytes via ffmpeg stdout pipe.</summary>
    private static async Task<byte[]> ConvertToWavBytesAsync(string audioPath, CancellationToken ct)
    {
        // The ffmpeg path comes from FFMpegCore's configured binary folder, with .exe appended on
        // Windows.
        var binDir = GlobalFFOptions.Current.BinaryFolder;
        var ffmpeg = Path.Combine(binDir, OperatingSystem.IsWindows() ? "ffmpeg.exe" : "ffmpeg");
        var psi = new System.Diagnostics.ProcessStartInfo
        {
            FileName = ffmpeg,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            UseShellExecute = false,
            CreateNoWindow = true,
        };
        foreach (var arg in new[] { "-hide_banner", "-v", "error", "-i", audioPath, "-ar", "16000", "-ac", "1", "-f", "wav", "pipe:1" })
            psi.ArgumentList.Add(arg);
        using var proc = System.Diagnostics.Process.Start(psi)!;
        using var ms = new MemoryStream();
        // Stdout is drained concurrently while stderr is read to the end. Reading the two one
        // after the other could stall once the unread pipe's buffer fills.
        var copyTask = proc.StandardOutput.BaseStream.CopyToAsync(ms, ct);
        var stderr = await proc.StandardError.ReadToEndAsync(ct);
        await copyTask;
        await proc.WaitForExitAsync(ct);
        // A non-zero exit throws with ffmpeg's error text. Otherwise the entire WAV is held in
        // memory and returned.
        if (proc.ExitCode != 0)
            throw new InvalidOperationException($"FFmpeg WAV conversion failed: {stderr}");
        return ms.ToArray();
    }

    /// <summary>
    /// Releases the native factory and the init semaphore.
    /// </summary>
    public ValueTask DisposeAsync()
    {
        _factory?.Dispose();
        _factory = null;
        _initLock.Dispose();
        return ValueTask.CompletedTask;
    }
}
