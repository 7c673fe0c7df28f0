/*
 * Plain data shapes for requests that create a mobile video. MobileVideoStyleInput holds the
 * shared text, colour and watermark settings, and each of the three request classes inherits them
 * and adds a verse range and a background asset. The three differ only in the audio source: a
 * reciter id, an uploaded audio file, or a YouTube URL.
 */
using Microsoft.AspNetCore.Http;

namespace Cyredex.Web.Controllers.Api.Mobile {
    /// <summary>
    /// Every member is nullable, so any style setting may be left out, and nothing here supplies a
    /// default for it.
    /// </summary>
    public class MobileVideoStyleInput {
        public string? FontFamily { get; set; }
        public string? ArabicTextSizePreset { get; set; }
        public string? AlbanianTextSizePreset { get; set; }
        public string? ArabicFontColor { get; set; }
        public string? FontColor { get; set; }
        public string? TextBackdrop { get; set; }
        public string? ReferenceStyle { get; set; }
        public float? TextPositionY { get; set; }
        public string? AlbanianEdition { get; set; }
        public int? WatermarkAssetId { get; set; }
        public int? WatermarkPosition { get; set; }
    }

    public class CreateMobileVideoRequest : MobileVideoStyleInput {
        public int SurahNumber { get; set; }
        public int AyahNumber { get; set; }
        /// <summary>
        /// Optional end of the ayah span that starts at AyahNumber.
        /// </summary>
        public int? AyahNumberEnd { get; set; }
        public int ReciterId { get; set; }
        public int BackgroundAssetId { get; set; }
    }

    public class CreateMobileVideoUploadRequest : MobileVideoStyleInput {
        public int SurahNumber { get; set; }
        public int AyahNumber { get; set; }
        public int? AyahNumberEnd { get; set; }
        public int BackgroundAssetId { get; set; }
        /// <summary>
        /// Nullable, so the type itself does not require a file to be present.
        /// </summary>
        public IFormFile? UploadedAudio { get; set; }
        public string? UploadedReciterName { get; set; }
    }

    public class CreateMobileVideoYoutubeRequest : MobileVideoStyleInput {
        public int SurahNumber { get; set; }
        public int AyahNumber { get; set; }
        public int? AyahNumberEnd { get; set; }
        public int BackgroundAssetId { get; set; }
        /// <summary>
        /// Defaults to an empty string rather than null, so it is never null even when the caller
        /// does not send it.
        /// </summary>
        public string YoutubeUrl { get; set; } = "";
        public string? UploadedReciterName { get; set; }
    }
}
