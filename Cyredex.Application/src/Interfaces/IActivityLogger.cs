/*
 * Contract for recording an action, with an optional user id and details, asynchronously.
 */
namespace Cyredex.Application.Interfaces;

public interface IActivityLogger
{
    Task LogAsync(string? userId, string action, string? details, CancellationToken ct);
}
