/*
 * Immutable value pairing a page, line and ayah with coordinate bounds.
 */
namespace Cyredex.Infrastructure.Mushaf;

public readonly record struct GlyphBox(
    int Page,
    int Line,
    int Ayah,
    int MinX,
    int MaxX,
    int MinY,
    int MaxY);
