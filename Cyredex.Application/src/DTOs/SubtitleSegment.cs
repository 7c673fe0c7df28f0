namespace Cyredex.Application.DTOs;

/// <summary>
/// A single subtitle block — a span of time, plus whatever is written inside it.
/// </summary>
public record SubtitleSegment(double StartSec, double EndSec, string Text);
