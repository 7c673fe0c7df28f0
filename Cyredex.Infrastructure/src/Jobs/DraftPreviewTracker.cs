/*
 * Holds in-memory draft preview status for each request id. Every setter overwrites the entry with
 * a new timestamped record, so only the latest state and its Url or Error are kept.
 */
using System.Collections.Concurrent;

namespace Cyredex.Infrastructure.Jobs;

public sealed class DraftPreviewTracker
{
    private readonly ConcurrentDictionary<int, DraftPreviewState> _states = new();

    public void SetQueued(int requestId)
        => _states[requestId] = new DraftPreviewState("Queued", null, null, DateTime.UtcNow);

    public void SetProcessing(int requestId)
        => _states[requestId] = new DraftPreviewState("Processing", null, null, DateTime.UtcNow);

    public void SetReady(int requestId, string url)
        => _states[requestId] = new DraftPreviewState("Ready", url, null, DateTime.UtcNow);

    public void SetFailed(int requestId, string error)
        => _states[requestId] = new DraftPreviewState("Failed", null, error, DateTime.UtcNow);

    /// <summary>
    /// Returns null for a request id that was never set. No shown code removes entries.
    /// </summary>
    public DraftPreviewState? Get(int requestId)
        => _states.TryGetValue(requestId, out var s) ? s : null;
}

public sealed record DraftPreviewState(
    string Status,
    string? Url,
    string? Error,
    DateTime UpdatedUtc);
