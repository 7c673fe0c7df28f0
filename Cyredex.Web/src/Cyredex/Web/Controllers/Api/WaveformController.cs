/*
 * Returns waveform peaks and duration for an audio file stored under the web root, for
 * authenticated callers only. Get turns the url query value into a local path through
 * ResolveWebRootFile. It then checks that the file exists and asks the peaks service for the data.
 * A rejected url gives 400, a missing file 404, and any error while computing peaks is logged and
 * returned as 500.
 */
using Cyredex.Application.Interfaces;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;

namespace Cyredex.Web.Controllers.Api;

[ApiController]
[Route("api/waveform")]
[Authorize]
public sealed class WaveformController : ControllerBase
{
    private static readonly string[] AllowedAudioExtensions = [".m4a", ".mp3", ".wav", ".aac", ".ogg", ".opus", ".flac"];

    private readonly IWaveformPeaksService _peaksService;
    private readonly IWebHostEnvironment _env;
    private readonly ILogger<WaveformController> _logger;

    public WaveformController(
        IWaveformPeaksService peaksService,
        IWebHostEnvironment env,
        ILogger<WaveformController> logger)
    {
        _peaksService = peaksService;
        _env = env;
        _logger = logger;
    }

    [HttpGet]
    public async Task<IActionResult> Get([FromQuery] string url, CancellationToken ct)
    {
        var filePath = ResolveWebRootFile(url);
        if (filePath is null)
            return BadRequest(new { message = "URL audio e pavlefshme." });

        if (!System.IO.File.Exists(filePath))
            return NotFound(new { message = "Audio nuk u gjet." });

        try
        {
            var peaks = await _peaksService.GetPeaksAsync(filePath, ct);
            return Ok(new { durationSec = peaks.DurationSec, peaks = peaks.Peaks });
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Waveform peaks failed for {Url}", url);
            return StatusCode(500, new { message = "Peaks të waveform-it dështuan." });
        }
    }

    private string? ResolveWebRootFile(string url)
    {
        if (string.IsNullOrWhiteSpace(url))
            return null;

        var pathPart = url.Split('?', 2)[0];
        pathPart = pathPart.Split('#', 2)[0];

        if (Uri.TryCreate(pathPart, UriKind.Absolute, out var absolute))
            pathPart = absolute.AbsolutePath;

        pathPart = Uri.UnescapeDataString(pathPart).Replace('\\', '/').TrimStart('/');
        var webRoot = Path.GetFullPath(_env.WebRootPath);
        var fullPath = Path.GetFullPath(Path.Combine(webRoot, pathPart));
        // The separator is appended so a sibling folder such as "wwwroot2" fails the prefix test,
        // and the web root itself is rejected.
        if (!fullPath.StartsWith(webRoot + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
            return null;

        // The extension is lowercased, so "A.MP3" passes and a path with no extension gives an
        // empty string that is rejected.
        var ext = Path.GetExtension(fullPath).ToLowerInvariant();
        if (Array.IndexOf(AllowedAudioExtensions, ext) < 0)
            return null;

        return fullPath;
    }
}
