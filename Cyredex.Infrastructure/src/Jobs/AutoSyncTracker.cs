/*
 * Holds an in-memory status for each request id, where every setter replaces the whole entry with
 * a new timestamped record. Only the latest state survives, so moving to Failed drops any
 * ChunksJson stored by SetReady.
 */
using System.Collections.Concurrent;

namespace Cyredex.Infrastructure.Jobs;

public sealed class AutoSyncTracker
{
    private readonly ConcurrentDictionary<int, AutoSyncState> _states = new();

    public void SetQueued(int requestId)
        => _states[requestId] = new AutoSyncState("Queued", null, null, DateTime.UtcNow);

    public void SetProcessing(int requestId)
        => _states[requestId] = new AutoSyncState("Processing", null, null, DateTime.UtcNow);

    public void SetReady(int requestId, string chunksJson)
        => _states[requestId] = new AutoSyncState("Ready", chunksJson, null, DateTime.UtcNow);

    public void SetFailed(int requestId, string error)
        => _states[requestId] = new AutoSyncState("Failed", null, error, DateTime.UtcNow);

    /// <summary>
    /// Returns null for a request that was never set. No shown code removes entries, so a status
    /// stays until the process ends.
    /// </summary>
    public AutoSyncState? Get(int requestId)
        => _states.TryGetValue(requestId, out var s) ? s : null;
}

public sealed record AutoSyncState(
    string Status,
    string? ChunksJson,
    string? Error,
    DateTime UpdatedUtc);
