/*
 * Reports the state of one video request by id as flat JSON for polling clients. The stored record
 * is read without tracking. The thumbnail URL is added only for completed requests whose file is
 * present on disk. The live percent and message come from the in-memory VideoProgressTracker
 * rather than the database. The class carries no Authorize attribute.
 */
using Cyredex.Infrastructure.Jobs;
using Cyredex.Infrastructure.Persistence;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;

namespace Cyredex.Web.Controllers.Api;

/// <summary>
/// Public polling endpoint the frontend uses to track a VideoRequest
/// after enqueue. Returns a flat DTO (status, percent, message, output path)
/// so the frontend never has to walk EF navigation properties.
/// </summary>
[ApiController]
[Route("api/status")]
public class StatusController : ControllerBase
{
    private readonly AppDbContext _dbContext;
    private readonly VideoProgressTracker _progressTracker;
    private readonly IWebHostEnvironment _env;

    public StatusController(
        AppDbContext dbContext,
        VideoProgressTracker progressTracker,
        IWebHostEnvironment env)
    {
        _dbContext = dbContext;
        _progressTracker = progressTracker;
        _env = env;
    }

    [HttpGet("{id:int}")]
    public async Task<IActionResult> Get(int id, CancellationToken ct)
    {
        // AsNoTracking fits because the entity is only read and projected, never saved.
        var request = await _dbContext.VideoRequests
            .AsNoTracking()
            .FirstOrDefaultAsync(v => v.Id == id, ct);

        if (request is null) return NotFound();

        string? thumbnailPath = null;
        // The thumbnail stays null unless the request is Completed and the file thumb_{id}.jpg
        // exists under the generated folder of the web root. The returned path is web-relative,
        // not absolute.
        if (request.Status == Domain.Enums.VideoStatus.Completed)
        {
            var thumbAbs = Path.Combine(_env.WebRootPath, "generated", $"thumb_{id}.jpg");
            if (System.IO.File.Exists(thumbAbs))
                thumbnailPath = $"/generated/thumb_{id}.jpg";
        }

        // The tracker may have no entry for this id, so percent and progressMessage come out null.
        var progress = _progressTracker.Get(id);

        // statusCode is the enum's integer value. The boolean flags let clients branch without
        // comparing status strings.
        return Ok(new
        {
            requestId = request.Id,
            status = request.Status.ToString(),
            statusCode = (int)request.Status,
            isCompleted = request.Status == Domain.Enums.VideoStatus.Completed,
            isFailed = request.Status == Domain.Enums.VideoStatus.Failed,
            isAwaitingApproval = request.Status == Domain.Enums.VideoStatus.AwaitingApproval,
            videoFilePath = request.OutputFilePath,
            thumbnailPath,
            errorMessage = request.ErrorMessage,
            percent = progress?.Percent,
            progressMessage = progress?.Message,
            updatedAt = request.UpdatedAt,
        });
    }
}
