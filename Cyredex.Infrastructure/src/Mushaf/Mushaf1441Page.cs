/*
 * Immutable record grouping one page's image path and size with its rows, markers and problem
 * strings.
 */
using System.Collections.Generic;

namespace Cyredex.Infrastructure.Mushaf;

public sealed record Mushaf1441Page(
    int Page,
    string ImagePath,
    int Width,
    int Height,
    IReadOnlyList<Page1441Row> Rows,
    IReadOnlyList<Page1441Marker> Markers,
    IReadOnlyList<string> Problems);
