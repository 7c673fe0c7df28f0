namespace Cyredex.Domain.Entities;

/// <summary>
/// A user's saved text style for the video editor.
/// </summary>
public class StylePreset
{
    public int Id { get; set; }
    public string UserId { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string FontFamily { get; set; } = "Poppins";
    public string ArabicColor { get; set; } = "#FFFFFF";
    public string AlbanianColor { get; set; } = "#FFFFFF";
    public string TextBackdrop { get; set; } = "None";
    public string ReferenceStyle { get; set; } = "Gold";
    public DateTime CreatedAt { get; set; }
    public DateTime UpdatedAt { get; set; }
}
