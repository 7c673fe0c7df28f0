/*
 * Saves a named, reusable set of video styling choices for a user within an organization: reciter,
 * translation edition, asset ids, watermark position, fonts, colors, sizes, bitrate, social bar,
 * output height, title style and word highlighting. Its field names and defaults match those on
 * VideoRequest, so keeping the two in step means editing both.
 */
using Cyredex.Domain.Enums;

namespace Cyredex.Domain.Entities
{
    public class VideoTemplate
    {
        public int Id { get; set; }
        /// <summary>
        /// Non-nullable here, unlike the optional OrganizationId on VideoRequest and the other
        /// entities.
        /// </summary>
        public int OrganizationId { get; set; }
        public string UserId { get; set; } = string.Empty;
        public string Name { get; set; } = string.Empty;

        public string AlbanianEdition { get; set; } = "sq.nahi";
        public ReciterId ReciterId { get; set; }

        /// <summary>
        /// Every asset id here is nullable and no asset objects are held, so a template can leave
        /// even the first background unset.
        /// </summary>
        public int? BackgroundAssetId { get; set; }
        public int? Background2AssetId { get; set; }
        public int? WatermarkAssetId { get; set; }
        public int? EndScreenAssetId { get; set; }

        public WatermarkPosition WatermarkPosition { get; set; } = WatermarkPosition.BottomRight;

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
        public int VideoBitrateKbps { get; set; } = 2500;

        public string SocialBarStyle { get; set; } = "Ghost";
        public string SocialBarTiming { get; set; } = "Start";
        public string SocialBarColor { get; set; } = "#FFFFFF";
        public string HighlightColor { get; set; } = "#C9A961";
        public int OutputHeight { get; set; } = 1280;

        public string TitleFontFamily { get; set; } = "Montserrat";
        public string TitleSizePreset { get; set; } = "Medium";
        public string TitleColor { get; set; } = "#FFFFFF";
        public string TitleFrameStyle { get; set; } = "None";

        public bool WordHighlight { get; set; }
        /// <summary>
        /// A plain flag; nothing in this type limits how many templates carry it.
        /// </summary>
        public bool IsDefault { get; set; }

        public DateTime CreatedAt { get; set; }
        public DateTime UpdatedAt { get; set; }
    }
}
