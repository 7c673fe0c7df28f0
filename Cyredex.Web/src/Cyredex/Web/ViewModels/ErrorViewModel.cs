/*
 * Display shapes for the background, watermark and end-screen pickers, plus the error page model
 * that decides whether a request id is shown.
 */
namespace Cyredex.Web.ViewModels;

public class BackgroundChoiceViewModel
{
    public int Id { get; set; }
    public string DisplayName { get; set; } = string.Empty;
    public string VideoUrl { get; set; } = string.Empty;
    public bool IsVideo { get; set; } = true;
    public bool IsFavorite { get; set; }
    public string? Tag { get; set; }
}

public class WatermarkChoiceViewModel
{
    public int Id { get; set; }
    public string DisplayName { get; set; } = string.Empty;
    public string ImageUrl { get; set; } = string.Empty;
    public bool IsDefault { get; set; }
}

public class EndScreenChoiceViewModel
{
    public int Id { get; set; }
    public string DisplayName { get; set; } = string.Empty;
    public string ImageUrl { get; set; } = string.Empty;
}

public class ErrorViewModel
{
    public string? RequestId { get; set; }

    /// <summary>
    /// False for both null and empty, so a missing or blank id counts as nothing to show.
    /// </summary>
    public bool ShowRequestId => !string.IsNullOrEmpty(RequestId);
}
