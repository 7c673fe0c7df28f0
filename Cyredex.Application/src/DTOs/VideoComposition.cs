/*
 * Two immutable records describe what a video render needs: source media paths, output path,
 * branding assets, frame size and encoding settings, all set through init-only properties with
 * defaults. VideoComposition carries a single overlay image, while TimedVideoComposition carries a
 * list of TimedOverlay entries, each with its own start time and duration.
 */
using Cyredex.Domain.Enums;
using System;
using System.Collections.Generic;

namespace Cyredex.Application.DTOs
{
    public record VideoComposition
    {
        public string BackgroundPath { get; init; } = string.Empty;
        public string AudioPath { get; init; } = string.Empty;
        public string OverlayPngPath { get; init; } = string.Empty;
        public string OutputPath { get; init; } = string.Empty;

        /// <summary>
        /// Unlike the four paths above, this and the following strings have no initializer, so they
        /// are null when not set.
        /// </summary>
        public string WatermarkPath { get; init; }
        public string EndScreenPath { get; init; }
        public string ReciterName { get; init; }
        public string ReciterFontPath { get; init; }
        public string VideoStylePreset { get; init; } = "EmeraldGold";
        
        public double EndScreenDurationSec { get; init; } = 1.6;
        public WatermarkPosition WatermarkPosition { get; init; } = WatermarkPosition.BottomRight;
        
        /// <summary>
        /// The defaults give a 1080 by 1920 frame, which is portrait orientation.
        /// </summary>
        public int Width { get; init; } = 1080;
        public int Height { get; init; } = 1920;
        public TimeSpan BackgroundStartOffset { get; init; } = TimeSpan.Zero;
        
        // Optimization Properties
        public int VideoBitrateKbps { get; init; } = 2500;
    }

    public record TimedVideoComposition
    {
        public string BackgroundPath { get; init; } = string.Empty;
        public string AudioPath { get; init; } = string.Empty;
        /// <summary>
        /// Defaults to an empty array rather than null, so an unset composition yields an empty
        /// overlay list.
        /// </summary>
        public IReadOnlyList<TimedOverlay> Overlays { get; init; } = Array.Empty<TimedOverlay>();
        public string OutputPath { get; init; } = string.Empty;

        public string WatermarkPath { get; init; }
        public string EndScreenPath { get; init; }
        /// <summary>
        /// Both records default the style preset to the same name.
        /// </summary>
        public string VideoStylePreset { get; init; } = "EmeraldGold";

        public double EndScreenDurationSec { get; init; } = 1.6;
        public WatermarkPosition WatermarkPosition { get; init; } = WatermarkPosition.BottomRight;

        public int Width { get; init; } = 1080;
        public int Height { get; init; } = 1920;
        public string BackdropOverlayPngPath { get; init; }
        public string SocialOverlayPngPath { get; init; }
        public double SocialOverlayDurationSec { get; init; } = 7;
        /// <summary>
        /// Held as a plain string; the record itself places no limit on which values it accepts.
        /// </summary>
        public string SocialBarTiming { get; init; } = "Start";
        public string ReciterOverlayPngPath { get; init; }

        // Performance knobs for the final render.
        public int VideoBitrateKbps { get; init; } = 2500;
        public bool FastDraft { get; init; } = false;

        // Background loop & photo motion.
        public BackgroundLoopStyle LoopStyle { get; init; } = BackgroundLoopStyle.Boomerang;
        public PhotoMotion PhotoMotion { get; init; } = PhotoMotion.ZoomIn;
    }

    /// <summary>
    /// A pre-rendered transparent PNG plus the time window it should be visible.
    /// </summary>
    public record TimedOverlay(string OverlayPngPath, double StartSec, double DurationSec, bool IsTitle = false);
}
