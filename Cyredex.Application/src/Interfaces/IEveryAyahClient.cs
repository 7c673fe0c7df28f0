/*
 * Contract for resolving one ayah's audio path for a reciter; the result may be null.
 */
using Cyredex.Domain.Enums;

namespace Cyredex.Application.Interfaces;

public interface IEveryAyahClient
{
    Task<string?> GetAudioPathAsync(ReciterId reciterId, int surah, int ayah, CancellationToken ct = default);
}
