namespace Cyredex.Application.DTOs;

/// <summary>
/// One standing paragraph on the review video — the Arabic ayah atop its matching 
/// Albanian translation, held on screen for DurationSec seconds starting at StartSec.
/// 
/// IsTitle marks a surah-opening title card instead of a real ayah.
/// </summary>
public sealed record ReviewChunk(
    int AyahNumber,
    string ArabicText,
    string AlbanianText,
    double StartSec,
    double DurationSec,
    bool IsTitle = false);
