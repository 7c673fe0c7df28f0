/*
 * Contract for getting a verse by surah, ayah and edition; the result may be null.
 */
using Cyredex.Domain.Entities;

namespace Cyredex.Application.Interfaces;

public interface IVerseCacheService
{
    Task<Verse?> GetVerseAsync(int surah, int ayah, string edition, CancellationToken ct = default);
}
