namespace Cyredex.Application.DTOs;

/// <summary>
/// One word, as returned by a transcription service, with its start and end
/// time in seconds.
/// </summary>
public record TranscribedWord(double StartSec, double EndSec, string Text);
