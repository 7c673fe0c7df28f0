/*
 * Lets members of the current organization save named sets of video settings, mark one as the
 * default and delete them, and answers every action with a JSON object that carries a success
 * flag. Each action first gets the organization from the membership that ICurrentOrgContext
 * returns, and every query filters on that organization id, so an id that belongs to another
 * organization is treated as not found. SaveFromReview inserts or updates a template by name,
 * copying the review form's fields and normalizing some of them. SetDefault and Delete use
 * ExecuteUpdate/ExecuteDelete, which run straight against the database without going through the
 * change tracker.
 */
using System;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;
using Cyredex.Application.Interfaces;
using Cyredex.Domain.Entities;
using Cyredex.Infrastructure.Persistence;
using Cyredex.Web.Authorization;
using Cyredex.Web.ViewModels;
using Microsoft.AspNetCore.Authorization;
using Microsoft.EntityFrameworkCore;
using Microsoft.AspNetCore.Mvc;

namespace Cyredex.Web.Controllers;

[Authorize]
public class TemplatesController : Controller
{
    /// <summary>
    /// The limit is checked only when a new name would create a template, so an organization with
    /// 40 templates can still overwrite any of them.
    /// </summary>
    private const int MaxTemplatesPerOrg = 40;

    private readonly AppDbContext _dbContext;
    private readonly ICurrentOrgContext _orgContext;
    private readonly IActivityLogger _activityLogger;

    public TemplatesController(
        AppDbContext dbContext,
        ICurrentOrgContext orgContext,
        IActivityLogger activityLogger)
    {
        _dbContext = dbContext;
        _orgContext = orgContext;
        _activityLogger = activityLogger;
    }

    // POST: /Templates/SaveFromReview
    // Stores or updates the settings under the given name; nothing is generated here.
    [HttpPost]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> SaveFromReview(ConfirmGenerateViewModel model, [FromForm] string templateName)
    {
        var userId = User.FindFirstValue(ClaimTypes.NameIdentifier)!;
        var membership = await _orgContext.GetMembershipAsync(HttpContext.RequestAborted);
        var organizationId = membership.OrganizationId;
        // A missing form value becomes empty and surrounding spaces are trimmed, so " Daily " and
        // "Daily" refer to the same template.
        var name = (templateName ?? string.Empty).Trim();
        if (name.Length == 0)
        {
            return Json(new { success = false, message = "Emri i template-it është i detyrueshëm." });
        }

        // The name is cut after trimming, and the cut name is the one that is looked up and
        // stored.
        if (name.Length > 80)
        {
            name = name[..80];
        }

        // The lookup uses the exact name within the organization: a match is updated in place, and
        // no match creates a new entity.
        var existing = await _dbContext.VideoTemplates
            .FirstOrDefaultAsync(t => t.OrganizationId == organizationId && t.Name == name);

        if (existing is null)
        {
            // The count covers every template in the organization, so with 40 already saved a new
            // name is rejected.
            var count = await _dbContext.VideoTemplates.CountAsync(t => t.OrganizationId == organizationId);
            if (count >= MaxTemplatesPerOrg)
            {
                return Json(new { success = false, message = $"Maksimumi {MaxTemplatesPerOrg} template — fshi ndonjë të vjetër." });
            }

            existing = new VideoTemplate { UserId = userId, OrganizationId = organizationId, Name = name, CreatedAt = DateTime.UtcNow };
            // The organization's first template (count 0) becomes the default on its own.
            existing.IsDefault = count == 0;
            _dbContext.VideoTemplates.Add(existing);
        }

        existing.ReciterId = model.ReciterId;
        existing.AlbanianEdition = string.IsNullOrWhiteSpace(model.AlbanianEdition) ? "sq.nahi" : model.AlbanianEdition;
        // A background id of zero or less is stored as null, which means no background, while the
        // other asset ids are copied as given.
        existing.BackgroundAssetId = model.BackgroundAssetId > 0 ? model.BackgroundAssetId : null;
        existing.Background2AssetId = model.Background2AssetId;
        existing.WatermarkAssetId = model.WatermarkAssetId;
        existing.WatermarkPosition = model.WatermarkPosition;
        existing.EndScreenAssetId = model.EndScreenAssetId;
        existing.FontFamily = model.FontFamily;
        existing.ArabicFontFamily = model.ArabicFontFamily;
        existing.ArabicWordSpacing = model.ArabicWordSpacing;
        existing.VideoStylePreset = model.VideoStylePreset;
        existing.TextSizePreset = model.TextSizePreset;
        existing.ArabicTextSizePreset = model.ArabicTextSizePreset;
        existing.AlbanianTextSizePreset = model.AlbanianTextSizePreset;
        existing.ArabicFontColor = model.ArabicFontColor;
        existing.FontColor = model.FontColor;
        existing.TextBackdrop = model.TextBackdrop;
        existing.ReferenceStyle = model.ReferenceStyle;
        existing.TextPositionY = model.TextPositionY;
        // Only 2500 and 4000 are kept, so a value of 3000 is stored as 2500.
        existing.VideoBitrateKbps = model.VideoBitrateKbps is 2500 or 4000 ? model.VideoBitrateKbps : 2500;

        existing.SocialBarStyle = model.SocialBarStyle;
        existing.SocialBarColor = model.SocialBarColor;
        existing.SocialBarTiming = model.SocialBarTiming;
        existing.WordHighlight = model.WordHighlight;
        existing.HighlightColor = model.HighlightColor;

        // Only 1920 is kept, and any other height, such as 1080, is stored as 1280.
        existing.OutputHeight = model.OutputHeight == 1920 ? 1920 : 1280;
        // Blank title settings fall back to these fixed values.
        existing.TitleFontFamily = string.IsNullOrWhiteSpace(model.TitleFontFamily) ? "Montserrat" : model.TitleFontFamily;
        existing.TitleSizePreset = string.IsNullOrWhiteSpace(model.TitleSizePreset) ? "Medium" : model.TitleSizePreset;
        existing.TitleColor = string.IsNullOrWhiteSpace(model.TitleColor) ? "#FFFFFF" : model.TitleColor;
        existing.TitleFrameStyle = string.IsNullOrWhiteSpace(model.TitleFrameStyle) ? "None" : model.TitleFrameStyle;

        existing.UpdatedAt = DateTime.UtcNow;

        // One save either inserts or updates, and after an insert it fills in the Id that the
        // response returns.
        await _dbContext.SaveChangesAsync();

        // The log entry is written only after the save succeeds, and it uses the stored name.
        await _activityLogger.LogAsync(userId, "TemplateSaved", name, HttpContext.RequestAborted);

        return Json(new { success = true, templateId = existing.Id, name = existing.Name });
    }

