/*
 * Immutable records model a Mushaf page: words sit in numbered lines, lines make up a page layout,
 * and a font page pairs a layout with font paths and flags. Two further records hold row bounds
 * and marker rectangles.
 */
using System.Collections.Generic;

namespace Cyredex.Infrastructure.Mushaf;

public sealed record MushafWord(int Surah, int Ayah, string Code, bool IsEnd);

public sealed record MushafLine(
    int Number,
    MushafLineKind Kind,
    int Surah,
    IReadOnlyList<MushafWord> Words);

/// <summary>
/// Record equality compares Lines through the list's own Equals, so two layouts with equal but
/// separate lists of ordinary list types are not equal.
/// </summary>
public sealed record MushafPageLayout(
    int Page,
    IReadOnlyList<MushafLine> Lines);

public sealed record MushafFontPage(
    MushafPageLayout Layout,
    string FontPath,
    IReadOnlyList<string> BasmalaCodes,
    string BasmalaFontPath,
    string SurahNamesFontPath,
    bool Tajweed,
    string Edition);

public sealed record Page1441Row(
    float Top,
    float Bottom,
    int InkLeft,
    int InkRight,
    bool IsHeader);

public sealed record Page1441Marker(int Row, int Left, int Top, int Right, int Bottom);
