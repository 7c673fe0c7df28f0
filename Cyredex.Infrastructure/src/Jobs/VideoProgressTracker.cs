/*
 * Keeps the latest progress update per request id in a concurrent dictionary, so threads can Set
 * and Get without locks. Set overwrites, Get returns null when absent, and Clear removes the
 * entry.
 */
using System.Collections.Concurrent;
using Cyredex.Application.DTOs;
using Microsoft.Extensions.Logging;

namespace Cyredex.Infrastructure.Jobs;

public sealed class VideoProgressTracker
{
    public void Set(VideoProgressUpdate update)
    {
        _states[update.RequestId] = update;
    }

    public VideoProgressUpdate? Get(int requestId)
        => _states.TryGetValue(requestId, out var update) ? update : null;

    public void Clear(int requestId)
    {
        _states.TryRemove(requestId, out _);
    }

    private readonly ConcurrentDictionary<int, VideoProgressUpdate> _states = new();
}
