/*
 * Turns an audio or video file into Arabic words with start and end times, using a local Whisper
 * model with token timestamps and the language fixed to Arabic. Unlike the caption path,
 * TranscribeWordsAsync does not load the model, so EnsureReadyAsync must have succeeded first or
 * the call throws. Audio goes through ffmpeg to in-memory 16 kHz mono WAV, and Whisper yields
 * segments of tokens. A local Flush helper stitches those tokens into words, sharing the text
 * buffer and the start and end times with the token loop.
 */
using System.Runtime.InteropServices;
using System.Text;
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
/// Local, free Arabic speech-to-text for hook alignment via Whisper.net (ggml models,
/// downloaded on first use to <c>models/whisper</c>). Audio/video is converted to
/// 16 kHz mono WAV with FFmpeg, then transcribed with token timestamps and forced
/// Arabic (<c>language: "ar"</c>) — only the TIMINGS of known phrases are needed here.
/// </summary>
public sealed class WhisperTranscriptionService : ITranscriptionService, IAsyncDisposable
{
    private readonly string _modelPath;
    private readonly GgmlType _modelType;
    private readonly ILogger<WhisperTranscriptionService> _logger;
    private WhisperFactory? _factory;
    private bool _available;
    private readonly SemaphoreSlim _initLock = new(1, 1);

    public WhisperTranscriptionService(
        IConfiguration configuration,
        IHostEnvironment env,
        ILogger<WhisperTranscriptionService> logger)
    {
        _logger = logger;
        // Only Whisper:ModelType is read. Directory and file naming match the caption service, so
        // when both resolve the same type name they share one model file.
        var typeName = configuration["Whisper:ModelType"] ?? "Base";
        _modelType = typeName switch
        {
            "Tiny" => GgmlType.Tiny,
            "Small" => GgmlType.Small,
            "Medium" => GgmlType.Medium,
            "Large" => GgmlType.LargeV3,
            _ => GgmlType.Base,
        };
        var dir = Path.Combine(env.ContentRootPath, configuration["Whisper:ModelDirectory"] ?? "models/whisper");
        Directory.CreateDirectory(dir);
        _modelPath = Path.Combine(dir, $"ggml-{typeName.ToLowerInvariant()}.bin");
    }

    public bool IsAvailable => _available;

    /// <summary>
    /// Uses double-checked initialization under _initLock. Failures are logged and leave
    /// IsAvailable false instead of throwing, so a later call retries.
    /// </summary>
    public async Task EnsureReadyAsync(CancellationToken ct = default)
    {
        if (_available)
            return;

        await _initLock.WaitAsync(ct);
        try
        {
            if (_available)
                return;

            if (!File.Exists(_modelPath))
            {
                _logger.LogInformation(
                    "Whisper: model file not found at {Path}. Downloading {Type}…",
                    _modelPath, _modelType);
                await using var stream = await WhisperGgmlDownloader.Default.GetGgmlModelAsync(_modelType, cancellationToken: ct);
                await using var fs = File.Create(_modelPath);
                await stream.CopyToAsync(fs, ct);
                // Reports the size in whole megabytes, truncated.
                _logger.LogInformation("Whisper: model downloaded ({Mb} MB)", new FileInfo(_modelPath).Length / (1024 * 1024));
            }

            _factory = WhisperFactory.FromPath(_modelPath);
            _available = true;
            _logger.LogInformation("Whisper: model loaded from {Path}", _modelPath);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Whisper: could not load model — phrase-based fallback will be used.");
            _available = false;
        }
        finally
        {
            _initLock.Release();
        }
    }

    /// <summary>
    /// Transcribes <paramref name="audioPath"/> (any FFmpeg-readable audio or video)
    /// into Arabic words with start/end timestamps in seconds.
    /// </summary>
    public async Task<IReadOnlyList<TranscribedWord>> TranscribeWordsAsync(
        string audioPath,
        CancellationToken ct)
    {
        // There is no lazy load here, so calling before a successful EnsureReadyAsync throws.
        if (!_available || _factory is null)
            throw new InvalidOperationException("Whisper model is not ready.");

        var wavBytes = await ConvertToWavBytesAsync(audioPath, ct);

        using var processor = _factory.CreateBuilder()
            .WithLanguage("ar")
            .WithNoContext()
            .WithTokenTimestamps()
            .WithThreads(Environment.ProcessorCount)
            .Build();

        var words = new List<TranscribedWord>();
        var current = new StringBuilder();
        // Token times are treated as centiseconds and are divided by 100 when a word is flushed.
        double wordStartCs = 0, wordEndCs = 0;

        // Emits the buffered word and clears the buffer. Words with no character in U+0600–U+06FF,
        // such as Latin text or plain punctuation, are dropped.
        void Flush()
        {
            var text = current.ToString().Trim();
            current.Clear();
            if (text.Length > 0 && ContainsArabicLetter(text))
                words.Add(new TranscribedWord(wordStartCs / 100.0, wordEndCs / 100.0, text));
        }

        using var ms = new MemoryStream(wavBytes, writable: false);
        // The buffer is not flushed between segments, so a word continues into the next segment
        // when that segment's first token has no leading space.
        await foreach (var segment in processor.ProcessAsync(ms, ct))
        {
            if (segment.Tokens is null)
                continue;

            foreach (var token in segment.Tokens)
            {
                var text = token.Text;
                // Empty tokens and tokens starting with "[_" are skipped and never change the word
                // times.
                if (string.IsNullOrEmpty(text) || text.StartsWith("[_", StringComparison.Ordinal))
                    continue;

                // A leading space starts a new word: the previous word is flushed and the start
                // resets. A continuation token sets the start only when the buffer is empty, and
                // every kept token moves the end forward. For example, " X" 100–120, "Y" 120–150
                // and " Z" 160–180 (Arabic fragments) give "XY" at 1.00–1.50 and, at the final
                // Flush, "Z" at 1.60–1.80.
                if (text.StartsWith(' '))
                {
                    Flush();
                    wordStartCs = token.Start;
                }
                else if (current.Length == 0)
                {
                    wordStartCs = token.Start;
                }

                current.Append(text);
                wordEndCs = token.End;
            }
        }

        // Emits the last word, because no later space-led token exists to close it.
        Flush();
        _logger.LogInformation(
            "Whisper: {N} words transcribed from {File}", words.Count, Path.GetFileName(audioPath));
        return words;
    }

    /// <summary>
    /// The range is the whole Arabic Unicode block, which also includes Arabic punctuation and
    /// digits, so a token made only of those still counts.
    /// </summary>
    private static bool ContainsArabicLetter(string text)
    {
        foreach (var c in text)
            if (c is >= '\u0600' and <= '\u06FF')
                return true;
        return false;
    }

    /// <summary>16 kHz mono WAV bytes via ffmpeg stdout pipe.</summary>
    private static async Task<byte[]> ConvertToWavBytesAsync(string audioPath, CancellationToken ct)
    {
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
        // Stdout is copied while stderr is read, so neither redirected pipe can fill and block
        // ffmpeg.
        var copyTask = proc.StandardOutput.BaseStream.CopyToAsync(ms, ct);
        var stderr = await proc.StandardError.ReadToEndAsync(ct);
        await copyTask;
        await proc.WaitForExitAsync(ct);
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
