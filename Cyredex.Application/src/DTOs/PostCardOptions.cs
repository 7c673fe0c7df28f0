namespace Cyredex.Application.DTOs;

/// <summary>
/// Card settings for one render; every member has a default, so an empty initializer yields a 1080
/// by 1920 portrait card.
/// </summary>
public record PostCardOptions
{
    /// <summary>
    /// Pixel size of the output; the default 1080 by 1920 is a 9:16 portrait frame.
    /// </summary>
    public int Width { get; init; } = 1080;
    public int Height { get; init; } = 1920;
    public string StyleKey { get; init; } = "Elegant";
    /// <summary>
    /// Empty by default, so callers must set the text or the card carries no body.
    /// </summary>
    public string BodyText { get; init; } = string.Empty;
    public string Attribution { get; init; } = string.Empty;
    public string Translator { get; init; } = string.Empty;
    public string FontPath { get; init; } = string.Empty;
    /// <summary>
    /// Empty means no override; any color value is kept as a plain string here, not parsed.
    /// </summary>
    public string TextColorOverride { get; init; } = string.Empty;
    /// <summary>
    /// How the text gets its contrast over the photo.
    /// Auto=math-adaptive (works on bright AND dark photos),
    /// Plain=no aids, Glow=white+black halo, Pill=dark pill behind each line,
    /// BlackOnWhite/WhiteOnBlack=solid block behind each line.
    /// </summary>
    public string TextBackdrop { get; init; } = "Auto";
    /// <summary>
    /// Empty means no watermark is drawn.
    /// </summary>
    public string WatermarkPath { get; init; } = string.Empty;

    /// <summary>
    /// Vertical center of the text block as a fraction of the card height (0.0–1.0).
    /// Lets the user place the text on any part of the card instead of the fixed center.
    /// </summary>
    public float TextPositionY { get; init; } = 0.5f;

    /// <summary>
    /// Multiplier applied on top of the adaptive font size. Min 0.4, Max ~4.
    /// Useful when the user wants a deliberate hero font even if the text is short.
    /// </summary>
    public float FontScale { get; init; } = 1.0f;

    /// <summary>
    /// When true and no photo source is resolved, the card is rendered with a
    /// transparent background (solid text only, alpha kept). Useful for animations
    /// where the image is composited against other backgrounds later.
    /// </summary>
    public bool Transparent { get; init; } = false;

    /// <summary>
    /// Optional path to an already-processed photo (e.g. a sharpened Stories poster).
    /// When set, the generator uses it as the card's base instead of picking a random
    /// curated photo, so the card is built on the chosen poster. Empty = current behavior.
    /// </summary>
    public string BasePhotoPath { get; init; } = string.Empty;
}
