/*
 * Contract returning word timings for a request as a dictionary from integer keys to ayah timings.
 */
using Cyredex.Application.DTOs;

namespace Cyredex.Application.Interfaces;

public interface IQuranTimingService
{
    Task<IReadOnlyDictionary<int, QuranAyahTiming>> GetWordTimingsAsync(
        QuranTimingRequest request, CancellationToken ct = default);
}
