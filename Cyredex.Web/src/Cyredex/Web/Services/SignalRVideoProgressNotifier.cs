using Cyredex.Application.DTOs;
using Cyredex.Application.Interfaces;
using Cyredex.Infrastructure.Jobs;
using Cyredex.Web.Hubs;
using Microsoft.AspNetCore.SignalR;

namespace Cyredex.Web.Services;

// Pushes per-video progress frames to SignalR clients subscribed to
// "video-{requestId}" and stores the latest frame in the tracker
// so a client that reconnects mid-render gets the current state instead of
// waiting for the next broadcast.
public sealed class SignalRVideoProgressNotifier : IVideoProgressNotifier
{
    private IHubContext<VideoHub> _hub;
    private VideoProgressTracker _tracker;

    public SignalRVideoProgressNotifier(
        IHubContext<VideoHub> hub,
        VideoProgressTracker tracker)
    {
        _hub = hub;
        _tracker = tracker;
    }

    public async Task ReportAsync(VideoProgressUpdate update, CancellationToken ct)
    {
        _tracker.Set(update);
        string topic = VideoHub.GroupName(update.RequestId);
        await _hub.Clients.Group(topic).SendAsync("progress", update, ct);
    }
}
