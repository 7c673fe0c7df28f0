/*
 * Contract for transcribing an audio file into words, with an availability flag and an awaitable
 * readiness step.
 */
using Cyredex.Application.DTOs;

namespace Cyredex.Application.Interfaces;

public interface ITranscriptionService
{
    bool IsAvailable { get; }

    Task EnsureReadyAsync(CancellationToken ct = default);

    Task<IReadOnlyList<TranscribedWord>> TranscribeWordsAsync(
        string audioPath,
        CancellationToken ct = default);
}
