/*
 * Enums naming post style families, scrim placements, decorations and text alignment choices.
 */
namespace Cyredex.Application.PostStyles;

public enum PostStyleFamily
{
    Elegant,
    Bold,
    Minimal,
    Rich
}

public enum PostScrim
{
    None,
    Bottom,
    Full,
    Vignette
}

public enum PostDecoration
{
    None,
    Divider,
    AccentBar,
    QuoteMarks,
    Ornament,
    Frame
}

public enum PostTextAlign
{
    Center,
    Left
}
