namespace Cyredex.Domain.Enums;

/// <summary>
/// Where a watermark sits: a 3×3 grid in reading order, 0 to 8.
/// </summary>
public enum WatermarkPosition
{
    TopLeft = 0,
    TopCenter = 1,
    TopRight = 2,
    MiddleLeft = 3,
    Center = 4,
    MiddleRight = 5,
    BottomLeft = 6,
    BottomCenter = 7,
    BottomRight = 8
}
