/*
 * Describes a video request for status and list pages: its state, output path, ayah range,
 * reciter, styling, sharing and per-platform publish data. The long constructor builds a list row
 * and resolves the reciter name and owner email from dictionaries the caller passes in. It sets no
 * styling, error, share token, AyahTexts or publish fields, so those keep their defaults.
 */
using Cyredex.Domain.Enums;

namespace Cyredex.Web.ViewModels;

public class VideoStatusViewModel
{
    /// <summary>
    /// Lets callers build an instance with an object initializer, starting with every property at
    /// its default.
    /// </summary>
    public VideoStatusViewModel() { }

    /// <summary>
    /// A list row: the reciter name follows the audio source as on the status page, and the owner
    /// email is looked up only in the dictionary given (empty for non-admins).
    /// </summary>
    public VideoStatusViewModel(
        int requestId, AudioSourceType audioSource, ReciterId reciterId, string? uploadedReciterName,
        Dictionary<ReciterId, string> reciterNames, DateTime createdAt, DateTime updatedAt,
        ContentType contentType, VideoStatus status, string? outputFilePath,
        int surahNumber, int ayahNumber, int? ayahNumberEnd,
        string? userId, Dictionary<string, string> ownerEmails, bool sharedWithCollaborators, bool hasShareToken)
    {
        RequestId = requestId;
        AudioSource = audioSource;
        UploadedReciterName = uploadedReciterName;
        // Uploaded and YouTube audio show the uploaded name, falling back to an empty string or
        // "YouTube" when it is null. Any other source looks the reciter up in reciterNames. If the
        // reciter is missing from that dictionary, the row shows its ReciterId as text.
        ReciterName = audioSource switch
        {
            AudioSourceType.UserUpload => uploadedReciterName ?? string.Empty,
            AudioSourceType.YouTube => uploadedReciterName ?? "YouTube",
            _ => reciterNames.GetValueOrDefault(reciterId) ?? reciterId.ToString()
        };
        CreatedAt = createdAt;
        UpdatedAt = updatedAt;
        ContentType = contentType;
        Status = status;
        OutputFilePath = outputFilePath;
        SurahNumber = surahNumber;
        AyahNumber = ayahNumber;
        AyahNumberEnd = ayahNumberEnd;
        // A null userId, or one absent from the dictionary, gives a null email. reciterNames must
        // not be null, because GetValueOrDefault throws on a null dictionary. ownerEmails is read
        // only when userId is set.
        OwnerEmail = userId is null ? null : ownerEmails.GetValueOrDefault(userId);
        SharedWithCollaborators = sharedWithCollaborators;
        HasShareToken = hasShareToken;
    }

    public int RequestId { get; set; }
    public ContentType ContentType { get; set; }
    public VideoStatus Status { get; set; }
    public string? OutputFilePath { get; set; }
    public string? ErrorMessage { get; set; }
    public int SurahNumber { get; set; }
    public int AyahNumber { get; set; }
    public int? AyahNumberEnd { get; set; }
    public string ReciterName { get; set; } = string.Empty;
    public string FontFamily { get; set; } = "Poppins";
    public string ArabicFontFamily { get; set; } = "UthmanicHafs";
    public string ArabicWordSpacing { get; set; } = "Normal";
    public string VideoStylePreset { get; set; } = "EmeraldGold";
    public string TextSizePreset { get; set; } = "Medium";
    public string ArabicFontColor { get; set; } = "#FFFFFF";
    public string FontColor { get; set; } = "#FFFFFF";
    public string TextBackdrop { get; set; } = "None";
    public string ReferenceStyle { get; set; } = "Gold";
    public float TextPositionY { get; set; } = 0.5f;
    public string AlbanianEdition { get; set; } = "sq.nahi";
    public List<AyahEditDto> AyahTexts { get; set; } = new();
    /// <summary>
    /// Defaults to BottomRight, unlike the TopRight default of the review and confirm models.
    /// </summary>
    public WatermarkPosition WatermarkPosition { get; set; } = WatermarkPosition.BottomRight;
    public AudioSourceType AudioSource { get; set; }
    public string? UploadedReciterName { get; set; }
    public DateTime CreatedAt { get; set; }
    public DateTime UpdatedAt { get; set; }
    public string? ShareToken { get; set; }
    /// <summary>
    /// The row constructor sets only this flag; ShareToken stays null unless it is assigned
    /// separately.
    /// </summary>
    public bool HasShareToken { get; set; }
    public bool SharedWithCollaborators { get; set; }
    public string? OwnerEmail { get; set; }
    public bool HasYouTubeConnected { get; set; }
    public string? YouTubeChannelTitle { get; set; }
    public string? YoutubeVideoId { get; set; }

    // Multi-platform publish state.
    public bool HasInstagramConnected { get; set; }
    public string? InstagramUsername { get; set; }
    public string? InstagramMediaId { get; set; }
    public bool HasTikTokConnected { get; set; }
    public string? TikTokUsername { get; set; }
    public string? TikTokPublishId { get; set; }
}

/// <summary>
/// One ayah's Arabic preview and Albanian text, keyed by ayah number, as held in AyahTexts.
/// </summary>
public record AyahEditDto(int AyahNumber, string ArabicPreview, string AlbanianText);
