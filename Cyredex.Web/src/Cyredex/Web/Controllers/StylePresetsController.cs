/*
 * Stores and serves per-user subtitle style presets as JSON endpoints for the signed-in user.
 * Every query filters by the NameIdentifier claim, so a user only reads, changes or deletes their
 * own rows. Save and Import both pass incoming DTOs through ApplyDto, which trims and caps names
 * and strings, fills blanks with defaults, and forces colours into #RRGGBB form. Creation is
 * capped at MaxPresetsPerUser rows per user.
 */
using Cyredex.Domain.Entities;
using Cyredex.Infrastructure.Persistence;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using System.Security.Claims;
using System.Text.RegularExpressions;

namespace Cyredex.Web.Controllers;

/// <summary>
/// Cilësimet e ruajtura të stilit të titrave (ngjyrat, shkronjat), për secilin përdorues.
/// </summary>
[Authorize]
public partial class StylePresetsController : Controller
{
    private readonly AppDbContext _db;

    private const int MaxPresetsPerUser = 60;

    public StylePresetsController(AppDbContext dbContext)
    {
        _db = dbContext;
    }

    [HttpGet]
    public async Task<IActionResult> List()
    {
        var userId = User.FindFirstValue(ClaimTypes.NameIdentifier)!;
        // Read-only query, so tracking is skipped; the short JSON keys match the PresetDto field
        // names that Save and Import accept.
        var presets = await _db.StylePresets.AsNoTracking()
            .Where(p => p.UserId == userId)
            .OrderBy(p => p.Id)
            .Select(p => new { id = p.Id, name = p.Name, font = p.FontFamily, ar = p.ArabicColor, al = p.AlbanianColor, bd = p.TextBackdrop, rs = p.ReferenceStyle })
            .ToListAsync();

        return Json(presets);
    }

    /// <summary>
    /// Shton një preset të ri ose i mbishkruan ekzistueshmin me Id.
    /// </summary>
    [HttpPost]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> Save([FromBody] PresetDto body)
    {
        var userId = User.FindFirstValue(ClaimTypes.NameIdentifier)!;
        if (string.IsNullOrWhiteSpace(body.Name))
        {
            return Json(new { success = false, error = "Emri i presetit është i detyrueshëm." });
        }

        StylePreset? preset = null;
        // The lookup is scoped to the user, so an Id that is missing or owned by someone else
        // yields null and a new preset is created instead.
        if (body.Id is int id)
        {
            preset = await _db.StylePresets.FirstOrDefaultAsync(p => p.Id == id && p.UserId == userId);
        }

        if (preset is null)
        {
            // The cap is checked only when creating, so editing an existing preset still works at
            // 60 presets.
            var count = await _db.StylePresets.CountAsync(p => p.UserId == userId);
            if (count >= MaxPresetsPerUser)
            {
                return Json(new { success = false, error = $"Maksimumi {MaxPresetsPerUser} presete — fshi ndonjë të vjetër." });
            }

            preset = new StylePreset { UserId = userId, CreatedAt = DateTime.UtcNow };
            _db.StylePresets.Add(preset);
        }

        ApplyDto(preset, body);
        preset.UpdatedAt = DateTime.UtcNow;

        await _db.SaveChangesAsync();
        // The database assigns the Id during SaveChangesAsync, so a new preset's Id is only known
        // here.
        return Json(new { success = true, id = preset.Id });
    }

    /// <summary>
    /// Importon një listë presetesh vetëm kur përdoruesi nuk ka asnjë.
    /// </summary>
    [HttpPost]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> Import([FromBody] List<PresetDto> body)
    {
        var userId = User.FindFirstValue(ClaimTypes.NameIdentifier)!;

        // Any existing preset makes the import a no-op that still reports success with zero
        // imported.
        var existing = await _db.StylePresets.AnyAsync(p => p.UserId == userId);
        if (existing)
        {
            return Json(new { success = true, imported = 0 });
        }

        var now = DateTime.UtcNow;
        var imported = 0;
        // Blank-named entries are dropped before the cap, e.g. 70 entries with 5 blank leave 65,
        // of which the first 60 are imported.
        foreach (var dto in body.Where(d => !string.IsNullOrWhiteSpace(d.Name)).Take(MaxPresetsPerUser))
        {
            var preset = new StylePreset { UserId = userId, CreatedAt = now, UpdatedAt = now };
            ApplyDto(preset, dto);
            _db.StylePresets.Add(preset);
            imported++;
        }
        await _db.SaveChangesAsync();

        return Json(new { success = true, imported });
    }

    [HttpPost]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> Delete(int id)
    {
        var userId = User.FindFirstValue(ClaimTypes.NameIdentifier)!;
        // Deletes in the database without loading the row; a zero count means the Id was absent or
        // not this user's.
        var affected = await _db.StylePresets
            .Where(p => p.Id == id && p.UserId == userId)
            .ExecuteDeleteAsync();

        return Json(new { success = affected > 0 });
    }

    private static void ApplyDto(StylePreset preset, PresetDto dto)
    {
        // The trimmed name is cut to 80 characters, e.g. a 100-character name keeps its first 80.
        preset.Name = dto.Name.Trim()[..Math.Min(dto.Name.Trim().Length, 80)];
        preset.FontFamily = Truncate(dto.Font, MaxPresetsPerUser, "Poppins");
        preset.ArabicColor = SafeHexColor(dto.Ar);
        preset.AlbanianColor = SafeHexColor(dto.Al);
        preset.TextBackdrop = Truncate(dto.Bd, 30, "None");
        preset.ReferenceStyle = Truncate(dto.Rs, 30, "Gold");
    }

    /// <summary>
    /// Null or whitespace input returns the fallback; otherwise the trimmed text is cut to
    /// maxLength, e.g. a 40-character backdrop keeps 30.
    /// </summary>
    private static string Truncate(string? value, int maxLength, string fallback)
    {
        var trimmed = (value ?? string.Empty).Trim();
        if (trimmed.Length == 0)
        {
            return fallback;
        }

        return trimmed.Length > maxLength
            ? trimmed[..maxLength]
            : trimmed;
    }

    /// <summary>
    /// Only a full "#RRGGBB" value passes and is upper-cased, so "#a1b2c3" becomes "#A1B2C3", while
    /// "#FFF" or a value without "#" becomes "#FFFFFF".
    /// </summary>
    private static string SafeHexColor(string? value)
    {
        return value is not null && HexColorRegex().IsMatch(value)
            ? value.ToUpperInvariant()
            : "#FFFFFF";
    }

    [GeneratedRegex("^#[0-9A-Fa-f]{6}$")]
    private static partial Regex HexColorRegex();

    public sealed record PresetDto(
        int? Id,
        string Name,
        string? Font,
        string? Ar,
        string? Al,
        string? Bd,
        string? Rs);
}
