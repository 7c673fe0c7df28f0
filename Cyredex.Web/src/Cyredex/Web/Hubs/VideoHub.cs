using Cyredex.Infrastructure.Jobs;
using Microsoft.AspNetCore.SignalR;

namespace Cyredex.Web.Hubs;

// Broadcaster side: the worker calls IVideoProgressNotifier (SignalR impl in
// SignalRVideoProgressNotifier.cs) which sends to group "video-{requestId}".
// Browsers call Subscribe(requestId) on connect.
public sealed class VideoHub : Hub
{
    private VideoProgressTracker _tracker;

    public VideoHub(VideoProgressTracker tracker)
    {
        _tracker = tracker;
    }

    public async Task Subscribe(int requestId)
    {
        await Groups.AddToGroupAsync(Context.ConnectionId, GroupName(requestId));
        // Replay the latest frame so a client that connects during render
        // doesn't sit staring at the initial "queued" badge waiting for the
        // next broadcast.
        var current = _tracker.Get(requestId);
        if (current is not null)
        {
            await Clients.Caller.SendAsync("progress", current);
        }
    }

    public static string GroupName(int requestId) => $"video-{requestId}";
}
