/*
 * Provides two desktop-only actions for signed-in users. One opens the system file browser on a
 * file or folder under the web root, and the other writes the Pexels API key into settings.json in
 * the desktop data directory. Both return NotFound unless configuration.IsDesktop() is true.
 */
using System.Diagnostics;
using System.Text.Json;
using System.Text.Json.Nodes;
using Cyredex.Infrastructure;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc;

namespace Cyredex.Web.Controllers;

[Authorize]
public class DesktopSettingsController(IConfiguration configuration, IWebHostEnvironment env) : Controller
{
    /// <summary>Shfaq në eksploruesin e sistemit skedarin (ose dosjen e tij) brenda rrënjës së ueb-it.
    /// Vetëm për lëshimin lokal (desktop app).</summary>
    [HttpGet]
    public IActionResult ShowFile(string? path)
    {
        if (!configuration.IsDesktop() || string.IsNullOrWhiteSpace(path))
            return NotFound();

        var webRoot = Path.GetFullPath(env.WebRootPath);
        // Drops any query string and leading slashes and converts separators, so "/img/a.png?v=2"
        // becomes "img\a.png" on Windows.
        var clean = path.Split('?')[0].TrimStart('/', '\\').Replace('/', Path.DirectorySeparatorChar);
        var full = Path.GetFullPath(Path.Combine(webRoot, clean));
        // Requiring the root plus a separator rejects paths that escape it through ".." and the
        // web root itself.
        if (!full.StartsWith(webRoot + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
            return BadRequest();

        // For a folder or a missing file, the containing directory is opened instead.
        var dir = System.IO.File.Exists(full) ? full : Path.GetDirectoryName(full);
        // No process is started on other systems, but the action still returns NoContent.
        if (OperatingSystem.IsWindows())
            Process.Start("explorer.exe", System.IO.File.Exists(full) ? "/select,\"" + full + "\"" : "\"" + dir + "\"");
        else if (OperatingSystem.IsMacOS())
            Process.Start("open", System.IO.File.Exists(full) ? new[] { "-R", full } : new[] { dir! });
        return NoContent();
    }
    /// <summary>Ruan Pexels API key direkt në Data/settings.json (vetëm desktop).</summary>
    [HttpPost, ValidateAntiForgeryToken]
    public IActionResult SavePexelsKey(string? apiKey)
    {
        if (!configuration.IsDesktop()) return NotFound();
        var path = Path.Combine(configuration["Desktop:DataDir"]!, "settings.json");

        JsonObject root;
        // A missing file or JSON that is not an object starts an empty root, and unparsable JSON
        // is caught below.
        try { root = System.IO.File.Exists(path) ? JsonNode.Parse(System.IO.File.ReadAllText(path)) as JsonObject ?? [] : []; }
        catch (JsonException) { root = []; } // skedar i korruptuar — fillo me një të ri

        // Each missing section is created and attached back, so the key lands at
        // ExternalApis:Pexels:ApiKey and sibling keys remain.
        var ext = root["ExternalApis"] as JsonObject ?? [];
        root["ExternalApis"] = ext;
        var pex = ext["Pexels"] as JsonObject ?? [];
        ext["Pexels"] = pex;
        // A null or blank key is stored as "", which the message below reports as removal.
        pex["ApiKey"] = (apiKey ?? "").Trim();

        // ruan të gjitha çelësat e tjerë pa i prekur
        System.IO.File.WriteAllText(path, root.ToJsonString(new JsonSerializerOptions { WriteIndented = true }));
        TempData["Success"] = string.IsNullOrWhiteSpace(apiKey)
            ? "Çelësi i Pexels u hoq."
            : "Çelësi i Pexels u ruajt — tani mund të kërkosh sfonde te \"Sfondet\".";
        return RedirectToAction("Index", "Settings");
    }
}
