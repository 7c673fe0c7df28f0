/*
 * Contract for fetching all verses of a surah, with an optional translation id.
 */
using Cyredex.Application.DTOs;

namespace Cyredex.Application.Interfaces;

public interface IQuranComVerseClient
{
    Task<IReadOnlyList<QuranComVerseDto>> GetSurahAsync(
        int surah, int? translationId, CancellationToken ct);
}
