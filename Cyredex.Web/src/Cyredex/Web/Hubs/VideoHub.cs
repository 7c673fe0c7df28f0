using Cyredex.Infrastructure.Jobs;
using Cyredex.Infrastructure.Persistence;
using Microsoft.AspNetCore.SignalR;
using Microsoft.EntityFrameworkCore;

namespace Cyredex.Web.Hubs;

// Broadcaster side: the worker calls IVideoProgressNotifier (SignalR impl in
// SignalRVideoProgressNotifier.cs) which sends to group "video-{requestId}".
// Browsers call Subscribe(requestId) on connect; only the request's owner joins its group.
public sealed class VideoHub : Hub
{
    private VideoProgressTracker _tracker;
    private AppDbContext _db;

    public VideoHub(VideoProgressTracker tracker, AppDbContext db)
    {
        _tracker = tracker;
        _db = db;
    }

    public async Task Subscribe(int requestId)
    {
        if (!await _db.VideoRequests.AnyAsync(v => v.Id == requestId && v.UserId == Context.UserIdentifier))
            return;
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
