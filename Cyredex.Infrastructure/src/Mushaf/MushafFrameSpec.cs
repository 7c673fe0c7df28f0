using SkiaSharp;

namespace Cyredex.Infrastructure.Mushaf;

/// <summary>
/// AyahNumber is nullable while AyahIndex and AyahTotal are not, so a frame can hold its place in
/// the sequence without a verse number. Highlight pairs with FontPage glyph boxes, ImageHighlight
/// with page-image rectangles.
/// </summary>
public sealed record MushafFrameSpec(
    int PageNumber,
    int SurahNumber,
    int? AyahNumber,
    int AyahIndex,
    int AyahTotal,
    string Translation,
    string ReciterName,
    string Theme,
    string PanelStyle,
    bool HighlightOn,
    string? PageImagePath = null,
    IReadOnlyList<GlyphBox>? Highlight = null,
    MushafFontPage? FontPage = null,
    IReadOnlyList<SKRect>? ImageHighlight = null,
    // Drawn at the bottom of the composite when TextOnly (the source page's
    // license/creator credit). Ignored in mushaf-image mode, which bakes its
    // own attribution into the uploaded page PNG.
    string? Attribution = null,
    // Audio-only mode: the backdrop is the server-rendered Arabic text (no
    // mushaf page render, no page-image fetch/download). Takes precedence
    // over PageImagePath — only reached when no image is configured.
    bool TextOnly = false,
    // Verse Arabic text to draw in TextOnly mode — the authored Quran text
    // when the text source has it, else the word-joined PageInfo.Text
    // fallback.
    string? ArabicText = null);
