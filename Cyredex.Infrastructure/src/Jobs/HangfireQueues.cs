namespace Cyredex.Infrastructure.Jobs;

/// <summary>
/// Names used when enqueuing video generation. Each running instance uses its own
/// dynamic "local" queue derived from the machine name.
/// </summary>
public static class HangfireQueues
{
    /// <summary>
    /// Derives the dynamic queue name from the machine name, ASCII-sanitized: every character
    /// that is not an ASCII letter, digit, '-' or '_' becomes '-'. Falls back to "default"
    /// when nothing remains.
    /// </summary>
    private static string BuildLocalQueueName()
    {
        // Lowercasing first makes machine names that differ only in case share one queue. Leading
        // and trailing '-' are trimmed, so an all-symbol name ends up empty.
        var sanitized = new string(Environment.MachineName.ToLowerInvariant()
            .Select(c => char.IsAsciiLetterOrDigit(c) || c is '-' or '_' ? c : '-').ToArray()).Trim('-');
        // For example "WORK PC#1" becomes "work-pc-1"; an empty result falls back to "default".
        return sanitized.Length > 0 ? sanitized : "default";
    }

    /// <summary>
    /// Per-instance dynamic queue for locally enqueued video jobs, named after the computer;
    /// sanitized by <see cref="BuildLocalQueueName"/>.
    /// </summary>
    public static readonly string Local = BuildLocalQueueName();
}
