/*
 * Records holding a request's progress report and an audio duration with its peak values.
 */
using System.Collections.Generic;

namespace Cyredex.Application.DTOs;

public sealed record VideoProgressUpdate(int RequestId, int Percent, string Message, int StatusCode);

public sealed record WaveformPeaks(double DurationSec, IReadOnlyList<float> Peaks);
