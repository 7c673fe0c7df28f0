using SkiaSharp;

namespace Cyredex.Infrastructure.Mushaf;

/// <summary>One viewer "atmosphere", rendered like the opening slide:
/// gradient field, tiled pattern, central arch and the type group below.</summary>
public sealed record MushafPanelPalette(
    string Key,
    string Label,
    SKColor Bg1,
    SKColor Bg2,
    SKColor Pattern,
    byte PatternAlpha,
    SKColor ArchFill,
    SKColor ArchStroke,
    SKColor Title,
    SKColor Text,
    SKColor Accent,
    SKColor Swatch,
    bool HasArch,
    PanelDecor Decor = PanelDecor.Auto,
    bool InPicker = true);
