using Cyredex.Application.Interfaces;
using Cyredex.Domain.Enums;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace Cyredex.Infrastructure.External;

/// <summary>
/// Per-ayah recitation MP3s from EveryAyah (BaseAddress from ExternalApis:EveryAyah:BaseUrl, e.g.
/// https://everyayah.com/data/), laid out as {reciterFolder}/{SSS}{AAA}.mp3. Each file is
/// downloaded once into wwwroot/audio-cache/{reciterFolder}/ and served from there afterwards.
/// </summary>
public sealed class EveryAyahClient : IEveryAyahClient
{
    /// <summary>
    /// EveryAyah folder of each reciter. A reciter not listed here has no EveryAyah audio and gets
    /// null without a request.
    /// </summary>
    static readonly IReadOnlyDictionary<ReciterId, string> ReciterFolders =
        new Dictionary<ReciterId, string>
        {
            [ReciterId.Alafasy] = "Alafasy_128kbps",
            [ReciterId.Husary] = "Husary_128kbps",
            [ReciterId.Minshawi] = "Minshawy_Murattal_128kbps",
            [ReciterId.AbdulBasit] = "Abdul_Basit_Murattal_192kbps",
            [ReciterId.Sudais] = "Abdurrahmaan_As-Sudais_192kbps",
            [ReciterId.MaherMuaiqly] = "MaherAlMuaiqly128kbps",
            [ReciterId.Ghamadi] = "Ghamadi_40kbps",
            [ReciterId.HaniRifai] = "Hani_Rifai_192kbps",
            [ReciterId.Hudhaify] = "Hudhaify_128kbps",
            [ReciterId.Shuraym] = "Saood_ash-Shuraym_128kbps",
            [ReciterId.NasserQatami] = "Nasser_Alqatami_128kbps",
            [ReciterId.MuhammadAyyoub] = "Muhammad_Ayyoub_128kbps",
            [ReciterId.AbdullahBasfar] = "Abdullah_Basfar_192kbps",
            [ReciterId.AbuBakrShatri] = "Abu_Bakr_Ash-Shaatree_128kbps",
            [ReciterId.MuhammadJibreel] = "Muhammad_Jibreel_128kbps",
            [ReciterId.YasserDussary] = "Yasser_Ad-Dussary_128kbps",
            [ReciterId.AhmadAjamy] = "Ahmed_ibn_Ali_al-Ajamy_128kbps_ketaballah.net",
            [ReciterId.Tablawi] = "Mohammad_al_Tablaway_128kbps",
            [ReciterId.IbrahimAkhdar] = "Ibrahim_Akhdar_32kbps",
            [ReciterId.KhaledQahtani] = "Khaalid_Abdullaah_al-Qahtaanee_192kbps",
            [ReciterId.SalahBudair] = "Salah_Al_Budair_128kbps",
            [ReciterId.WadeeHammadi] = "Wadee_Hammadi_al-Yamani_128kbps",
            [ReciterId.KhalifaTunaiji] = "khalefa_al_tunaiji_64kbps",
            [ReciterId.IdreesAbkar] = "Idrees_Abkar_128kbps",
            [ReciterId.AbdulSamad] = "AbdulSamad_64kbps_QuranExplorer.Com",
        };

    HttpClient _httpClient;
    IHostEnvironment _env;
    ILogger<EveryAyahClient> _logger;

    public EveryAyahClient(HttpClient httpClient, IHostEnvironment env, ILogger<EveryAyahClient> logger)
    {
        _httpClient = httpClient;
        _env = env;
        _logger = logger;
    }

    /// <summary>
    /// Returns the cached file's path, or null for a reciter without an EveryAyah folder. A failed
    /// download throws, since callers hand the path straight to ffprobe.
    /// </summary>
    public async Task<string?> GetAudioPathAsync(ReciterId reciterId, int surah, int ayah, CancellationToken ct = default)
    {
        if (!ReciterFolders.TryGetValue(reciterId, out var folder))
        {
            _logger.LogWarning("EveryAyah: reciter {Reciter} has no EveryAyah folder", reciterId);
            return null;
        }

        var fileName = $"{surah:D3}{ayah:D3}.mp3";
        var dir = Path.Combine(_env.ContentRootPath, "wwwroot", "audio-cache", folder);
        var path = Path.Combine(dir, fileName);
        if (File.Exists(path))
        {
            return path;
        }

        Directory.CreateDirectory(dir);
        using var response = await _httpClient.GetAsync($"{folder}/{fileName}", HttpCompletionOption.ResponseHeadersRead, ct);
        response.EnsureSuccessStatusCode();

        // Written under a unique temp name and moved into place, so an interrupted download never
        // leaves a truncated file that later calls would take as cached.
        var tempPath = path + "." + Guid.NewGuid().ToString("N") + ".tmp";
        try
        {
            await using (var file = File.Create(tempPath))
            {
                await response.Content.CopyToAsync(file, ct);
            }
            File.Move(tempPath, path, overwrite: true);
        }
        finally
        {
            File.Delete(tempPath);
        }

        _logger.LogInformation("EveryAyah: cached {Folder}/{File}", folder, fileName);
        return path;
    }
}
