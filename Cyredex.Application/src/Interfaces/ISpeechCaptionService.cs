/*
 * Contract for turning an audio file into subtitle segments in a given language. It exposes an
 * availability flag and an awaitable readiness step.
 */
using Cyredex.Application.DTOs;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Cyredex.Application.Interfaces;

public interface ISpeechCaptionService
{
    bool IsAvailable { get; }

    Task EnsureReadyAsync(CancellationToken ct = default);

    Task<IReadOnlyList<SubtitleSegment>> TranscribeSegmentsAsync(
        string audioPath,
        string language,
        CancellationToken ct = default);
}
