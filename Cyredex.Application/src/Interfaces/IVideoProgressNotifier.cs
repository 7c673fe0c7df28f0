/*
 * Contract for sending a progress update for a request, asynchronously.
 */
using Cyredex.Application.DTOs;

namespace Cyredex.Application.Interfaces;

public interface IVideoProgressNotifier
{
    Task ReportAsync(VideoProgressUpdate update, CancellationToken ct);
}