    // POST: /Templates/SetDefault
    [HttpPost]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> SetDefault(int id)
    {
        var membership = await _orgContext.GetMembershipAsync(HttpContext.RequestAborted);
        var organizationId = membership.OrganizationId;

        var target = await _dbContext.VideoTemplates
            .FirstOrDefaultAsync(t => t.Id == id && t.OrganizationId == organizationId);
        if (target is null)
        {
            return Json(new { success = false, message = "Template-i nuk u gjet." });
        }

        // The organization's other defaults are cleared with a single bulk update.
        await _dbContext.VideoTemplates
            .Where(t => t.OrganizationId == organizationId && t.IsDefault && t.Id != id)
            .ExecuteUpdateAsync(s => s.SetProperty(t => t.IsDefault, false));

        // The target is set through the tracked entity, so its change is written by the
        // SaveChanges call below, after the bulk update has already run.
        target.IsDefault = true;
        target.UpdatedAt = DateTime.UtcNow;

        await _dbContext.SaveChangesAsync();

        return Json(new { success = true, templateId = target.Id, name = target.Name });
    }

    // POST: /Templates/Delete
    [HttpPost]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> Delete(int id)
    {
        var membership = await _orgContext.GetMembershipAsync(HttpContext.RequestAborted);
        var organizationId = membership.OrganizationId;

        // This runs a single DELETE, and an id from another organization matches no rows, just
        // like an id that does not exist.
        var affected = await _dbContext.VideoTemplates
            .Where(t => t.Id == id && t.OrganizationId == organizationId)
            .ExecuteDeleteAsync();

        // When zero rows are affected, success is false, so a repeated delete of the same id
        // reports failure.
        return Json(new { success = affected > 0 });
    }
}
