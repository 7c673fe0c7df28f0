/*
 * Turns an audio file into a bounded array of normalized amplitude peaks and caches it as JSON
 * beside the file. GetPeaksAsync keys the cache on the file's last-write ticks. TryReadCacheAsync
 * returns a stored result only when that stamp matches. Otherwise ComputePeaksAsync has ffmpeg
 * decode the file to mono 32-bit float PCM and keeps the largest absolute sample in each bucket,
 * and WriteCacheAsync saves the result. Read and write failures on the cache file are logged and
 * swallowed, so a bad or unwritable sidecar only costs a recompute.
 */
using System.Text.Json;
using FFMpegCore;
using FFMpegCore.Pipes;
using Cyredex.Application.DTOs;
using Cyredex.Application.Interfaces;
using Microsoft.Extensions.Logging;

namespace Cyredex.Infrastructure.Rendering;

/// <summary>
/// Downsamples a rendered MP3 into normalized amplitude peaks. Peaks are
/// computed on demand and cached as a sidecar JSON next to the MP3,
/// invalidated by the MP3's last-write time.
/// </summary>
public sealed class WaveformPeaksService : IWaveformPeaksService
{
    // Low sample rate keeps the analysis pass cheap; amplitude peaks don't
    // need broadcast fidelity. Peaks target a fixed 20/sec bucket density,
    // clamped to a fixed range so long recordings stay bounded.
    private const int SampleRate = 8000;
    /// <summary>
    /// Bucket count examples: 60 s gives 1200; 5 s gives 100, raised to 200; 300 s gives 6000,
    /// capped at 2000.
    /// </summary>
    private const int PeaksPerSecond = 20;
    private const int MinBuckets = 200;
    private const int MaxBuckets = 2000;

    private readonly ILogger<WaveformPeaksService> _logger;

    public WaveformPeaksService(ILogger<WaveformPeaksService> logger)
    {
        _logger = logger;
    }

    public async Task<WaveformPeaks> GetPeaksAsync(string audioFilePath, CancellationToken ct)
    {
        if (!File.Exists(audioFilePath))
            throw new FileNotFoundException("Audio file not found for waveform peaks.", audioFilePath);

        // The stamp is read before decoding, so if the file is rewritten meanwhile, the cache
        // stores the older stamp and the next call recomputes.
        var stamp = File.GetLastWriteTimeUtc(audioFilePath).Ticks;
        var cachePath = audioFilePath + ".peaks.json";

        var cached = await TryReadCacheAsync(cachePath, stamp, ct);
        if (cached != null) return cached;

        var peaks = await ComputePeaksAsync(audioFilePath, ct);
        await WriteCacheAsync(cachePath, stamp, peaks, ct);
        return peaks;
    }

    private async Task<WaveformPeaks> ComputePeaksAsync(string audioFilePath, CancellationToken ct)
    {
        // Decode straight to raw f32le mono PCM via ffmpeg — no WAV header to
        // parse, and the whole pass streams through memory.
        using var pcm = new MemoryStream();
        var ok = await FFMpegArguments
            .FromFileInput(audioFilePath)
            .OutputToPipe(new StreamPipeSink(pcm), opts => opts
                .WithCustomArgument("-vn -ac 1")
                .WithAudioSamplingRate(SampleRate)
                .ForceFormat("f32le"))
            .CancellableThrough(ct)
            .ProcessAsynchronously();

        if (!ok)
            throw new InvalidOperationException("FFmpeg failed to extract PCM for waveform peaks: " + audioFilePath);

        var data = pcm.GetBuffer(); // backed by our own byte[]; [0, pcm.Length) is valid
        // Four bytes per float sample; integer division drops any trailing partial sample.
        var sampleCount = (int)pcm.Length / 4;
        if (sampleCount <= 0)
        {
            _logger.LogWarning("Waveform peaks: no audio samples decoded from {File}",
                Path.GetFileName(audioFilePath));
            return new WaveformPeaks(0, Array.Empty<float>());
        }

        var durationSec = sampleCount / (double)SampleRate;
        var buckets = Math.Clamp((int)Math.Round(durationSec * PeaksPerSecond), MinBuckets, MaxBuckets);
        // Keeps at least one sample per bucket, e.g. 150 decoded samples gives 150 buckets instead
        // of 200.
        buckets = Math.Min(buckets, sampleCount);

        var peaks = new float[buckets];
        var samplesPerBucket = sampleCount / (double)buckets;
        // The small floor stops a divide by zero when the audio is silent; all-zero peaks then
        // stay zero.
        var max = 1e-6f;
        for (var i = 0; i < buckets; i++)
        {
            // A fractional stride with truncation spreads the remainder. For example, 1000 samples
            // into 300 buckets gives spans 0–3, 3–6, 6–10, and the last end reaches sampleCount.
            var start = (int)(i * samplesPerBucket);
            var end = (int)((i + 1) * samplesPerBucket);
            if (end > sampleCount) end = sampleCount;

            var localMax = 0f;
            for (var s = start; s < end; s++)
            {
                // Offsets stay below sampleCount*4, so the unused tail capacity of GetBuffer is
                // never read.
                var v = MathF.Abs(BitConverter.ToSingle(data, s * 4));
                if (v > localMax) localMax = v;
            }

            peaks[i] = localMax;
            if (localMax > max) max = localMax;
        }

        // Normalize: 0 silent, 1 loudest.
        for (var i = 0; i < buckets; i++) peaks[i] /= max;

        _logger.LogInformation("Waveform peaks: {Buckets} buckets for {Dur:F1}s ({File})",
            buckets, durationSec, Path.GetFileName(audioFilePath));

        return new WaveformPeaks(Math.Round(durationSec, 3), peaks);
    }

    private async Task<WaveformPeaks?> TryReadCacheAsync(string cachePath, long stamp, CancellationToken ct)
    {
        if (!File.Exists(cachePath)) return null;
        try
        {
            await using var fs = File.OpenRead(cachePath);
            var entry = await JsonSerializer.DeserializeAsync<CacheEntry>(fs, cancellationToken: ct);
            // A stale stamp falls through to null, and the caller then overwrites this file.
            if (entry != null && entry.Stamp == stamp)
                return new WaveformPeaks(entry.DurationSec, entry.Peaks);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Waveform peaks cache unreadable, recomputing: {Cache}", cachePath);
        }
        return null;
    }

    private async Task WriteCacheAsync(string cachePath, long stamp, WaveformPeaks peaks, CancellationToken ct)
    {
        try
        {
            // File.Create truncates the old entry. A partial file left by a failed or cancelled
            // write is caught by the read path's catch and recomputed.
            await using var fs = File.Create(cachePath);
            await JsonSerializer.SerializeAsync(fs,
                new CacheEntry(stamp, peaks.DurationSec, peaks.Peaks.ToArray()), cancellationToken: ct);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Waveform peaks cache write failed: {Cache}", cachePath);
        }
    }

    private sealed record CacheEntry(long Stamp, double DurationSec, float[] Peaks);
}
