/*
 * Contract for reading an audio file's duration and its peak values.
 */
using Cyredex.Application.DTOs;

namespace Cyredex.Application.Interfaces;

public interface IWaveformPeaksService
{
    Task<WaveformPeaks> GetPeaksAsync(string audioFilePath, CancellationToken ct);
}
