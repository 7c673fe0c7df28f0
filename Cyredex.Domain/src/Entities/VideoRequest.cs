/*
 * Captures one verse video request: the content type, surah and ayah or ayah range, reciter and
 * audio source, background, watermark and end-screen assets, fonts, colors, sizes, text layout,
 * title and social bar settings. It also holds job status, output path, owner and organization,
 * publishing ids, sharing data and JSON text for custom translations, manual timings and review
 * chunks. Most style fields are plain strings whose defaults are preset names or hex colors.
 */
using Cyredex.Domain.Enums;

namespace Cyredex.Domain.Entities
{
    public class VideoRequest
    {
        public int Id { get; set; }
        public ContentType ContentType { get; set; }
        public int SurahNumber { get; set; }
        public int AyahNumber { get; set; }
        /// <summary>
        /// Nullable end of the ayah range that starts at AyahNumber; null leaves only the start
        /// value.
        /// </summary>
        public int? AyahNumberEnd { get; set; }
        /// <summary>
        /// No initializer, so a new request starts at ReciterId.None, the enum's 0 value.
        /// </summary>
        public ReciterId ReciterId { get; set; }
        /// <summary>
        /// The first background is typed as required, id as int and object as null! until set,
        /// while the second background's id and object are both nullable.
        /// </summary>
        public int BackgroundAssetId { get; set; }
        public BackgroundAsset BackgroundAsset { get; set; } = null!;
        public int? Background2AssetId { get; set; }
        public BackgroundAsset? Background2Asset { get; set; }
        public int? WatermarkAssetId { get; set; }
        public WatermarkAsset? WatermarkAsset { get; set; }
        public WatermarkPosition WatermarkPosition { get; set; } = WatermarkPosition.BottomRight;
        public int? EndScreenAssetId { get; set; }
        public EndScreenAsset? EndScreenAsset { get; set; }
        public string FontFamily { get; set; } = "Poppins";
        public string ArabicFontFamily { get; set; } = "UthmanicHafs";
        public string ArabicWordSpacing { get; set; } = "Normal";
        public string VideoStylePreset { get; set; } = "EmeraldGold";
        public string TextSizePreset { get; set; } = "Medium";
        public string ArabicTextSizePreset { get; set; } = "Medium";
        public string AlbanianTextSizePreset { get; set; } = "Medium";
        public string ArabicFontColor { get; set; } = "#FFFFFF";
        public string FontColor { get; set; } = "#FFFFFF";
        public string TextBackdrop { get; set; } = "None";
        public string ReferenceStyle { get; set; } = "Gold";
        public float TextPositionY { get; set; } = 0.5f;
        public string AlbanianEdition { get; set; } = "sq.nahi";
        public int VideoBitrateKbps { get; set; } = 2500;
        public string SocialBarStyle { get; set; } = "Ghost";
        public string SocialBarTiming { get; set; } = "Start";
        public string SocialBarColor { get; set; } = "#FFFFFF";
        public string HighlightColor { get; set; } = "#C9A961";
        /// <summary>
        /// Defaults to 1280, while TextPost defaults its OutputHeight to 1920.
        /// </summary>
        public int OutputHeight { get; set; } = 1280;
        public VideoStatus Status { get; set; } = VideoStatus.Pending;
        public string? ErrorMessage { get; set; }
        public string? OutputFilePath { get; set; }
        public string? UserId { get; set; }
        public int? OrganizationId { get; set; }
        public string? CustomTranslationsJson { get; set; }
        public string? ManualTimingsJson { get; set; }
        public string? ReviewChunksJson { get; set; }

        /// <summary>
        /// Set to EveryAyah explicitly, which is also the enum's 0 value; the fields after it hold
        /// upload path, trim points, uploaded reciter name and YouTube id.
        /// </summary>
        public AudioSourceType AudioSource { get; set; } = AudioSourceType.EveryAyah;
        public string? UploadedAudioPath { get; set; }
        /// <summary>
        /// Both trim points default to 0 seconds.
        /// </summary>
        public double AudioTrimStartSec { get; set; }
        public double AudioTrimEndSec { get; set; }
        public string? UploadedReciterName { get; set; }
        public string? YoutubeVideoId { get; set; }

        public string? InstagramMediaId { get; set; }
        public string? TikTokPublishId { get; set; }

        public string? ShareToken { get; set; }
        public int? TranslationOfRequestId { get; set; }
        public bool SharedWithCollaborators { get; set; }

        public string? VideoTitle { get; set; }
        public string VideoTitlePosition { get; set; } = "Center";
        public string TitleFontFamily { get; set; } = "Montserrat";
        public string TitleSizePreset { get; set; } = "Medium";
        public string TitleColor { get; set; } = "#FFFFFF";
        public string TitleFrameStyle { get; set; } = "None";
        /// <summary>
        /// Nullable, so an unset title timing stays distinct from a start of 0 seconds.
        /// </summary>
        public double? TitleAudioStartSec { get; set; }
        public double? TitleAudioDurationSec { get; set; }
        public bool TitleChunkSilence { get; set; }
        public bool EndSilence { get; set; }
        public bool WordHighlight { get; set; }

        /// <summary>
        /// No initializers, so both timestamps hold DateTime's default until assigned.
        /// </summary>
        public DateTime CreatedAt { get; set; }
        public DateTime UpdatedAt { get; set; }
    }
}
