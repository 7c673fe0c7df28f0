/*
 * Fetches one verse's text in a chosen edition over HTTP and returns it as a string. A 404 becomes
 * an empty string and a warning. Any other non-success status throws. A success body is read as
 * JSON and must carry code 200 and non-blank text, or it throws too.
 */
using Cyredex.Application.DTOs;
using Cyredex.Application.Interfaces;
using System.Net;
using System.Net.Http.Json;
using Microsoft.Extensions.Logging;

namespace Cyredex.Infrastructure.External;

/// <summary>
/// Wraps the AlQuranCloud REST API.
///
/// Endpoints used:
///   GET https://api.alquran.cloud/v1/ayah/{surah}:{ayah}/{edition}
///
/// Docs: https://alquran.cloud/api
/// </summary>
public class AlQuranCloudClient(HttpClient httpClient, ILogger<AlQuranCloudClient> logger) : IAlQuranCloudClient
{
    public async Task<string> GetVerseTextAsync(int surah, int ayah, string edition, CancellationToken ct)
    {
        logger.LogInformation("Fetching {Surah}:{Ayah} [{Edition}] from AlQuranCloud", surah, ayah, edition);

        // Response: { "code": 200, "status": "OK", "data": { "text": "...", ... } }
        var path = $"ayah/{surah}:{ayah}/{edition}";
        // The path is relative, so it resolves against the BaseAddress of the injected HttpClient;
        // the using disposes the response once the body is read.
        using var httpResponse = await httpClient.GetAsync(path, ct);
        if (httpResponse.StatusCode == HttpStatusCode.NotFound)
        {
            logger.LogWarning("AlQuranCloud: ajeti {Surah}:{Ayah} nuk u gjet në edicionin [{Edition}] (404)", surah, ayah, edition);
            // An empty string marks a verse missing from this edition, unlike the exceptions
            // thrown for other failures.
            return string.Empty;
        }
        if (!httpResponse.IsSuccessStatusCode)
        {
            throw new InvalidOperationException(
                $"AlQuranCloud returned HTTP {(int)httpResponse.StatusCode} for Sure {surah}:{ayah} [{edition}].");
        }

        var response = await httpResponse.Content.ReadFromJsonAsync<AlQuranCloudResponse>(ct);

        // A null body, a payload code other than 200, or null or blank text all land here, even
        // after an HTTP success status.
        if (response?.Code != 200 || string.IsNullOrWhiteSpace(response.Data?.Text))
        {
            throw new InvalidOperationException(
                $"AlQuranCloud returned unexpected response for {surah}:{ayah}/{edition}. " +
                $"Code={response?.Code}, Status={response?.Status}");
        }

        return response.Data.Text;
    }
}
