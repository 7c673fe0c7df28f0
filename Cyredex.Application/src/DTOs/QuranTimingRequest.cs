using Cyredex.Domain.Enums;

namespace Cyredex.Application.DTOs;

/// <summary>
/// The parameters used when asking for verse timestamps: a reciter, a surah,
/// and the range of verses from AyahStart to AyahEnd.
/// </summary>
public sealed record QuranTimingRequest(
    ReciterId ReciterId,
    int SurahNumber,
    int AyahStart,
    int AyahEnd);
