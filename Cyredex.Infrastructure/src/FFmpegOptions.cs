/*
 * Holds an FFmpeg path and a timeout that defaults to 120.
 */
namespace Cyredex.Infrastructure;

public class FFmpegOptions
{
    public string Path { get; set; } = string.Empty;
    public int Timeout { get; set; } = 120;
}
